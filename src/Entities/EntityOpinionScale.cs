/*
 * An opinion scale question with bounds FromValue and LastValue and three labels; nothing here
 * checks that FromValue is below LastValue.
 */
namespace Entities
{
    public class EntityOpinionScale
    {
        public int QuestionId { get; set; }
        public int FromValue { get; set; }
        public int LastValue { get; set; }
        public string LowScaleLabel { get; set; }
        public string MediumScaleLabel { get; set; }
        public string HeightScaleLabel { get; set; }
    }
}
