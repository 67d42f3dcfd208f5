using System;
using System.Collections.Generic;

namespace kernel
{
    /// <summary>
    /// Fills PDF templates.
    /// </summary>
    public static class DocumentPDF
    {
        /// <summary>
        /// Writes into outputFolder a copy of the PDF template whose %1, %2... placeholders hold the parameters
        /// (wrapped at maxRowLength characters when isWrap); returns the path of the new file.
        /// </summary>
        public static string RewritePdf(string templatePath, string outputFolder, string fileName, List<object> parameters, bool isWrap, int maxRowLength)
        {
            // Needs a PDF library (PdfPig / PDFsharp) that the project does not reference yet.
            throw new NotImplementedException();
        }
    }
}
