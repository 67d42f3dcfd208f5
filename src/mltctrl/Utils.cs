using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using HtmlAgilityPack;

namespace mltctrl
{
    /// <summary>
    /// Plain helpers of the platform: text, SQL literals, files, images, dates.
    /// </summary>
    public static class Utils
    {
        static readonly string[] ImageExtensions = { "jpg", "jpeg", "png", "gif", "bmp", "tif", "tiff", "webp", "svg" };
        static readonly string[] VideoExtensions = { "mp4", "webm", "ogv", "ogg", "avi", "mov", "wmv", "mkv", "m4v", "flv", "mpg", "mpeg" };
        const string SpecificCaracters = "\\/:*?\"<>|#%&{}$!'@+`=;,~^[]";
        static readonly Regex MentionToken = new Regex(@"@\[(?<name>[^\]]+)\]\((?<id>\d+)\)", RegexOptions.Compiled);
        static readonly Regex MentionLink = new Regex(@"<a\b[^>]*\bdata-item-id\s*=\s*[""']?(?<id>\d+)[""']?[^>]*>\s*@?(?<name>.*?)\s*</a>", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        #region Text

        /// <summary>
        /// Plain text of an HTML fragment: block elements and br become line breaks, entities are decoded.
        /// </summary>
        public static string htm2txt(string html)
        {
            if (string.IsNullOrEmpty(html))
                return html;

            var doc = new HtmlDocument();
            doc.LoadHtml(Regex.Replace(html, @"<\s*br\s*/?\s*>|</\s*(p|div|li|tr|h[1-6])\s*>", "\n", RegexOptions.IgnoreCase));
            foreach (var node in doc.DocumentNode.SelectNodes("//script|//style") ?? Enumerable.Empty<HtmlNode>())
                node.Remove();

            var text = HttpUtility.HtmlDecode(doc.DocumentNode.InnerText);
            text = Regex.Replace(text, @"[ \t\r\f\v]+", " ");
            text = Regex.Replace(text, @" *\n *", "\n");
            text = Regex.Replace(text, @"\n{3,}", "\n\n");
            return text.Trim();
        }

        /// <summary>
        /// Lower-case ASCII slug: accents removed, every run of other characters becomes one '-'.
        /// </summary>
        public static string Slugify(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return string.Empty;

            var slug = removeDiacritics(text).ToLowerInvariant();
            slug = Regex.Replace(slug, @"[^a-z0-9]+", "-");
            return slug.Trim('-');
        }

        /// <summary>
        /// Removes accents; with onlyAlphanumeric, also drops every character that is not a letter,
        /// a digit, a space, '-', '_' or '.'.
        /// </summary>
        public static string removeDiacritics(string text, bool onlyAlphanumeric = false)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            var sb = new StringBuilder(text.Length);
            foreach (var c in text.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark)
                    continue;
                if (onlyAlphanumeric && !(char.IsLetterOrDigit(c) || c == ' ' || c == '-' || c == '_' || c == '.'))
                    continue;
                sb.Append(c);
            }
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>
        /// True when the text holds a character that is not allowed in an uploaded file name.
        /// </summary>
        public static bool HasSpecificCaracters(this string text)
        {
            return !string.IsNullOrEmpty(text) && text.IndexOfAny(SpecificCaracters.ToCharArray()) >= 0;
        }

        public static string RemoveSpecificCaracters(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            return new string(text.Where(c => SpecificCaracters.IndexOf(c) < 0).ToArray());
        }

        /// <summary>
        /// Splits on a string separator (the string overload .NET Framework lacks).
        /// </summary>
        public static string[] Split(this string text, string separator)
        {
            return text.Split(new[] { separator }, StringSplitOptions.None);
        }

        /// <summary>
        /// The value, or the default when the value is null or empty.
        /// </summary>
        public static string Nvl(string value, string defaultValue)
        {
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }

        /// <summary>
        /// The value, or the default when the value is null, empty or blank.
        /// </summary>
        public static string Nvl2(string value, string defaultValue)
        {
            return string.IsNullOrWhiteSpace(value) ? defaultValue : value;
        }

        /// <summary>
        /// The description attribute of an enum value, or its name.
        /// </summary>
        public static string GetDescription(Enum value)
        {
            if (value == null)
                return null;
            var field = value.GetType().GetField(value.ToString());
            var attribute = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attribute?.Description ?? value.ToString();
        }

        /// <summary>
        /// Label key of an enum value: its description, or its name.
        /// </summary>
        public static string ToName(this Enum value)
        {
            return GetDescription(value);
        }

        public static T ToEnum<T>(string value) where T : struct
        {
            return (T)Enum.Parse(typeof(T), value, true);
        }

        public static int? StringToNullableInt(string value)
        {
            return int.TryParse(value, out var result) ? result : (int?)null;
        }

        /// <summary>
        /// Lower-case hexadecimal MD5 of the UTF-8 text.
        /// </summary>
        public static string GetMD5(string text)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// Random alphanumeric string of the given length.
        /// </summary>
        public static string GetSalt(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            var bytes = new byte[length];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return new string(bytes.Select(b => chars[b % chars.Length]).ToArray());
        }

        /// <summary>
        /// True for an absolute http or https URL.
        /// </summary>
        public static bool Url(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Client address of the current request: the first X-Forwarded-For entry, else the remote address.
        /// </summary>
        public static string GetIP()
        {
            var request = HttpContext.Current?.Request;
            if (request == null)
                return string.Empty;

            var forwarded = request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            if (!string.IsNullOrWhiteSpace(forwarded))
                return forwarded.Split(',')[0].Trim();
            return request.UserHostAddress ?? string.Empty;
        }

        /// <summary>
        /// Stored form of mentions: each mention link of the editor becomes @[Name](id).
        /// </summary>
        public static string MentionyRemoveHTML(string html)
        {
            if (string.IsNullOrEmpty(html))
                return html;
            return MentionLink.Replace(html, m => "@[" + htm2txt(m.Groups["name"].Value).TrimStart('@') + "](" + m.Groups["id"].Value + ")");
        }

        /// <summary>
        /// Display form of mentions: each @[Name](id) becomes a mention link.
        /// </summary>
        public static string MentionyGetHTML(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            return MentionToken.Replace(text, m => "<a class=\"mentiony-link\" href=\"#\" data-item-id=\"" + m.Groups["id"].Value + "\">@" + HttpUtility.HtmlEncode(m.Groups["name"].Value) + "</a>");
        }

        #endregion

        #region SQL and data

        /// <summary>
        /// SQL string literal of the value: quoted, with its quotes doubled; NULL for null.
        /// </summary>
        public static string txt2sql(this string value)
        {
            if (value == null)
                return "NULL";
            return "'" + value.Replace("'", "''") + "'";
        }

        /// <summary>
        /// True when the query is one read-only SELECT (or WITH ... SELECT): no second statement,
        /// comment, or data/schema changing keyword.
        /// </summary>
        public static bool SqlQueryIsSanitize(string sql)
        {
            if (string.IsNullOrWhiteSpace(sql))
                return false;

            var query = sql.Trim().TrimEnd(';');
            if (query.Contains(";") || query.Contains("--") || query.Contains("/*"))
                return false;
            if (!Regex.IsMatch(query, @"^\s*(select|with)\b", RegexOptions.IgnoreCase))
                return false;
            return !Regex.IsMatch(query, @"\b(insert|update|delete|merge|drop|alter|create|truncate|exec|execute|grant|revoke|deny|into|openrowset|opendatasource|shutdown|backup|restore|dbcc|xp_\w*|sp_\w*)\b", RegexOptions.IgnoreCase);
        }

        public static bool IsDataSetValid(DataSet ds)
        {
            return ds != null && ds.Tables.Count > 0;
        }

        /// <summary>
        /// Comma-separated values of one column of the table.
        /// </summary>
        public static string TableToList(DataTable table, string columnName)
        {
            if (table == null)
                return string.Empty;
            return string.Join(",", table.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[columnName])));
        }

        public static string[] Intersection(string[] first, string[] second)
        {
            return (first ?? new string[0]).Intersect(second ?? new string[0]).ToArray();
        }

        /// <summary>
        /// Excel 2003 XML workbook (SpreadsheetML) with one sheet per table, named from sheetNames
        /// when given.
        /// </summary>
        public static StringWriter DatasetToXLSWithManySheet(DataSet ds, List<string> sheetNames)
        {
            var writer = new StringWriter();
            writer.WriteLine("<?xml version=\"1.0\"?>");
            var settings = new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true };
            const string ss = "urn:schemas-microsoft-com:office:spreadsheet";
            using (var xml = XmlWriter.Create(writer, settings))
            {
                xml.WriteProcessingInstruction("mso-application", "progid=\"Excel.Sheet\"");
                xml.WriteStartElement("Workbook", ss);
                xml.WriteAttributeString("xmlns", "ss", null, ss);
                var used = new HashSet<string>();
                for (int t = 0; t < ds.Tables.Count; t++)
                {
                    var table = ds.Tables[t];
                    var name = sheetNames != null && t < sheetNames.Count && !string.IsNullOrWhiteSpace(sheetNames[t]) ? sheetNames[t] : table.TableName;
                    name = new string(name.Where(c => "\\/?*[]:".IndexOf(c) < 0).ToArray());
                    name = name.Length > 31 ? name.Substring(0, 31) : name;
                    if (string.IsNullOrWhiteSpace(name) || !used.Add(name))
                        used.Add(name = "Sheet" + (t + 1));

                    xml.WriteStartElement("Worksheet", ss);
                    xml.WriteAttributeString("Name", ss, name);
                    xml.WriteStartElement("Table", ss);
                    xml.WriteStartElement("Row", ss);
                    foreach (DataColumn column in table.Columns)
                        WriteCell(xml, ss, "String", column.ColumnName);
                    xml.WriteEndElement();
                    foreach (DataRow row in table.Rows)
                    {
                        xml.WriteStartElement("Row", ss);
                        foreach (DataColumn column in table.Columns)
                        {
                            var value = row[column];
                            if (value == DBNull.Value)
                                WriteCell(xml, ss, "String", string.Empty);
                            else if (value is DateTime date)
                                WriteCell(xml, ss, "String", date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
                            else if (value is IConvertible && IsNumber(value))
                                WriteCell(xml, ss, "Number", Convert.ToString(value, CultureInfo.InvariantCulture));
                            else
                                WriteCell(xml, ss, "String", Convert.ToString(value, CultureInfo.InvariantCulture));
                        }
                        xml.WriteEndElement();
                    }
                    xml.WriteEndElement();
                    xml.WriteEndElement();
                }
                xml.WriteEndElement();
            }
            return writer;
        }

        static bool IsNumber(object value)
        {
            return value is byte || value is short || value is int || value is long || value is float || value is double || value is decimal;
        }

        static void WriteCell(XmlWriter xml, string ss, string type, string value)
        {
            xml.WriteStartElement("Cell", ss);
            xml.WriteStartElement("Data", ss);
            xml.WriteAttributeString("Type", ss, type);
            xml.WriteString(value);
            xml.WriteEndElement();
            xml.WriteEndElement();
        }

        #endregion

        #region Files

        /// <summary>
        /// Creates the folder when missing; true when it exists afterwards.
        /// </summary>
        public static bool CreateFolder(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return false;
            try
            {
                Directory.CreateDirectory(path);
                return Directory.Exists(path);
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Creates the folder of a file path (the path itself when it ends with a separator).
        /// </summary>
        public static void CreateDirectoryFromFilePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return;
            var folder = path.EndsWith("/") || path.EndsWith("\\") ? path : Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// Folder of the running assemblies, ending with a separator.
        /// </summary>
        public static string GetBinFullPath()
        {
            var path = AppDomain.CurrentDomain.RelativeSearchPath;
            if (string.IsNullOrEmpty(path))
                path = AppDomain.CurrentDomain.BaseDirectory;
            return path.EndsWith(Path.DirectorySeparatorChar.ToString()) ? path : path + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Text of a file, null when the file does not exist.
        /// </summary>
        public static string GetTextFromFile(string path)
        {
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public static XmlDocument GetXml(string path)
        {
            var doc = new XmlDocument();
            doc.Load(path);
            return doc;
        }

        public static bool IsImageExtension(string extension)
        {
            return ImageExtensions.Contains(NormalizeExtension(extension));
        }

        public static bool IsVideoExtension(string extension)
        {
            return VideoExtensions.Contains(NormalizeExtension(extension));
        }

        static string NormalizeExtension(string extension)
        {
            return (extension ?? string.Empty).Trim().TrimStart('.').ToLowerInvariant();
        }

        #endregion

        #region Images

        /// <summary>
        /// Writes a copy of the image that fits in maxWidth x maxHeight, keeping its ratio (never enlarged).
        /// </summary>
        public static void ResizeImage(string sourcePath, string destinationPath, int maxWidth, int maxHeight)
        {
            using (var source = LoadImage(sourcePath))
            {
                double ratio = Math.Min(1.0, Math.Min((double)maxWidth / source.Width, (double)maxHeight / source.Height));
                int width = Math.Max(1, (int)Math.Round(source.Width * ratio));
                int height = Math.Max(1, (int)Math.Round(source.Height * ratio));
                SaveDrawn(source, new Rectangle(0, 0, source.Width, source.Height), width, height, destinationPath);
            }
        }

        /// <summary>
        /// Writes the image scaled to cover width x height exactly, cropped around its centre.
        /// </summary>
        public static void PrepareImage(string sourcePath, string destinationPath, int width, int height)
        {
            using (var source = LoadImage(sourcePath))
            {
                double scale = Math.Max((double)width / source.Width, (double)height / source.Height);
                int cropWidth = Math.Min(source.Width, (int)Math.Round(width / scale));
                int cropHeight = Math.Min(source.Height, (int)Math.Round(height / scale));
                var crop = new Rectangle((source.Width - cropWidth) / 2, (source.Height - cropHeight) / 2, cropWidth, cropHeight);
                SaveDrawn(source, crop, width, height, destinationPath);
            }
        }

        /// <summary>
        /// Image data of a data URL ("data:image/png;base64,...."): the part after the comma.
        /// </summary>
        public static string CropFromBase64String(string data)
        {
            if (string.IsNullOrEmpty(data))
                return data;
            int comma = data.IndexOf(',');
            return data.StartsWith("data:", StringComparison.OrdinalIgnoreCase) && comma >= 0 ? data.Substring(comma + 1) : data;
        }

        static Image LoadImage(string path)
        {
            using (var stream = new MemoryStream(File.ReadAllBytes(path)))
            {
                return new Bitmap(Image.FromStream(stream));
            }
        }

        static void SaveDrawn(Image source, Rectangle sourceRect, int width, int height, string destinationPath)
        {
            CreateDirectoryFromFilePath(destinationPath);
            using (var target = new Bitmap(width, height))
            {
                using (var g = Graphics.FromImage(target))
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    g.DrawImage(source, new Rectangle(0, 0, width, height), sourceRect, GraphicsUnit.Pixel);
                }
                target.Save(kernel.PdfFiles.Local(destinationPath), FormatOf(destinationPath));
            }
        }

        static ImageFormat FormatOf(string path)
        {
            switch (NormalizeExtension(Path.GetExtension(path)))
            {
                case "png": return ImageFormat.Png;
                case "gif": return ImageFormat.Gif;
                case "bmp": return ImageFormat.Bmp;
                default: return ImageFormat.Jpeg;
            }
        }

        #endregion

        #region Dates

        /// <summary>
        /// A date written in the given culture, as yyyyMMdd; empty when it cannot be read.
        /// </summary>
        public static string GetStringDateFromSpecificCulture(this string date, string culture)
        {
            return DateTime.TryParse(date, CultureOrFrench(culture), DateTimeStyles.None, out var result) ? result.ToString("yyyyMMdd", CultureInfo.InvariantCulture) : string.Empty;
        }

        /// <summary>
        /// A date and time written in the given culture, as yyyyMMdd HH:mm:ss; empty when it cannot be read.
        /// </summary>
        public static string GetStringDateTimeFromSpecificCulture(this string dateTime, string culture)
        {
            return DateTime.TryParse(dateTime, CultureOrFrench(culture), DateTimeStyles.None, out var result) ? result.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture) : string.Empty;
        }

        static CultureInfo CultureOrFrench(string culture)
        {
            try
            {
                return CultureInfo.GetCultureInfo(string.IsNullOrWhiteSpace(culture) ? "fr-FR" : culture);
            }
            catch (CultureNotFoundException)
            {
                return CultureInfo.GetCultureInfo("fr-FR");
            }
        }

        /// <summary>
        /// Every day from the first date to the last, both included.
        /// </summary>
        public static IEnumerable<DateTime> EachDay(DateTime from, DateTime thru)
        {
            for (var day = from.Date; day <= thru.Date; day = day.AddDays(1))
                yield return day;
        }

        /// <summary>
        /// Whole seconds since 1970-01-01 UTC, as text.
        /// </summary>
        public static string GenerateTimeStamp()
        {
            return ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Local date and time of a timestamp made by GenerateTimeStamp.
        /// </summary>
        public static DateTime GenerateDateFromTimeStamp(double timeStamp)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(timeStamp).ToLocalTime();
        }

        #endregion
    }
}
