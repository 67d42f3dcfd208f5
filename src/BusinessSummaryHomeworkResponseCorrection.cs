/*
 * Business-layer pass-through for homework response corrections. Lookups by id, response or
 * corrector go straight to ServicesSummaryHomeworkResponseCorrection. Create and Update turn the
 * service outcome into a boolean, and both rethrow any exception unchanged rather than handling
 * it.
 */
using System;
using System.Collections.Generic;
using Entities;
using kernel;
using Services;
using Models.Areas.Presentation;
using System.IO;

namespace Business

{
    public class BusinessSummaryHomeworkResponseCorrection
    {
        /// <summary>
        /// Get a registered homeworkResponseCorrection
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public static SummaryHomeworkResponseCorrection Get(int Id) => ServicesSummaryHomeworkResponseCorrection.Get(Id);

        /// <summary>
        /// Returns the corrections recorded for one response, as the service supplies them.
        /// </summary>
        public static List<SummaryHomeworkResponseCorrection> GetByResponseId(int ResponseId) => ServicesSummaryHomeworkResponseCorrection.GetByResponseId(ResponseId);

        /// <summary>
        /// Returns the corrections recorded by one corrector, as the service supplies them.
        /// </summary>
        public static List<SummaryHomeworkResponseCorrection> GetByCorrectorId(int CorrectorId) => ServicesSummaryHomeworkResponseCorrection.GetByCorrectorId(CorrectorId);

        /// <summary>
        /// Create a new homeworkResponseCorrection
        /// </summary>
        /// <param name="SummaryHomeworkResponseCorrection"></param>
        /// <returns></returns>
        public static bool Create(SummaryHomeworkResponseCorrection SummaryHomeworkResponseCorrection)
        {
            // Success is judged only by whether the service returns a non-null entity.
            var result = false;

            try
            {
                var dbhomeworkResponseCorrection = ServicesSummaryHomeworkResponseCorrection.Create(SummaryHomeworkResponseCorrection);

                if (dbhomeworkResponseCorrection is not null)
                {
                    result = true;
                }
            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Update a registered homeworkResponseCorrection
        /// </summary>
        /// <param name="SummaryHomeworkResponseCorrection"></param>
        /// <returns></returns>
        public static bool Update(SummaryHomeworkResponseCorrection SummaryHomeworkResponseCorrection)
        {
            // Returns the service's own success flag; a false result falls through to the initial
            // false.
            var result = false;

            try
            {
                if (ServicesSummaryHomeworkResponseCorrection.Update(SummaryHomeworkResponseCorrection))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }

    }
}
