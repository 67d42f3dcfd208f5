/*
 * Runs the warm-up, planning-email preparation and prepared/evaluation email sending tasks in that
 * order on one shared log, appending each task's elapsed time after it finishes.
 */
using System;
using System.Linq;
using Entities;
using Business;
using kernel;
using kernel.Enums;

namespace Business.Batch.Tasks
{
    public static class Task5min
    {
        public static BatchLog Execute(BatchLog log)
        {
            log.AddSubRepositoryLog("Task5min");

            TimeSpan time = BusinessCommon.GetElapsedTime(() => TaskWarmUp.Execute(log));
            // TimeSpan.ToString gives hours, minutes, seconds and fractions, for example
            // 00:00:03.1234567.
            log.Append("TaskWarmUp " + time.ToString());

            time = BusinessCommon.GetElapsedTime(() => TaskPreparePlannificationEmail.Execute(log, false));
            log.Append("TaskPreparePlannificationEmail " + time.ToString());

            time = BusinessCommon.GetElapsedTime(() => TaskSendPreparedAndEvaluationEmail.Execute(log));
            log.Append("TaskSendPreparedAndEvaluationEmail " + time.ToString());

            return log;
        }
    }
}
