namespace SeedworkInfrastructure.Lucca.Object
{
    /// <summary>
    /// A department of the Lucca directory (API v3 departments); Hierarchy is its path of ids, Level its depth.
    /// </summary>
    public class Department
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Hierarchy { get; set; }
        public string ParentId { get; set; }
        public int Level { get; set; }
    }
}
