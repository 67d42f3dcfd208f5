/*
 * Deletes stale files from two trees. In the temp document storage, files not accessed for 1 day
 * are removed. In the log folder under the filer path, the limit is 10 days. Each tree has its own
 * try, so an error listing one tree does not skip the other. CleanFiles catches errors per file.
 */
using kernel.Enums;
using kernel;
using System;
using System.IO;
using System.Linq;
using mltctrl;

namespace Business.Batch.Tasks
{
    public static class TaskFilerCleaner
    {

        public static BatchLog Execute(BatchLog log)
        {
            log.AddSubRepositoryLog("filer cleaner");

            try
            {
                mltctrl.Utils.CreateDirectoryFromFilePath(CfgVar.DOC_STORAGE_TEMPDIR);

                var files = Directory.GetFiles(CfgVar.DOC_STORAGE_TEMPDIR, "*",SearchOption.AllDirectories);

                CleanFiles(log, files,1);
            }
            catch (Exception e)
            {
                log.Catch(e);
            }

            try
            {
                // The path is built by plain concatenation, so FILER_PATH is expected to end with
                // a separator.
                var files = Directory.GetFiles(CfgVar.FILER_PATH + @"log\","*", SearchOption.AllDirectories);

                CleanFiles(log, files, 10);

            }
            catch (Exception e)
            {
                log.Catch(e);
            }

            return log;
        }

        /// <summary>
        /// Deletes files whose LastAccessTime is earlier than now minus daysDuration. With
        /// daysDuration 10, a file last accessed 11 days ago is deleted and one accessed 9 days ago
        /// is kept. The summary names only the directory of the last file visited. It names an
        /// empty string when files is empty.
        /// </summary>
        private static void CleanFiles (BatchLog log, string[] files, int daysDuration) { 
            var count = 0;
            var folder = string.Empty;
            foreach (var file in files)
            {
                FileInfo info = null;
                try
                {
                    info = new FileInfo(file);
                    folder = info.DirectoryName;
                    if (info.LastAccessTime < DateTime.Now.AddDays(-daysDuration))
                    {
                        info.Delete();
                        count++;
                    }
                }
                catch (Exception e)
                {
                    log.Catch(e, "cannot delete file");
                }
            }
            log.Append(string.Format("{0} files deleted in {1}", count, folder), LogLevel.Information);
        }

    }

}
