namespace Entities
{
    /// <summary>A system tag (modality, format...) of a project.</summary>
    public class EntitySysTag : EntityTag
    {
        public int SysTagId { get; set; }
    }
}
