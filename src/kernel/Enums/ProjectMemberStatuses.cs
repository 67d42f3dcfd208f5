namespace kernel.Enums
{
    /// <summary>
    /// Profile codes of a project member (stored as PMROLE): learn profiles ADM/TMN/CMN/USR,
    /// hub profiles ADS/ECR/LMM.
    /// </summary>
    public static class ProjectMemberStatuses
    {
        public const string Adm = "ADM";
        public const string Tmn = "TMN";
        public const string Cmn = "CMN";
        public const string Usr = "USR";
        public const string Ads = "ADS";
        public const string Ecr = "ECR";
        public const string Lmm = "LMM";
    }
}
