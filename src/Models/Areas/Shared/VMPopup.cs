namespace Models.Areas.Shared
{
    /// <summary>Shown-as-popup checkbox with how often (Duration in DurationUnit M/W/D/H) and where it leads.</summary>
    public class VMPopup
    {
        public bool Value { get; set; }
        public string Duration { get; set; }
        public string DurationUnit { get; set; }
        public string RedirectLink { get; set; }
    }
}
