using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace kernel
{
    /// <summary>
    /// What the PDF code shares: HTML to PDF through wkhtmltopdf (Debian package wkhtmltopdf), footers, local paths, a builder
    /// with a font that writes accented text.
    /// </summary>
    public static class PdfFiles
    {
        /// <summary>The path as this system writes it (the code builds paths with "\").</summary>
        public static string Local(string path) => Path.DirectorySeparatorChar == '/' ? path.Replace('\\', '/') : path;

        /// <summary>Writes the HTML pages into one PDF file at pdfPath; footer text at the bottom centre when given.</summary>
        public static void FromHtml(string html, string pdfPath, bool landscape = false, string footer = null, int footerWidth = 0)
        {
            pdfPath = Local(pdfPath);
            Directory.CreateDirectory(Path.GetDirectoryName(pdfPath));
            string htmlPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".html");
            File.WriteAllText(htmlPath, html.Contains("<meta charset") ? html : "<meta charset=\"utf-8\">" + html);
            try
            {
                var start = new ProcessStartInfo(CfgVar.WKHTMLTOPDF_PATH, "-q --encoding utf-8" + (landscape ? " -O Landscape" : "") + " \"" + htmlPath + "\" \"" + pdfPath + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true
                };
                using (var process = Process.Start(start))
                {
                    string errors = process.StandardError.ReadToEnd();
                    process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    if (!File.Exists(pdfPath))
                    {
                        throw new InvalidOperationException("wkhtmltopdf failed (" + process.ExitCode + "): " + errors);
                    }
                }
            }
            finally
            {
                File.Delete(htmlPath);
            }
            if (!string.IsNullOrWhiteSpace(footer))
            {
                AddFooter(pdfPath, footer, footerWidth);
            }
        }

        /// <summary>
        /// Writes the footer's text centred at the bottom of each page, in lines no wider than footerWidth pixels (the page's
        /// width less margins when 0). Debian's wkhtmltopdf (unpatched Qt) has no header or footer of its own.
        /// </summary>
        static void AddFooter(string pdfPath, string footer, int footerWidth)
        {
            string text = System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(footer, "<[^>]+>", " "));
            text = System.Text.RegularExpressions.Regex.Replace(text, @"\s+", " ").Trim();
            const double size = 8;
            byte[] output;
            using (var source = UglyToad.PdfPig.PdfDocument.Open(File.ReadAllBytes(pdfPath)))
            using (var builder = new Builder())
            {
                for (int number = 1; number <= source.NumberOfPages; number++)
                {
                    var page = builder.Document.AddPage(source, number);
                    double pageWidth = source.GetPage(number).Width;
                    double width = footerWidth > 0 ? Math.Min(footerWidth * 0.75, pageWidth - 40) : pageWidth - 40;
                    var lines = new System.Collections.Generic.List<string>();
                    string line = "";
                    foreach (var word in text.Split(' '))
                    {
                        string candidate = line.Length == 0 ? word : line + " " + word;
                        if (line.Length > 0 && page.MeasureText(candidate, size, new UglyToad.PdfPig.Core.PdfPoint(0, 0), builder.Font).Sum(l => l.Width) > width)
                        {
                            lines.Add(line);
                            line = word;
                        }
                        else
                        {
                            line = candidate;
                        }
                    }
                    lines.Add(line);
                    for (int i = 0; i < lines.Count; i++)
                    {
                        double lineWidth = page.MeasureText(lines[i], size, new UglyToad.PdfPig.Core.PdfPoint(0, 0), builder.Font).Sum(l => l.Width);
                        page.AddText(lines[i], size, new UglyToad.PdfPig.Core.PdfPoint((pageWidth - lineWidth) / 2, 14 + (lines.Count - 1 - i) * size * 1.2), builder.Font);
                    }
                }
                output = builder.Document.Build();
            }
            File.WriteAllBytes(pdfPath, output);
        }

        /// <summary>A PDF builder with DejaVu Sans where installed (accents), Helvetica otherwise.</summary>
        public class Builder : IDisposable
        {
            const string DejaVu = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";

            public PdfDocumentBuilder Document { get; } = new PdfDocumentBuilder();

            public PdfDocumentBuilder.AddedFont Font { get; }

            public Builder()
            {
                Font = File.Exists(DejaVu) ? Document.AddTrueTypeFont(File.ReadAllBytes(DejaVu)) : Document.AddStandard14Font(Standard14Font.Helvetica);
            }

            public void Dispose() => Document.Dispose();
        }
    }
}
