using System;

namespace SeedworkInfrastructure.Lucca.Object
{
    /// <summary>
    /// A user of the Lucca directory (API v3 users); Department and Manager carry at least their Id.
    /// </summary>
    public class LuccaUser
    {
        public int Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Login { get; set; }
        public string Mail { get; set; }
        public DateTime? DtContractStart { get; set; }
        public DateTime? DtContractEnd { get; set; }
        public Department Department { get; set; }
        public LuccaUser Manager { get; set; }
    }
}
