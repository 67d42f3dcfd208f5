/*
 * A sitemap is written for the project served on a domain. GenerateSiteMap finds the project,
 * queries its published ideas that have no destination list, and streams one url entry per idea
 * after the home page into an XML file named after the domain. WriteUrl writes each entry, with a
 * date only when one is given.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Services;

namespace kernel
{
    /// <summary>
    /// Writes the sitemap (sitemaps.org format) of the project served on a domain: its home page and the
    /// published resources open to visitors (no destination list), into FILER_PATH\sitemap\.
    /// </summary>
    public class SiteMapGenerator
    {
        readonly string domainName;

        public SiteMapGenerator(string domainName)
        {
            this.domainName = domainName;
        }

        public void GenerateSiteMap()
        {
            var project = new Project();
            project.GetByDomain(domainName);
            // GetByDomain leaves ProjectId at 0 when no project matches the domain.
            if (project.ProjectId <= 0)
            {
                throw new InvalidOperationException("No project is served on " + domainName);
            }
            var root = (domainName.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? domainName : "https://" + domainName).TrimEnd('/');
            // `not exists` keeps only ideas with no IdeaList row, and ordering by id gives the
            // same file for the same data.
            var resources = Db.Query<SiteMapEntry>("select i.idea_id, i.cdate as creation_date from Idea i where i.project_id = @ProjectId and i.published <> 0 "
                + "and not exists (select 1 from IdeaList d where d.idea_id = i.idea_id) order by i.idea_id", new { project.ProjectId });

            var folder = CfgVar.FILER_PATH + "sitemap\\";
            Directory.CreateDirectory(folder);
            // UTF8Encoding(false) writes no byte order mark.
            var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
            // Colons and slashes become underscores, so a domain written with a scheme or port
            // still yields a single file name.
            using (var writer = XmlWriter.Create(folder + "sitemap_" + domainName.Replace(":", "_").Replace("/", "_") + ".xml", settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("urlset", "http://www.sitemaps.org/schemas/sitemap/0.9");
                // The home page has no lastmod because no date is passed for it.
                WriteUrl(writer, root + "/", null);
                foreach (var resource in resources)
                {
                    WriteUrl(writer, root + "/presentation/resource/index?id=" + resource.IdeaId, resource.CreationDate);
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }

        static void WriteUrl(XmlWriter writer, string location, DateTime? lastModification)
        {
            writer.WriteStartElement("url");
            writer.WriteElementString("loc", location);
            if (lastModification.HasValue)
            {
                // Only the date part is written, as year-month-day.
                writer.WriteElementString("lastmod", lastModification.Value.ToString("yyyy-MM-dd"));
            }
            writer.WriteEndElement();
        }

        class SiteMapEntry
        {
            public int IdeaId { get; set; }
            public DateTime CreationDate { get; set; }
        }
    }
}
