namespace SeedworkInfrastructure.Lucca.Object
{
    /// <summary>
    /// A role of the Lucca directory (API v3 roles).
    /// </summary>
    public class Role
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
