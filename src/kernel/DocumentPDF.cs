/*
 * Produces a filled copy of a PDF template by rebuilding each page through a PdfPig document
 * builder and painting over placeholder text. For each page it joins the letters' values into one
 * string, finds %n markers, covers each marker's glyph box with a white filled rectangle, and
 * writes the matching parameter in black at the marker's position, split into lines by Wrap.
 * Markers whose number has no parameter keep their original text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Core;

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
            string output = PdfFiles.Local(Path.Combine(outputFolder, fileName));
            Directory.CreateDirectory(Path.GetDirectoryName(output));
            using (var source = PdfDocument.Open(File.ReadAllBytes(PdfFiles.Local(templatePath))))
            using (var builder = new PdfFiles.Builder())
            {
                foreach (var sourcePage in source.GetPages())
                {
                    var letters = sourcePage.Letters;
                    string text = string.Concat(letters.Select(l => l.Value));
                    var page = builder.Document.AddPage(source, sourcePage.Number);
                    foreach (Match match in Regex.Matches(text, @"%(\d+)"))
                    {
                        // %1 maps to parameters[0]; %0 gives -1 and, like a number past the end of
                        // the list or a null list, is skipped.
                        int index = int.Parse(match.Groups[1].Value) - 1;
                        if (index < 0 || index >= (parameters?.Count ?? 0))
                        {
                            continue;
                        }
                        // Match offsets index the letter list directly, which holds while each
                        // letter contributes exactly one character to the joined text.
                        var placeLetters = letters.Skip(match.Index).Take(match.Length).ToList();
                        double left = placeLetters.Min(l => l.GlyphRectangle.Left), bottom = placeLetters.Min(l => l.GlyphRectangle.Bottom);
                        double right = placeLetters.Max(l => l.GlyphRectangle.Right), top = placeLetters.Max(l => l.GlyphRectangle.Top);
                        // The size comes from the marker's first letter, raised to at least 6.
                        double size = Math.Max(6, placeLetters[0].PointSize);
                        page.SetTextAndFillColor(255, 255, 255);
                        page.SetStrokeColor(255, 255, 255);
                        // A marker box from 100 to 112 across and 700 to 710 up gives a filled
                        // rectangle at (99, 699), 14 wide and 12 high, a 1-point margin on each
                        // side.
                        page.DrawRectangle(new PdfPoint(left - 1, bottom - 1), (double)(right - left + 2), (double)(top - bottom + 2), 0, true);
                        page.ResetColor();
                        page.SetTextAndFillColor(0, 0, 0);
                        var lines = Wrap(Convert.ToString(parameters[index]) ?? "", isWrap ? maxRowLength : 0);
                        for (int i = 0; i < lines.Count; i++)
                        {
                            // Each line starts at the marker's left edge, and lines step down by
                            // 1.2 times the size, so size 10 puts them 12 points apart.
                            page.AddText(lines[i], (double)size, new PdfPoint(left, placeLetters[0].StartBaseLine.Y - i * size * 1.2), builder.Font);
                        }
                    }
                }
                // The built document replaces any existing file at the output path.
                File.WriteAllBytes(output, builder.Document.Build());
            }
            return output;
        }

        /// <summary>Lines of at most maxRowLength characters, cut between words (one line when maxRowLength is 0).</summary>
        static List<string> Wrap(string value, int maxRowLength)
        {
            var lines = new List<string>();
            if (maxRowLength <= 0)
            {
                lines.Add(value);
                return lines;
            }
            string line = "";
            foreach (var word in value.Split(' '))
            {
                // With a limit of 5, "aa bb cc" gives "aa bb" and "cc"; a word longer than the
                // limit is placed on its own line uncut.
                if (line.Length > 0 && line.Length + 1 + word.Length > maxRowLength)
                {
                    lines.Add(line);
                    line = word;
                }
                else
                {
                    line = line.Length == 0 ? word : line + " " + word;
                }
            }
            lines.Add(line);
            return lines;
        }
    }
}
