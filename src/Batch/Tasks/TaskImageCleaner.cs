/*
 * Moves thumbnail files that no database image name accounts for out of each portal's thumbnail
 * folder and into one timestamped backup folder. It then zips that folder and deletes it once the
 * archive's entry count matches the number of moved files. Known names come from a stored
 * procedure and are widened with prefix variants, then compared with file names regardless of
 * case. The backup root and the per-portal subfolders are created only on the first orphan, so a
 * run with no orphans creates nothing. A missing thumbnail root, or no portals, ends the run
 * early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data;
using kernel;
using Business;
using Services;
using kernel.Enums;

namespace Business.Batch.Tasks
{
    public static class TaskImageCleaner
    {

        public static BatchLog Execute(BatchLog log)
        {
            log.AddSubRepositoryLog("images cleaner");

            // Tables[0] is read directly, so the procedure must return at least one result set.
            var databaseimages = BusinessCommon.ExecuteDataSet("exec GetAllPlatformImages").Tables[0].AsEnumerable().Select(x => x.Field<string>("Image")).ToList();

            var ideamodality = BusinessCommon.ExecuteDataSet("select RawData from IdeaModality where RawData <> ''").Tables[0];
            if (ideamodality != null) {
                var rawdataimages = ideamodality.AsEnumerable().Select(x => x.Field<string>(0)).ToList();

            }
            
            // Duplicates are removed before the prefix expansion, which would otherwise multiply
            // every repeated name.
            databaseimages = databaseimages.Distinct().ToList();

            log.Append(string.Format("{0} different database images found", databaseimages.Count), LogLevel.Information);

            if (!Directory.Exists(CfgVar.THUMBNAIL_STORAGE_PATH))
            {
                log.Append("Thumbnails path doesn't exist", LogLevel.Critical);

                return log;
            }

            // Portals are the projects whose Domain is not null.
            var portalIds = Services.Common.ExecuteDataSet("select project_id from Project where Domain is not null").Tables[0].AsEnumerable().Select(x => x.Field<int>("project_id"));

            if (!portalIds.Any())
            {
                log.Append("no projects found", LogLevel.Critical);

                return log;
            }


            // Each call appends prefixed copies of the whole current list, including copies added
            // by earlier calls, so the list doubles seven times. N names become 128·N entries, for
            // example "T1_PR_x" alongside "PR_x" and "T1_x".
            AddPrefixImages(databaseimages, "PR_");
            AddPrefixImages(databaseimages, "T1_");
            AddPrefixImages(databaseimages, "T2_");
            AddPrefixImages(databaseimages, "PR");
            AddPrefixImages(databaseimages, "SMALL");
            AddPrefixImages(databaseimages, "BIG");
            AddPrefixImages(databaseimages, "MODULE_SECTION_");

            var backupfolder = string.Empty;
            var foldername = string.Empty;
            foreach (var portalId in portalIds)
            {

                // The folder name is the thumbnail root concatenated directly with tipi_ and the
                // id, so the root is expected to end with a separator.
                var thumbnailsPath = string.Format("{0}tipi_{1}", CfgVar.THUMBNAIL_STORAGE_PATH, portalId);
                if (!Directory.Exists(thumbnailsPath))
                {
                    log.Append(string.Format("tipi_{0} thumbnails path doesn't exist", portalId), LogLevel.Information);
                    continue;
                }
                var files = Directory.GetFiles(thumbnailsPath, "*");

                log.Append(string.Format("{0} thumbnails found in tipi_{1}", files.Count(), portalId), LogLevel.Information);

                // Reset for each portal, so a portal's backup subfolder is created only when that
                // portal has an orphan.
                string backupportalfolder = string.Empty;
                
                foreach (var filepath in files.Where(x => !string.IsNullOrWhiteSpace(x)))
                {
                    try
                    {
                        var fileInfo = new FileInfo(filepath);
                        if (!ThumnbnailExist(databaseimages, fileInfo.Name))
                        {
                            // The timestamp is taken at the first orphan across all portals.
                            // foldername is reused later as the zip file name.
                            if (string.IsNullOrWhiteSpace(backupfolder)) {
                                foldername = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss") + "_thumbnails";
                                backupfolder = CfgVar.BACKUP_STORAGE_PATH + foldername + "\\";

                                Directory.CreateDirectory(backupfolder);
                            }
                            if(string.IsNullOrWhiteSpace(backupportalfolder)) {
                                backupportalfolder = string.Format("{0}tipi_{1}\\", backupfolder, portalId);
                                Directory.CreateDirectory(backupportalfolder);
                            }

                            // File.Move throws if the target already exists. The catch below logs
                            // it and leaves the file in place.
                            File.Move(filepath, Path.Combine(backupportalfolder ,fileInfo.Name));
                        }
                        else {
                            log.Append(filepath + " found", LogLevel.Debug);
                        }
                    }catch(Exception e) {
                        log.Catch(e);
                    }

                }
            }
            try {
                if (!string.IsNullOrWhiteSpace(backupfolder))
                {

                    // The backup folder is new for this run, so this counts exactly the files
                    // moved in it.
                    var thumbs = Directory.GetFiles(backupfolder, "*", SearchOption.AllDirectories).Count();

                    log.Append(string.Format("{0} thumbnails moves", thumbs), LogLevel.Information);

                    var archivepath = CfgVar.BACKUP_STORAGE_PATH + foldername + ".zip";

                    log.Append("archive path " + archivepath, LogLevel.Information);

                    // includeBaseDirectory is false, so entries are stored as tipi_<id>/file paths
                    // relative to the backup folder.
                    System.IO.Compression.ZipFile.CreateFromDirectory(backupfolder, archivepath
                        , System.IO.Compression.CompressionLevel.Optimal, false);

                    using (System.IO.Compression.ZipArchive zipToOpen = System.IO.Compression.ZipFile.OpenRead(archivepath))
                    {
                        // Each portal subfolder holds at least one file, so no directory entries
                        // are added and the entry count should equal the file count. On a mismatch
                        // the folder is kept alongside the zip.
                        if (zipToOpen.Entries.Count == thumbs)
                        {
                            log.Append("archive validated", LogLevel.Information);

                            System.IO.Directory.Delete(backupfolder, true );

                            log.Append("backup directory delete " + backupfolder, LogLevel.Information);
                        }
                        else {
                            log.Append("archive not validated, do not delete directory", LogLevel.Error);
                        }
                    }
                    

                }
            }
            catch(Exception e) {
                log.Catch(e);
            }


            return log;
        }

        private static bool ThumnbnailExist(List<string> databaseimages, string image)
        {
            // Linear scan that lowercases both sides on every comparison. It runs once per file
            // against the expanded list.
            return databaseimages.Any(x => x?.ToString().ToLower() == image.ToLower());
        }
        private static void AddPrefixImages(List<string> databaseimages, string prefix)
        {
            databaseimages.AddRange(databaseimages.Select(x => prefix + x).ToList());
        }

    }

}
