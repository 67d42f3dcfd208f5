/*
 * One podium entry: resource, modality and launch count.
 */
namespace Models.Areas.Shared
{
    public class VMChartPodium
    {
        public string ResourceTitle { get; set; }
        public string ModalityTitle { get; set; }
        public int CountLaunched { get; set; }
    }
}
