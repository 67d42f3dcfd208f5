using Services;

namespace kernel
{
    /// <summary>
    /// A survey (row of Survey) linked to an object, with its choices (rows of SurveyChoice).
    /// </summary>
    public class Survey
    {
        public int SurveyId { get; set; }
        public int ProjectId { get; set; }

        public Survey()
        {
        }

        public Survey(int surveyId)
        {
            var row = Db.First<Survey>("select survey_id, project_id from Survey where survey_id = @surveyId", new { surveyId });
            if (row != null)
            {
                SurveyId = row.SurveyId;
                ProjectId = row.ProjectId;
            }
        }

        public int Create(int projectId)
        {
            ProjectId = projectId;
            SurveyId = Db.Scalar<int>("insert into Survey (project_id) values (@projectId) returning survey_id", new { projectId });
            return SurveyId;
        }

        /// <summary>Links the survey to an object ("idea", "message"...).</summary>
        public void LinkTo(string objectType, int objectId)
        {
            Db.Execute("update Survey set object_type = @objectType, object_id = @objectId where survey_id = @SurveyId", new { objectType, objectId, SurveyId });
        }

        /// <summary>Adds a choice unless the survey already has one of that label.</summary>
        public void AddChoice(string label)
        {
            Db.Execute("insert into SurveyChoice (survey_id, label) select @SurveyId, @label where not exists (select 1 from SurveyChoice where survey_id = @SurveyId and label = @label)",
                new { SurveyId, label });
        }
    }
}
