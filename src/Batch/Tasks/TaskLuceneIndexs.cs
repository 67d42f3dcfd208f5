/*
 * Rebuilds the Lucene search index of every project. Before each attempt it clears the project's
 * index folder, then calls the rebuild. Each project gets up to 100 attempts: an exception is
 * logged and the attempt repeats, and a successful rebuild stops the loop. Elapsed time is logged
 * for each project and for the whole run.
 */
using System;
using System.Linq;
using kernel;
using kernel.Enums;

namespace Business.Batch.Tasks
{
    public static class TaskLuceneIndexs
    {
        public static BatchLog Execute(BatchLog log)
        {
            try
            {
                var stopWatchGlobal = new System.Diagnostics.Stopwatch();
                stopWatchGlobal.Start();

                var projets = Services.ServicesProject.GetAll();

                foreach (var project in projets) {

                    var stopWatch = new System.Diagnostics.Stopwatch();
                    stopWatch.Start();

                    var done = false;
                    // done becomes true only after the rebuild returns. A project that fails every
                    // time is tried 100 times and is still logged below as rebuilt.
                    for (int i = 0; !done && i < 100; i++)
                    {
                        try
                        {

                            log.Append("start index rebuild for project id : " + project.ProjectId, LogLevel.Debug);

                            // Clearing first means every retry starts from an empty index folder.
                            RemoveProjectIndexFolder(project);

                            BusinessProject.RebuildLuceneIndex(project);

                            done = true;
                        }
                        catch (Exception e)
                        {
                            log.Catch(e,"index rebuild for project id : " + project.ProjectId);
                        }
                    }

                    stopWatch.Stop();

                    log.Append("index rebuilded for project id : " + project.ProjectId + " " + stopWatch.Elapsed, LogLevel.Debug);
                }

                stopWatchGlobal.Stop();

                log.Append(String.Format("{0} project indexs rebuilded ",projets.Count()) + stopWatchGlobal.Elapsed, LogLevel.Information);
            }
            catch (Exception e)
            {
                log.Catch(e);
            }

            return log;
        }

        /// <summary>
        /// Deletes only the top-level files, then the folder. Directory.Delete without recursion
        /// throws if subfolders remain. Every exception, including a missing folder, is swallowed
        /// so the rebuild still proceeds.
        /// </summary>
        private static void RemoveProjectIndexFolder(Entities.EntityProject project)
        {
            try
            {
                var indexPath = CfgVar.LUCENE_INDEX_PATH + "tipi_" + project.ProjectId + "";

                var folder = new System.IO.DirectoryInfo(indexPath);

                foreach(var file in folder.GetFiles()) {
                    file.Delete();
                }

                System.IO.Directory.Delete(indexPath);
            }
            catch (System.Exception) { }
        }
    }

}
