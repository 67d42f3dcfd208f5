using Services;

namespace DataProviders.Spoc
{
    /// <summary>
    /// A section of a spoc (row of SpocSection).
    /// </summary>
    public class SpocSection
    {
        public int SectionId { get; set; }
        public int SpocId { get; set; }

        public SpocSection(int sectionId)
        {
            SectionId = sectionId;
            SpocId = Db.Scalar<int?>("select spoc_id from SpocSection where section_id = @sectionId", new { sectionId }) ?? 0;
        }
    }
}
