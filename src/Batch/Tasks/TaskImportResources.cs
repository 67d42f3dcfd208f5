/*
 * Imports resource rows from each "Resources.csv" file in the repository. Each row is saved as a
 * resource in the hub project, with extended properties and an optional downloaded illustration.
 * The resource is then sent to the portal project and attached to destination lists there. Execute
 * resolves the hub and portal projects and a member of each, then passes every row to
 * ProcessResults, which validates it and calls SaveResource. Properties named "ExtendedProperty_…"
 * on a row's runtime type become extended property values. Their definitions are created in both
 * projects, tracked by a static set of keys that is reset for each file.
 */
using Entities;
using Models.Areas.BackOffice.EditorFor;
using Models.Areas.Shared;
using kernel.Enums;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Reflection;
using Services;
using kernel;
using System.Net;
using System.IO;
using System.Drawing;

namespace Business.Batch.Tasks
{
    public static class TaskImportResources<T>
    {
        /// <summary>
        /// Row shape; the theme, destination and keyword columns hold several values separated by
        /// '|'.
        /// </summary>
        public class BatchResourceMapper
        {
            #region Attributs
            public string ExternalId { get; set; }
            public string ModalityExternalId { get; set; }
            public string Culture { get; set; }
            public string Label { get; set; }

            public string Description { get; set; }  

            public string ShortDescription { get; set; }

            public string IllustrationUrl { get; set; }

            public string ThemesExternalIds { get; set; }
            /// <summary>
            /// Splits on '|' without trimming, so "A| B" gives "A" and " B"; callers trim each
            /// value. A blank column gives an empty list.
            /// </summary>
            public List<string> _ThemesExternalIds {
                get
                {
                    return string.IsNullOrWhiteSpace(ThemesExternalIds)
                        ? new List<string>()
                        : ThemesExternalIds.Split('|').ToList();
                }
            }

            public string DestinationsExternalIds { get; set; }
            public List<string> _DestinationsExternalIds {
                get
                {
                    return string.IsNullOrWhiteSpace(DestinationsExternalIds)
                        ? new List<string>()
                        : DestinationsExternalIds.Split('|').ToList();
                }
            }

            public string Keywords { get; set; }
            public List<string> _Keywords {
                get
                {
                    return string.IsNullOrWhiteSpace(Keywords)
                        ? new List<string>()
                        : Keywords.Split('|').ToList();
                }
            }

            public string Duration { get; set; }
            public string ExternalLink { get; set; }

            #endregion
        }

        /// <summary>
        /// Keys whose definitions were already checked during the current file, so
        /// BuildExtendedPropertyDefinition runs once per key per file rather than once per row.
        /// </summary>
        private static ConcurrentBag<string> dynamicalExtendedPropertiesGenrated { get; set; }
        /// <summary>
        /// Rows are read as TResult and cast with "as" to BatchResourceMapper. A subclass can add
        /// ExtendedProperty_ columns, which SaveResource finds by reflection.
        /// </summary>
        public static BatchLog Execute<TResult>(BatchLog log, string repository)
        {
            log.AddSubRepositoryLog("resources");

            // Takes the first project of each kind that has a non-blank domain; both projects are
            // required.
            var hubProject = Services.ServicesProject.GetAll().Where(x => !string.IsNullOrWhiteSpace(x.Domain) && x.Kind == ProjectKind.HUB).FirstOrDefault();
            var portalProject = Services.ServicesProject.GetAll().Where(x => !string.IsNullOrWhiteSpace(x.Domain) && x.Kind == ProjectKind.PORTAL).FirstOrDefault();
            if(hubProject == null || portalProject == null)
            {
                log.Append("hub or portal project not found", LogLevel.ERROR);
                return log;
            }

            // The hub member is used to save resources and the portal member's project receives
            // them. Both must be present before any file is read.
            var hubProjectMember = BusinessProjectMember.Get(hubProject.ProjectId, 1);
            var portalProjectMember = BusinessProjectMember.Get(portalProject.ProjectId, 1);
            if (hubProjectMember == null || portalProjectMember == null)
            {
                log.Append("hub or portal root project member not found", LogLevel.ERROR);
                return log;
            }

            var files = Batch.GetDirectoryFiles(repository, "Resources.csv");
            foreach (var f in files)
            {
                try
                {
                    // Reset for each file, so definitions are checked again for every file
                    // processed.
                    dynamicalExtendedPropertiesGenrated = new ConcurrentBag<string>();
                    var results = BusinessFiles.ReadCsv<TResult>(f, false, ";", false, null);

                    var line = 1;
                    foreach (var item in results)
                    {
                        line++;
                        var cloneLine = line;
                        ProcessResults(item as BatchResourceMapper, hubProjectMember, portalProjectMember,log, cloneLine);
                    }
                }
                catch (Exception e)
                {
                    log.Catch(e, "On reading file(s)");
                }
            };
            return log;
        }

        
        /// <summary>
        /// A row needs a non-blank ExternalId, ModalityExternalId and Label; otherwise only a
        /// warning is logged. Exceptions are caught here, so one bad row does not stop the file.
        /// </summary>
        private static void ProcessResults(BatchResourceMapper result, EntityPMember hubProjectMember, EntityPMember portalProjectMember, BatchLog log,int line)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(result.ExternalId) && !string.IsNullOrWhiteSpace(result.ModalityExternalId) && !string.IsNullOrWhiteSpace(result.Label))
                {
                    var entity = SaveResource(result, hubProjectMember, portalProjectMember,log,line);
                    if (entity != null)
                    {
                        log.Append("Resource " + result.ExternalId + " saved", line, LogLevel.SUCCESS);
                    }
                    else
                    {
                        log.Append("Data consistency externalId " + result.ExternalId + ", label "+result.Label + ", "+"ModalityExternalId "+result.ModalityExternalId, line, LogLevel.WARNING);
                    }
                }
                else
                {
                    log.Append("Data consistency externalId " + result.ExternalId + ", label " + result.Label + ", " + "ModalityExternalId " + result.ModalityExternalId, line, LogLevel.WARNING);
                }
            }
            catch (Exception e)
            {
                log.Catch(e, "While creating theme " + result?.ExternalId);
            }
        }
        

        /// <summary>
        /// Order: resolve the modality, start the image download, resolve themes, and save the hub
        /// resource with its extended properties and co-authors. Then attach the illustration, send
        /// to the portal, and rebuild the portal destinations. A null return means the modality was
        /// missing.
        /// </summary>
        private static EntityIdea SaveResource(BatchResourceMapper mapper, EntityPMember hubProjectMember, EntityPMember portalProjectMember, BatchLog log, int line)
        {
            // The modality is looked up in the hub project; a missing one or a TagId below 1 stops
            // the row before anything is saved.
            var systemTag = BusinessModality.GetByExtId(hubProjectMember.ProjectId,mapper.ModalityExternalId);
            if (systemTag == null || systemTag.TagId < 1)
            {
                log.Append("Data consistency modality " + mapper.ModalityExternalId + " not found", line, LogLevel.WARNING);
                return null;
            }

            Task<Image> imageTask = null;
            if (!string.IsNullOrWhiteSpace(mapper.IllustrationUrl))
            {
                // The download is started here and awaited only after the save, so it can run
                // while the resource is being written.
                imageTask = DownloadImage(mapper.IllustrationUrl, log);
            }
            else
            {
                log.Append("no image for " + mapper.ExternalId, line, LogLevel.SUCCESS);
            }

            // Unknown themes are logged and skipped; the known ones are kept as tag id strings for
            // the list box.
            var themesIds=new List<string>();
            foreach (var ext in mapper._ThemesExternalIds)
            {
                var theme = BusinessThemes.GetByExtId(hubProjectMember.ProjectId, ext?.Trim());
                if (theme == null)
                {
                    log.Append("theme not found " + ext + " for resource " + mapper.ExternalId, line, LogLevel.WARNING);
                    continue;
                }
                themesIds.Add(theme.TagId + "");
            }

            var entity = new EditorForResource()
            {
                Resource = BusinessResource.GetByExtId(hubProjectMember.ProjectId, mapper.ExternalId),
                ExternalId = new VMTextBox(mapper.ExternalId),
                Languages = new VMDropDownList(mapper.Culture),
                Title = new VMTextBox(mapper.Label),
                Content = new VMCkeditor(mapper.Description?.Replace("\n", "<br/>")),
                ShortDescription = new VMTextArea(mapper.ShortDescription),
                ExternalLink = new VMTextBox(mapper.ExternalLink),
                Themes = new VMListBox(themesIds),
                SystemTags = new VMDropDownList(systemTag.TagId + ""),
                Published = true
            };

            var idea = BusinessResource.Save(entity, null, null, ExtPropDefKind.PRSENTATION, hubProjectMember);

            if (idea != null)
            {
                // SYS_Duration is written on every save, including when the Duration column is
                // empty.
                BusinessExtPropDef.SetExtProp(ExtPropDefKind.PRSENTATION, "SYS_Duration", mapper.Duration, idea.IdeaId);
                // Reflection sees the runtime type, so a property ExtendedProperty_Level yields
                // key "Level" and its value, with newlines turned into <br/>.
                var properties = mapper.GetType().GetProperties();
                foreach (var prop in properties)
                {
                    if (prop.Name.StartsWith("ExtendedProperty_"))
                    {
                        var key = prop.Name.Replace("ExtendedProperty_", "");
                        var value = prop.GetValue(mapper, null);
                        BusinessExtPropDef.SetExtProp(ExtPropDefKind.PRSENTATION, key, value?.ToString().Replace("\n", "<br/>"), idea.IdeaId);
                        // The definition is ensured in both hub and portal projects the first time
                        // a key appears in the file.
                        if (!dynamicalExtendedPropertiesGenrated.Contains(key))
                        {
                            dynamicalExtendedPropertiesGenrated.Add(key);
                            BuildExtendedPropertyDefinition(hubProjectMember.ProjectId, key, log);
                            BuildExtendedPropertyDefinition(portalProjectMember.ProjectId, key, log);
                        }
                    }
                }
            }
            
            if (!BusinessResource.AddDefaultCoAuthors(idea))
            {
                log.Append("co author not added to " + idea.ExtId, line, LogLevel.WARNING);
            }

            if(!string.IsNullOrWhiteSpace(mapper.IllustrationUrl))
            {

                // Blocks until the download finishes. A decoded image is written to a temp .jpg
                // with a GUID name, stored as the illustration, and the idea is saved again.
                imageTask.Wait();
                var image = imageTask.Result;
                if (image != null)
                {
                    var file = CfgVar.DOC_STORAGE_TEMPDIR + Guid.NewGuid().ToString() + ".jpg";
                    image.Save(file);
                    idea.Illustration = ServicesIdea.SaveIllustration(file, idea.IdeaId, idea.ProjectId);
                    ServicesIdea.Save(idea, true);
                }
                else
                {
                    log.Append("cannot download image for " + mapper.ExternalId, line, LogLevel.WARNING);
                }
            }           


            // If the portal copy cannot be created, the hub resource is still returned, so the row
            // is logged as saved alongside this error.
            var portalResource = BusinessResource.SendToPortal(idea.IdeaId, portalProjectMember.ProjectId, hubProjectMember, true);
            if (portalResource == null)
            {
                log.Append("Resource not created on portal, externalId " + mapper.ExternalId + ", label " + mapper.Label, line, LogLevel.ERROR);
                return idea;
            }
            // Clears the portal resource's current destinations that have a non-blank ext id not
            // starting with the excluded prefix; the others are kept.
            portalResource.Destinations.Where(x => !string.IsNullOrWhiteSpace(x.ExtId) && !x.ExtId.StartsWith("JALTAREL_")).ToList().ForEach(x =>
            {
                ServicesIdea.RemoveDestination(x.ListId, portalResource.IdeaId);
            });

            var listIds = new List<int>();
            var destinations = new List<string>();
            // Null entries are skipped and each entry is trimmed before lookup.
            foreach (var ext in mapper._DestinationsExternalIds)
            {
                if (ext != null && ext.Trim().Contains('|')) 
                {
                    destinations = ext.Trim().Split('|').ToList();
                }
                else if (ext != null)
                {
                    destinations.Add(ext.Trim());
                }
            }

            foreach (var ext in destinations)
            {
                // Destinations are looked up in the portal project; unknown ones are logged and
                // skipped.
                var list = BusinessList.GetByExtId(portalProjectMember.ProjectId, ext);
                if (list == null)
                {
                    log.Append("destination not found " + ext + " for resource " + mapper.ExternalId, line, LogLevel.WARNING);
                    continue;
                }
                listIds.Add(list.ListId);
            }

            // Only when at least one list resolves is the resource taken off the waiting list and
            // added to each list; otherwise the waiting list is left alone.
            if(listIds.Any())
            {
                BusinessList.RemoveIdeaFromWaitingList(portalResource.IdeaId, portalResource.ProjectId);
                listIds.ForEach(x =>
                {
                    BusinessList.AddResource(x, portalResource.IdeaId);
                });
            }

            return idea;
        }

        /// <summary>
        /// Any failure is logged and yields null, which SaveResource reports as "cannot download
        /// image". It sets the process-wide TLS protocols before the request and decodes the image
        /// from the downloaded bytes.
        /// </summary>
        private static async Task<Image> DownloadImage(string url,BatchLog log)
        {
            try
            {
                WebClient client = new WebClient();
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                await client.DownloadDataTaskAsync(url);
                return Image.FromStream(new MemoryStream(client.DownloadData(url)));
            }
            catch (Exception e)
            {
                log.Catch(e, "cannot download image : " + url);
                return null;
            }
        }


        /// <summary>
        /// Does nothing if a definition already exists by external id or by key. Otherwise it
        /// creates a non-editable string definition for the presentation kind, with the key as its
        /// key, title and external id.
        /// </summary>
        private static void BuildExtendedPropertyDefinition(int projectId, string key, BatchLog log)
        {
            if (BusinessExtPropDef.GetByExtId(projectId, key) != null || BusinessExtPropDef.GetByKey(projectId, key) != null)
            {
                return;
            }
            var editor = new EditorForDynamicalExternalProperty()
            {
                Key = new VMTextBox(key),
                Destination = new VMListBox(new List<string>()
                            {
                                ((int)ExtPropDefKind.PRSENTATION).ToString()
                            }),
                Title = new VMTextBox(key),
                Type = new VMDropDownList("string"),
                Editable = new VMCheckbox(false),
                DisplayOutsideForm = new VMCheckbox(false),
                ExternalId = new VMTextBox(key)
            };


            BusinessExtPropDef.Save(editor, null, projectId);
            log.Append(string.Format("dynamical extended property saved {0} project id {1}", key, projectId), LogLevel.SUCCESS);
        }
    }
}
