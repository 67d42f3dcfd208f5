/*
 * Batch step that opens a sub-log section, runs a stored procedure whose result is ignored, and
 * returns the same log.
 */
namespace Business.Batch.Tasks
{
    public static class TaskDisableAccountCreatedFromSSO
    {

        public static BatchLog Execute(BatchLog log)
        {
            log.AddSubRepositoryLog("TaskDisableAccountCreatedFromSSO");
            BusinessCommon.ExecuteNonQuery("exec DisableAccountcreatedFromSSO");
            
            return log;
        }

    }

}
