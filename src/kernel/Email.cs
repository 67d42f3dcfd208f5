using System;
using System.IO;
using System.Xml;

namespace kernel
{
    /// <summary>
    /// An e-mail whose subject and body come from an XML template file.
    /// </summary>
    public class Email
    {
        public string FromAddress { get; set; }
        public string FromName { get; set; }
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }

        /// <summary>Values for the %1, %2... placeholders, separated by ";".</summary>
        public string Parameters { get; set; }

        /// <summary>
        /// Reads the subject and body elements of the template (any letter case); an element inside (or carrying) a lang or
        /// culture attribute equal to the language is preferred, otherwise the first one is used. A relative path is taken
        /// from the program's base folder (the application folder of a web site).
        /// </summary>
        public void LoadFromXml(string path, string lng)
        {
            var document = new XmlDocument();
            document.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.Replace('\\', Path.DirectorySeparatorChar)));
            Subject = Pick(document, "subject", lng);
            Body = Pick(document, "body", lng);
        }

        static string Pick(XmlDocument document, string name, string lng)
        {
            XmlNode first = null;
            foreach (XmlNode node in document.SelectNodes("//*"))
            {
                if (!string.Equals(node.LocalName, name, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                first = first ?? node;
                for (var n = node; n != null && n.Attributes != null; n = n.ParentNode)
                {
                    var language = n.Attributes["lang"]?.Value ?? n.Attributes["culture"]?.Value;
                    if (language != null)
                    {
                        if (string.Equals(language, lng, StringComparison.OrdinalIgnoreCase))
                        {
                            return node.InnerText.Trim();
                        }
                        break;
                    }
                }
            }
            return first?.InnerText.Trim();
        }
    }
}
