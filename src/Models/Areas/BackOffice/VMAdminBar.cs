using System.Collections.Generic;

namespace Models.Areas.BackOffice
{
    /// <summary>The back-office menu: one top-level item per section, in the order they are added.</summary>
    public class VMAdminBar
    {
        public List<VMAdminBarItem> Items { get; set; } = new List<VMAdminBarItem>();

        public void AddLink(string name, string link, List<VMAdminBarItem> childrens, string icon)
        {
            Items.Add(new VMAdminBarItem { Name = name, Link = link, Childrens = childrens, Icon = icon });
        }
    }
}
