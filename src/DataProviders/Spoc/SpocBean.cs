using System.Data;
using Newtonsoft.Json.Linq;
using Services;

namespace DataProviders.Spoc
{
    /// <summary>
    /// A bean (step) of a spoc section (row of SpocBean) and the progress of project members on it (rows of SpocBeanStatus).
    /// </summary>
    public class SpocBean
    {
        public int BeanId { get; set; }
        public int IdeaId { get; set; }
        public int QuizId { get; set; }

        /// <summary>The id of the validation item (SPOC_VALIDATION_NEXT_BTN configuration) checked before going on.</summary>
        public string ValidationNext { get; set; }

        /// <summary>True when the bean has its own parameters (a JSON object) instead of its quiz's.</summary>
        public bool CustomParameter => !string.IsNullOrWhiteSpace(customParameters);

        string customParameters;

        public SpocBean(int beanId)
        {
            var row = Db.First<Row>("select bean_id, coalesce(idea_id, 0) as idea_id, coalesce(quiz_id, 0) as quiz_id, custom_parameter, "
                + "nullif(validation_next::text, 'false') as validation_next from SpocBean where bean_id = @beanId", new { beanId });
            BeanId = beanId;
            if (row != null)
            {
                IdeaId = row.IdeaId;
                QuizId = row.QuizId;
                customParameters = row.CustomParameter;
                ValidationNext = row.ValidationNext;
            }
        }

        /// <summary>The bean's parameters as one row of table "result", a column per parameter.</summary>
        public DataSet GetCustomParam()
        {
            var table = new DataTable("result");
            var row = table.NewRow();
            table.Rows.Add(row);
            foreach (var property in JObject.Parse(customParameters ?? "{}").Properties())
            {
                table.Columns.Add(property.Name);
                row[property.Name] = property.Value.ToString();
            }
            var dataSet = new DataSet();
            dataSet.Tables.Add(table);
            return dataSet;
        }

        /// <summary>The member's progress on the bean in the session (table "result": status, score, mdate; score rounded, 0 when not scored).</summary>
        public DataSet GetPMStat(int projectMemberId, int sessionId)
        {
            var table = new DataTable("result");
            table.Columns.Add("status", typeof(string));
            table.Columns.Add("score", typeof(int));
            table.Columns.Add("mdate", typeof(System.DateTime));
            var stat = Db.First<Stat>("select status, coalesce(round(score), 0)::int as score, mdate from SpocBeanStatus where bean_id = @BeanId and pm_id = @projectMemberId and session_id = @sessionId",
                new { BeanId, projectMemberId, sessionId });
            table.Rows.Add(stat?.Status ?? string.Empty, stat?.Score ?? 0, (object)stat?.Mdate ?? System.DBNull.Value);
            var dataSet = new DataSet();
            dataSet.Tables.Add(table);
            return dataSet;
        }

        /// <summary>The member's status on the bean in the session, empty when not started.</summary>
        public string GetPMStatus(int projectMemberId, int sessionId)
        {
            return Db.First<string>("select status from SpocBeanStatus where bean_id = @BeanId and pm_id = @projectMemberId and session_id = @sessionId",
                new { BeanId, projectMemberId, sessionId }) ?? string.Empty;
        }

        public void UpdatePMStat(int projectMemberId, int sessionId, string status)
        {
            Db.Execute("insert into SpocBeanStatus (bean_id, pm_id, session_id, status, mdate) values (@BeanId, @projectMemberId, @sessionId, @status, now()) "
                + "on conflict (bean_id, pm_id, session_id) do update set status = excluded.status, mdate = excluded.mdate",
                new { BeanId, projectMemberId, sessionId, status });
        }

        class Row
        {
            public int BeanId { get; set; }
            public int IdeaId { get; set; }
            public int QuizId { get; set; }
            public string CustomParameter { get; set; }
            public string ValidationNext { get; set; }
        }

        class Stat
        {
            public string Status { get; set; }
            public int Score { get; set; }
            public System.DateTime? Mdate { get; set; }
        }
    }
}
