using System;
using System.Collections.Generic;
using System.Drawing;

namespace kernel
{
    /// <summary>
    /// Finds placeholders in a PDF and writes a signature image or a text over them.
    /// </summary>
    public static class PdfParser
    {
        /// <summary>The pages and areas where the placeholder text appears; null when it does not.</summary>
        public static List<(int Page, RectangleF Area)> GetPlaceHolderCordinate(string pdfPath, string placeHolder)
        {
            // Needs a PDF library (PdfPig / PDFsharp) that the project does not reference yet.
            throw new NotImplementedException();
        }

        /// <summary>Draws the image (base64 or data URL) over each placeholder area, in place.</summary>
        public static void replacePlaceHolderWithImage(string pdfPath, List<(int Page, RectangleF Area)> places, string image)
        {
            throw new NotImplementedException();
        }

        /// <summary>Writes the text over each placeholder area, in place.</summary>
        public static void replacePlaceHolderWithText(string pdfPath, List<(int Page, RectangleF Area)> places, string text, int fontSize)
        {
            throw new NotImplementedException();
        }
    }
}
