/*
 * Maps named feature switches onto boolean properties grouped by area of the application, so
 * callers read a property such as GuestMode.Enabled instead of passing a code string around. Every
 * property is a getter that forwards one fixed code to Features.Instance.IsEnabled on each read,
 * so this file stores and caches nothing, and the next access reflects whatever Features then
 * reports. The InheritShare methods that take a projectId pass it to a two-argument Features call.
 * IsEnabled(code, projectId) answers for any project: for the current project inside a web request
 * it asks Features, and otherwise it reads the FEATURE table directly. Every property and method
 * is static, and the nested classes only group related switches.
 */
using System;
using System.Web;


namespace Business
{
    /// <summary>
    /// Declares no fields, so each result depends only on Features.Instance, BusinessCommon and the
    /// database at the moment of the call. Inside this class, the nested class names Action and
    /// DataTable hide System.Action and any imported DataTable, so code added here that needs the
    /// framework types must write the full name.
    /// </summary>
    public class FeaturesManager
    {
        #region resource

        /// <summary>
        /// The string argument is the key Features looks up, and the property name is only its C#
        /// face. Renaming a property leaves behavior unchanged, but editing the string points the
        /// property at a different flag, so copy codes exactly as they are spelled.
        /// </summary>
        public static bool IsDisplayRating => Features.Instance.IsEnabled("RatingEnabled");
        public static bool IsDisplayLike => Features.Instance.IsEnabled("LikeEnabled");

        /// <summary>
        /// Reads ExperiencesEnabled, the same code as ExperiencePoints.IsEnabled, so the two
        /// properties always report the same switch.
        /// </summary>
        public static bool IsExperienceEnabled =>
            Features.Instance.IsEnabled("ExperiencesEnabled");

        public static bool IsThematicEnabled =>
            Features.Instance.IsEnabled("ThematicPageEnabled");

        /// <summary>
        /// Shares ResourceTrainingsEnabled with ResourceTraining.IsEnabled, so turning that one
        /// code on or off moves both properties.
        /// </summary>
        public static bool IsResourceTrainingEnable =>
            Features.Instance.IsEnabled("ResourceTrainingsEnabled");

        /// <summary>
        /// Unlike the external, WBT and Oracle variants below, this one takes no project id and
        /// goes through the single-argument Features call.
        /// </summary>
        public static bool IsInheritShareInternalResourceChanges =>
            Features.Instance.IsEnabled("InheritShareInternalResourceChanges");

        /// <summary>
        /// Passes projectId straight to the two-argument Features.Instance.IsEnabled overload, not
        /// to FeaturesManager.IsEnabled in this file, so the HttpContext check and the direct SQL
        /// read below are not on this path.
        /// </summary>
        public static bool IsInheritShareExternalResourceChanges(int projectId)
        {
            return Features.Instance.IsEnabled("InheritShareExternalResourceChanges", projectId);
        }

        /// <summary>
        /// Follows the same project-scoped pattern as the external variant, keyed by its own code,
        /// so the external, WBT and Oracle settings can differ per project.
        /// </summary>
        public static bool IsInheritShareWBTResourceChanges(int projectId)
        {
            return Features.Instance.IsEnabled("InheritShareWBTResourceChanges", projectId);
        }

        /// <summary>
        /// Third project-scoped switch; like the other two, it returns whatever the two-argument
        /// Features overload reports for the given id.
        /// </summary>
        public static bool IsInheritShareOracleResourceChanges(int projectId)
        {
            return Features.Instance.IsEnabled("InheritShareOracleResourceChanges", projectId);
        }

        /// <summary>
        /// Shares CompetencyEnabled with Competency.IsEnabled further down.
        /// </summary>
        public static bool IsCompetencyEnabled =>
            Features.Instance.IsEnabled("CompetencyEnabled");

        /// <summary>
        /// The stored code itself begins with Is. It is the same code NewsLetter.IsEnabled reads,
        /// so both properties follow one switch.
        /// </summary>
        public static bool IsNewsLetterEnabled =>
            Features.Instance.IsEnabled("IsNewsLetterEnabled");

        /// <summary>
        /// The code is IsFullMVCEnabled, which differs from the property name, so search the
        /// configuration by the string rather than by the property.
        /// </summary>
        public static bool IsFullMVC => Features.Instance.IsEnabled("IsFullMVCEnabled");

        /// <summary>
        /// The code contains a segment that the property name leaves out; when tracing where this
        /// switch is set, search for the string.
        /// </summary>
        public static bool IsNewModuleEnabled =>
            Features.Instance.IsEnabled("IsNewModuleMMHEnabled");

        /// <summary>
        /// Read on each access like the others. A caller that checks it during connection gets the
        /// value at that moment.
        /// </summary>
        public static bool IsSynchroniseDataWBTOnConnexion => Features.Instance.IsEnabled("SynchroniseDataWBTOnConnexion");

        public static bool IsSwitchAuthorEnabled => Features.Instance.IsEnabled("SwitchAuthorEnabled");

        public static bool IsGTMEnabled => Features.Instance.IsEnabled("GTMEnabled");

        #endregion

        #region Check values
        /// <summary>
        /// Answers a flag for an arbitrary project, not only the current one. For the current
        /// project inside a web request it returns Features.Instance.IsEnabled(code) and does not
        /// use projectId. In every other case it runs one scalar query on FEATURE filtered by code
        /// and project. Any missing row, null result or unparsable value gives false, so a code
        /// never configured for that project reads as disabled.
        /// </summary>
        public static bool IsEnabled(string code, int projectId)
        {
            // HttpContext.Current is null outside an ASP.NET request (background work, startup
            // code), so such callers always take the SQL path, even for the current project.
            // Because && short-circuits, BusinessCommon.CurrentProjectId is only read when a
            // request exists.
            if (System.Web.HttpContext.Current != null && projectId == BusinessCommon.CurrentProjectId)
                return Features.Instance.IsEnabled(code);
            // Doubles each single quote, so a code like a'b becomes a''b and stays inside the
            // quoted literal of the query below. projectId needs no such step because it is an int
            // and formats as plain digits. A null code stays null through ?. and adds no
            // characters between the quotes.
            var safeCode = code?.Replace("'", "''");
            // ExecuteScalar's result goes through ?.ToString(). A null result yields a null string
            // and DBNull yields an empty one, and TryParse rejects both. A boolean value prints as
            // True or False, which TryParse accepts regardless of case. Text such as 1 or 0 does
            // not parse and also falls through to false.
            if (bool.TryParse(BusinessCommon.ExecuteScalar($"SELECT ENABLED FROM FEATURE WHERE CODE ='{safeCode}' and projectId={projectId}")?.ToString(), out bool enabled))
                return enabled;
            // Reached on any absent or unreadable result, so a flag that is missing for the
            // project is treated the same as an explicit false.
            return false;
        }

        #endregion

        #region Admin
        /// <summary>
        /// Back-office switches. Each takes no project id and goes through the single-argument
        /// Features call, unlike the InheritShare methods above.
        /// </summary>
        public class Admin
        {
            /// <summary>
            /// Written with a full get block but equivalent to the expression-bodied properties: it
            /// is evaluated again on every read.
            /// </summary>
            public static bool HasAccessToAllDestinationInResourceAdmin
            {
                get
                {
                    return Features.Instance.IsEnabled("HasAccessToAllDestinationInResourceAdmin");
                }
            }
            public static bool HasAccessToAllDestinationInEventAdmin
            {
                get
                {
                    return Features.Instance.IsEnabled("HasAccessToAllDestinationInEventAdmin");
                }
            }

            /// <summary>
            /// The codes in this pair start with an AdminZone prefix that the property names drop.
            /// </summary>
            public static bool ManageSessionsLocationsenabled => Features.Instance.IsEnabled("AdminZoneSessionsLocationEnabled");
            public static bool UpdateAssignationEnabled => Features.Instance.IsEnabled("AdminZoneUpdateAssignationEnabled");
        }
        #endregion

        #region Action
        /// <summary>
        /// Import and export are separate codes, so a project can allow one direction without the
        /// other.
        /// </summary>
        public class Action
        {
            public static bool IsImportEnabled =>
                Features.Instance.IsEnabled("ActionImportEnabled");

            public static bool IsExportEnabled =>
                Features.Instance.IsEnabled("ActionExportEnabled");
        }
        #endregion

        #region CommercialOffer
        /// <summary>
        /// Holds only the nested TMS group; no switch is read at this level.
        /// </summary>
        public class CommercialOffer
        {
            #region TMS
            public class TMS
            {
                /// <summary>
                /// Enabled and DigitalEnabled are independent codes. Nothing here makes the digital
                /// switch depend on the first, so callers that need both must check both.
                /// </summary>
                public static bool Enabled => Features.Instance.IsEnabled("TMSOfferEnabled");

                public static bool DigitalEnabled => Features.Instance.IsEnabled("TMSDigitalOfferEnabled");
            }
            #endregion
        }
        #endregion

        #region Book
        /// <summary>
        /// Single switch. The property reads BookEnabled at each access and does not combine it
        /// with any other flag.
        /// </summary>
        public class Book
        {
            public static bool IsBookEnabled => Features.Instance.IsEnabled("BookEnabled");
        }
        #endregion

        #region GuestMode
        /// <summary>
        /// Enabled is the general guest switch, but no property here combines it with the
        /// page-level codes below. A caller that wants a guest to reach a page only when guest mode
        /// is on must read both.
        /// </summary>
        public class GuestMode
        {
            public static bool Enabled => Features.Instance.IsEnabled("GuestModeEnabled");

            /// <summary>
            /// Each CanAccess code below is a separate switch read through the same single-argument
            /// Features call.
            /// </summary>
            public static bool CanAccessThemesPage => Features.Instance.IsEnabled("CanAccessThemesPage");

            public static bool CanAccessSearchPage => Features.Instance.IsEnabled("CanAccessSearchPage");

            public static bool CanAccessResourcePage => Features.Instance.IsEnabled("CanAccessResourcePage");
            
            public static bool CanAccessArticlePage => Features.Instance.IsEnabled("CanAccessResourcePage");

            /// <summary>
            /// Documents, agreement, document database and upload are four independent codes.
            /// Allowing access to documents does not by itself allow uploading.
            /// </summary>
            public static bool CanAccessDocuments => Features.Instance.IsEnabled("CanAccessDocuments");

            public static bool CanAccessAgreement => Features.Instance.IsEnabled("CanAccessAgreement");

            public static bool CanAccessDocumentDatabase => Features.Instance.IsEnabled("CanAccessDocumentDatabase");

            public static bool CanUploadDocument => Features.Instance.IsEnabled("CanUploadDocument");
        }
        #endregion

        #region Language
        /// <summary>
        /// Data language and display language are separate codes, so a project can store content in
        /// several languages while showing the interface in one, or the reverse.
        /// </summary>
        public class Language
        {
            public static bool IsMultiDataLanguage =>
                Features.Instance.IsEnabled("MultiDataLanguage");

            public static bool IsMultiDisplayLanguage =>
                Features.Instance.IsEnabled("MultiDisplayLanguage");

            /// <summary>
            /// The code is DisplayLanguageContent with no Enabled suffix; copy it as written.
            /// </summary>
            public static bool IsDisplayLanguageContentEnabled =>
                Features.Instance.IsEnabled("DisplayLanguageContent");
        }
        #endregion

        #region Page
        /// <summary>
        /// The landing page switch and the switch for reaching it while connected are independent.
        /// Nothing here requires the first for the second to return true.
        /// </summary>
        public class Page
        {
            public static bool IsLandingPageEnabled =>
                Features.Instance.IsEnabled("LandingPageEnabled");

            public static bool CanAccessLandingPageIfConnectedEnabled =>
                Features.Instance.IsEnabled("CanAccessLandingPageIfConnectedEnabled");
        }
        #endregion

        #region ThirdPartyServices
        /// <summary>
        /// IsWBTEnabled, IsCheckCategoryWBTEnabled and IsAdpPortalEnabled read exactly the same
        /// codes as their namesakes in Keywords, so each pair always agrees.
        /// </summary>
        public class ThirdPartyServices
        {
            public static bool IsWBTEnabled => Features.Instance.IsEnabled("WBTPortalEnabled");

            public static bool IsCheckCategoryWBTEnabled => Features.Instance.IsEnabled("CheckCategoryWBTEnabled");

            /// <summary>
            /// The code is upper case (ADPPortalEnabled) while the property uses Adp; the string is
            /// what counts.
            /// </summary>
            public static bool IsAdpPortalEnabled =>
                Features.Instance.IsEnabled("ADPPortalEnabled");

            /// <summary>
            /// The two switches below carry a ThirdPartyServices prefix in their codes, unlike the
            /// three above.
            /// </summary>
            public static bool IsLuccaEnabled => Features.Instance.IsEnabled("ThirdPartyServicesLuccaEnabled");

            public static bool IsEfficyEnabled => Features.Instance.IsEnabled("ThirdPartyServicesEfficyEnabled");
        }
        #endregion

        #region AnimationPlan
        /// <summary>
        /// The plan itself and its email templates each have their own import and export codes, so
        /// the four transfer switches can be set independently.
        /// </summary>
        public class AnimationPlan
        {
            public static bool IsEnabled =>
                    Features.Instance.IsEnabled("AnimationPlanEnabled");

            public static bool IsImportEnabled =>
                Features.Instance.IsEnabled("AnimationPlanImportEnabled");

            public static bool IsExportEnabled =>
                Features.Instance.IsEnabled("AnimationPlanExportEnabled");

            public static bool IsTemplatesImportEnabled =>
                Features.Instance.IsEnabled("AnimationPlanEmailTemplateImportEnabled");

            public static bool IsTemplatesExportEnabled =>
                Features.Instance.IsEnabled("AnimationPlanEmailTemplateExportEnabled");

            /// <summary>
            /// Search within animation plans has its own code, separate from IsEnabled.
            /// </summary>
            public static bool IsSearchEnabled =>
                Features.Instance.IsEnabled("AnimationPlanSearchEnabled");
        }
        #endregion

        #region Recommendation
        /// <summary>
        /// The code ResourceRecommendation has no Enabled suffix.
        /// </summary>
        public class Recommendation
        {
            public static bool IsEnabled =>
                Features.Instance.IsEnabled("ResourceRecommendation");
        }
        #endregion

        #region Cookie
        /// <summary>
        /// Single switch read on each access; nothing else in this file uses it.
        /// </summary>
        public class Cookie
        {
            public static bool IsMessageEnabled => Features.Instance.IsEnabled("CookieMessageEnabled");
        }
        #endregion

        #region Events
        /// <summary>
        /// Documents is nested one level deeper only to group the registration-sheet switch. Its
        /// code begins with EventRegistration, not with the class names.
        /// </summary>
        public class Events
        {
            public class Documents
            {
                public static bool RegistrationSheetAddOrganizationExternalId
                {
                    get
                    {
                        // Uses the long get-block form; it behaves the same as the
                        // expression-bodied properties.
                        return Features.Instance.IsEnabled("EventRegistrationAddOrganizationExtId");
                    }
                }
            }

            /// <summary>
            /// Codes in this group mix the Events and Event prefixes (EventsEnabled,
            /// EventWeekendEnabled), so copy each string exactly.
            /// </summary>
            public static bool IsEnabled => Features.Instance.IsEnabled("EventsEnabled");

            /// <summary>
            /// Member import and export are separate codes from each other and from IsEnabled.
            /// </summary>
            public static bool IsImportMemberEnabled =>
                Features.Instance.IsEnabled("EventsMemberImportEnabled");

            public static bool IsExportMemberEnabled =>
                Features.Instance.IsEnabled("EventsMemberExportEnabled");

            public static bool IsMapEnabled =>
                Features.Instance.IsEnabled("EventsMapEnabled");

            public static bool IsWeekendEnabled => Features.Instance.IsEnabled("EventWeekendEnabled");
            public static bool IsDestinationEnabled => Features.Instance.IsEnabled("EventDestinationEnabled");
            /// <summary>
            /// One of the longest codes in the file; a near-identical string would reach a
            /// different, probably unset, flag and read as whatever Features returns for it.
            /// </summary>
            public static bool IsRedirectRegistrationToUnlimitedTimeEnabled => Features.Instance.IsEnabled("EventRedirectRegistrationToUnlimitedTimeEnabled");

            /// <summary>
            /// The code ends in Visibility with no Enabled suffix.
            /// </summary>
            public static bool IsLimitedToProjectMemberVisibility => Features.Instance.IsEnabled("EventLimitToProjectMemberVisibility");

            public static bool IsDocumentTabHistoricEnabled => Features.Instance.IsEnabled("EventDocumentTabHistoricEnabled");
        }
        #endregion

        #region Keywords
        /// <summary>
        /// Keywords reuses three codes from ThirdPartyServices below (WBTPortalEnabled,
        /// CheckCategoryWBTEnabled, ADPPortalEnabled). Changing one of those flags affects both
        /// classes.
        /// </summary>
        public class Keywords
        {
            public static bool IsEnabled =>
                Features.Instance.IsEnabled("KeywordsEnabled");

            /// <summary>
            /// Import and export are independent codes with no dependency on IsEnabled in this
            /// code.
            /// </summary>
            public static bool IsImportEnabled =>Features.Instance.IsEnabled("KeywordsImportEnabled");

            public static bool IsExportEnabled =>Features.Instance.IsEnabled("KeywordsExportEnabled");

            public static bool IsSearchEnabled =>
                Features.Instance.IsEnabled("KeywordsEnabled");

            /// <summary>
            /// Duplicates ThirdPartyServices.IsWBTEnabled; both read WBTPortalEnabled.
            /// </summary>
            public static bool IsWBTEnabled => Features.Instance.IsEnabled("WBTPortalEnabled");

            public static bool IsCheckCategoryWBTEnabled => Features.Instance.IsEnabled("CheckCategoryWBTEnabled");

            public static bool IsAdpPortalEnabled =>
                Features.Instance.IsEnabled("ADPPortalEnabled");
        }
        #endregion

        #region Articles
        /// <summary>
        /// The Articles group (ArticlesEnabled, ArticlesSearchEnabled) is separate from the Article
        /// group below, which reads different codes.
        /// </summary>
        public class Articles
        {
            public static bool IsEnabled => Features.Instance.IsEnabled("ArticlesEnabled");

            public static bool IsSearchEnabled => Features.Instance.IsEnabled("ArticlesSearchEnabled");
        }
        #endregion

        #region DocumentDatabase
        /// <summary>
        /// Single switch read through the one-argument Features call.
        /// </summary>
        public class DocumentDatabase
        {
            public static bool IsEnabled => Features.Instance.IsEnabled("DocumentDatabaseEnabled");
        }
        #endregion

        #region SummayHomework
        public class SummayHomework
        {
            public static bool IsEnabled => Features.Instance.IsEnabled("SummayHomeworkEnabled");
        }
        #endregion

        #region Article
        /// <summary>
        /// These codes start with Article, singular, and do not overlap with the Articles group
        /// above.
        /// </summary>
        public class Article
        {
            public static bool NewPageEnabled => Features.Instance.IsEnabled("ArticleNewPage");
            public static bool UploadDocumentsEnabled => Features.Instance.IsEnabled("ArticleUploadDocumentsEnabled");
        }
        #endregion

        #region LearningPath
        /// <summary>
        /// The mission code is LearningPathEnableMission, with Enable in the middle instead of an
        /// Enabled suffix.
        /// </summary>
        public class LearningPath
        {
            public static bool IsEnabled => Features.Instance.IsEnabled("LearningPathEnabled");

            public static bool IsFreeSessionEnabled => Features.Instance.IsEnabled("LearningPathFreeSessionEnabled");

            public static bool IsMissionEnabled => Features.Instance.IsEnabled("LearningPathEnableMission");
        }
        #endregion

        #region Organization
        /// <summary>
        /// Most codes here use the Organizations prefix. The hide-disabled, logo and color codes do
        /// not, and the hide-disabled code spells Organisation with an s.
        /// </summary>
        public class Organization
        {
            public static bool IsEnabled => Features.Instance.IsEnabled("OrganizationEnabled");

            public static bool IsHideDisabledMemberInOrganisationEnabled => Features.Instance.IsEnabled("HideDisabledMemberInOrganisationEnabled");

            /// <summary>
            /// Import and export of organizations and of their members are four separate codes, so
            /// the two directions can be set independently for each.
            /// </summary>
            public static bool IsImportEnabled => Features.Instance.IsEnabled("OrganizationsImportEnabled");

            public static bool IsExportEnabled => Features.Instance.IsEnabled("OrganizationsExportEnabled");

            public static bool IsImportMemberEnabled => Features.Instance.IsEnabled("OrganizationsMemberImportEnabled");

            public static bool IsExportMemberEnabled => Features.Instance.IsEnabled("OrganizationsMemberExportEnabled");

            public static bool IsSearchBarBackOfficeEnabled => Features.Instance.IsEnabled("OrganizationsSearchBarBackofficeEnabled");

            public static bool IsCreationEnabled => Features.Instance.IsEnabled("OrganizationsCreationEnabled");

            /// <summary>
            /// The code starts with OrganizationsShowNoEditableExtProp; copy the abbreviation as
            /// written.
            /// </summary>
            public static bool ShowNoEditableExtPropEnabled => Features.Instance.IsEnabled("OrganizationsShowNoEditableExtPropEnabled");

            /// <summary>
            /// The code spells Transfert as written; lookups need that exact spelling.
            /// </summary>
            public static bool TransfertMemberEnabled => Features.Instance.IsEnabled("OrganizationsTransfertMemberEnabled");

            /// <summary>
            /// The property name includes Member, but the code it reads is
            /// OrganizationsShowDestinationEnabled.
            /// </summary>
            public static bool ShowDestinationMemberEnabled => Features.Instance.IsEnabled("OrganizationsShowDestinationEnabled");

            /// <summary>
            /// Logo and colors per organization are separate codes without the Organizations
            /// prefix.
            /// </summary>
            public static bool ChangeLogoPerOrganizationEnabled => Features.Instance.IsEnabled("ChangeLogoPerOrganizationEnabled");

            public static bool ChangeColorsPerOrganizationEnabled => Features.Instance.IsEnabled("ChangeColorsPerOrganizationEnabled");
        }
        #endregion

        #region ResourceDetail
        /// <summary>
        /// Most codes here carry the ResourceDetails prefix. From the asynchronous-load switch
        /// down, the codes drop it (LoadSessionsAndPlayerAsynchroneEnabled, EnabledAskRequest and
        /// so on).
        /// </summary>
        public class ResourceDetail
        {
            public static bool NavigationEnabled => Features.Instance.IsEnabled("ResourceDetailsNavigationEnabled");

            public static bool HistoryBackEnabled => Features.Instance.IsEnabled("ResourceDetailsHistoryBackEnabled");

            public static bool BookmarkEnabled => Features.Instance.IsEnabled("ResourceDetailsBookmarkEnabled");

            /// <summary>
            /// Evaluate and comment on the detail page are separate codes from the top-level rating
            /// and like switches.
            /// </summary>
            public static bool EvaluateEnabled => Features.Instance.IsEnabled("ResourceDetailsEvaluateEnabled");

            public static bool CommentEnabled => Features.Instance.IsEnabled("ResourceDetailsCommentEnabled");

            public static bool UploadFileEnabled => Features.Instance.IsEnabled("ResourceDetailsUploadFileEnabled");

            public static bool DisplayPublicationDateEnabled => Features.Instance.IsEnabled("ResourceDetailsDisplayPublicationDateEnabled");

            public static bool ShowPromotionsEnabled => Features.Instance.IsEnabled("ResourceDetailsShowPromotionsEnabled");

            public static bool ShowAuthorEnabled => Features.Instance.IsEnabled("ResourceDetailsShowAuthorEnabled");

            public static bool DisplayRelatedResources => Features.Instance.IsEnabled("ResourceDetailsDisplayRelatedResourcesEnabled");
            /// <summary>
            /// The code is LoadSessionsAndPlayerAsynchroneEnabled, with the spelling as written.
            /// </summary>
            public static bool LoadSessionsAndPlayerAsynchroneEnabled => Features.Instance.IsEnabled("LoadSessionsAndPlayerAsynchroneEnabled");

            public static bool EnabledAskRequest => Features.Instance.IsEnabled("EnabledAskRequest");

            /// <summary>
            /// The registered and the registered-and-mandatory variants are two independent codes.
            /// Nothing here makes one imply the other, so callers decide how to combine them.
            /// </summary>
            public static bool EnableCanAccessIfRegistered => Features.Instance.IsEnabled("CanAccessIfRegistered");

            public static bool EnableCanAccessIfRegisteredAndMandatory => Features.Instance.IsEnabled("CanAccessIfRegisteredAndMandatory");

            /// <summary>
            /// The code has no Enabled suffix and no ResourceDetails prefix.
            /// </summary>
            public static bool HideSubscribeInSessionsWhenCapacityIsReached => Features.Instance.IsEnabled("HideSubscribeInSessionsWhenCapacityIsReached");
        }
        #endregion

        #region ResourceItem
        /// <summary>
        /// The property is named ProgressionBarEnabled but reads the longer
        /// ResourceItemDisplayProgressionBarEnabled code.
        /// </summary>
        public class ResourceItem
        {
            public static bool ProgressionBarEnabled => Features.Instance.IsEnabled("ResourceItemDisplayProgressionBarEnabled");
        }
        #endregion

        #region ResourceTraining
        /// <summary>
        /// IsEnabled shares ResourceTrainingsEnabled with the top-level IsResourceTrainingEnable,
        /// so both report the same flag.
        /// </summary>
        public class ResourceTraining
        {
            public static bool IsEnabled =>
                Features.Instance.IsEnabled("ResourceTrainingsEnabled");

            /// <summary>
            /// Auto-declaration and archive have their own codes, separate from IsEnabled.
            /// </summary>
            public static bool IsAutoDeclarationEnabled =>
                Features.Instance.IsEnabled("ResourceTrainingsAutoDeclarationEnabled");

            public static bool IsArchiveEnabled =>
                Features.Instance.IsEnabled("ResourceTrainingsArchiveEnabled");
        }
        #endregion

        #region ResourcesRelated
        /// <summary>
        /// Single switch whose code repeats the property name with the ResourcesRelated prefix.
        /// </summary>
        public class ResourcesRelated
        {
            public static bool UseClassicResourceItem => Features.Instance.IsEnabled("ResourcesRelatedUseClassicResourceItem");
        }
        #endregion

        #region Resources
        /// <summary>
        /// The codes here use a singular Resource prefix even though the class is Resources.
        /// </summary>
        public class Resources
        {
            public static bool ActionLabelEnabled => Features.Instance.IsEnabled("ResourceActionLabelEnabled");

            public static bool IsOrganizationDestinationEnabled =>
                Features.Instance.IsEnabled("ResourceOrganizationDestinationEnabled");

            public static bool SynchronizeExternalEnabled =>
                Features.Instance.IsEnabled("ResourceSynchronizeExternalEnabled");

            public static bool IsShortDescriptionEnabled =>
                Features.Instance.IsEnabled("ResourceShortDescriptionEnabled");
            /// <summary>
            /// Read through the same per-access Features call as the rest of this class.
            /// </summary>
            public static bool IsResourceSetAllOneTimeToCacheAllEnabled =>
                Features.Instance.IsEnabled("ResourceSetAllOneTimeToCacheAllEnabled");
        }
        #endregion

        #region Themes
        /// <summary>
        /// DisplayBackButton reads a code with no Themes prefix, so it may be shared with any other
        /// caller that uses that string.
        /// </summary>
        public class Themes
        {
            public static bool IsEnabled =>
                Features.Instance.IsEnabled("ThemesEnabled");

            public static bool DisplayBackButton =>
                Features.Instance.IsEnabled("DisplayBackButton");

            /// <summary>
            /// Learn matching, duplicate, import, export and search are five separate codes, none
            /// tied to IsEnabled here.
            /// </summary>
            public static bool IsLearnMatchingEnabled =>Features.Instance.IsEnabled("ThemesLearnMatchingEnabled");

            public static bool IsDuplicateEnabled =>Features.Instance.IsEnabled("ThemesDuplicateEnabled");

            public static bool IsImportEnabled =>Features.Instance.IsEnabled("ThemesImportEnabled");

            public static bool IsExportEnabled =>Features.Instance.IsEnabled("ThemesExportEnabled");

            public static bool IsSearchEnabled => Features.Instance.IsEnabled("ThemesSearchEnabled");
        }
        #endregion

        #region Search
        /// <summary>
        /// Sort switches sit in the nested Sort class; the filter and behavior switches are direct
        /// members of Search.
        /// </summary>
        public class Search
        {
            #region Sort
            public class Sort
            {
                /// <summary>
                /// Each sort order has its own code, so any subset of orders can be offered.
                /// </summary>
                public static bool BestLikedEnabled => Features.Instance.IsEnabled("SearchSortBestLikedEnabled");

                public static bool AlphabeticalEnabled => Features.Instance.IsEnabled("SearchSortAlphabeticalEnabled");

                public static bool BestRatedEnabled => Features.Instance.IsEnabled("SearchSortBestRatedEnabled");

                public static bool MostRecentEnabled => Features.Instance.IsEnabled("SearchSortMostRecentEnabled");

                public static bool MostViewedEnabled => Features.Instance.IsEnabled("SearchSortMostViewedEnabled");

                public static bool RelevanceEnabled => Features.Instance.IsEnabled("SearchSortRelevanceEnabled");
            }
            #endregion
            /// <summary>
            /// The code is IsEnableAutoSelectCurrentLanguage, with an Is prefix and Enable rather
            /// than Enabled.
            /// </summary>
            public static bool IsEnabledAutoSelectCurrentLanguage =>Features.Instance.IsEnabled("IsEnableAutoSelectCurrentLanguage");

            public static bool IsEnabledAvailableInLearnFilter =>Features.Instance.IsEnabled("AvailableInLearnFilterEnabled");

            public static bool IsListModeEnabled => Features.Instance.IsEnabled("ListModeEnabled");

            public static bool IsOrganizationFilterEnabled => Features.Instance.IsEnabled("OrganizationFilterEnabled");

            /// <summary>
            /// The property name says themes, but the code it reads is RootCategoryEnabled.
            /// </summary>
            public static bool IsRootThemesEnabled => Features.Instance.IsEnabled("RootCategoryEnabled");

            public static bool OnlyThemesWithResourcesEnabled => Features.Instance.IsEnabled("OnlyThemesWithResourcesEnabled");

            public static bool IsStatusFilterEnabled => Features.Instance.IsEnabled("StatusFilterEnabled");

            public static bool IsScrollSearchEnabled => Features.Instance.IsEnabled("SearchScrollEnabled");

            public static bool IsTagFilterEnabled => Features.Instance.IsEnabled("TagFilterEnabled");

            public static bool IsCompetenciesFilterEnabled => Features.Instance.IsEnabled("SearchCompetenciesFilterEnabled");

            /// <summary>
            /// The code is spelled SearchFreeAccesEnabled as written.
            /// </summary>
            public static bool IsFreeAccessFilterEnabled => Features.Instance.IsEnabled("SearchFreeAccesEnabled");

            public static bool IsBookmarkedFilterEnabled => Features.Instance.IsEnabled("SearchBookmarkedEnabled");

            /// <summary>
            /// Separate from ResourceDetail.HistoryBackEnabled; each reads its own code.
            /// </summary>
            public static bool HistoryBackEnabled => Features.Instance.IsEnabled("SearchHistoryBackEnabled");

            /// <summary>
            /// The code is IsEnableEmptyLanguageChoice, in the same style as the auto-select code
            /// above.
            /// </summary>
            public static bool EmptyLanguageChoiceEnable => Features.Instance.IsEnabled("IsEnableEmptyLanguageChoice");
        }
        #endregion

        #region Badges
        /// <summary>
        /// The master switch is named IsBadgeEnabled rather than IsEnabled as in most groups; it
        /// reads BadgesEnabled.
        /// </summary>
        public class Badges
        {
            public static bool IsBadgeEnabled =>
                Features.Instance.IsEnabled("BadgesEnabled");

            public static bool IsImportEnabled =>
                Features.Instance.IsEnabled("BadgesImportEnabled");

            public static bool IsExportEnabled =>
                Features.Instance.IsEnabled("BadgesExportEnabled");

            public static bool IsSearchEnabled =>
                Features.Instance.IsEnabled("BadgesSearchEnabled");
        }
        #endregion

        #region Community
        /// <summary>
        /// AdminCanBlockMembers has no Community prefix in its code, unlike the other two switches.
        /// </summary>
        public class Community
        {
            public static bool IsEnabled => Features.Instance.IsEnabled("CommunityEnabled");

            public static bool UploadFileEnabled => Features.Instance.IsEnabled("CommunityUploadFileEnabled");

            public static bool AdminCanBlockMembers => Features.Instance.IsEnabled("AdminCanBlockMembers");

        }
        #endregion

        #region Destination
        /// <summary>
        /// Destination import and export and destination-member import and export are four
        /// independent codes.
        /// </summary>
        public class Destination
        {
            public static bool IsEnabled =>
                Features.Instance.IsEnabled("DestinationsEnabled");

            public static bool IsImportEnabled =>
                Features.Instance.IsEnabled("DestinationsImportEnabled");

            public static bool IsExportEnabled =>
                Features.Instance.IsEnabled("DestinationsExportEnabled");

            public static bool IsImportMemberEnabled =>
                Features.Instance.IsEnabled("DestinationsMemberImportEnabled");

            public static bool IsExportMemberEnabled =>
                Features.Instance.IsEnabled("DestinationsMemberExportEnabled");

            public static bool IsSearchEnabled =>
                Features.Instance.IsEnabled("DestinationsSearchEnabled");
        }
        #endregion

        #region Modalities
        /// <summary>
        /// Holds no master IsEnabled switch, only transfer, search and learn-matching codes.
        /// </summary>
        public class Modalities
        {
            public static bool IsImportEnabled =>
                Features.Instance.IsEnabled("ModalitiesImportEnabled");

            public static bool IsExportEnabled =>
                Features.Instance.IsEnabled("ModalitiesExportEnabled");

            public static bool IsSearchEnabled =>
                Features.Instance.IsEnabled("ModalitiesSearchEnabled");

            /// <summary>
            /// Parallels Themes.IsLearnMatchingEnabled but reads its own code.
            /// </summary>
            public static bool IsLearnMatchingEnabled =>
                Features.Instance.IsEnabled("ModalitiesLearnMatchingEnabled");
        }
        #endregion

        #region ExperiencePoints
        /// <summary>
        /// IsEnabled reads ExperiencesEnabled, the same code as the top-level IsExperienceEnabled.
        /// </summary>
        public class ExperiencePoints
        {
            public static bool IsEnabled =>
                Features.Instance.IsEnabled("ExperiencesEnabled");
            public static bool IsImportEnabled =>Features.Instance.IsEnabled("ExperiencesImportEnabled");

            public static bool IsExportEnabled => Features.Instance.IsEnabled("ExperiencesExportEnabled");

            public static bool IsSearchEnabled => Features.Instance.IsEnabled("ExperiencesSearchEnabled");
        }

        #endregion

        #region Competency
        /// <summary>
        /// IsEnabled reads CompetencyEnabled, the same code as the top-level IsCompetencyEnabled.
        /// </summary>
        public class Competency
        {
            public static bool IsEnabled =>
                Features.Instance.IsEnabled("CompetencyEnabled");

            public static bool IsImportEnabled =>Features.Instance.IsEnabled("CompetencyImportEnabled");

            public static bool IsExportEnabled =>Features.Instance.IsEnabled("CompetencyExportEnabled");

            public static bool IsSearchEnabled =>
                Features.Instance.IsEnabled("CompetencySearchEnabled");
        }
        #endregion

        #region Newsletter
        /// <summary>
        /// IsEnabled reads IsNewsLetterEnabled, the same code as the top-level property.
        /// </summary>
        public class NewsLetter
        {
            public static bool IsEnabled =>
                Features.Instance.IsEnabled("IsNewsLetterEnabled");

            public static bool IsImportEnabled =>Features.Instance.IsEnabled("NewsLetterImportEnabled");

            public static bool IsExportEnabled =>Features.Instance.IsEnabled("NewsLetterExportEnabled");

            /// <summary>
            /// This code spells Newsletter with a lower-case l, unlike the import and export codes.
            /// Copy the casing exactly, since whether lookups ignore case depends on Features.
            /// </summary>
            public static bool IsSearchEnabled => Features.Instance.IsEnabled("NewsletterSearchEnabled");
        }
        #endregion

        #region DynamicalExternalProperties
        /// <summary>
        /// Import and export of the properties and of their values are four separate codes, so
        /// definitions can move without values and the reverse.
        /// </summary>
        public class DynamicalExternalProperties
        {
            public static bool IsImportEnabled => Features.Instance.IsEnabled("DynamicalExternalPropertiesImportEnabled");

            public static bool IsExportEnabled => Features.Instance.IsEnabled("DynamicalExternalPropertiesExportEnabled");
            public static bool IsImportValueEnabled => Features.Instance.IsEnabled("DynamicalExternalPropertiesImportValueEnabled");

            public static bool IsExportValueEnabled => Features.Instance.IsEnabled("DynamicalExternalPropertiesExportValueEnabled");

            public static bool IsSearchEnabled => Features.Instance.IsEnabled("DynamicalExternalPropertiesSearchEnabled");
        }
        #endregion
        #region DynamicalExternalPropertiesFamily
        /// <summary>
        /// The family-level switches are independent of the property-level ones above; each reads
        /// its own code.
        /// </summary>
        public class DynamicalExternalPropertiesFamily
        {
            public static bool IsImportEnabled => Features.Instance.IsEnabled("DynamicalExternalPropertiesFamilyImportEnabled");

            public static bool IsExportEnabled => Features.Instance.IsEnabled("DynamicalExternalPropertiesFamilyExportEnabled");

            public static bool IsSearchEnabled => Features.Instance.IsEnabled("DynamicalExternalPropertiesFamilySearchEnabled");
        }
        #endregion

        #region Members
        /// <summary>
        /// Per-field edit switches for external editing sit in EditForExternal; account-wide
        /// switches are direct members.
        /// </summary>
        public class ProjectMember
        {
            public class EditForExternal
            {
                /// <summary>
                /// Every code in this nested class starts with EditProjectMember, and each field
                /// has its own switch.
                /// </summary>
                public static bool IsEditNameEnabled => Features.Instance.IsEnabled("EditProjectMemberNameEnabled");

                public static bool IsEditEmailAndPasswordEnabled =>
                    Features.Instance.IsEnabled("EditProjectMemberEmailAndPasswordEnabled");

                public static bool IsEditAdditionalEmailEnabled => Features.Instance.IsEnabled("EditProjectMemberAdditionalEmailEnabled");

                public static bool IsEditLinkedinEnabled => Features.Instance.IsEnabled("EditProjectMemberLinkedinEnabled");

                public static bool IsEditPhoneEnabled => Features.Instance.IsEnabled("EditProjectMemberPhoneEnabled");

                public static bool IsEditJobEnabled => Features.Instance.IsEnabled("EditProjectMemberJobEnabled");

                public static bool IsEditAvatarEnabled => Features.Instance.IsEnabled("EditProjectMemberAvatarEnabled");

                public static bool IsEditRoleEnabled => Features.Instance.IsEnabled("EditProjectMemberRoleEnabled");

                /// <summary>
                /// The code spells Extended, whatever the property name says.
                /// </summary>
                public static bool IsEditExtentedPropertiesEnabled =>
                    Features.Instance.IsEnabled("EditProjectMemberExtendedPropertiesEnabled");

                public static bool IsEditProfilAndPermissionEnabled =>
                    Features.Instance.IsEnabled("EditProjectMemberProfilAndPermissionEnabled");

                /// <summary>
                /// The code reads Destination; the property keeps its own spelling.
                /// </summary>
                public static bool IsEditDistinationEnabled =>
                    Features.Instance.IsEnabled("EditProjectMemberDestinationEnabled");
            }
            public static bool IsImportEnabled =>
                Features.Instance.IsEnabled("ProjectMemberImportEnabled");

            public static bool IsExportEnabled =>  Features.Instance.IsEnabled("ProjectMemberExportEnabled");

            /// <summary>
            /// This code is separate from EditForExternal's phone and Linkedin switches, so the
            /// member-level and external-edit settings can differ.
            /// </summary>
            public static bool IsEditPhoneAndLinkedinEnabled =>
                Features.Instance.IsEnabled("ProjectMemberEditPhoneAndLinkedinEnabled");

            public static bool IsEmailAsLoginEnabled => Features.Instance.IsEnabled("ProjectMemberEmailAsLoginEnabled");

            public static bool IsRequiredAdditionalEmailEnabled =>
                Features.Instance.IsEnabled("ProjectMemberAdditionalEmailIsRequiredEnabled");

            public static bool CanCreateHubAccount =>
                Features.Instance.IsEnabled("ProjectMemberCanCreateHubAccountEnabled");

            /// <summary>
            /// The code lacks the ProjectMember prefix used by its neighbours.
            /// </summary>
            public static bool WarningAdditionalEmailEnabled =>
                Features.Instance.IsEnabled("WarningAdditionalEmailEnabled");
            public static bool CanActivateDisabledAccount =>
                Features.Instance.IsEnabled("ProjectMemberCanActivateDisabledAccount");
        }
        #endregion

        #region StudioTemplate
        /// <summary>
        /// The codes here start with Template, without the Studio prefix of the class name.
        /// </summary>
        public class StudioTemplate
        {
            public static bool IsImportEnabled =>
                Features.Instance.IsEnabled("TemplateImportEnabled");

            public static bool IsExportEnabled =>
                Features.Instance.IsEnabled("TemplateExportEnabled");

            public static bool IsSearchEnabled =>
                Features.Instance.IsEnabled("TemplateSearchEnabled");
        }
        #endregion

        #region StudioMedia
        /// <summary>
        /// The codes start with Media, without the Studio prefix of the class name.
        /// </summary>
        public class StudioMedia
        {
            public static bool IsImportEnabled =>
                Features.Instance.IsEnabled("MediaImportEnabled");

            public static bool IsExportEnabled =>
                Features.Instance.IsEnabled("MediaExportEnabled");

            public static bool IsSearchEnabled =>
                Features.Instance.IsEnabled("MediaSearchEnabled");
        }
        #endregion

        #region Places
        /// <summary>
        /// The codes use the singular Place prefix.
        /// </summary>
        public class Places
        {
            public static bool IsImportEnabled =>
                Features.Instance.IsEnabled("PlaceImportEnabled");

            public static bool IsExportEnabled =>
                Features.Instance.IsEnabled("PlaceExportEnabled");

            public static bool IsSearchEnabled =>
                Features.Instance.IsEnabled("PlaceSearchEnabled");
        }
        #endregion
        #region CustomReport
        /// <summary>
        /// The Excel and Google Sheet switch and the display-in-report switch are independent of
        /// import and export.
        /// </summary>
        public class CustomReport
        {
            public static bool IsImportEnabled =>
                Features.Instance.IsEnabled("CustomReportImportEnabled");

            public static bool IsExportEnabled =>
                Features.Instance.IsEnabled("CustomReportExportEnabled");

            public static bool IsExcelAndGoogleSheetEnabled =>
                Features.Instance.IsEnabled("CustomReportExcelAndGoogleSheetEnabled");
            public static bool IsDisplayedInReportEnabled =>
                Features.Instance.IsEnabled("CustomReportDisplayInReportEnabled");
        }
        #endregion
        #region Emails
        /// <summary>
        /// IsEmailsEnabled is the general email switch. No property in the nested classes reads it,
        /// so a caller that wants email sending gated by it must check it alongside the specific
        /// switch.
        /// </summary>
        public class Emails
        {
            public static bool IsEmailsEnabled => Features.Instance.IsEnabled("EmailsEnabled");

            public static class General
            {
                public static bool IsImportEnabled => Features.Instance.IsEnabled("EmailsImportEnabled");

                public static bool IsExportEnabled => Features.Instance.IsEnabled("EmailsExportEnabled");

                public static bool IsSearchEnabled => Features.Instance.IsEnabled("EmailsSearchEnabled");

                /// <summary>
                /// The code is EmailsInitializeBoEmails, with the abbreviation as written.
                /// </summary>
                public static bool InitializeBackOfficeEmails => Features.Instance.IsEnabled("EmailsInitializeBoEmails");
            }

            /// <summary>
            /// The codes in this class mix the Event and Email prefixes, so the class name does not
            /// predict the string.
            /// </summary>
            public static class Document
            {
                public static bool IsSendEmailAttendanceEnabled =>
                    Features.Instance.IsEnabled("EventSendEmailAttendanceToTrainerEnabled");

                public static bool IsSendEmailConventionEnabled =>
                    Features.Instance.IsEnabled("EmailSendEmailConventionEnabled");

                public static bool IsSendEmailConventionToCollaboratorsEnabled =>
                    Features.Instance.IsEnabled("EmailSendEmailConventionToCollaboratorsEnabled");

                public static bool IsSendEmailConvocationEnabled =>
                    Features.Instance.IsEnabled("EmailSendEmailConvocationEnabled");

                public static bool IsSendEmailDocumentsAdministrativeEnabled =>
                    Features.Instance.IsEnabled("EventSendEmailDocumentsAdministrativeEnabled");
            }
            /// <summary>
            /// Each registration and cancellation notification has its own code, so any single
            /// message can be turned off without affecting the rest.
            /// </summary>
            public static class Presential
            {
                public static bool IsSendEmailAdminSessionMemberEnabled =>
                    Features.Instance.IsEnabled("EmailSendEmailAdminSessionMemberEnabled");

                /// <summary>
                /// The member and instructor session codes drop the Admin segment used by the admin
                /// code above.
                /// </summary>
                public static bool IsSendEmailMemberSessionMemberEnabled =>
                    Features.Instance.IsEnabled("EmailSendEmailSessionMemberEnabled");

                public static bool IsSendEmailInstructorSessionMemberEnabled =>
                    Features.Instance.IsEnabled("EmailSendEmailSessionInstructorEnabled");
                
                public static bool IsSendEmailRequestRegistrationEnabled =>
                    Features.Instance.IsEnabled("EventSendEmailRequestRegistrationEnabled");
                
                public static bool IsSendEmailRefusedRegistrationEnabled =>
                    Features.Instance.IsEnabled("EventSendEmailRefusedRegistrationEnabled");
                
                public static bool IsSendEmailAcceptedRegistrationEnabled =>
                    Features.Instance.IsEnabled("EventSendEmailAcceptedRegistrationEnabled");

                public static bool IsSendEmailCanceledRegistrationEnabled =>
                    Features.Instance.IsEnabled("EventSendEmailCanceledRegistrationEnabled");

                public static bool IsSendEmailRequestCancellationEnabled =>
                    Features.Instance.IsEnabled("EventSendEmailRequestCancellationEnabled");

                public static bool IsSendEmailRequestCancellationToAuthorEnabled =>
                    Features.Instance.IsEnabled("EventSendEmailRequestCancellationToAuthorEnabled");

                public static bool IsSendEmailPendingRequestCancellationEnabled =>
                    Features.Instance.IsEnabled("EventSendEmailPendingRequestCancellationEnabled");

                public static bool IsSendEmailRefusedRequestCancellationEnabled =>
                    Features.Instance.IsEnabled("EventSendEmailRefusedRequestCancellationEnabled");

                public static bool IsSendEmailAcceptedRequestCancellationEnabled =>
                    Features.Instance.IsEnabled("EventSendEmailAcceptedRequestCancellationEnabled");

                public static bool IsSendEmailRegistrationToLinkedSessionsEnabled =>
                    Features.Instance.IsEnabled("EventSendEmailRegistrationToLinkedSessionsEnabled");

                public static bool IsSendEmailRegistrationToInChargeOfOrganizationEnabled =>
                    Features.Instance.IsEnabled("EventSendEmailRegistrationToInChargeOfOrganizationEnabled");

                public static bool IsSendEmailToAssignerRegistrationEnabled =>
                    Features.Instance.IsEnabled("EventSendEmailToAssignerRegistrationEnabled");

                public static bool IsSendEmailRegistrationToUnlimitedEnabled =>
                    Features.Instance.IsEnabled("EventSendEmailRegistrationToUnlimitedEnabled");
            }

            /// <summary>
            /// Comment, recommendation, referent and validation mails are switched per code.
            /// </summary>
            public static class Resource
            {
                /// <summary>
                /// The code is MailCommentEnabled, not an Email-prefixed string like its
                /// neighbours.
                /// </summary>
                public static bool IsSendEmailCommentEnabled =>
                    Features.Instance.IsEnabled("MailCommentEnabled");

                public static bool IsSendEmailRecommendationEnabled =>
                    Features.Instance.IsEnabled("EmailSendEmailRecommendationEnabled");

                public static bool IsSendEmailHubCoAuthorAddedEnabled =>
                    Features.Instance.IsEnabled("EmailSendEmailRecommendationEnabled");

                public static bool IsSendEmailHubAuthorSwitchEnabled =>
                    Features.Instance.IsEnabled("EmailSendEmailRecommendationEnabled");

                public static bool IsSendEmailReferentEnabled =>
                    Features.Instance.IsEnabled("EmailSendEmailReferentEnabled");

                /// <summary>
                /// The code has no Enabled suffix.
                /// </summary>
                public static bool IsSendEmailValidationByDigit =>
                    Features.Instance.IsEnabled("EmailSendValidationByDigit");
            }

            /// <summary>
            /// Activation, hub account, post-activation and on-creation mails are four separate
            /// codes.
            /// </summary>
            public static class Account
            {
                public static bool IsSendSendEmailActivationMemberEnabled =>
                    Features.Instance.IsEnabled("EmailSendEmailActivationMemberEnabled");

                public static bool IsSendEmailHubMemberAccountEnabled =>
                    Features.Instance.IsEnabled("EmailSendEmailHubMemberAccountEnabled");

                public static bool IsSendEmailPostActivationMemberEnabled =>
                    Features.Instance.IsEnabled("EmailSendEmaPostActivationMemberAccountEnabled");

                /// <summary>
                /// The code is EmailSendOnCreationMemberAccountEnabled, without the repeated Email
                /// segment of its neighbours.
                /// </summary>
                public static bool IsSendEmailOnCreationMemberEnabled =>
                    Features.Instance.IsEnabled("EmailSendOnCreationMemberAccountEnabled");
            }

            /// <summary>
            /// Holds a single switch, for mail after a failed SCORM import.
            /// </summary>
            public static class Scorm
            {
                public static bool IsSendEmailScormImportFailedEnabled =>
                    Features.Instance.IsEnabled("EmailSendEmailScormImportFailedEnabled");
            }
        }
        #endregion
        #region Roles
        /// <summary>
        /// Per-role capability switches sit in nested classes; IsSearchEnabled at the bottom
        /// belongs to Roles itself.
        /// </summary>
        public class Roles
        {
            #region Manager
            /// <summary>
            /// Manager.CanActivateUser and OrganizationInChargeOf.CanActivateUser read different
            /// codes, so the two roles are configured independently.
            /// </summary>
            public class Manager
            {
                public static bool CanActivateUser =>
                    Features.Instance.IsEnabled("ManagerCanActivateUser");
            }
            #endregion

            #region Instructor
            /// <summary>
            /// Each instructor capability is its own code.
            /// </summary>
            public class Instructor
            {
                public static bool CanDisplayAllSessions =>
                    Features.Instance.IsEnabled("InstructorCanDisplayAllSessions");

                public static bool CanSendAttendance =>
                    Features.Instance.IsEnabled("InstructorCanSendAttendance");

                public static bool CanDeclareAbsence =>
                    Features.Instance.IsEnabled("InstructorCanDeclareAbsence");
                /// <summary>
                /// The code says AdminRoles, plural, while the property says AdminRole.
                /// </summary>
                public static bool HasSomeAdminRoleToManageParticipants =>
                    Features.Instance.IsEnabled("InstructorHasSomeAdminRolesToManageParticipants");
            }
            #endregion

            #region Organization in Charge of

            /// <summary>
            /// The create, enable/disable and activate codes are independent; allowing creation
            /// does not allow activation here.
            /// </summary>
            public class OrganizationInChargeOf
            {
                public static bool CanCreateUser =>
                    Features.Instance.IsEnabled("OrganizationInChargeOfCanCreateUser");
                public static bool CanEnableDisableUser =>
                    Features.Instance.IsEnabled("OrganizationInChargeOfCanEnableDisableUser");
                public static bool CanActivateUser =>
                    Features.Instance.IsEnabled("OrganizationInChargeOfCanActivateUser");
            }

            #endregion

            public class Referent
            {

            }
            public static bool IsSearchEnabled =>
                Features.Instance.IsEnabled("RoleSearchEnabled");
        }
        #endregion

        #region Security
        /// <summary>
        /// SCORM checking, extension whitelists and anti-virus scanning are separate codes, grouped
        /// by region only.
        /// </summary>
        public class Security
        {
            #region Scorm
            public static bool IsScormFileCheckerEnabled =>
                Features.Instance.IsEnabled("ScormFileCheckerEnabled");
            #endregion

            #region ExtensionsFileChecker
            /// <summary>
            /// The general whitelist and the SCORM whitelist are two codes, so uploads and SCORM
            /// packages can be checked differently.
            /// </summary>
            public static bool IsWhiteListExtensionFileEnabled =>
                Features.Instance.IsEnabled("WhiteListExtensionFileEnabled");
            public static bool IsScormWhiteListExtensionFileEnabled =>
                Features.Instance.IsEnabled("ScormWhiteListExtensionFileEnabled");
            #endregion
            #region Anti-Virus
            /// <summary>
            /// The anti-virus region holds this one switch.
            /// </summary>
            public static bool IsWindowsDefenderFileEnabled =>
                Features.Instance.IsEnabled("WindowsDefenderFileEnabled");
            #endregion
        }

        #endregion

        #region Planning
        /// <summary>
        /// The code is PlanningEnablePlaceFilter, with Enable in the middle.
        /// </summary>
        public class Planning
        {
            public static bool IsPlaceFilterEnabled =>
                Features.Instance.IsEnabled("PlanningEnablePlaceFilter");
        }

        #endregion

        #region Login
        /// <summary>
        /// Double authentication and single-page redirect apply to login as a whole;
        /// protocol-specific switches sit in SAML and OpenId.
        /// </summary>
        public class Login
        {
            public static bool DoubleAuthenticationEnabled =>
                Features.Instance.IsEnabled("DoubleAuthenticationEnabled");

            public static bool RedirectToSinglePageOnLoginEnabled =>
                Features.Instance.IsEnabled("RedirectToSinglePageOnLoginEnabled");

            #region SAML

            /// <summary>
            /// The create-account, reactivate and mapping switches are separate from IsSSOEnabled,
            /// and nothing here requires it to be on.
            /// </summary>
            public class SAML
            {
                public static bool IsSSOEnabled => Features.Instance.IsEnabled("SamlSSOEnabled");

                public static bool ReactivateUserIfDisabled => Features.Instance.IsEnabled("SamlSSOReactivateUserIfDisabled");

                public static bool CreateAccountIfNotExist => Features.Instance.IsEnabled("SamlSSOCreateAccountIfNotExist");

                /// <summary>
                /// Has no counterpart in OpenId; the code spells Aditionnal as written.
                /// </summary>
                public static bool SamlSSOMapAccountByAditionnalEmail => Features.Instance.IsEnabled("SamlSSOMapAccountByAditionnalEmail");

            }

            #endregion

            #region OpenId

            /// <summary>
            /// Mirrors the SAML group for OpenID with its own codes, minus the additional-email
            /// mapping switch.
            /// </summary>
            public class OpenId
            {
                public static bool IsOpenIdEnabled => Features.Instance.IsEnabled("OpenIdSSOEnabled");

                public static bool ReactivateUserIfDisabled => Features.Instance.IsEnabled("OpenIdSSOReactivateUserIfDisabled");

                public static bool CreateAccountIfNotExist => Features.Instance.IsEnabled("OpenIdSSOCreateAccountIfNotExist");

            }

            #endregion
        }
        #endregion

        #region Signature
        /// <summary>
        /// Session and document signature management are independent codes.
        /// </summary>
        public class Signature
        {
            public static bool CanManageSessionSignatures => Features.Instance.IsEnabled("CanManageSessionSignatures");

            public static bool CanManageDocumentSignatures => Features.Instance.IsEnabled("CanManageDocumentSignatures");
        }
        #endregion

        #region Profile

        /// <summary>
        /// The codes use the Profil prefix. The display switches can each be turned off on their
        /// own.
        /// </summary>
        public class Profil
        {
            public static bool CanUpdateCompetenciesEnabled => Features.Instance.IsEnabled("ProfilCanUpdateCompetencies");

            #region Display Personnalization

            public static bool DisplayIdentityCard => Features.Instance.IsEnabled("ProfilDisplayIdentityCard");

            public static bool DisplayBookmarked => Features.Instance.IsEnabled("ProfilDisplayBookmarked");

            public static bool DisplayCommunity => Features.Instance.IsEnabled("ProfilDisplayCommunity");

            public static bool DisplayComment => Features.Instance.IsEnabled("ProfilDisplayComments");

            public static bool DisplayRecommendation => Features.Instance.IsEnabled("ProfilDisplayRecommendation");

            public static bool DisplayDashboard => Features.Instance.IsEnabled("ProfilDisplayDashboard");

            public static bool DisplayDocument => Features.Instance.IsEnabled("ProfilDisplayDocuments");

            /// <summary>
            /// The property says ResourceTraining, but the code it reads is ProfilDisplayFormation.
            /// </summary>
            public static bool DisplayResourceTraining => Features.Instance.IsEnabled("ProfilDisplayFormation");

            public static bool DisplayPlanning => Features.Instance.IsEnabled("ProfilDisplayPlanning");

            public static bool DisplayUserEmail => Features.Instance.IsEnabled("ProfilDisplayUserEmail");
            #endregion

            /// <summary>
            /// Access to other profiles and a required profile email are separate codes outside the
            /// display region.
            /// </summary>
            public static bool CanAccessOtherProfilEnabled => Features.Instance.IsEnabled("ProfilCanAccessOtherProfil");
            public static bool IsRequiredEmailProfilEnabled => Features.Instance.IsEnabled("ProfilRequiredEmail");

        }

        #endregion

        #region DataTable
        /// <summary>
        /// Single export switch, read at each access through the one-argument Features call.
        /// </summary>
        public class DataTable
        {
            public static bool ExportEnabled => Features.Instance.IsEnabled("DataTableExportEnabled");
        }
        #endregion

        #region Evaluation
        /// <summary>
        /// EvaluationFamily has no master switch, only transfer and search codes, while Evaluation
        /// below adds IsEnabled.
        /// </summary>
        public class EvaluationFamily
        {
            public static bool IsImportEnabled =>
                Features.Instance.IsEnabled("EvaluationFamilyImportEnabled");

            public static bool IsExportEnabled =>
                Features.Instance.IsEnabled("EvaluationFamilyExportEnabled");

            public static bool IsSearchEnabled =>
                Features.Instance.IsEnabled("EvaluationFamilySearchEnabled");
        }

        /// <summary>
        /// Evaluation's import, export and search codes are separate from EvaluationFamily's, so
        /// families and evaluations can be transferred independently.
        /// </summary>
        public class Evaluation
        {
            public static bool IsEnabled =>
                Features.Instance.IsEnabled("EvaluationEnabled");

            public static bool IsImportEnabled =>
                Features.Instance.IsEnabled("EvaluationImportEnabled");

            public static bool IsExportEnabled =>
                Features.Instance.IsEnabled("EvaluationExportEnabled");

            public static bool IsSearchEnabled =>
                Features.Instance.IsEnabled("EvaluationSearchEnabled");
        }
        #endregion
    }
}
