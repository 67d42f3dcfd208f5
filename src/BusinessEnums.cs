/*
 * Holds the domain's named constants as enums nested in one static class, so callers write them as
 * BusinessEnums.X. The class has no methods or state, and only the enums carry meaning: integers,
 * Description strings and, for the [Flags] types, power-of-two bits that are meant to be combined
 * with bitwise OR. Any integer that has been saved or compared against these members depends on
 * the numbers staying exactly as written, since several values are set explicitly rather than by
 * position.
 */
using System;
using System.ComponentModel;
using Entities;
using System.IO;
using System.Resources;
using System.Reflection;

namespace Business
{
    public static class BusinessEnums
    {
        /// <summary>
        /// Numbering starts at 1, so default(AutoCompleteKind), which is 0, matches no named member
        /// and prints as "0".
        /// </summary>
        public enum AutoCompleteKind
        {
            All = 1,
            Admin = 2,
            ManagedUsers = 3,
            SpocSession = 4,
            Resources = 5,
            SynchronousResources = 6,
            LearningPathResources = 7,
            OrganizationInChargeOfUsers=8,
            Organizations=9,
            CustomerFakeConnect = 10
        }

        /// <summary>
        /// Starting at 0 makes NotStarted the value of any unset ResourceProgress field; each
        /// member's DescriptionAttribute string can be read through reflection in place of its
        /// name.
        /// </summary>
        public enum ResourceProgress
        {
            [Description("tNotStarted")]
            NotStarted = 0,
            [Description("tInProgress")]
            InProgress = 1,
            [Description("tCompleted")]
            Completed = 2
        }

        /// <summary>
        /// Because User is 0, a newly created MemberType reads as User unless assigned.
        /// </summary>
        public enum MemberType
        {
            User = 0,
            Instructor = 1,
            Admin = 2
        }

        /// <summary>
        /// Values run contiguously from 0 to 12, so a range check of 0 to 12 covers every member;
        /// LearningPath's description has a space ("Learning Path") where the name has none.
        /// </summary>
        public enum ModalityKind
        {
            [Description("Quizz")]
            Quizz = 0,
            [Description("Video")]
            Video = 1,
            [Description("Image")]
            Image = 2,
            [Description("Community")]
            Community = 3,
            [Description("Scorm")]
            Scorm = 4,
            [Description("H5P")]
            H5P = 5,
            [Description("Learning Path")]
            LearningPath = 6,
            [Description("Text")]
            Text = 7,
            [Description("Attachment")]
            Attachment = 8,
            [Description("Presentation")]
            Presentation = 9,
            [Description("Infographics")]
            Infographics = 10,
            [Description("Pdf")]
            Pdf = 11,
            [Description("Iframe")]
            Iframe = 12
        }

        public enum PlaceType
        {
            [Description("tSessionsPlaces")]
            SessionLocation = 0
        }

        public enum InstructorStatus
        {
            Unavailable = 0,
            Available = 1,
            MissingCompetency = 2
        }

        public enum InstructorType
        {
            Intern = 0,
            Extern = 1
        }

        public enum VideoType
        {
            Local = 0,
            Youtube = 1,
            Embed = 2
        }

        /// <summary>
        /// Specific sits at -10, outside the 0 to 6 run, so a check such as value &gt;= 0 leaves it
        /// out; NotDefined (0) is what an unset field holds.
        /// </summary>
        public enum DocumentType
        {
            NotDefined = 0,
            SignatureSheet = 1,
            Convocation = 2,
            Certificate = 3,
            ConventionSheet = 4,
            Attendance = 5,
            SummaryHomeWorkResponseAttachement = 6,
            Specific = -10
        }

        public enum SessionKind
        {
            Session = 1,
            Promotion = 2
        }

        /// <summary>
        /// Statuses run from 1 to 6 with no zero member, so default(SessionStatus) is not a named
        /// status.
        /// </summary>
        public enum SessionStatus
        {
            PENDING = 1,
            REFUSED = 2,
            ACCEPTED = 3,
            PENDINGDECISION = 4,
            CANCELED = 5,
            CANCELREQ = 6
        }

        public enum SessionType
        {
            All = 0,
            Unitary = 1,
            LinkedToLearningPath = 2
        }

        public enum ErrorCode
        {
            Permission = 1,
            Resource = 2,
            PermissionAccess = 3,
            InaccessiblePage = 4
        }

        public enum ResourceKind
        {
            Capsule = 1,
            Module = 2,
            LearningPath = 3,
            Community = 4,
            ThematicPage = 5,
            CallForProject = 6,
            GoodPractice = 7,
            Book = 8
        }

        public enum ResourceTrainingKind
        {
            ProjectMember = 1,
            Destination = 2,
            Organization = 3
        }

        /// <summary>
        /// Bits 1, 2 and 4 combine, for example Incomplete | Completed = 6; with no zero member, an
        /// empty combination formats as "0", and NotStated carries the description "tNotStarted".
        /// </summary>
        [Flags]
        public enum ResourceTrainingStatus
        {
            [Description("tNotStarted")]
            NotStated = 1,
            [Description("I")]
            Incomplete = 2,
            [Description("C")]
            Completed = 4
        }

        /// <summary>
        /// Each tag owns one bit from 1 to 256, so Digital | Scorm = 9, and (value &amp;
        /// SystemTagType.Scorm) != 0 tests a single tag inside a combination.
        /// </summary>
        [Flags]
        public enum SystemTagType
        {
            [Description("tDigital")]
            Digital = 1,
            [Description("tSynchronous")]
            Synchronous = 2,
            [Description("tLearningPath")]
            LearningPath = 4,
            [Description("tScorm")]
            Scorm = 8,
            [Description("tThematic")]
            Thematic = 16,
            [Description("tArticle")]
            Article = 32,
            [Description("tCallForProject")]
            CallForProject = 64,
            [Description("tGoodPractice")]
            GoodPractice = 128,
            [Description("tBookManagement")]
            Book = 256
        }

        /// <summary>
        /// Thirteen distinct bits from 1 to 4096; all of them together make 8191. Spoc carries
        /// "tLearningPath" and ProjectMember carries "tCollaborator", so their descriptions differ
        /// from their names.
        /// </summary>
        [Flags]
        public enum ExtPropDefKind
        {
            [Description("tCapsule")]
            Capsule = 1,
            [Description("tModule")]
            Module = 2,
            [Description("tLearningPath")]
            Spoc = 4,
            [Description("tCollaborator")]
            ProjectMember = 8,
            [Description("tThematic")]
            Thematic = 16,
            [Description("tArticle")]
            Article = 32,
            [Description("tSession")]
            Session = 64,
            [Description("tPromotion")]
            Promotion = 128,
            [Description("tOrganization")]
            Organization = 256,
            [Description("tBookManagement")]
            Book = 512,
            [Description("tSimplePage")]
            SinglePage=1024,
            [Description("tDocumentDatabase")]
            DocumentDatabase=2048,
            [Description("tSummayHomework")]
            SummayHomework=4096
        }

        /// <summary>
        /// None = 0 is the empty set; a member who is both Instructor and Manager holds 5.
        /// HasFlag(None) returns true for any value, because a zero mask is always contained.
        /// </summary>
        [Flags]
        public enum ProjectMemberRole
        {
            [Description("tNone")]
            None=0,
            [Description("tInstructor")]
            Instructor = 1,
            [Description("tReferent")]
            Referent = 2,
            [Description("tManager")]
            Manager = 4,
            [Description("tOrganizationInChargeOf")]
            OrganizationInChargeOf = 8,
            [Description("tSupervisor")]
            Supervisor = 16
        }

        /// <summary>
        /// Default and Warning are both 75, so they compare equal and converting 75 back to a name
        /// may give either. Values fall from Information (100) through Warning and Error to
        /// Exception (25), with Always at 0, so numeric comparisons order them in that sequence.
        /// </summary>
        public enum LogLevel
        {
            Information = 100,
            Warning = 75,
            Error = 50,
            Exception = 25,
            Default = 75,
            Always = 0
        }

        /// <summary>
        /// NotDefined = 0 is what an unassigned ObjectType holds.
        /// </summary>
        public enum ObjectType
        {
            NotDefined = 0,
            Spoc = 1,
            Idea = 2,
            Message = 3,
            Article = 4,
            Section = 5
        }

        /// <summary>
        /// NotDefined = 0 doubles as the value of an unassigned MessageType.
        /// </summary>
        public enum MessageType
        {
            NotDefined = 0,
            SpocSession = 1,
            Session = 2,
            Event = 3,
            Article = 4,
            Section = 5,
            SpocMission = 6
        }
        public enum EventRegistrationAttendance
        {
            NotDefined = 0,
            Present = 1,
            NotPresent = 2
        }

        public enum UploadTargetKind
        {
            ProjectMember = 1,
            Resource = 2,
            Message = 3,
            Document = 4
        }

        /// <summary>
        /// Document and Attachment are both 5, so they are the same value. ToString on 5 may give
        /// either name, and a switch cannot list both as case labels.
        /// </summary>
        public enum MediaKind
        {
            Video = 1,
            Image = 2,
            Scorm = 3,
            Pdf = 4,
            Document = 5,
            Attachment = 5,
            ProjectMemberDocuments = 6,
            SignatureSheet = 7,
            Iframe = 8,
        }
        public enum ScormStatType
        {
            NotDefined = 0,
            Module = 1,
            User = 2,
        }

        /// <summary>
        /// NotDefined is -1, so default(Environment) is Debug (0) rather than NotDefined.
        /// </summary>
        public enum Environment
        {
            NotDefined = -1,
            Debug = 0,
            Int = 1,
            Sta = 2,
            Preprod = 3,
            Prod = 4
        }

        /// <summary>
        /// NoThreatFound is 0, so an unset ScanResult reads as no threat found; AntivirusNotFound
        /// takes -1 to stay apart from the positive outcomes.
        /// </summary>
        public enum ScanResult
        {
            AntivirusNotFound = -1,
            NoThreatFound = 0,
            FileNotFound = 1,
            ThreatFound = 2,
            Error = 3
        }
        //Ne pas modifier
        [Flags]
        public enum AnimationPlanDestinationKind
        {
            /// <summary>
            /// Bits 1, 2, 4 and 8 combine, for example WaitingUser | AcceptedUser = 10; RefusedUser
            /// carries the description "tAnimationPlanCanceledUsers".
            /// </summary>
            [Description("tAnimationPlanRegisteredUsers")]
            AllUser = 1,
            [Description("tAnimationPlanWaitingUsers")]
            WaitingUser = 2,
            [Description("tAnimationPlanCanceledUsers")]
            RefusedUser = 4,
            [Description("tAnimationPlanAcceptedUsers")]
            AcceptedUser = 8,
        }
        //Ne pas modifier
        public enum FilterPlanning
        {
            Former = 1,
            Place = 2,
            Resource = 3
        }

        /// <summary>
        /// Success is 1 and the failures are negative, so a check of result &gt; 0 separates
        /// success; 0 has no member.
        /// </summary>
        public enum ExitCode
        {
            Success = 1,
            BadInterfaceCall = -1,
            Error = -2
        }
        public enum RecommendationKind
        {
            Resource = 1,
            Article = 2
        }
        public enum PromotionType
        {
            Master = 1,
            Ghost = 2
        }

        public enum SearchResourceKind
        {
            MostViewed = 1,
            MostRecent = 2,
            BestRated = 3,
            Alphabetical = 4
        }

        public enum TagEditorKind
        {
            ManagedUsers = 1
        }

        /// <summary>
        /// Unlike ProjectMemberRole, these roles are plain sequential values 0 to 2 without
        /// [Flags], so one member holds exactly one role.
        /// </summary>
        public enum OrganizationMemberRole
        {
            [Description("tUser")]
            User = 0,
            [Description("tInChargeOf")]
            InChargeOf = 1,
            [Description("tSupervisor")]
            Supervisor = 2
        }
        public enum ProjectKind
        {
            Standalone = 1,
            Learn = 2,
            Share = 3,
            Community = 4,
            ProjectCommunity = 5
        }

        /// <summary>
        /// The Description strings do not always follow the names: value 3 (EvaluateAcquaintance)
        /// carries STUDIO_TEST_KNOWLEDGE and value 4 (TestKnowledge) carries
        /// STUDIO_EVALUATE_COMPETENCY. A lookup by description text and a lookup by member name can
        /// therefore land on different members.
        /// </summary>
        public enum TemplateKind
        {
            [Description("Free")]
            Free=0,
            [Description("STUDIO_GIVE_SENS")]
            GiveSense=1,
            [Description("STUDIO_BRING_KNOWLEDGE")]
            BrindKnowledge=2,
            [Description("STUDIO_TEST_KNOWLEDGE")]
            EvaluateAcquaintance=3,
            [Description("STUDIO_EVALUATE_COMPETENCY")]
            TestKnowledge=4,
            [Description("STUDIO_QUICK_ESSENTIAL")]
            Quick=5,
            [Description("The Tutorials")]
            Turorial=6,
            [Description("The Word of expert")]
            ExpertWord=7,
            [Description("STUDIO_SCORMS")]
            Scorm=8,
            [Description("The Micro learning")]
            MicroLearning = 9,
            [Description("STUDIO_ADVANCED_TEMPLATES")]
            Advanced = 10,
        }

        public enum ThematicTemplates 
        {
            [Description("tTemplate1")]
            Template_1 = 1,
            [Description("tTemplate2")]
            Template_2 = 2
        }
        public enum CompetencyType
        {
            [Description("tHardSkill")]
            HardSkill=1,
            [Description("tSoftSkill")]
            SoftSkill=2,
        }

        public enum StudioObjectType
        {
            Template =1,
            Media = 2,
            Chained = 3,
            Spoc = 4
        }

        public enum StudioCreateKind
        {
            Beautiful_AI = 1,
        }

        /// <summary>
        /// None is -1 and Wbt is 0, so an unassigned ThirdPartyServices field reads as Wbt, not
        /// None.
        /// </summary>
        public enum ThirdPartyServices
        {
            None = -1,
            Wbt=0,
            Syfadis=1,
            Oracle=2
        }

        /// <summary>
        /// With no explicit numbers, created is 0 and updated is 1; ToString yields the lowercase
        /// names exactly as declared.
        /// </summary>
        public enum TraceAction
        {
            created,
            updated
        }

        /// <summary>
        /// Implicit numbering gives modality 0 and theme 1, and their text form is lowercase as
        /// written.
        /// </summary>
        public enum TraceModel
        {
            modality,
            theme
        }

    }
}
