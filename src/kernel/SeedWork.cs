namespace kernel
{
    /// <summary>
    /// Members created by the platform's seed data.
    /// </summary>
    public static class SeedWork
    {
        public static class Lucca
        {
            public enum enMember
            {
                MELTAREX_MODERATOR = 1
            }
        }
    }
}
