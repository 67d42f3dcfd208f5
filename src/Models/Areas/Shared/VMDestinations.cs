/*
 * A chosen destination together with a list box and an organization tree.
 */
namespace Models.Areas.Shared
{
    public class VMDestinations
    {
        public string SelectedDestination { get; set; }
        public VMListBox List { get; set; }
        public VMOrganizationTree Organizations { get; set; }
    }
}
