/*
 * Runs each .sql file in the sql subfolder of the filer path against the database. Each script
 * first runs as a scalar query. If that returns a positive integer, it is logged as a select
 * result. Otherwise the same text runs a second time as a non-query. Failures are logged per file
 * and the loop continues.
 */
using System;
using System.Linq;
using System.IO;
using kernel;
using kernel.Enums;

namespace Business.Batch.Tasks
{
    public static class TaskExecuteSqlFolder
    {
        public static BatchLog Execute(BatchLog log)
        {
            if (!Directory.Exists(CfgVar.FILER_PATH + "\\sql"))
            {
                log.Append("Sql filer directory doesn't exist", LogLevel.Information);
                return log;
            }

            foreach (var sqlfilepath in Batch.GetDirectoryFiles(CfgVar.FILER_PATH + "\\sql", "*.sql"))
            {
                try
                {
                    var sqlcontent = File.ReadAllText(sqlfilepath);
                    var fileinfo = new FileInfo(sqlfilepath);
                    // A null scalar or a non-numeric result makes TryParse fail. For example, a
                    // script that returns no rows, or a count of 0, goes to the else branch.
                    if (Int32.TryParse(Services.Common.ExecuteScalar(sqlcontent)?.ToString(), out int affected) && affected > 0)
                    {
                        log.Append(String.Format("Success : file \"{0}\" select result \"{1}\"", fileinfo?.Name, affected), LogLevel.Information);
                    }
                    else
                    {
                        Services.Common.ExecuteNonQuery(sqlcontent);
                        log.Append("Success : file \"" + fileinfo?.Name + "\"", LogLevel.Information);
                    }

                }
                catch (Exception e)
                {
                    log.Catch(e, "On reading file(s)");
                }
            }


            return log;
        }

    }

}
