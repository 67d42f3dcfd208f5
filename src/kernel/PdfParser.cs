using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Writer;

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
            var places = new List<(int Page, RectangleF Area)>();
            using (var document = PdfDocument.Open(PdfFiles.Local(pdfPath)))
            {
                foreach (var page in document.GetPages())
                {
                    var letters = page.Letters;
                    string text = string.Concat(letters.Select(l => l.Value));
                    for (int start = text.IndexOf(placeHolder, StringComparison.Ordinal); start >= 0;
                        start = text.IndexOf(placeHolder, start + placeHolder.Length, StringComparison.Ordinal))
                    {
                        // Letter values are single characters here; the placeholder's letters give its box.
                        var box = PdfRectangleOf(letters.Skip(start).Take(placeHolder.Length).Select(l => l.GlyphRectangle));
                        places.Add((page.Number, new RectangleF((float)box.Left, (float)box.Bottom, (float)box.Width, (float)box.Height)));
                    }
                }
            }
            return places.Count > 0 ? places : null;
        }

        /// <summary>Draws the image (base64 or data URL, PNG or JPEG) over each placeholder area, in place.</summary>
        public static void replacePlaceHolderWithImage(string pdfPath, List<(int Page, RectangleF Area)> places, string image)
        {
            byte[] bytes = Convert.FromBase64String(image.Contains(",") ? image.Substring(image.IndexOf(',') + 1) : image);
            bool png = bytes.Length > 4 && bytes[0] == 0x89 && bytes[1] == 0x50;
            Rewrite(pdfPath, places, (page, area, builder) =>
            {
                // The signature keeps the placeholder's width and is drawn three lines high, standing on its baseline.
                var rect = new PdfRectangle(area.Left, area.Top, area.Right, area.Top + area.Height * 3);
                if (png)
                {
                    page.AddPng(bytes, rect);
                }
                else
                {
                    page.AddJpeg(bytes, rect);
                }
            });
        }

        /// <summary>Writes the text over each placeholder area, in place.</summary>
        public static void replacePlaceHolderWithText(string pdfPath, List<(int Page, RectangleF Area)> places, string text, int fontSize)
        {
            Rewrite(pdfPath, places, (page, area, builder) =>
            {
                page.SetTextAndFillColor(0, 0, 0);
                page.AddText(text, fontSize, new PdfPoint(area.Left, area.Top), builder.Font);
            });
        }

        /// <summary>Copies every page, blanks each place (RectangleF: Left, Top = bottom edge, Width, Height) and draws on it.</summary>
        static void Rewrite(string pdfPath, List<(int Page, RectangleF Area)> places, Action<PdfPageBuilder, RectangleF, PdfFiles.Builder> draw)
        {
            string path = PdfFiles.Local(pdfPath);
            byte[] output;
            using (var source = PdfDocument.Open(File.ReadAllBytes(path)))
            using (var builder = new PdfFiles.Builder())
            {
                for (int number = 1; number <= source.NumberOfPages; number++)
                {
                    var page = builder.Document.AddPage(source, number);
                    foreach (var place in places.Where(p => p.Page == number))
                    {
                        page.SetTextAndFillColor(255, 255, 255);
                        page.SetStrokeColor(255, 255, 255);
                        page.DrawRectangle(new PdfPoint(place.Area.Left - 1, place.Area.Top - 1), (double)place.Area.Width + 2, (double)place.Area.Height + 2, 0, true);
                        page.ResetColor();
                        draw(page, place.Area, builder);
                    }
                }
                output = builder.Document.Build();
            }
            File.WriteAllBytes(path, output);
        }

        static PdfRectangle PdfRectangleOf(IEnumerable<PdfRectangle> boxes)
        {
            var list = boxes.ToList();
            return new PdfRectangle(list.Min(b => b.Left), list.Min(b => b.Bottom), list.Max(b => b.Right), list.Max(b => b.Top));
        }
    }
}
