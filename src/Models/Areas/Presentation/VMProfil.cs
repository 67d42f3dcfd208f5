/*
 * Wraps the project member whose profile is shown.
 */
using Entities;

namespace Models.Areas.Presentation
{
    public class VMProfil
    {
        public EntityPMember ProfilUser { get; set; }
    }
}
