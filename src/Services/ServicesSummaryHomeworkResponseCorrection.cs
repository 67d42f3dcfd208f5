/*
 * Reads, creates and updates corrections of homework responses, listed per response or per
 * corrector in ascending id order. Create inserts the correction and returns it as stored through
 * Get.
 */
using System.Collections.Generic;
using kernel;

namespace Services
{
    /// <summary>
    /// Corrections of homework responses.
    /// </summary>
    public static class ServicesSummaryHomeworkResponseCorrection
    {
        const string Select =
            "select id, response_id, corrector_id, correction_text, score, status, correction_date_time from SummaryHomeworkResponseCorrection";

        public static SummaryHomeworkResponseCorrection Get(int id) => Db.First<SummaryHomeworkResponseCorrection>(Select + " where id = @id", new { id });

        /// <summary>
        /// A response can have several corrections; all of them are returned, lowest id first.
        /// </summary>
        public static List<SummaryHomeworkResponseCorrection> GetByResponseId(int responseId) =>
            Db.Query<SummaryHomeworkResponseCorrection>(Select + " where response_id = @responseId order by id", new { responseId });

        public static List<SummaryHomeworkResponseCorrection> GetByCorrectorId(int correctorId) =>
            Db.Query<SummaryHomeworkResponseCorrection>(Select + " where corrector_id = @correctorId order by id", new { correctorId });

        public static SummaryHomeworkResponseCorrection Create(SummaryHomeworkResponseCorrection correction)
        {
            var id = Db.Scalar<int>("insert into SummaryHomeworkResponseCorrection (response_id, corrector_id, correction_text, score, status, correction_date_time) " +
                "values (@ResponseId, @CorrectorId, @CorrectionText, @Score, @Status, @CorrectionDateTime) returning id", correction);
            return Get(id);
        }

        /// <summary>
        /// Response and corrector are set only at creation; this updates text, score, status and
        /// date. The result is true when the id matched a row.
        /// </summary>
        public static bool Update(SummaryHomeworkResponseCorrection correction) =>
            Db.Execute("update SummaryHomeworkResponseCorrection set correction_text = @CorrectionText, score = @Score, status = @Status, " +
                "correction_date_time = @CorrectionDateTime where id = @Id", correction) > 0;
    }
}
