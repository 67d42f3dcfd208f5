using System.Data;
using Services;

namespace Dal.Spoc
{
    /// <summary>
    /// Data of spoc sections.
    /// </summary>
    public static class DalSpocSection
    {
        /// <summary>The opening dates of the section in the session (table "result": date_from, date_to); no row when it has none.</summary>
        public static DataSet IsAvailable(int sectionId, int sessionId)
        {
            return ServicesSpocSection.IsAvailable(sectionId, sessionId);
        }
    }
}
