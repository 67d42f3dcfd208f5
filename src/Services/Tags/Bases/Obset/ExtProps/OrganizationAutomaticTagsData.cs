namespace Services.Tags.Bases.Obset.ExtProps
{
    /// <summary>
    /// Data of the automatic tags of organisations, imported statically by BusinessOrganization (which uses none of it yet).
    /// </summary>
    public static class OrganizationAutomaticTagsData
    {
    }
}
