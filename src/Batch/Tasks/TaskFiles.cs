/*
 * Extracts each archive that matches pattern in repository into the dataflow storage path, then
 * moves it to a backup location through BusinessFiles. With useSubfolderFromFilename, each archive
 * gets its own folder, named after the file without its extension. Otherwise archives extract
 * straight into the storage root, and that root is deleted first. Errors are logged per file and
 * the loop continues.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using kernel;
using kernel.Enums;
using Services;

namespace Business.Batch.Tasks
{
    public static class TaskFiles
    {

        public static BatchLog MoveAndExtract(BatchLog log, string repository, string pattern, bool useSubfolderFromFilename = true)
        {
            log.AddSubRepositoryLog("extracted files");

            var filepaths = BusinessFiles.GetDirectoryFiles(repository, pattern);

            mltctrl.Utils.CreateDirectoryFromFilePath(CfgVar.DATAFLOW_STORAGE_PATH);

            foreach (var path in filepaths)
            {
                try
                {
                    var info = new FileInfo(path);

                    // Replace removes every occurrence of the extension text, so "data.zip"
                    // becomes "data" and the target is the storage path followed by "data".
                    string destinationDirectory = CfgVar.DATAFLOW_STORAGE_PATH + (useSubfolderFromFilename ? info.Name.Replace(info.Extension, "") : "");

                    if (!useSubfolderFromFilename) {
                        // Recursively clears the whole storage root before each extraction, so
                        // only the latest archive's content remains. If the root is missing,
                        // Directory.Delete throws, and that file is logged and skipped.
                        Directory.Delete(destinationDirectory, true);
                    }

                    ZipFile.ExtractToDirectory(info.FullName, destinationDirectory);

                    log.Append(info.FullName + " extracted to " + destinationDirectory, LogLevel.Information);

                    // The archive is moved only after a successful extraction, so a failed file
                    // stays in repository.
                    var otherpath = BusinessFiles.MoveToBackupDirectory(repository, info.FullName);

                    log.Append("backup created " + otherpath, LogLevel.Information);
                }
                catch (Exception e)
                {
                    log.Catch(e);
                }
            }



            return log;
        }

    }

}
