/*
 * Builds a detached XML list of language elements, one per non-blank entry of the comma-separated
 * available-language setting, each holding the trimmed culture code.
 */
using System.Xml;

namespace kernel
{
    public static class CfgUtils
    {
        /// <summary>
        /// The available languages as &lt;language culture="..."/&gt; nodes, one per culture of
        /// CfgVar.USE_LNG_FILTERING_AVAILABLE_LNG.
        /// </summary>
        public static XmlNodeList GetLanguages()
        {
            var doc = new XmlDocument();
            var root = doc.AppendChild(doc.CreateElement("languages"));
            foreach (var culture in CfgVar.USE_LNG_FILTERING_AVAILABLE_LNG.Split(','))
            {
                // Blank entries, as in "fr-FR,,en-US" or after a trailing comma, add no node.
                if (string.IsNullOrWhiteSpace(culture))
                    continue;
                var node = doc.CreateElement("language");
                node.SetAttribute("culture", culture.Trim());
                root.AppendChild(node);
            }
            return root.ChildNodes;
        }
    }
}
