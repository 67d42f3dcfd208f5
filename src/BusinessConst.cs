namespace Business
{
    /// <summary>
    /// Class that store all Business layer needed constants
    /// </summary>
    public static class BusinessConst
    {
        /// <summary>
        /// Constants for ExternalProperties
        /// </summary>
        public class ExternalProperties
        {
            /// <summary>
            /// The promo value
            /// </summary>
            public const string PromoValue = "PromoValue";

            /// <summary>
            /// The code
            /// </summary>
            public const string Code = "Code";

            /// <summary>
            /// The gender
            /// </summary>
            public const string Gender = "SYS_Gender";

            /// <summary>
            /// The collaborators number property id
            /// </summary>
            public const string CollaboratorsNumber = "SYS_CollaboratorsNumber";
            
            /// <summary>
            /// The subscruption property
            /// </summary>
            public const string Subscruption = "SYS_Subscruption";

            /// <summary>
            /// Statuses.The status property
            /// </summary>
            public const string Status = "Status";

            /// <summary>
            /// The mission identifier property
            /// </summary>
            public const string MissionId = "MissionId";

            /// <summary>
            /// The validated property (for answer)
            /// </summary>
            public const string Validated = "Validated";

            /// <summary>
            /// The login property
            /// </summary>
            public const string Login = "Login";

            /// <summary>
            /// The scorm identifier property
            /// </summary>
            public const string ScormId = "ScormId";

            /// <summary>
            /// The scorm package identifier from studio
            /// </summary>
            public const string ScormFromStudioId = "ScormFromStudioId";

            /// <summary>
            /// The package iframe identifier property
            /// </summary>
            public const string PackageIframeId = "PackageIframeId";

            /// <summary>
            /// The scorm lesson identifier property
            /// </summary>
            public const string ScormLessonId = "ScormLessonId";

            /// <summary>
            /// The city property
            /// </summary>
            public const string City = "City";

            /// <summary>
            /// if the degree of location is not correct
            /// </summary>
            public const string LocationAccuracy = "SYS_LocationAccuracy";

            /// <summary>
            /// The event price
            /// </summary>
            public const string EventPrice = "SYS_EventPrice";

            /// <summary>
            /// The place price
            /// </summary>
            public const string PlacePrice = "SYS_PlacePrice";

            /// <summary>
            /// The equipement price
            /// </summary>
            public const string EquipmentPrice = "SYS_EquipmentPrice";

            /// <summary>
            /// The phone number property
            /// </summary>
            public const string PhoneNumber = "SYS_PhoneNumber";

            /// <summary>
            /// The objective property
            /// </summary>
            public const string Objectives = "SYS_Objectives";

            /// <summary>
            /// The meal price
            /// </summary>
            public const string MealPrice = "SYS_MealPrice";
            
            /// <summary>
            /// The instructor transport price
            /// </summary>
            public const string InstructorTransportPrice = "SYS_TransportPrice";

            /// <summary>
            /// The admin
            /// </summary>
            public const string Admin = "admin";
            /// <summary>
            /// The superAdmin
            /// </summary>
            public const string SuperAdmin = "SuperAdmin";

            /// <summary>
            /// The Type of evaluation/questionnaire asociated to a resource
            /// </summary>
            public const string WBT_ObjectType = "WBT_objecttype";

            /// <summary>
            /// The identifier of evaluation/questionnaire asociated to a resource
            /// </summary>
            public const string WBT_ObjectId = "WBT_objectid";

            /// <summary>
            /// Address override property
            /// </summary>
            public const string Address_Override = "SYS_Address_Override";

            /// <summary>
            /// Zipcode override property
            /// </summary>
            public const string ZipCode_Override = "SYS_ZipCode_Override";

            /// <summary>
            /// City override property
            /// </summary>
            public const string City_Override = "SYS_City_Override"; 

            /// <summary>
            /// Constant Location - Region
            /// </summary>
            public const string cation_Region = "Region";

            /// <summary>
            /// Id of the community for a space
            /// </summary>
            public const string Community = "COMM_ID";

            /// <summary>
            /// The community enabled property
            /// </summary>
            public const string CommunityEnabled = "SYS_EnableCommunity";

            /// <summary>
            /// The communityId extprop is the community instance id of a community
            /// </summary>
            public const string CommunityId = "SYS_CommunityId";
              
            /// <summary>
            /// Property Covation.SentByEmail
            /// </summary>
            public const string Convocation_SentByMail = "SYS_Conv_Sent";

            /// <summary>
            /// The session registration number
            /// </summary>
            public const string RegistrationNumber = "SYS_RegNumber";

            /// <summary>
            /// The SPOC has scorm connector one session property
            /// </summary>
            public const string SpocHasScormConnectorSession = "SYS_SpocConnSession";

            /// <summary>
            /// The SPOC has share session property
            /// </summary>
            public const string SpocHasShareSession = "SYS_SpocShareSession";

            /// <summary>
            /// The language
            /// </summary>
            public const string Language = "lng";

            /// <summary>
            /// The user has guest access extend property name
            /// </summary>
            public const string GuestAccess = "guestaccess";

            /// <summary>
            /// The authorized user on mobile app
            /// </summary>
            public const string AuthorizedUserOnApp = "AuthorizedAppUser";

            /// <summary>
            /// The user mobile validation code
            /// </summary>
            public const string UserValidationMobileCode = "UsrValidationAppCode";

            /// <summary>
            /// The user mobile validated code
            /// </summary>
            public const string UserValidatedMobileCode = "UserValidatedAppCode";

            /// <summary>
            /// The Project allow comments
            /// </summary>
            public const string AllowComment = "allow_comment";

            /// <summary>
            /// The content IsModule
            /// </summary>
            public const string IsModule = "SYS_IsModule";
            /// <summary>
            /// The content IsCapsule
            /// </summary>
            public const string IsCapsule = "SYS_IsCapsule";
            /// <summary>
            /// The content IsSpoc
            /// </summary>
            public const string IsSpoc = "SYS_IsSpoc";
            /// <summary>
            /// The content IsDocumentDatabase
            /// </summary>
            public const string IsDocumentDatabase = "SYS_IsDocumentDatabase";

            /// <summary>
            /// The content ModalityKind
            /// </summary>
            public const string ModalityKind = "SYS_ModalityKind";

            /// <summary>
            /// Whether the SPOC is displayed on the community or not in the front end
            /// </summary>
            public const string SpocDisplayCommunityOnHomePage = "SYS_DisplayComHomePage";
            /// <summary>
            /// The content Module_Objective
            /// </summary>
            public const string Module_Objective = "SYS_Module_Objective";
            /// <summary>
            /// The content Module_International_Objective
            /// </summary>
            public const string Module_International_Objective = "SYS_Module_Inter_Obj";
            /// <summary>
            /// The Jive user property
            /// </summary>
            public const string IsJiveUser = "SYS_IsJiveUser";

            /// <summary>
            /// The LDAP user property
            /// </summary>
            public const string IsLdapUser = "SYS_IsLdapUser";

            /// <summary>
            /// The content Module_Targets
            /// </summary>
            public const string Module_Targets = "SYS_Module_Targets";
            /// <summary>
            /// The content Module_Summary
            /// </summary>
            public const string Module_Summary = "SYS_Module_Summary";
            /// <summary>
            /// The PublicationDate
            /// </summary>
            public const string PublicationDate = "SYS_PublicationDate";

            /// <summary>
            /// The author tools ext prop
            /// </summary>
            public const string AuthorTools = "SYS_AuthorTools";

            /// <summary>
            /// The module position
            /// </summary>
            public const string ModulePosition = "SYS_ModulePosition_{0}";

            /// <summary>
            /// Position
            /// </summary>
            public const string Position = "SYS_Position";

            /// <summary>
            /// Idea organization Id
            /// </summary>
            public const string IdeaOrganizationId = "IdeaOrganizationId";

            /// <summary>
            /// Mission
            /// </summary>
            public const string Mission = "SYS_Mission";

            /// <summary>
            /// department
            /// </summary>
            public const string Department = "SYS_Department";

            /// <summary>
            /// expert tags
            /// </summary>
            public const string ExpertTags = "SYS_ExpertTags";

            /// <summary>
            /// The InternationalTitle property name
            /// </summary>
            public const string InternationalTitle = "SYS_InterTitle";

            /// <summary>
            /// property for Intranet special user CGU
            /// </summary>
            public const string CGU = "charte";

            /// <summary>
            /// property to support notify date
            /// </summary>
            public const string LastNotificationDate = "lastNotificationDate";

            /// <summary>
            /// Property for certification 
            /// </summary>
            public const string Certificate = "SYS_CERTIFICATE";

            /// <summary>
            /// The admin JALTAREL property name
            /// </summary>
            public const string Admin_JALTAREL = "SYS_JALTAREL_ADMIN";

            /// <summary>
            /// from planning to session creation 
            /// </summary>
            public const string FromPlanning = "fromplanning";

            /// <summary>
            /// The instructor place property
            /// </summary>
            public const string InstructorPlace = "InstructorPlace";

            /// <summary>
            /// The linkined account of the session instructor
            /// </summary>
            public const string Linkedin = "SYS_Linkedin";

            /// <summary>
            /// The must change password
            /// </summary>
            public const string MustChangePassword = "MustChangePassword";

            /// <summary>
            /// The prerequisites
            /// </summary>
            public const string Prerequisites = "Prerequisites";

            /// <summary>
            /// The duration
            /// </summary>
            public const string Duration = "SYS_Duration";

            /// <summary>
            /// The available date for session 
            /// </summary>
            public const string AvailableDate = "SYS_ExtProp_AvailableDate";

            /// <summary>
            /// the sponsor 
            /// </summary>
            public const string Sponsor = "SYS_ExtProp_Sponsor";

            /// <summary>
            /// The training access mode
            /// </summary>
            public const string Resource_Access = "SYS_Resource_Access";

            /// <summary>
            /// The free subscription 
            /// </summary>
            public const string Resource_FreeAccess = "SYS_Resource_FreeAccess";

            /// <summary>
            /// The auto enrolment
            /// </summary>
            public const string Resource_Enrolment = "SYS_Resource_Enrolment";

            /// <summary>
            /// The article video type
            /// </summary>
            public const string Article_VideoType = "SYS_Article_VideoType";

            /// <summary>
            /// The article is popup
            /// </summary>
            public const string Article_IsPopup = "isPopup";

            /// <summary>
            /// popup frequency 
            /// </summary>
            public const string Article_Frequency = "frequency";

            /// <summary>
            /// The PopupRedirectUrl of the popup
            /// </summary>
            public const string Article_PopupRedirectUrl = "redirectUrl"; 

            /// <summary>
            /// associated ressources
            /// </summary>
            public const string Article_AssociatedResources = "Article_AssociatedResources";
            
            /// <summary>
            /// The thematic  id
            /// </summary>
            public const string  Thematic_Id = "Thematic_Id";

            /// <summary>
            /// The color
            /// </summary>
            public const string Color = "SYS_Color";

            /// <summary>
            /// Is visible on the planning
            /// </summary>
            public const string HideFromPlanning = "SYS_HideFromPlanning";

            /// <summary>
            /// The text color
            /// </summary>
            public const string TextColor = "SYS_TextColor";

            /// <summary>
            /// The module is mandatory
            /// </summary>
            public const string Mandatory = "SYS_Mandatory";

            /// <summary>
            /// The module mandatory resources ext prop
            /// </summary>
            public const string MandatoryResources = "SYS_MandatoryResources";

            /// <summary>
            /// The number section for validation to get a SPOC note equals to 100
            /// </summary>
            public const string NumberSectionForValidation = "SYS_NumberSectionForValidation";

            /// <summary>
            /// The display winning popup
            /// </summary>
            public const string DisplayWinningPopup = "SYS_DisplayWinningPopup";

            /// <summary>
            /// The title
            /// </summary>
            public const string Module_Title = "SYS_Module_Title";

            /// <summary>
            /// The Module_Description
            /// </summary>
            public const string Module_Description = "SYS_Module_Description";

            /// <summary>
            /// The ShortDescription
            /// </summary>
            public const string ShortDescription = "SYS_ShortDescription";

            /// <summary>
            /// The Publish_With (intract, article)
            /// </summary>
            public const string Publish_With = "Publish_With";

            /// <summary>
            /// The target audience
            /// </summary>
            public const string TargetAudience = "SYS_TargetAudience";

            /// <summary>
            /// The learning objective
            /// </summary>
            public const string LearningObjective = "SYS_LearningObjective";

            /// <summary>
            /// The project member role
            /// </summary>
            public const string ExtProp_ProjectMember_Role = "PMROLE";

            /// <summary>
            /// The project member count of sent activations
            /// </summary>
            public const string ExtProp_ProjectMember_CountSentActivation = "SYS_CountSentActivation";

            /// <summary>
            /// Learning path “Are all sessions of indépendent evalutated” extents property
            /// </summary>
            public const string LearningPath_IndependantSection = "SPOC_IndySections";
            /// <summary>
            /// External link Text
            /// </summary>
            public const string ExternalLink_Text = "SYS_ExternalLink_Text";

            /// <summary>
            /// The map status for a resource
            /// </summary>
            public const string EnableMap = "SYS_EnableMap";

            /// <summary>
            /// The postal code for a resource
            /// </summary>
            public const string PostalCode = "SYS_PostalCode";

            /// <summary>
            /// NumberHours for modality
            /// </summary>
            public const string NumberHours = "SYS_NumberHours";

            /// <summary>
            /// NumberDays for modality
            /// </summary>
            public const string NumberDays = "SYS_NumberDays";

            /// <summary>
            /// Blendisabled for week
            /// </summary>
            public const string Blendisabled = "SYS_Blendisabled";

            /// <summary>
            /// UnlimitedTime for modality
            /// </summary>
            public const string UnlimitedTime = "SYS_UnlimitedTime";

            /// <summary>
            /// for isBlendit
            /// </summary>
            public const string ISBlendIt = "SYS_IsBlendIt";
            /// <summary>
            /// user job
            /// </summary>
            public const string Job = "SYS_JOB";

            /// <summary>
            /// Value that determines that the resource is not available for play
            /// </summary>
            public const string HidePlayer = "SYS_HidePlayer";

            /// <summary>
            /// the content player can hide the resource content
            /// </summary>
            public const string HidePlayerContent = "SYS_HidePlayerContent";

            /// <summary>
            /// Hide the training status for the user on the session card (also on the resource card)/!\ there is another external properties already on the learning path
            /// </summary>
            public const string HideResourceTrainingStatus = "SYS_HideResourceTrainingStatus";

            /// <summary>
            /// The video
            /// </summary>
            public const string Video = "SYS_Video";

            /// <summary>
            /// The video type
            /// </summary>
            public const string VideoType = "SYS_VideType";

            /// <summary>
            /// The prefix video
            /// </summary>
            public const string ResourcePrefixVideo = "Resources";

            /// <summary>
            /// The tag prefix video of the video
            /// </summary>
            public const string TagPrefixVideo = "Tag";

            /// <summary>
            /// The article prefix video
            /// </summary>
            public const string ArticlePrefixVideo = "Article";

            /// <summary>
            /// The collaborator termiantion date
            /// </summary>
            public const string CollaboratorTerminationDate = "SYS_COLLAB_TerminationDate";

            /// <summary>
            /// The last transfered organization
            /// </summary>
            public const string LastTransferedOrganization = "SYS_LAST_TRANSFERED_ORGANISATION";

            /// <summary>
            /// The last transfered organization date
            /// </summary>
            public const string LastTransferedOrganizationDate = "SYS_LAST_TRANSFERED_ORGANISATION_DATE";

            /// <summary>
            /// The text of the link of a player that overwrite the default text (if there is this extended property the default text will not be compiled)
            /// </summary>
            public const string OverwriteLaunchPlayerText = "SYS_OverwriteLaunchPlayerText";

            /// <summary>
            /// The duration of the learning path for recommendation
            /// </summary>
            public const string LearningPathDuration = "SYS_REC_PARC_DURATION";

            /// <summary>
            /// The starting for recommendation
            /// </summary>
            public const string LearningPathStartingWeekDay = "SYS_REC_PARC_STARTINGWEEKDAY";

            /// <summary>
            /// The days to skip
            /// </summary>
            public const string DaysSkip = "SYS_DAYS_SKIP";

            /// <summary>
            /// The organization city
            /// </summary>
            public const string Organization_City = "SYS_VilleRestaurant";

            /// <summary>
            /// Value that indicates the person that signed the convocation
            /// </summary>
            public const string Recipient = "SYS_RECIPIENT";

            /// <summary>
            /// external properties corresponding to convocation generation date
            /// SYS_SentDateConvocation_
            /// </summary>
            public const string ProjectMemberSessionConvocationSentDate = "SYS_SentDateConvocation_{0}";

            /// <summary>
            /// external properties corresponding to convention generation date
            /// SYS_SentDateConvention_
            /// </summary>
            public const string ProjectMemberSessionConventionSentDate = "SYS_SentDateConvention_{0}";

            /// <summary>
            /// external properties corresponding to attendance generation date
            /// SYS_SentDateAttendance
            /// </summary>
            public const string ProjectMemberSessionAttendanceSentDate = "SYS_SentDateAttendance_{0}";

            /// <summary>
            /// External registration date
            /// </summary>
            public const string ProjectMemberExternalRegistrations = "SYS_EXTERNALREGISTRATIONS";

            /// <summary>
            /// project member (session project member role) auto launched
            /// </summary>
            public const string ProjectMemberAutoLaunched = "SYS_AUTOLAUNCHED";

            /// <summary>
            /// external properties corresponding to session email registration date
            /// SYS_SessionEmailRegistration_
            /// </summary>
            public const string ProjectMemberSessionEmailRegistrationSent = "SYS_SessionEmailRegistration_{0}";

            /// <summary>
            /// external properties corresponding to section code
            /// SYS_SECTION_CODE
            /// </summary>
            public const string SectionCode = "SYS_SECTION_CODE";

            /// <summary>
            /// For section or SPOC, this ext prop define the number schedules per day
            /// </summary>
            public const string SessionsSchedulesPerDay = "SYS_SESSION_SCHEDULES_PERDAY";

            /// <summary>
            /// Le code de la langue avec laquelle l'utilisateur consulte son contenu personnel
            /// </summary>
            public const string PersonalContentLanguage = "SYS_PersonalContentLanguage_{0}";

            /// <summary>
            /// Indique si l'utilisateur a choisi sa langue lors de sa première connexion
            /// </summary>
            public const string HasSetCultureFirstConnection = "SYS_HasSetCultureFirstConnection";

            /// <summary>
            /// For section or SPOC, When setted to "True" the dates will be set manually outside of the project member update made to the general session
            /// </summary>
            public const string SessionNotUpdateLinkedSessionsDate = "SYS_DONTUPDATEDATELINKED";

            /// <summary>
            /// For resource training, indicates if the bean endorsed the member/instructor attendance
            /// </summary>
            public const string ValidateBeanFromResourceTraining = "SYS_ValidateBeanFromResourceTraining";

            /// <summary>
            /// The project member dashboard ideas property
            /// </summary>
            public const string ProjectMemberDashboardIdeas = "DashboardIdeas";

            /// <summary>
            /// The article video
            /// </summary>
            public const string Article_Video = "SYS_Article_Video";

            /// <summary>
            /// The resource training landingpage
            /// </summary>
            public const string LandingPageViewed = "SYS_LandingPageViewed";

            /// <summary>
            /// Personnalization Admin filter learning path sessions
            /// </summary>
            public const string HideFollowUpsTraining = "SYS_HideFollowUpsTraining";

            /// <summary>
            /// resource is subscruption
            /// </summary>
            public const string ResourceIsSubscruption = "SYS_IsSubscruption";

            /// <summary>
            /// External link for resource
            /// </summary>
            public const string ExternalLink = "SYS_ExternalLink";

            /// <summary>
            /// Account created by sso
            /// </summary>
            public const string ProjectMemberCreatedFromSSO = "SYS_ProjectMemberCreatedFromSSO";

            /// <summary>
            /// Account created by open id 
            /// </summary>
            public const string ProjectMemberCreatedFromOpenId = "SYS_ProjectMemberCreatedFromOpenId";
            
            /// <summary>
            /// Veille id for article
            /// </summary>
            public const string Veille = "SYS_VEILLE";


            /// <summary>
            /// Property to exclude an item from other list (slide for example)
            /// </summary>
            public const string Order = "SYS_Order"; 

            /// <summary>
            /// Enable capsule add in resource SYS_EnableCapsuleContent
            /// </summary>
            public const string EnableCapsuleContent = "SYS_EnableCapsuleContent"; 
            
            /// <summary>
            /// primary color in organization
            /// </summary>
            public const string OrganizationPrimaryColor = "SYS_OrganizationPrimaryColor";
            
            /// <summary>
            /// secondary color in organization
            /// </summary>
            public const string OrganizationSecondaryColor = "SYS_OrganizationSecondaryColor";

            /// <summary>
            /// AccountValidation digit
            /// </summary>
            public const string AccountValidationDigit = "SYS_AccountValidationDigit";

            /// <summary>
            /// AccountValidation token
            /// </summary>
            public const string AccountValidationToken = "SYS_AccountValidationToken";

            /// <summary>
            /// the minimal note for a summary homework to pass 
            /// </summary>
            public const string SummayHomeworkMinimalNoteToPass = "SYS_SummayHomeworkMinimalNoteToPass";

            /// <summary>
            /// the minimal note the manager assigned to a summary homework to pass 
            /// </summary>
            public const string SummayHomeworkMinimalAuthorizedNote = "SYS_SummayHomeworkMinimalAuthorizedNote";
            /// <summary>
            /// Corrector instructions for summary homework
            /// </summary>
            public const string SummayHomeworkCorrectorInstructions = "SYS_SummayHomeworkCorrectorInstructions";

            /// <summary>
            /// Sammury homework is a peer correction : we are not using the default correction sceen (a bean is assigned from the begining of the summary homework process)
            /// </summary>
            public const string SummayHomeworkPeerCorrection = "SYS_SummayHomeworkPeerCorrection";

            /// <summary>
            /// Specify the number of corrections required for a specified member and target
            /// </summary>
            public const string SummayHomeworkRequiredCorrectionsForResource = "SYS_SummayHomeworkRequiredCorrectionsForResource";

            /// <summary>
            /// Specify the total number of corrections performed by an individual (evaluator/manager
            /// </summary>
            public const string SummayHomeworkRequiredCorrectionsPerMember = "SYS_SummayHomeworkRequiredCorrectionsPerMember";

            /// <summary>
            /// The required appraisal for a summary homework
            /// </summary>
            public const string SummayHomeworkRequiredAppraisal = "SYS_SummayHomeworkRequiredAppraisal";

            /// <summary>
            /// The speaker
            /// </summary>
            public const string Speaker = "SYS_Speaker";

            /// <summary>
            /// The  format
            /// </summary>
            public const string Format = "SYS_Format";

            /// <summary>
            /// The precision
            /// </summary>
            public const string Precision = "SYS_Precision";

            /// <summary>
            /// The tool used
            /// </summary>
            public const string ToolUsed = "SYS_ToolUsed";

            /// <summary>
            /// The date end of contract
            /// </summary>
            public const string DateEndOfContract = "SYS_DateEndOfContract";
            /// <summary>
            /// The date start of contract
            /// </summary>
            public const string DateStartOfContract = "SYS_DateStartOfContract";

            /// <summary>
            /// Class of SEO constants
            /// </summary>
            public class SEO
            {
                /// <summary>
                /// standard meta properties
                /// </summary>
                public class Standard
                {
                    /// <summary>
                    /// Some words that define the page.
                    /// </summary>
                    public const string Keywords = "SYS_keywords";
                    /// <summary>
                    /// Description of the page.
                    /// </summary>
                    public const string Description = "SYS_Description";
                    /// <summary>
                    /// permanent url
                    /// </summary>
                    public const string PermanentLink = "SYS_PermanentLink";

                }
                /// <summary>
                /// OG (Open graph protocol)
                /// More information: http://ogp.me/
                /// </summary>
                public class Og
                {
                    /// <summary>
                    /// The title of your resource as it should appear within the graph
                    /// </summary>
                    public const string Title = "SYS_og:title";

                    /// <summary>
                    /// The description of your resource as it should appear within the graph
                    /// </summary>
                    public const string Description = "SYS_og:description";
                }
                /// <summary>
                /// Twitter
                /// </summary>
                public class Twitter
                {
                    /// <summary>
                    /// The title of your resource as it should appear within the graph
                    /// </summary>
                    public const string Title = "SYS_twitter:title";
                    /// <summary>
                    /// The description of your resource as it should appear within the graph
                    /// </summary>
                    public const string Description = "SYS_twitter:description";
                }
            }

            /// <summary>
            /// Property that are use for lucca SSO
            /// </summary>
            public class Lucca
            {
                /// <summary>
                /// Class of user constants
                /// </summary>
                public class User
                {
                    /// <summary>
                    /// External identifier of a lucca user
                    /// </summary>
                    public const string ExtPropLuccaUser = "SYS_LuccaUser_Id";
                }

                /// <summary>
                /// Class of organization constants
                /// </summary>
                public class Organization
                {
                    /// <summary>
                    /// External identifier of a lucca organization
                    /// </summary>
                    public const string ExtPropLuccaOrganizationId = "SYS_LuccaOrganization_Id";

                    /// <summary>
                    /// Hierarchy of a lucca organization
                    /// </summary>
                    public const string ExtPropLuccaOrganizationHierarchy = "SYS_LuccaOrganization_Hierarchy";
                }
            }
        }

        /// <summary>
        /// Constants for Resource bean
        /// </summary>
        public class Resource
        {
            /// <summary>
            /// The default color
            /// </summary>
            public const string DefaultColor = "#808080";
        }

        /// <summary>
        /// Constants for Import organisations
        /// </summary>
        public class ImportOrganistions
        {
            /// <summary>
            /// The ADMIN restaurant
            /// </summary>
            public const string ADMIN_RESTAURANT = "Admin restaurant";
            /// <summary>
            /// The ADMIN franchisé
            /// </summary>
            public const string ADMIN_FRANCHISE = "Admin franchisé";

            /// <summary>
            /// The extended property name
            /// </summary>
            public const string ExtProp_Admin_Organisation = "ADMIN_ORGANISATION";
        }

        /// <summary>
        /// Constants Permission
        /// </summary>
        public class Permission
        {
            /// <summary>
            /// Allowed roles constants for permission determination
            /// </summary>
            public class Role
            {
                /// <summary>
                /// Admin part permission 
                /// </summary>
                public const string AdminLearn = "ADM";
                /// <summary>
                /// Back office (admin) of A+ sharing
                /// </summary>
                public const string AdminShare = "ADS";
                /// <summary>
                /// User portal
                /// </summary>
                public const string LearnUser = "USR";
                /// <summary>
                /// Tutor
                /// </summary>
                public const string Tut = "TUT";
                /// <summary>
                /// acceuil back office user (Franchisee and Staff)
                /// </summary>
                public const string ABR = "ABR";
                /// <summary>
                ///trainning Manager (Franchisee and CC)
                /// </summary>
                public const string TrainingManager = "TMN";
                /// <summary>
                /// Community manager (Franchisee and CC)
                /// </summary>
                public const string CommunityManager = "CMN";
                /// <summary>
                /// Educational Creator (Franchisee and Staff)
                /// </summary>
                public const string EducationalCreator = "ECR";
                /// <summary>
                /// LMS manager (Franchisee and Staff)
                /// </summary>
                public const string LmsManager = "LMM";
            }

            /// <summary>
            /// All kind of permission object
            /// </summary>
            public class Object
            {
                /// <summary>
                /// The project
                /// </summary>
                public const string Project = "PRJ";

                /// <summary>
                /// The Event
                /// </summary>
                public const string Event = "EVT";

                /// <summary>
                /// The Spoc
                /// </summary>
                public const string Spoc = "SPO";

                /// <summary>
                /// The planification
                /// </summary>
                public const string Plannification = "EMP";

                /// <summary>
                /// The article
                /// </summary>
                public const string Article = "ART";

                /// <summary>
                /// The message  (email, notification...)
                /// </summary>
                public const string Message = "MES";

                /// <summary>
                /// The stream message
                /// </summary>
                public const string Stream = "SME";

                /// <summary>
                ///  The idea
                /// </summary>
                public const string Idea = "IDE";

                /// <summary>
                /// The comment
                /// </summary>
                public const string Comment = "COM";

                /// <summary>
                ///  The member
                /// </summary>
                public const string Member = "MBR";

                /// <summary>
                ///  The file
                /// </summary>
                public const string File = "FIL";

                /// <summary>
                ///  The theme
                /// </summary>
                public const string Theme = "THM"; 

                /// <summary>
                ///  The tag
                /// </summary>
                public const string Tag = "TAG"; 

                /// <summary>
                ///  The modality
                /// </summary>
                public const string Modality = "MOD"; 

                /// <summary>
                ///  The competences
                /// </summary>
                public const string Competencies = "CMP"; 

                /// <summary>
                ///  The extended properties
                /// </summary>
                public const string ExtendedProperties = "EDP";  

                /// <summary>
                /// The partal parameters
                /// </summary>
                public const string PortalParameters = "PRT";

                /// <summary>
                /// The report access
                /// </summary>
                public const string ReportAcces = "RPA";

                /// <summary>
                /// Group of member
                /// </summary>
                public const string MemberGroup = "MBG";

                /// <summary>
                /// The organization
                /// </summary>
                public const string Organization = "ORG";

                /// <summary>
                /// Lien du profil type avec les droits ajoutés par l'admin outils 
                /// </summary>
                public const string ProfilPermission = "PRP";

                /// <summary>
                /// Permission to send email first connexion
                /// </summary>
                public const string SendEmailFirstConnexion = "EFC";

                /// <summary>
                /// Permission to send call project
                /// </summary>
                public const string CallProject = "SCP";

                /// <summary>
                /// Permission to send good practice
                /// </summary>
                public const string GoodPractice = "SGP";

                /// <summary>
                /// Permission to duplicate resource
                /// </summary>
                public const string DuplicateResource = "DRS";

                /// <summary>
                /// Permission to create studio
                /// </summary>
                public const string Studio = "ACS";

                /// <summary>
                /// Permission to create ScormTheque
                /// </summary>
                public const string ScormTheque = "AST";

                /// <summary>
                /// Export resource to a scorm package
                /// </summary>
                public const string ExportResourceToScorm = "ERS";

                /// <summary>
                /// Send to learningportal permission
                /// </summary>
                public const string SendToLearningPortal = "SLP";

                /// <summary>
                /// Permission to manage newsletter content
                /// </summary>
                public const string Newsletters = "NWL";

                /// <summary>
                /// Permission to manage badges
                /// </summary>
                public const string Badge = "BAD";

                /// <summary>
                /// Permission to manage experience point
                /// </summary>
                public const string ExperiencePoints = "EXP";

                /// <summary>
                /// The community
                /// </summary>
                public const string Community = "CMU";

                /// <summary>
                /// Permission onbooks
                /// </summary>
                public const string Books = "BOK";

                /// <summary>
                /// The collaborator comment
                /// </summary>
                public const string CommentCollaborateur = "CMC";

                /// <summary>
                /// Email
                /// </summary>
                public const string Email = "EMA";

                /// <summary>
                /// Simple Pages
                /// </summary>
                public const string SimplePage = "SIP";

                /// <summary>
                /// Evaluation family
                /// </summary>
                public const string EvaluationFamilies = "EVF";

                /// <summary>
                /// Evaluation
                /// </summary>
                public const string Evaluation = "EVA";

                /// <summary>
                /// Evaluation Question
                /// </summary>
                public const string EvaluationQuestion = "EVQ";

            }

            /// <summary>
            /// All kind of permission actions
            /// </summary>
            public class Action
            {
                /// <summary>
                /// The XML
                /// </summary>
                public const string XML = "XML";

                /// <summary>
                /// The status
                /// </summary>
                public const string Status = "STU";

                /// <summary>
                /// The Edit
                /// </summary>
                public const string Edit = "EDT";

                /// <summary>
                /// The close as duplicated
                /// </summary>
                public const string CloseAsDuplicated = "CAD"; 

                /// <summary>
                /// The email
                /// </summary>
                public const string Email = "EML";

                /// <summary>
                /// The Create
                /// </summary>
                public const string Create = "NEW";

                /// <summary>
                /// The report
                /// </summary>
                public const string Report = "RPT";

                /// <summary>
                /// The List
                /// </summary>
                public const string List = "LST";

                /// <summary>
                /// The Add Tag To Another Resource
                /// </summary>
                public const string AddTagToAnotherResource = "ATG"; 
                
                /// <summary>
                /// The Vote
                /// </summary>
                public const string Vote = "VOT";

                /// <summary>
                /// The Notification
                /// </summary>
                public const string Notification = "NOT"; 

                /// <summary>
                /// The Fire On
                /// </summary> 
                public const string Fire = "FIR";

                /// <summary>
                /// The Highlight
                /// </summary> 
                public const string Highlight = "HLI";

                /// <summary>
                /// The manage invitation
                /// </summary> 
                public const string ManageInvitation = "MGI";

                /// <summary>
                /// The permission
                /// </summary> 
                public const string Permission = "PRM";

                /// <summary>
                /// The Delete
                /// </summary>
                public const string Delete = "DEL";

                /// <summary>
                /// The Add survey
                /// </summary>
                public const string AddSurvey = "SRV";

                /// <summary>
                /// The Delete Tag To Another Resource
                /// </summary>
                public const string DeleteTagToAnotherResource = "RTG";

                /// <summary>
                /// The Send Private Message
                /// </summary>
                public const string SendPrivateMessage = "PRV";

                /// <summary>
                /// The Revision
                /// </summary>
                public const string Revision = "REV";

                /// <summary>
                /// The Invitation
                /// </summary>
                public const string Invitation = "INV";

                /// <summary>
                /// The HTML Zip
                /// </summary>
                public const string HTML = "HTM";

                /// <summary>
                /// The assign
                /// </summary>
                public const string Assign = "ASG";

                /// <summary>
                /// The Newsletter
                /// </summary>
                public const string Newsletter = "NLT";

                /// <summary>
                /// The manage
                /// </summary>
                public const string Manage = "MNG";

                /// <summary>
                /// The Deposit for an import
                /// </summary>
                public const string Depose = "DPS";

                /// <summary>
                /// Access to learning administration
                /// </summary>
                public const string Administer = "ADM";
            }
        }

        /// <summary>
        /// Constants for session variable
        /// </summary>
        public class Session
        {
            /// <summary>
            /// Defines current project id of the session variable (/!\ authorized session variable 24h)
            /// </summary>
            public const string ProjectId = "ProjectId";

            /// <summary>
            /// Define current project object in session variable.
            /// <SessionVariable.Project, [object Project]>
            /// </summary>
            public const string Project = "Project";

            /// <summary>
            /// WARNING : use Community_Project, NOT Project !!!
            /// Community_Project, Community can be the current project (Project) or the community of the current project (do not use Project here)
            /// </summary>
            public const string Community_Project = "Community_Project";                                                   
                                                                                                              

            /// <summary>
            /// Define current project mamber object in session variable.            
            /// <SessionVariable.PMember, [object PMember]>
            /// </summary>
            public const string PMember = "PMember";

            /// <summary>
            /// 1st PMember Id : Community can be the current project (PMember) or the community of the current project (do not use PMember here)
            /// </summary>
            public const string Community_PMember = "Community_PMember";

            /// <summary>
            /// Define current member (module member, not portal member) object in session variable.            
            /// <SessionVariable.Member, object Member>
            /// </summary>
            public const string Member = "Member";

            /// <summary>
            /// Define current member id in session variable.
            /// Different from PMember.Id (Id)
            /// </summary>
            public const string MemberId = "MemberId";

            /// <summary>
            /// Defines if user is on guest mode
            /// </summary>
            public const string GuestMode = "GuestMode";

            /// <summary>
            /// Session key Set by Site -> getAuthkey api get by login (WS_A+Collab)
            /// </summary>
            public const string AuthKey = "AuthKey";

            /// <summary>
            /// The current running scorm session
            /// </summary>
            public const string CurrentScormSession = "CurrentScormSession";

            /// <summary>
            /// [{SCORM_CORE_ENTRY}] Session variable defining the scorm time previously spent by the user in the session object
            /// </summary>
            public const string ScormOldTimeSpent = "Session_ScormOldTimeSpent";

            /// <summary>
            /// [{SCORM_CORE_ENTRY}] Session variable defining the scorm connector session object
            /// </summary>
            public const string ScormConnector = "Session_ScormConnector";

            /// <summary>
            /// Session var defining the scorm connector session
            /// </summary>
            public const string ScormConnectorOriginDomain = "Session_ScormConnectorOriginDomain"; 
            
            /// <summary>
            /// Session var defining the base64 of login@password
            /// </summary>
            public const string ApiAuth = "Session_ApiAuth"; 

            /// <summary>
            /// Session var defining the language of the user
            /// </summary>
            public const string Culture = "Session_Culture";

            /// <summary>
            /// Session variable defining which page called webservices
            /// Called by Services : GetUserInfo
            /// </summary>
            public const string Consumer = "Session_Consumer";
           
            /// <summary>
            /// Session var defining the way of ressource displaid in Search
            ///</summary>
            public const string Search_Display  = "Session_Search_Display";

            /// <summary>
            /// Session var defining view to display by current user 
            ///</summary>
            public const string AdminToolsAccess = "Session_Tools_Access";

            /// <summary>
            /// a session wall to determine how we recommend (per tag or in class associated ressources)
            /// </summary>
            public const string Recommendation_Wall = "Session_Recommendation_Wall";

            /// <summary>
            /// [PAGINATION BACK OFFICE] Defines the pager form state for a specific key
            /// </summary>
            public const string ResourcePagination = "Session_ResourcePagination";

            /// <summary>
            /// [CONNECTED USERS] Number of current connected users
            /// </summary>
            public const string NumberConnectedUsers = "Session_NumberConnectedUsers";

            /// <summary>
            /// [INSTRUCTOR LIST] This session variable defines the project members of an instructor (key in place on formatter)
            /// </summary>
            public const string ProjectMembers = "Session_ProjectMembers_{0}";

            /// <summary>
            /// [BO/BO RESOURCES LIST] This session variable defines the resources for the search (key in place on formatter)
            /// </summary>
            public const string SearchResources = "Session_SearchResources_{0}";

            /// <summary>
            /// [BO/RESOURCES LIST/STUDIO] This session var defines all resources as CoAuthor for projectmember (key in place on formatter)
            /// </summary>
            public const string DraftCoAuthorResources = "DraftCoAuthorResources_{0}";

            /// <summary>
            /// [BO/RESOURCES LIST/STUDIO] This session var defines all resources as CoAuthor for projectmember (key in place on formatter)
            /// </summary>
            public const string PublishedCoAuthorResources = "PublishedCoAuthorResources_{0}";


            /// <summary>
            /// [BO/RESOURCES LIST/STUDIO] This session var defines all resources for projectmember (key in place on formatter)
            /// </summary>
            public const string DraftResources = "DraftResources_{0}";

            /// <summary>
            /// [BO/RESOURCES LIST/STUDIO] This session var defines all resources for projectmember (key in place on formatter)
            /// </summary>
            public const string PublishedResources = "PublishedResources_{0}";

            /// <summary>
            /// [BO/ARTICLES LIST] This session var defines all articles for projectmember (key in place on formatter)
            /// </summary>
            public const string AllArticles = "AllArticles_{0}";

            /// <summary>
            /// [BO/ACCUEIL BO] This session define the current back office member role
            /// </summary>
            public const string CurrentBackOfficeVisibilityRole = "CurrentBackOfficeVisibilityRole";

            /// <summary>
            /// [DATATABLE] session variable that defines the state of the bootstrap data table
            /// </summary>
            public const string BootstrapDataTableState = "Session_BootstrapDataTableState_{0}";


            /// <summary>
            /// [PROMOTION] Promotion type in session
            /// </summary>
            public const string PromotionType = "SYS_PROMOTION_TYPE";

            /// <summary>
            /// [PROMOTION] If the session can be auto generate by scorm
            /// </summary>
            public const string PromotionDisableGenerateSession = "SYS_DISABLE_GENERATE_SESSION";

            /// <summary>
            /// [BO/ACCUEIL BO] This session define the last resource viewed
            /// </summary>
            public const string LastResourceViewed = "SYS_LAST_RESOURCE_VIEW_{0}";

            /// <summary>
            /// Session variable keys on which we store search signatures
            /// </summary>
            public class Search
            {
                /// <summary>
                /// Define current search signature
                /// </summary>
                public const string CurrentPage = "searchSignature";

                /// <summary>
                /// Session var defining the signature of different pages
                /// </summary>
                public const string Signature = "searchSignature";
            }
        }

        /// <summary>
        /// Constants for TempData Variables 
        /// </summary>
        public class TempData
        {
            /// <summary>
            /// [SUPP] TempData var defining the BO Menu should be displayed (no more BO Menu in homepage). Add this variable when you want to display the BO Menu menu.
            /// </summary>
            public const string DisplayBackOfficeMenu = "TempData_DisplayBackOfficeMenu";
        }

        /// <summary>
        /// All kinds of buisiness evenement
        /// </summary>
        public class EventType
        {
            /// <summary>
            /// The event is open to member registration
            /// </summary>
            public const string OPEN = "OPEN";


            /// <summary>
            /// The event is canceled
            /// </summary>
            public const string CANCEL = "CANCELED";

            /// <summary>
            /// The event is open to registration request (request has to be validated)
            /// </summary>
            public const string REQUEST = "REQUEST";

            /// <summary>
            /// No members may register to the event anymore
            /// </summary>
            public const string CLOSED = "CLOSED";
        }

        /// <summary>
        /// Status of event
        /// </summary>
        public class EventStatus
        {
            /// <summary>
            /// Event status codes are plain strings, so any value written to storage or compared
            /// elsewhere must match these spellings and casing exactly. Renaming a value breaks
            /// matches against data already saved under the old spelling.
            /// </summary>
            public const string COMPLETED = "COMPLETED";
            /// <summary>
            /// In-process status code. Like the others it is an exact-match string, and changing it
            /// leaves earlier records unmatched.
            /// </summary>
            public const string INPROCESS = "INPROCESS";
            /// <summary>
            /// Not-started status code. It is compared as a whole string, so a value with different
            /// casing or extra spaces will not be treated as equal.
            /// </summary>
            public const string NOTSTARTED = "NOTSTARTED";
            /// <summary>
            /// ALL sits next to the real statuses but is not one of the three states above. Keep it
            /// distinct from them so that picking every status can never be confused with a single
            /// state.
            /// </summary>
            public const string ALL = "ALL";
        }

        /// <summary>
        /// The message destinations
        /// </summary>
        public class Destination
        {
            /// <summary>
            /// Send to everybody
            /// </summary>
            public const string EVERYBODY = "E";

            /// <summary>
            /// Send to an existing list
            /// </summary>
            public const string LIST = "L";

            /// <summary>
            /// Send to a list and guests
            /// </summary>
            public const string GUEST = "G";

            /// <summary>
            /// Send to somebody privately
            /// </summary>
            public const string PRIVATE = "P";
        }

        /// <summary>
        /// The differents size of images
        /// </summary>
        public class ImageSize
        {
            /// <summary>
            /// The size of the image in his preview size
            /// </summary>
            public const string PREVIEW = "PR_";

            /// <summary>
            /// The size of the image in his normal size
            /// </summary>
            public const string NORMAL = "T1_";

            /// <summary>
            /// The size of the image in his bigger size
            /// </summary>
            public const string BIG = "T2_";
            /// <summary>
            /// The size of the image within a module section
            /// </summary>
            public const string MODULE_SECTION = "MODULE_SECTION_";
        }

        /// <summary>
        /// The constants for the different member status in registration
        /// </summary>
        public class EventRegistrationStatus
        {
            /// <summary>
            /// The pending
            /// </summary>
            public const string PENDING = "PENDING";

            /// <summary>
            /// The member is PENDINGDECISION
            /// </summary>
            public const string PENDINGDECISION = "PENDINGDEC";

            /// <summary>
            /// The member is ACCEPTED
            /// </summary>
            public const string ACCEPTED = "ACCEPTED";

            /// <summary>
            /// The member is DELETED
            /// </summary>
            public const string DELETED = "DELETED";

            /// <summary>
            ///  The member is CANCELED
            /// </summary>
            public const string CANCELED = "CANCELED";

            /// <summary>
            /// the member is REFUSED
            /// </summary>
            public const string REFUSED = "REFUSED";

            /// <summary>
            /// The member is CANCELREQ
            /// </summary>
            public const string CANCELREQ = "CANCELREQ";

            /// <summary>
            /// The member is ABORTede
            /// </summary>
            public const string ABORT = "ABORT";

            /// <summary>
            /// The Member is INCOMPLETE
            /// </summary>
            public const string INCOMPLETE = "INCOMPLETE";
            
        }

        /// <summary>
        /// The constants for the different member request cancellation status
        /// </summary>
        public class RequestCancellationStatus
        {
            /// <summary>
            /// The pending for manager  decision
            /// </summary>
            public const string PENDINGCANCELREG = "PENDINGCANCELREQ";

            /// <summary>
            /// The member is ACCEPTED
            /// </summary>
            public const string ACCEPTED = "ACCEPTED";


            /// <summary>
            /// the member is REFUSED
            /// </summary>
            public const string REFUSED = "REFUSED"; 
        }

        /// <summary>
        /// Constants for the document (file) part
        /// </summary>
        public class Document
        {
            /// <summary>
            /// Constants for classification
            /// </summary>
            public class Code
            {
                /// <summary>
                /// The certificate document database file code
                /// </summary>
                public const string CERTIFICATE_EVENT = "PMDocument_Code_CERTIFICATE_EVENT_";

                /// <summary>
                /// The certificate document database file code
                /// </summary>
                public const string CERTIFICATE_SPOC_SESSION_SECTION = "PMDocument_Code_CERTIFICATE_SPOC_SESSION_SECTION_";

                /// <summary>
                /// The convocation document code
                /// </summary>
                public const string CONVOCATION_SPOC_SESSION_SECTION = "PMDocument_Code_CONVOCATION_SPOC_SESSION_SECTION_";

                /// <summary>
                /// The convention document code
                /// </summary>
                public const string CONVENTION = "PMDocument_Code_CONVENTION_";

                /// <summary>
                /// The Signature sheet code
                /// </summary>
                public const string SIGNATURE_SHEET_SPOC_SESSION_SECTION = "PMDocument_Code_SIGNATURE_SHEET_SPOC_SESSION_SECTION_";

                /// <summary>
                /// The personal document code
                /// </summary>
                public const string PERSONNAL = "PMDocument_Code_Personnal_";
            }

            /// <summary>
            /// Name of the destination in the backoffice (target admin id for bo document)
            /// </summary>
            public const int Target_Admin = -1;
        }

        /// <summary>
        /// Constants for cache manager
        /// </summary>
        public class CacheManager
        {
            /// <summary>
            /// constants for keys
            /// </summary>
            public class Key
            {
                /// <summary>
                /// The panorama
                /// </summary>
                public const string Panorama = "Panorama_{0}_{1}";

                /// <summary>
                /// The cached idea key
                /// </summary>
                public const string Idea = "CachedIdea_{0}";

                /// <summary>
                /// The cached idea full bean key
                /// </summary>
                public const string Idea_Long = "CachedIdeaLong_{0}";

                /// <summary>
                /// The tag by project and key name
                /// </summary>
                public const string Tag = "CachedTag_{0}_{1}";

                /// <summary>
                /// The resource Spoc info wit an object spoc given on parameter
                /// </summary>
                public const string SpocGetInfo = "CachedSpocGetInfo_{0}";
                /// <summary>
                /// The resource Spoc info wit an object spoc given on parameter
                /// </summary>
                public const string SpocBeanGetInfo = "CachedSpocBeanGetInfo_{0}";

                /// <summary>
                /// The right of a project member to have a designer interface
                /// </summary>
                public const string IsPMDesigner = "CachedisPMDesigner_{0}_{1}";

                /// <summary>
                /// IdeaExtProp
                /// </summary>
                public const string IdeaExtProp = "CachedIdeaExtProp_{0}_{1}";

                /// <summary>
                /// The pmember
                /// </summary>
                public const string PMember = "CachedPMember_{0}";

                /// <summary>
                /// Get project member for member, code and community
                /// </summary>
                public const string ProjectMemberId = "CacheProjectMemberId_{0}_{1}_{2}";

                /// <summary>
                /// The member
                /// </summary>
                public const string Member = "CachedMember_{0}";

                /// <summary>
                /// The manager
                /// </summary>
                public const string PMemberManager = "CachedPMemberManager_{0}";

                /// <summary>
                /// The p member get ideas
                /// </summary>
                public const string PMemberGetIdeas = "CachedPMemberGetIdeas_{0}_{1}_{2}_{3}_{4}";

                /// <summary>
                /// The permission
                /// </summary>
                public const string Permission = "CachedPermission_{0}_{1}_{2}_{3}";

                /// <summary>
                /// Is  project member an instructor
                /// </summary>
                public const string IsPmInstructor = "CachedISPmInstructor_{0}";

                /// <summary>
                /// Get member ID from email
                /// </summary>
                public const string GetMemberIdFromEmail = "CachedGetMemberIdFromEmail_{0}";

                /// <summary>
                /// The get system tag
                /// </summary>
                public const string GetSystemTag = "CachedGetSystemTag_{0}_{1}_{2}";

                /// <summary>
                /// The project get info (model projectGetInfo)
                /// </summary>
                public const string ProjectGetInfo = "CachedProjectGetInfo_{0}_{1}";

                /// <summary>
                /// The controller factory cache key
                /// </summary>
                public const string CustomControllersFactory = "CustomControllersFactory_{0}";

                /// <summary>
                /// The project member left menu
                /// </summary>
                public const string Features = "CachedFeatures_{0}";

                /// <summary>
                /// Get notification by type
                /// </summary>
                public const string Notifications = "CachedNotifications_{0}_{1}_{2}_{3}";

                /// <summary>
                /// The p member long
                /// </summary>
                public const string CacheManager_PMember_Long = "CachedPMember_Long_{0}";

                /// <summary>
                /// The p member delegates
                /// </summary>
                public const string CacheManager_PMember_Delegates = "CachedPMember_Delegated_{0}";
                
                /// <summary>
                /// Cache key to save the result of the search service
                /// </summary>
                public const string ProjectMemberResources = "CachedProjectMemberResources_{0}_{1}";
                
                /// <summary>
                /// Cache key for the backoffice resource list and resource creation
                /// </summary>
                public const string ProjectMemberBackOffice = "CachedProjectMemberBackOffice_{0}_{1}_{2}_{3}";
            }

            /// <summary>
            /// The possible expiration time
            /// </summary>
            public class Time
            {
                /// <summary>
                /// The very short time
                /// </summary>
                public const int Very_Short_Time = 1;

                /// <summary>
                /// The short time
                /// </summary>
                public const int Short_Time = 3;

                /// <summary>
                ///  The long time
                /// </summary>
                public const int Long_Time = 60;

                /// <summary>
                /// The very long time
                /// </summary>
                public const int Very_Long_Time = 600;
                /// <summary>
                /// The 30 minutes
                /// </summary>
                public const int ThirtyMinutes = 1800;

                /// <summary>
                /// The ultra very long time
                /// </summary>
                public const int Ultra_Very_Long_Time = 6000;
            }
        }

        /// <summary> 
        /// Constants for trace log table filling
        /// </summary>
        public class TraceLog
        {
            /// <summary>
            /// Verbs contant (what is dones)
            /// </summary>
            public class Verb
            {
                /// <summary>
                /// A resource viewed
                /// </summary>
                public const string Viewed = "viewed";

                /// <summary>
                /// Searched
                /// </summary>
                public const string Searched = "searched";

                /// <summary>
                /// Launched
                /// </summary>
                public const string Launched = "launched";

                /// <summary>
                /// Rated
                /// </summary>
                public const string Rated = "rated";

                /// <summary>
                /// The resource is sent to learn portal
                /// </summary>
                public const string SentToLearn = "sentToLearn";

                /// <summary>
                /// Downnloaded
                /// </summary>
                public const string Downloaded = "downloaded";

                /// <summary>
                /// The file/resource created
                /// </summary>
                public const string Created = "created";

                /// <summary>
                /// The resource updated
                /// </summary>
                public const string Updated = "updated";

                /// <summary>
                /// The resource is cancelled
                /// </summary>
                public const string Canceled = "canceled";

                /// <summary>
                /// Published
                /// </summary>
                public const string Published = "published";

                /// <summary>
                /// Liked
                /// </summary>
                public const string Liked = "liked";

                /// <summary>
                /// Unlike an object
                /// </summary>
                public const string UnLiked = "unliked";

                /// <summary>
                /// Commented
                /// </summary>
                public const string Commented = "commented";

                /// <summary>
                /// Bookmarked
                /// </summary>
                public const string Bookmarked = "bookmarked";

                /// <summary>
                /// Pour les favoris
                /// </summary>
                public const string UnBookmarked = "unbookmarked";

                /// <summary>
                /// Recommended
                /// </summary>
                public const string Recommended = "recommended";

                /// <summary>
                /// Clicked
                /// </summary>
                public const string Clicked = "clicked";
                /// <summary>
                /// Verb written to the trace log when registration takes place. It pairs with
                /// "unregistered" below, so keep both spellings in step, or any lookup that matches
                /// one against the other will fail.
                /// </summary>
                public const string Registered = "registered";
                /// <summary>
                /// Reverse of "registered". Log readers that match on the exact verb text need both
                /// strings to stay lowercase and unchanged.
                /// </summary>
                public const string Unregistered = "unregistered";
                /// <summary>
                /// Verb for a posting action in the trace log. As with every verb here, the stored
                /// text is the lowercase literal, so renaming it splits old and new rows apart.
                /// </summary>
                public const string Posted = "posted";
                /// <summary>
                /// Verb for a deletion in the trace log. Verbs are only lowercase string keys, so
                /// any change must keep the exact text for rows already written.
                /// </summary>
                public const string Deleted = "deleted";

                /// <summary>
                /// the resource/content pinned on stream
                /// </summary>
                public const string Pinned = "pinned";

                /// <summary>
                /// the resource/content unpinned on stream
                /// </summary>
                public const string Unpinned = "unpinned";
                /// <summary>
                /// This holds the same text, "completed", as Verb.Scorm.Completed, and
                /// Verb.Launched likewise matches Verb.Scorm.Launch. A log row cannot tell these
                /// apart by verb alone; its object field, such as "scorm", is what separates them.
                /// Changing one string without the other would split rows that readers expect to
                /// match.
                /// </summary>
                public const string Completed = "completed";

                /// <summary>
                /// The social specify that the object is disabled or enabled
                /// </summary>
                public const string Disabled = "disabled";

                /// <summary>
                /// Different constant to add an object to another object
                /// </summary>
                public const string Added = "added";

                /// <summary>
                /// Different constant to remove an object dependency
                /// </summary>
                public const string Removed = "removed";

                /// <summary>
                /// The resources dropped (from remote to in class session)
                /// </summary>
                public const string Dropped = "dropped";

                /// <summary>
                /// The members imported
                /// </summary>
                public const string Imported = "imported";

                /// <summary>
                /// The xml generated
                /// </summary>
                public const string Generated = "generated";

                /// <summary>
                /// the xml regenerated
                /// </summary>
                public const string Regenerated = "regenerated";

                /// <summary>
                /// This verb indicate if this user are logged in 
                /// </summary>
                public const string LoggedIn = "loggedin";

                /// <summary>
                /// The resource revoked
                /// </summary>
                public const string Revoked = "revoked";

                /// <summary>
                /// the resource unrevoked
                /// </summary>
                public const string Unrevoked = "unrevoked";

                /// <summary>
                /// The SPOC member allowed
                /// </summary>
                public const string Allowed = "allowed";

                /// <summary>
                /// The SPOC member disallowed
                /// </summary>
                public const string Disallowed = "disallowed";

                /// <summary>
                /// The member assigned (user portal access)
                /// </summary>
                public const string Assigned = "assigned";

                /// <summary>
                /// The member unassigned 
                /// </summary>
                public const string Unassigned = "unassigned";

                /// <summary>
                /// Device group assigned to instructor in core role
                /// </summary>
                public const string GroupAssigned = "groupassigned";

                /// <summary>
                /// Device organization assigned to instructor in core role
                /// </summary>
                public const string OrganizationAssigned = "organizationassigned";

                /// <summary>
                /// Device group unassigned to an instructor in core role
                /// </summary>
                public const string GroupUnassigned = "groupunassigned";

                /// <summary>
                /// Device organization unassigned to an instructor in core role
                /// </summary>
                public const string OrganizationUnassigned = "organizationunassigned";

                /// <summary>
                /// Enabled
                /// </summary>
                public const string Enabled = "enabled";
                /// <summary>
                /// Member session registrationStatus and date modification
                /// </summary>
                public const string RegistrationStatusChanged = "registrationstatuschanged";

                /// <summary>
                /// Resource test
                /// </summary>
                public const string Test = "tested";

                /// <summary>
                /// The user connected with the fake connect It's to test the legacy authentification
                /// </summary>
                public const string FakeConnect = "fakeconnect";

                /// <summary>
                /// Verbs constants for scorm
                /// </summary>
                public class Scorm
                {
                    /// <summary>
                    /// A scorm completed
                    /// </summary>
                    public const string Completed = "completed";

                    /// <summary>
                    /// A scorm passed
                    /// </summary>
                    public const string Passed = "passed";

                    /// <summary>
                    /// A scorm failed
                    /// </summary>
                    public const string Failed = "failed";

                    /// <summary>
                    /// A scorm exit
                    /// </summary>
                    public const string Exit = "exited";

                    /// <summary>
                    /// A scorm launch
                    /// </summary>
                    public const string Launch = "launched";

                    /// <summary>
                    ///  A put in scorm
                    /// </summary>
                    public const string Put = "put";

                    /// <summary>
                    /// Scorm status
                    /// </summary>
                    public const string Status = "status";

                    /// <summary>
                    /// A scorm time in cmi.core.total_time, we store the result in the the traceLog result
                    /// </summary>
                    public const string ElapsedTime = "elapsedtime";

                    /// <summary>
                    /// A scorm score in cmi.core.score 
                    /// </summary>
                    public const string Score = "score";
                }
            }

            /// <summary>
            /// Objects constants (on what it is done)
            /// </summary>
            public class Object
            {
                /// <summary>
                /// Action, the result of a test for example
                /// </summary>
                public const string Action = "action";

                /// <summary>
                /// if the user clicked on a modality
                /// </summary>
                public const string Modality = "modality";

                /// <summary>
                /// Scorm
                /// </summary>
                public const string Scorm = "scorm";

                /// <summary>
                /// Resource idea from the core
                /// </summary>
                public const string Resource = "idea";

                /// <summary>
                /// A presential training of A+,  "object_id" => resourceBeanId, "result" => instanceId, "result2" => resourceId
                /// </summary>
                public const string ResourceTraining = "resourcetraining";

                /// <summary>
                /// The object project
                /// </summary>
                public const string Project = "project";

                /// <summary>
                /// Document, for sharing or backoffice
                /// </summary>
                public const string Document = "document";

                /// <summary>
                /// The object project member
                /// </summary>
                public const string ProjectMember = "pmember";

                /// <summary>
                /// The object project member role
                /// </summary>
                public const string ProjectMemberRole = "projectmemberrole";

                /// <summary>
                /// The object project member manager
                /// </summary>
                public const string ProjectMemberManager = "projectmembermanager";

                /// <summary>
                /// The object project member core role
                /// </summary>
                public const string ProjectMemberOrganizationRole = "projectmemberorganizationrole";

                /// <summary>
                /// The object scorm connector idea
                /// </summary>
                public const string ScormConnectorIdea = "ScormConnectorIdea";

                /// <summary>
                /// The story, better knowledges,etc...
                /// </summary>
                public const string Article = "article";

                /// <summary>
                /// The session
                /// </summary>
                public const string Event = "event";

                /// <summary>
                /// The session type
                /// </summary>
                public const string Promotion = "promotion";

                /// <summary>
                /// the main evenement stream
                /// </summary>
                public const string StreamMessage = "streammessage";

                /// <summary>
                /// The learning path
                /// </summary>
                public const string LearningPath = "spoc";

                /// <summary>
                /// A bean in a learning path
                /// </summary>
                public const string LearningPathBean = "bean";

                /// <summary>
                /// personal notes for a profile
                /// </summary>
                public const string PersonalNote = "personalnote";

                /// <summary>
                /// Experience point
                /// </summary>
                public const string ExperiencePoint = "experiencepoint";
                /// <summary>
                /// The attachment or the in attached external link of an evenement
                /// </summary>
                public const string Attachment = "attachment";

                /// <summary>
                /// The animation plan ({animationPlanID}#{CampaignResultID})
                /// </summary>
                public const string AnimationPlan = "animationplan";
                
                /// <summary>
                /// The animation plan action ({animationPlanID}#{CampaignResultID}#{Action})
                /// </summary>
                public const string AnimationPlanAction = "animationplanaction";
                
                /// <summary>
                /// Newsletters
                /// </summary>
                public const string Newsletter = "newsletter";

                /// <summary>
                /// The Badge
                /// </summary>
                public const string Badge = "badge";

                /// <summary>
                /// A simple page
                /// </summary>
                public const string SimplePage = "simplepage";
                
                /// <summary>
                /// A skill
                /// </summary>
                public const string Competency = "competency";

                /// <summary>
                /// A group
                /// </summary>
                public const string Group = "group";

                /// <summary>
                /// Certificate
                /// </summary>
                public const string Certificate = "certificate";

                /// <summary>
                /// External properties
                /// </summary>
                public const string ExternalProperty = "extprop";

                /// <summary>
                /// A instance option value
                /// </summary>
                public const string Option = "option";

                /// <summary>
                /// The instance
                /// </summary>
                public const string Instance = "instance";

                /// <summary>
                /// Organization
                /// </summary>
                public const string Organization = "organization";

                /// <summary>
                /// The comment
                /// </summary>
                public const string Comment = "comment";

                /// <summary>
                /// The comment for message
                /// </summary>
                public const string MessageComment = "mcomment";

                /// <summary>
                /// Theme,
                ///</summary>
                public const string Theme = "theme";

                /// <summary>
                /// Keyword
                ///</summary>
                public const string Keyword = "keyword";

                /// <summary>
                /// HTML template
                ///</summary>
                public const string StudioTemplate = "studiotemplate";

                /// <summary>
                /// media
                ///</summary>
                public const string StudioMedia = "studiomedia";

                /// <summary>
                /// Email template
                ///</summary>
                public const string EmailTemplate = "emailtemplate";

                /// <summary>
                /// Report statistics
                ///</summary>
                public const string CustomReport = "customReport";

                /// <summary>
                /// Object Place
                ///</summary>
                public const string Place = "place";

                /// <summary>
                /// Object ExtPropFamily
                ///</summary>
                public const string ExternalPropertyFamily = "extpropfamily";

                /// <summary>
                /// Object Email
                ///</summary>
                public const string Email = "email";

                /// <summary>
                /// Object IframePackage
                ///</summary>
                public const string IframePackage = "iframepackage";

                /// <summary>
                ///  EvaluationFamily
                ///</summary>
                public const string EvaluationFamily = "evaluationFamily";

                /// <summary>
                ///  Evaluation
                ///</summary>
                public const string Evaluation = "evaluation";

                /// <summary>
                ///  EvaluationQuestion
                ///</summary>
                public const string EvaluationQuestion = "evaluationQuestion";
            }
        }

        /// <summary>
        /// The kind of modality
        /// </summary>
        public class ModalityKind
        {
            /// <summary>
            /// Constant of modality digital
            /// </summary>
            public const string DIGITAL = "JALTAREL_DIGITAL";

            /// <summary>
            /// constant of modality presential in class
            /// </summary>
            public const string PRESENTIAL = "JALTAREL_PRESENTIAL";

            /// <summary>
            /// constant of modality blended in presencial but accessible by distance from supports
            /// </summary>
            public const string BLENDED = "JALTAREL_BLENDED";
        }

        /// <summary>
        /// Scorm related constants (constants found on http://scorm.com/scorm-explained/technical-scorm/run-time/runtime-reference/#section-3)
        /// </summary>
        public class Scorm
        {
            /// <summary>
            /// The scorm is completed
            /// </summary>
            public const string STATUS_COMPLETED = "C";
            /// <summary>
            /// The scorm is terminated
            /// </summary>
            public const string STATUS_TERMINATED = "T";

            /// <summary>
            /// User browsed
            /// </summary>
            public const string STATUS_BROWSED = "B";

            /// <summary>
            /// The scorm is incomplete
            /// </summary>
            public const string STATUS_INCOMPLETE = "I";

            /// <summary>
            /// The scorm is passed
            /// </summary>
            public const string STATUS_PASSED = "P";

            /// <summary>
            /// The scorm is failled
            /// </summary>
            public const string STATUS_FAILED = "F";

            /// <summary>
            /// the user is not registered
            /// </summary>
            public const string PENDING = "PENDING";
            
            /// <summary>
            /// The user is accepted
            /// </summary>
            public const string ACCEPTED = "ACCEPTED";
            
            /// <summary>
            /// The user is refused
            /// </summary>
            public const string REFUSED = "REFUSED";
            
            /// <summary>
            /// The user is deleted
            /// </summary>
            public const string DELETED = "DELETED";
            
            /// <summary>
            /// The user is canceled
            /// </summary>
            public const string CANCELED = "CANCELED";
            
            /// <summary>
            /// The user is absent
            /// </summary>
            public const string ABSENT = "ABSENT";

            /// <summary>
            /// Scorm default version
            /// </summary>
            public const string SCORM_DEFAULT_VERSION = "1.2";

             /// <summary>
            /// Constants for learner completion success status.
            /// </summary>
            public class Success
            {
                /// <summary>
                /// passed constant.
                /// </summary>
                public const string Passed = "passed";

                /// <summary>
                /// failed constant.
                /// </summary>
                public const string Failed = "failed";

                /// <summary>
                /// unknown constant.
                /// </summary>
                public const string Unknown = "unknown";
            }

            /// <summary>
            /// Constants of lesson completion status.
            /// </summary>
            public class Completion
            {
                /// <summary>
                /// completed status constant.
                /// </summary>
                public const string Completed = "completed";

                /// <summary>
                /// incomplete status constant.
                /// </summary>
                public const string Incomplete = "incomplete";

                /// <summary>
                /// unknown status constant.
                /// </summary>
                public const string Unknown = "unknown";
            }
        }

        /// <summary>
        /// Resource Manager constants
        /// </summary>
        public class ResourceManager
        {
            /// <summary>
            /// The delete error data dependencies
            /// </summary>
            public const string DeleteErrorDataDependencies = "tDeleteErrorDataDependencies";
        }

        /// <summary>
        /// Lecture List constant
        /// </summary>
        public class List
        {
            /// <summary>
            /// The resource draft list name
            /// </summary>
            public const string Studio_Resources = "RESOURCE-DRAFT-{0}";

            /// <summary>
            /// The trash list name
            /// </summary>
            public const string Trash = "JALTAREL_TRASH";

            /// <summary>
            /// The hidden list name
            /// </summary>
            public const string Hidden = "JALTAREL_Hidden";

            /// <summary>
            /// The constant of SPOT HIDDENBEAN
            /// </summary>
            public const string SPOCHIDDENBEAN = "SYS_SPOCHIDDENBEAN";

            /// <summary>
            /// The authorized admin identifiers list
            /// </summary>
            public const string AdvancedCustomerAdmins = "JALTAREL_AdvancedCustomerAdmins";

            /// <summary>
            /// The list for when resource is in waiting room mode
            /// </summary>
            public const string WaitingRoomResource = "JALTAREL_WaitingRoomResource";

            /// <summary>
            /// The device siege collaborator header organization id
            /// </summary>
            public const string Collaborateur_Siege = "COLLABORATEUR SIÈGE";

            /// <summary>
            /// The district manager header organization id
            /// </summary>
            public const string District_Manager = "DISTRICT MANAGER";

            /// <summary>
            /// The ops trainer header organization id
            /// </summary>
            public static string OPS_TRAINER = "OPS TRAINER";

            /// <summary>
            /// The header organization id
            /// </summary>
            public const string COORDINATEUR = "COORDINATEUR";

            /// <summary>
            /// The header organization id
            /// </summary>
            public const string CENTRE_FORMATION = "CENTRES";

            /// <summary>
            /// The header organization id
            /// </summary>
            public static string RH_COMPANIE = "RH COMPAGNIE";
        }

        /// <summary>
        /// The constants that determine the ressource search way
        /// </summary>
        public class ResourceSearch
        {
            /// <summary>
            /// Research on most viewed ressources
            /// </summary>
            public const string MostViewed = "mostviewed";

            /// <summary>
            /// Research on most recent ressources
            /// </summary>
            public const string MostRecent = "mostrecent";


            /// <summary>
            /// Research on active ressources
            /// </summary>
            public const string LastActive = "lastactive";


            /// <summary>
            /// Research on most active ressources
            /// </summary>
            public const string MostActice = "mostactive";

            /// <summary>
            /// Research on highighted ressources
            /// </summary>
            public const string Highlighted = "highlighted"; 

            /// <summary>
            /// Research on ressources sorted by points descending from plans
            /// </summary>
            public const string Points = "points"; 

            /// <summary>
            /// Research on ressources sorted by mark descending
            /// </summary>
            public const string BestRated = "bestrated";

            /// <summary>
            /// Research on freemium ressources
            /// </summary>
            public const string Freemium = "freemium";
        }

        /// <summary>
        /// Font awesome constant where we can't use viewbag/html helper or tag builder like the template publish
        /// </summary>
        public class FontAwesomeIcons
        {
            /// <summary>
            /// Delete icon
            /// </summary>
            public const string Delete = "<i class=\"far fa-trash-alt\"></i>";
            
            /// <summary>
            /// Like icon
            /// </summary>
            public const string Like = "<i class=\"fas fa-thumbs-up\"></i>";

            /// <summary>
            /// Unlike icon
            /// </summary>
            public const string Unlike = "<i class=\"far fa-thumbs-up\"></i>";
            
            /// <summary>
            /// Comment icon
            /// </summary>
            public const string Comment = "<i class=\"fas fa-comments\"></i>";

            /// <summary>
            /// Add icon
            /// </summary>
            public const string Add = "<i class=\"fas fa-plus\"></i>";
            
            /// <summary>
            /// Large add icon
            /// </summary>
            public const string Add_LG = "<i class=\"fas fa-plus fa-lg\"></i>";
            
            /// <summary>
            /// Double size add icon
            /// </summary>
            public const string Add_2X = "<i class=\"fas fa-plus fa-2x\"></i>";

            /// <summary>
            /// Close icon
            /// </summary>
            public const string Close = "<i class=\"fas fa-times\"></i>";

            /// <summary>
            /// View icon
            /// </summary>
            public const string View = "<i class=\"fas fa-eye\"></i>";
            
            /// <summary>
            /// Star icon
            /// </summary>
            public const string Star = "<i class=\"fas fa-star\"></i>";

            /// <summary>
            /// Capsule icon
            /// </summary>
            public const string Capsule = "<i class=\"fas fa-capsules\"></i>";
            
            /// <summary>
            /// Module icon
            /// </summary>
            public const string Module = "<i class=\"fas fa-link\"></i>";
            
            /// <summary>
            /// Learning path icon
            /// </summary>
            public const string LearningPath = "<i class=\"fas fa-map\"></i>";
            
            /// <summary>
            /// Calendar icon
            /// </summary>
            public const string Calendar = "<i class=\"far fa-calendar-alt\"></i>";

            /// <summary>
            /// Color icon
            /// </summary>
            public const string Color = "<i class=\"fas fa-palette\"></i>";

            /// <summary>
            /// Large mail to icon
            /// </summary>
            public const string MailTo_LG = "<i class=\"fas fa-envelope-square fa-lg\"></i>";

            /// <summary>
            /// Large phone icon
            /// </summary>
            public const string Phone_LG = "<i class=\"fas fa-phone-square fa-lg\"></i>";

            /// <summary>
            /// Large linkedin icon
            /// </summary>
            public const string Linkedin_LG = "<i class=\"fab fa-linkedin fa-lg\"></i>";

            /// <summary>
            /// Large edit icon
            /// </summary>
            public const string Edit_LG = "<i class=\"fas fa-edit fa-lg\"></i>";

            /// <summary>
            /// Edit icon
            /// </summary>
            public const string Edit = "<i class=\"fas fa-edit\"></i>";

            /// <summary>
            /// File image icon
            /// </summary>
            public const string FileImage = "<i class=\"far fa-file-image\"></i>";

            /// <summary>
            /// Triple size file image icon
            /// </summary>
            public const string FileImage_3X = "<i class=\"far fa-file-image fa-3x\"></i>";

            /// <summary>
            /// Large chart bar icon
            /// </summary>
            public const string ChartBar_LG = "<i class=\"fas fa-chart-bar fa-lg\"></i>";

            /// <summary>
            /// Disable user icon
            /// </summary>
            public const string DisableUser = "<i class=\"fas fa-user-slash\"></i>";

            /// <summary>
            /// Enable user icon
            /// </summary>
            public const string EnableUser = "<i class=\"fas fa-user\"></i>";
            
            /// <summary>
            /// Search icon
            /// </summary>
            public const string Search = "<i class=\"fas fa-search\"></i>";
            
            /// <summary>
            /// Large search icon
            /// </summary>
            public const string Search_LG = "<i class=\"fas fa-search fa-lg\"></i>";
            
            /// <summary>
            /// Double size search icon
            /// </summary>
            public const string Search_2X = "<i class=\"fas fa-search fa-2x\"></i>";
            
            /// <summary>
            /// Check icon
            /// </summary>
            public const string Check = "<i class=\"fas fa-check\"></i>";

            /// <summary>
            /// Double size check icon
            /// </summary>
            public const string Check_2X = "<i class=\"fas fa-check fa-2x\"></i>";

            /// <summary>
            /// Large check icon
            /// </summary>
            public const string Check_LG = "<i class=\"fas fa-check fa-lg\"></i>";
        }

        /// <summary>
        /// The extprop definition view data
        /// </summary>
        public class ExtPropDef
        {
            /// <summary>
            /// A list  definition of ExtDef
            /// </summary>
            public const string List = "list";

            /// <summary>
            /// A bool  definition of ExtDef
            /// </summary>
            public const string Bool = "bool";
            
            /// <summary>
            /// A TextEditor  definition of ExtDef
            /// </summary>
            public const string TextEditor = "texteditor";

            /// <summary>
            /// A TextBox  definition of ExtDef
            /// </summary>
            public const string String = "string";
        }

        /// <summary>
        /// Constants for Animation plan
        /// </summary>
        public class AnimationPlan
        {
            /// <summary>
            /// Constants for session generation
            /// </summary>
            public class Session
            {
                /// <summary>
                /// Session creation date constant
                /// </summary>
                public const string CreationDate = "sessioncdate";
                
                /// <summary>
                /// Session start date constant
                /// </summary>
                public const string StartDate = "sessionstartdate";
                
                /// <summary>
                /// Session end date constant
                /// </summary>
                public const string EndDate = "sessionenddate";
                
                /// <summary>
                /// Session registration date constant
                /// </summary>
                public const string RegistrationDate = "sessionregistrationdate";
                
                /// <summary>
                /// Session specified date constant
                /// </summary>
                public const string SpecificDate = "sessionspecific";
            }
            
            /// <summary>
            /// Constants for digital campaign step
            /// </summary>
            public class Digital
            {
                /// <summary>
                /// The date of the creation of the campaign
                /// </summary>
                public const string CreationDate = "digitalcdate";
                
                /// <summary>
                /// The date of the assignation of the ressource
                /// </summary>
                public const string AssignationDate = "digitalassignationdate";
                
                /// <summary>
                /// The date of the completion date of the ressource (scorm only)
                /// </summary>
                public const string CompletionDate = "digitalcompletiondate";
                
                /// <summary>
                /// The date linked to the ressource in the campaign
                /// </summary>
                public const string TargetDate = "digitaltargetdate";
                
                /// <summary>
                /// The specified date of the digital step
                /// </summary>
                public const string SpecificDate = "digitalspecific";
            }
        }

        /// <summary>
        /// Constant for email
        /// </summary>
        public class Email
        {
            /// <summary>
            /// Portail user emails constants
            /// </summary>
            public class Portal
            {
                /// <summary>
                /// Email sent when an instructor has been added to a section
                /// sent to the instructo
                /// sent from the personal space of the learning referent that made the affectation
                /// </summary>
                public const string SessionInstructorAdded = "SESSION_INSTRUCTOR_ADDED";

                /// <summary>
                /// Email sent when an instructor has been added to a learning path
                /// sent to the instructor
                /// sent from the person that created the learning path
                /// </summary>
                public const string LearningPathInstructorAdded = "LEARNINGPATH_INSTRUCTOR_ADDED";

                /// <summary>
                /// Email sent when a member has signed the convention for any event/section
                /// sent to the user
                /// sent from the person that signed the convention
                /// </summary>
                public const string MemberConvention = "MEMBER_CONVENTION";

                /// <summary>
                /// Email sent when a member has signed the convocation for any training
                /// sent to the user
                /// sent from the person that signed the convocation
                /// </summary>
                public const string MemberConvocation = "MEMBER_CONVOCATION";


                /// <summary>
                /// Email sent to notify that a conventionfor signature has been sent to a member for any event/section
                /// sent to the user
                /// sent from the digital paper service on portal
                /// </summary>
                public const string MemberConventionForSignature = "MEMBER_CONVENTION_FOR_SIGNATURE";

                /// <summary>
                /// Email sent to notify that a convocation for signature has been sent to a member for any event/section
                /// sent to the user
                /// sent from the digital paper service on portal
                /// </summary>
                public const string MemberConvocationForSignature = "MEMBER_CONVOCATION_FOR_SIGNATURE";

                /// <summary>
                /// Email sent to notify that the attendance sheet is available
                /// sent to the user
                /// sent from the system
                /// </summary>
                public const string MemberAttendance = "MEMBER_ATTENDANCE";

                /// <summary>
                /// The resource recommendation
                /// </summary>
                public const string ResourceRecommendation = "RESSOURCE_RECOMMENDATION";

                /// <summary>
                /// Email sent to caller to notify that his session registration from a cancel request has been change 
                /// sent to: member
                /// sent by: portal website (admin back office)
                /// </summary>
                public const string RequestCancellationToCaller = "REQUEST_CANCEL_CALLER";

                /// <summary>
                /// Email sent to caller to notify that his cancel request has been validated
                /// sent to: member
                /// </summary>
                public const string SessionValidateCancellationToCaller = "VALIDATE_CANCEL_CALLER";

                /// <summary>
                /// Email sent to caller to notify that his cancel request has been refused
                /// sent to: member
                /// </summary>
                public const string SessionRefuseCancellationToCaller = "REFUSED_CANCEL_CALLER";


                /// <summary>
                /// Email sent to member about his session registration request
                /// sent to: member
                /// </summary>
                public const string SessionRequestForMember = "SESSION_REQUEST_FOR_MEMBER";

                /// <summary>
                /// Email sent to member when his session registration has been validated
                /// sent to: member
                /// </summary>
                public const string SessionValidateForMember = "SESSION_VALIDATE_FOR_MEMBER"; 
                
                /// <summary>
                /// Email sent to member when his session registration has been refused
                /// sent to: member
                /// </summary>
                public const string SessionRefusedForMember = "SESSION_REFUSED_FOR_MEMBER";

                /// <summary>
                /// Email sent to member when his session registration has been canceled
                /// sent to: member
                /// </summary>
                public const string SessionCancelForMember = "SESSION_CANCEL_FOR_MEMBER";
                
                /// <summary>
                /// Email sent when a referent has been added to a resource
                /// </summary>
                public const string ResourceReferentAdded = "RESOURCE_REFERENT_ADDED";
                
                /// <summary>
                /// Email sent to the admin when a resource has been commented
                /// </summary>
                public const string ResourceComment = "RESOURCE_COMMENT_ADMIN";

                /// <summary>
                /// Email sent to admin when a session registration has been refused
                /// sent to: admin
                /// </summary>
                public const string SessionRefusedForAdmin = "SESSION_REFUSED_FOR_ADMIN";

                /// <summary>
                /// Email sent to admin about a session registration request
                /// sent to: admin
                /// </summary>
                public const string SessionRequestForAdmin = "SESSION_REQUEST_FOR_ADMIN";

                /// <summary>
                /// Email sent to admin when a session registration has been validated
                /// sent to: admin
                /// </summary>
                public const string SessionValidateForAdmin = "SESSION_VALIDATE_FOR_ADMIN";

                /// <summary>
                /// Email sent to admin when a session registration has been canceled
                /// sent to: admin
                /// </summary>
                public const string SessionCancelForAdmin = "SESSION_CANCEL_FOR_ADMIN";

                /// <summary>
                /// Email sent to admin about a cancel request
                /// sent to: admin
                /// </summary>
                public const string RequestCancellationToAdmin = "REQUEST_CANCEL_ADMIN";


                /// <summary>
                /// Email sent with an account activation digit
                /// sent to: member
                /// </summary>
                public const string ActivateAccountByDigit = "ACTIVATE_ACCOUNT_BY_DIGIT";

                /// <summary>
                /// Email sent when the member is delegated for the evaluation
                /// sent to: member (evaluator)
                /// </summary>
                public const string MemberEvaluationEmail = "MEMBER_EVALUATION_EMAIL";
            }

            /// <summary>
            /// Hub emails constants
            /// </summary>
            public class Hub
            {
                /// <summary>
                /// Email notify co-author added to a resource
                /// sent to: member
                /// </summary>
                public const string ResourceCoAuthorAdded = "RESOURCE_COAUTHOR_ADDED";

                /// <summary>
                /// Email notify author switch from resource
                /// sent to: member (new member which has a permission)
                /// sent by: portal website (admin back office)
                /// </summary>
                public const string ResourceAuthorSwitch = "RESOURCE_AUTHOR_SWITCH";

                /// <summary>
                /// The scorm import failed
                /// </summary>
                public const string ScormImportFailed = "SCORM_IMPORT_FAILED";

                /// <summary>
                /// Email sent when an activated his account 
                /// sent to: member 
                /// </summary>
                public const string AccountEnabled = "HUB_ACCOUNT_ENABLED";

                /// <summary>
                /// Email sent to admin when a member activated his LDAP account 
                /// sent to: Admin 
                /// </summary>
                public const string LdapMemberActivationForAdmin = "LDAP_MEMBER_ACTIVATION_FOR_ADMIN";
            }

            /// <summary>
            /// Portal and hub common mails constants
            /// </summary>
            public class Common
            {
                /// <summary>
                /// Email sent when a member has that his password has been reset
                /// sent to: member
                /// </summary>
                public const string ResetPassword = "RESET_PASSWORD";

                /// <summary>
                /// Email sent after a member activation
                /// sent to: member
                /// </summary>
                public const string PostActivation = "MEMBER_POST_ACTIVATION";

                /// <summary>
                /// Email sent on member activation
                /// </summary>
                public const string MemberActivation = "MEMBER_ACTIVATION";

                /// <summary>
                /// Email sent when a member  has created an account
                /// sent to: member
                /// </summary>
                public const string MemberCreated = "MEMBER_CREATED";

                /// <summary>
                /// Email sent from the contact form
                /// </summary>
                public const string ContactForm = "CONTACT_FORM";

                /// <summary>
                /// Email with the session signature link
                /// </summary>
                public const string SessionSignatureLink = "SESSION_SIGNATURE_LINK";

                /// <summary>
                /// Email with the document signature link
                /// </summary>
                public const string DocumentSignatureLink = "DOCUMENT_SIGNATURE_LINK";
            }
        }

        /// <summary>
        /// Constants for organization external id
        /// </summary>
        public class OrganizationExternalId
        {
            /// <summary>
            /// The waiting organization constant
            /// </summary>
            public const string WaitingOrganization = "JALTAREL_WAITINGORGANIZATION";
        }
        
        /// <summary>
        /// Constants for SEO
        /// </summary>
        public class Seo
        {
            /// <summary>
            /// SEO view data keys
            /// </summary>
            public class ViewData
            {
                /// <summary>
                /// The complete description of the page
                /// </summary>
                public const string Description = "ViewDataObjectDescription";

                /// <summary>
                /// The image URL
                /// </summary>
                public const string Illustration = "ViewDataObjectIllustration";

                /// <summary>
                /// The short title of the page
                /// </summary>
                public const string Title = "ViewDataObjectTitle";

            }

            /// <summary>
            /// Standard meta tags
            /// </summary>
            public class Standard
            {
                /// <summary>
                /// Some words that define the page.
                /// </summary>
                public const string Keywords = "keywords";

                /// <summary>
                /// Description of the page.
                /// </summary>
                public const string Description = "description";

                /// <summary>
                /// The purpose of the article in one sentence.
                /// </summary>
                public const string Subject = "subject";

                /// <summary>
                /// Property rights.
                /// </summary>
                public const string Copyright = "copyright";

                /// <summary>
                /// Language of the written word.
                /// </summary>
                public const string Language = "language";

                /// <summary>
                /// Values possible: index, noindex, follow, nofollow, none describe robot index and log journey.
                /// </summary>
                public const string Robots = "robots"; 

                /// <summary>
                /// Document author
                /// </summary>
                public const string Author = "author";

                /// <summary>
                /// Page URL.
                /// </summary>
                public const string Url = "url";

                /// <summary>
                /// Unique identifier document
                /// </summary>
                public const string IdentifierURL = "identifier-URL";

                /// <summary>
                /// Spatial Coverage and Temporal Document, e.g. France, 1900-2010
                /// </summary>
                public const string Coverage = "coverage";

                /// <summary>
                /// Values distribution possible: "global", "local"
                /// </summary>
                public const string Distribution = "distribution";

                /// <summary>
                /// Values rating possible: "safe for kids", "general" and "14 years and over", "mature"
                /// </summary>
                public const string Rating = "rating";

                /// <summary>
                /// Name of the application of the page. For a website in IE, this value will be used in Jump Lists in Windows 7. So it is better not to worry about this and enter as value your site name.
                /// </summary>
                public const string ApplicationName = "application-name";

                /// <summary>
                /// The title of the resource / video...
                /// </summary>
                public const string RessourceTitle = "SYS_Title";
            }

            /// <summary>
            /// DC
            /// </summary>
            public class DC
            {
                /// <summary>
                /// Content language.
                /// </summary>
                public const string Language = "DC.language";

                /// <summary>
                /// Content type
                /// </summary>
                public const string Format = "DC.format";

                /// <summary>
                /// Name of the entity responsible for the publication of the page
                /// </summary>
                public const string Publisher = "DC.publisher";
            }

            /// <summary>
            /// OG
            /// </summary>
            public class Og
            {
                /// <summary>
                /// How the page is indexed or referred to. Unique value for all users. Can be thought of as the page's "OG".
                /// </summary>
                public const string Title = "og:title";

                /// <summary>
                /// The type of good page. Possible values include activity, sport, bar, company, cafe, hotel, restaurant, site, book, movie, product, album, single, game, video.movie and more...
                /// </summary>
                public const string Type = "og:type";

                /// <summary>
                /// The canonical URL of page
                /// </summary>
                public const string Url = "og:url";

                /// <summary>
                /// An image that will appear in posts and the graphics of the page. Three properties URL, HEIGHT and WIDTH can be defined.
                /// </summary>
                public const string Image = "og:image";

                /// <summary>
                /// Name site
                /// </summary>
                public const string SiteName = "og:site_name";

                /// <summary>
                /// The description of the page, such as summary of the page
                /// </summary>
                public const string Description = "og:description";
            }

            /// <summary>
            /// Twitter
            /// </summary>
            public class Twitter
            {
                /// <summary>
                /// Defines the type of Tweet (mandatory) that will be selected by users application will be embed on Twitter.
                /// </summary>
                public const string Card = "twitter:card";

                /// <summary>
                /// canonical URL of the page
                /// </summary>
                public const string Url = "twitter:url";

                /// <summary>
                /// Title of document
                /// </summary>
                public const string Title = "twitter:title";

                /// <summary>
                /// Description of the document
                /// </summary>
                public const string Description = "twitter:description";

                /// <summary>
                /// Image associated with the tweet
                /// </summary>
                public const string Image = "twitter:image";
            }
        }
    }
}
