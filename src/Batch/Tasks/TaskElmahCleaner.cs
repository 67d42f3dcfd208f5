/*
 * Deletes ELMAH error rows whose TimeUtc is more than 15 days before the database server's
 * GETDATE. Any failure is caught into the log rather than propagated.
 */
using System;
using System.Linq;
using kernel;
using kernel.Enums;
using Services;

namespace Business.Batch.Tasks
{
    public static class TaskElmahCleaner
    {
        public static BatchLog Execute(BatchLog log)
        {
            try
            {
                Common.ExecuteNonQuery("delete ELMAH_Error where TimeUtc < DATEADD(day,-15,GETDATE())");
                log.Append("elmah log more than 15 days deleted", LogLevel.Information);
            }
            catch (Exception e)
            {
                log.Catch(e);
            }

            return log;
        }

    }

}
