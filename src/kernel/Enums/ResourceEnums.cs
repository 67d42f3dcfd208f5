using System;

namespace kernel.Enums
{
    /// <summary>
    /// Kinds an extended property definition applies to, one bit each (ExtPropDef.Kind is a mask
    /// tested with HasFlag). Names that differ only in spelling share a value.
    /// </summary>
    [Flags]
    public enum ExtPropDefKind
    {
        PMember = 1,
        ProjectMember = PMember,
        CollaboratorProperty = PMember,
        IdeaIdea = 2,
        Idea = IdeaIdea,
        IDEA = IdeaIdea,
        IdeaLearn = 4,
        PRSENTATION = IdeaLearn,
        IdeaProblem = 8,
        IdeaChallenge = 16,
        IdeaInitiative = 32,
        MessageArticle = 64,
        Articles = MessageArticle,
        MessageSession = 128,
        Event = MessageSession,
        EVENT = MessageSession,
        MessageBirth = 256,
        Organisation = 512,
        Organization = Organisation,
        SimplePage = 1024,
        Link = 2048,
        Qualification = 4096,
        Spoc = 8192,
        Book = 16384,
        Homework = 32768,
        Scenario = 65536,
        PROMOTION = 131072
    }

    /// <summary>
    /// Type of a tag (modality, display type ...), stored in Tag.type: 0 is a plain tag, 1 a
    /// category, 2 a system tag; SQL tests bits, 512 marking document-database tags.
    /// </summary>
    [Flags]
    public enum SystemTagType
    {
        System = 2,
        Session = 4,
        SYS_BOOK = 256,
        Document = 512,
        Procedure = 1024,
        Evaluation = 2048,
        PresentialResource = 4096,
        Session_Classe = 8192,
        Session_Virtuelle = 16384,
        Session_Live = 32768,
        Session_Conference = 65536,
        RESOURCE_SYS_DELIVERY_MODE_WEB_LINK = 131072,
        DisplayType_Module = 262144
    }

    public enum ResourceKind
    {
        Idea = 1,
        Scenario = 2,
        Spoc = 3,
        Event = 4,
        Book = 5,
        Homework = 6,
        SummaryHomework = 7
    }

    public enum SearchResourceKind
    {
        By_Ideas = 1
    }

    /// <summary>
    /// Tabs of a member's trainings; each selects a set of assignment statuses.
    /// </summary>
    public enum ResourceTrainingKind
    {
        Todo = 1,
        ToDoResAssigned = 2,
        Current = 3,
        Completed = 4,
        AllPlanned = 5,
        Archived = 6
    }

    /// <summary>
    /// Who or what assigned a training: the member himself, someone, or an automation.
    /// </summary>
    public enum ResourceTrainingAssignerKind
    {
        Auto = 0,
        Individual = 1,
        DestinationAutomated = 2,
        OrgAutomated = 3
    }

    /// <summary>
    /// Training statuses an animation-plan action targets, one bit each.
    /// </summary>
    [Flags]
    public enum ResourceTrainingStatus
    {
        NotStarted = 1,
        Incompleted = 2,
        Completed = 4
    }

    /// <summary>
    /// Registration states an animation-plan action targets, one bit each.
    /// </summary>
    [Flags]
    public enum AnimationPlanDestinationKind
    {
        RegisterStatePending = 1,
        RegisterStateWaiting = 2,
        RegisterChoiceRefused = 4,
        RegisterChoiceAccepted = 8
    }

    public enum ModalityKind
    {
        Video_Uploaded = 1
    }

    public enum QuestionType
    {
        OpinionScale = 1,
        MultipleChoice = 2,
        Matrix = 3
    }

    public enum SessionKind
    {
        EVENT = 1,
        PROMOTION = 2
    }

    public enum PlaceType
    {
        SessionLocation = 0
    }
}
