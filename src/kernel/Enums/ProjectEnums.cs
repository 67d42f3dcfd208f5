using System;

namespace kernel.Enums
{
    /// <summary>
    /// Kind of a project (platform). Share is the hub, Learn the portal; upper-case names are
    /// the same values under the spelling some callers use.
    /// </summary>
    public enum ProjectKind
    {
        Individual = 1,
        ProjectIndividual = Individual,
        Personal = Individual,
        Learn = 2,
        Portal = Learn,
        PORTAL = Learn,
        Share = 3,
        Hub = Share,
        HUB = Share,
        Community = 4,
        COMMUNITY = Community,
        DreamIdea = 6,
        Contest = 7,
        NewsLetter = 8,
        PARTNER = 9,
        Pmo = 10,
        RoomBooking = 11,
        Studio = 12,
        StudioReferencial = 13,
        Training = 14,
        TrainingCatalog = 15
    }

    /// <summary>
    /// Roles of a project member, one bit each, summed into ProjectMember roles. The first bits
    /// match Business.BusinessEnums.ProjectMemberRole.
    /// </summary>
    [Flags]
    public enum ProjectMemberRole
    {
        None = 0,
        Instructor = 1,
        INSTRUCTOR = Instructor,
        Referent = 2,
        Manager = 4,
        OrganizationInChargeOf = 8,
        Supervisor = 16,
        Admin = 32,
        LightAdmin = 64,
        Sponsor = 128,
        Promoter = 256,
        ContentManager = 512,
        Directory = 1024,
        BookUser = 2048,
        CWS = 4096,
        ChargeMissionGlobal = 8192,
        ProjectManager = 16384,
        ProjectAdmin = 32768,
        LikeSuperAdmin = 65536,
        BackOfficeDashboardUSER = 131072,
        BackOfficeDashboardMANAGER = 262144,
        BackOfficeDashboardSupervisor = 524288,
        BackOfficeOrganisationUSER = 1048576
    }

    /// <summary>
    /// Role of a project member in an organization unit; 0 is a plain member.
    /// </summary>
    public enum OrganizationMemberRole
    {
        Member = 0,
        Contractor = Member,
        ResponsableIF = 1,
        ChargeDorganistation = ResponsableIF,
        Superviseur = 2,
        Supervizor = Superviseur,
        Manager = 3
    }

    public enum AutoCompleteKind
    {
        Manage = 1,
        ManaggedOrganization = 2,
        OrganizationSupervisor = 3,
        ProjectMemberAdmin = 4,
        ProjectMemberAccepted = 5,
        Stock = 6,
        Theme = 7,
        Resources = 8,
        Training = 9,
        ManageExternalsMembers = 10,
        IncludeJALTARELMembers = 11
    }

    public enum Environment
    {
        Undefined = -1,
        Debug = 0,
        Integration = 1,
        Staging = 2,
        PreProduction = 3,
        Production = 4
    }

    public enum ThirdPartyServices
    {
        NONE = -1,
        WBT = 0,
        SYFADIS = 1,
        ORACLE = 2,
        LINKEDIN_LEARNING = 3
    }

    /// <summary>
    /// Severity of a batch log line: a line is kept when its level is at most the log's level,
    /// so lower values are more severe. Upper-case names are aliases.
    /// </summary>
    public enum LogLevel
    {
        Critical = 0,
        Error = 1,
        ERROR = Error,
        Warning = 2,
        WARNING = Warning,
        OK = 3,
        SUCCESS = OK,
        Information = 4,
        Info = Information,
        Debug = 5,
        Verbose = 6
    }
}
