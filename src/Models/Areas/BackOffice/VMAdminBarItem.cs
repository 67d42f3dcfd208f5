/*
 * One entry of the back-office menu, holding a name, link and icon; Childrens nests entries of the
 * same type to build submenus.
 */
using System.Collections.Generic;
using Models.Areas.Shared;

namespace Models.Areas.BackOffice
{
    public class VMAdminBarItem
    {
        public string Name { get; set; }
        public string Link { get; set; }
        public string Icon { get; set; }
        public bool IsMvc { get; set; }
        public bool IsJavascriptUrl { get; set; }
        public bool RedirectOutsideSlider { get; set; }
        public List<VMAdminBarItem> Childrens { get; set; }
    }
}
