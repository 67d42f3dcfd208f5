/*
 * Keeps per-project on/off switches in a feature service and answers whether a switch is on. The
 * public nested classes of Codes declare the switches as public static fields: the field name is
 * the switch code, its value is the default and its Description attribute is its text. Initialize,
 * run by every constructor call, walks these fields by reflection and creates missing records or
 * refreshes the text of existing ones for BusinessCommon.CurrentProjectId. IsEnabled reads a
 * project's list through SearchFeature, which caches it under a per-project key, while Update and
 * Save change single records through the service. Instance holds one lazily built shared object
 * that Reset discards.
 */
using Business;
using Entities;
using mltctrl;
using Newtonsoft.Json;
using Socle.Contract.FeatureBlock;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Reflection;

namespace Business
{
    /// <summary>
    /// The object has no instance fields; its work happens in the constructor and through the
    /// service and the cache. Building one through Instance or with new runs Initialize, so each
    /// construction makes service calls for whatever project is current at that moment.
    /// </summary>
    public class Features
    {
        /// <summary>
        /// Shared object returned by Instance; null until the first read and again after Reset.
        /// </summary>
        private static Features _feature = null;
        /// <summary>
        /// Lock object used only by the Instance getter to let one thread at a time build the
        /// shared object.
        /// </summary>
        private static readonly object _syncRoot = new object();
        /// <summary>
        /// Returns the shared object and builds it on first use. Because Initialize runs inside
        /// that construction, the first caller pays for the reflection pass and the service round
        /// trips.
        /// </summary>
        public static Features Instance
        {
            get
            {
                // The outer null check lets later reads skip the lock. The inner check, taken
                // under the lock, stops a thread that waited for the lock from building a second
                // object after another thread has already set _feature.
                if (_feature == null)
                {
                    lock (_syncRoot)
                    {
                        if (_feature == null)
                        {
                            // If an exception escapes Initialize, the assignment does not happen
                            // and _feature stays null, so the next Instance read tries to
                            // construct again.
                            _feature = new Features();
                        }
                    }
                }

                return _feature;
            }
        }

        /// <summary>
        /// Public, so callers can build objects apart from the shared one; each such object also
        /// runs the full synchronization pass against the current project.
        /// </summary>
        public Features()
        {
            Initialize();
        }

        /// <summary>
        /// Clears the shared reference without taking the lock. The next Instance read constructs a
        /// new object, which re-runs Initialize with the value BusinessCommon.CurrentProjectId has
        /// at that moment. Objects already handed out keep working, since they hold no state.
        /// </summary>
        public void Reset()
        {
            _feature = null;
        }

        /// <summary>
        /// Aligns the service's records for BusinessCommon.CurrentProjectId with the fields of
        /// Codes. A missing code is created with the field's value as Enabled, and an existing
        /// record only gets Label and Description rewritten, so an Enabled value already stored is
        /// never overwritten here. A changed default in Codes therefore reaches only projects that
        /// have no record for that code yet. Nothing is deleted: renaming a field leaves the old
        /// code's record in place and creates a new one under the new name.
        /// </summary>
        private void Initialize()
        {
            // One service object serves every create and update in the loop. It is disposed when
            // Initialize returns, including when the project id is not positive and nothing else
            // happens.
            using (var _featureService = new Socle.DistributedService.FeatureService())
            {
                // A project id of zero or below skips the whole pass, including the cache removal
                // at the end.
                if (BusinessCommon.CurrentProjectId > 0)
                {
                    // The list is read once before the loop, from the same per-project cache that
                    // IsEnabled uses; the entry is cleared after the loop, so that the next read
                    // sees the switches created during this pass.
                    var features = SearchFeature(BusinessCommon.CurrentProjectId);
                    // GetNestedTypes without flags returns only the public nested types of Codes,
                    // one level deep; FeaturesGroup is nested in Features rather than Codes, so it
                    // is not visited. Each nested class name becomes the Label of its switches,
                    // and the class-level Description attribute is not read.
                    foreach (Type nestedType in typeof(Codes).GetNestedTypes())
                    {
                        // GetFields without flags returns public fields, static and instance
                        // alike. Every field in Codes is static, and that matters because
                        // GetValue(null) below can read only static fields; an instance field
                        // added here would make that call throw.
                        FieldInfo[] fields = nestedType.GetFields();
                        foreach (var field in fields)
                        {
                            // Codes are matched to field names exactly and case-sensitively, so a
                            // stored "gtmenabled" would not match GTMEnabled, and a record named
                            // GTMEnabled would be created beside it. The list is the snapshot
                            // taken before the loop and is not extended by creates, so if two
                            // nested classes declared the same field name, both would be sent to
                            // CreateFeature in one pass.
                            if (features.Any(x => x.Code.Equals(field.Name)) == false)
                            {
                                // The out argument of TryParse always assigns value, and sets it
                                // to false when parsing fails.
                                bool value;

                                // The default passes through its string form. A bool true gives
                                // "True", which TryParse reads as true. A field typed object that
                                // holds false gives "False" and parses as false. A field with no
                                // initializer holds false. Any text that TryParse rejects leaves
                                // value false.
                                bool.TryParse(field.GetValue(null).ToString(), out value);
                                // A failed create is logged with the field name and project id and
                                // the loop moves on, so one rejected record does not stop the
                                // remaining switches from being created.
                                try
                                {
                                    // The Description is found by the attribute's simple type name
                                    // and taken from its first constructor argument; a field
                                    // without such an attribute sends a null Description. For
                                    // example, OrganizationEnabled produces Code
                                    // "OrganizationEnabled", Label "Organization", Description
                                    // "Enable organizations" and Enabled true.
                                    _featureService.CreateFeature(new FeatureDTO
                                    {
                                        ProjectId = BusinessCommon.CurrentProjectId,
                                        Code = field.Name,
                                        Enabled = value,
                                        Label = nestedType.Name,
                                        Description = field.GetCustomAttributesData().Where(x => x.AttributeType.Name == "DescriptionAttribute").Select(x => x.ConstructorArguments[0].Value.ToString()).FirstOrDefault()
                                    });
                                }
                                catch (Exception ex)
                                {
                                    BusinessElmah.Log(ex, string.Format("try create {0} for projectId {1}", field.Name, BusinessCommon.CurrentProjectId));
                                }
                            }
                            else
                            {
                                // Uses the same exact match as the Any check above. When several
                                // stored records share the code, only the first one in the list is
                                // considered.
                                var feature = features.Where(x => x.Code.Equals(field.Name)).FirstOrDefault();
                                // Recomputed the same way as in the create branch, so the stored
                                // text can be compared with the field's current attribute.
                                var fieldDescription = field.GetCustomAttributesData().Where(x => x.AttributeType.Name == "DescriptionAttribute").Select(x => x.ConstructorArguments[0].Value.ToString()).FirstOrDefault();
                                // The record is rewritten only when its Description and its Label
                                // both differ from the field's. Take a stored record with Label
                                // "Events" and Description "Old", and a field in class Events
                                // whose description is "New": the labels are equal, so no update
                                // is sent. With a stored Label "Misc", both differ and both values
                                // are replaced. The description check uses string.Equals, which is
                                // case-sensitive and treats two nulls as equal.
                                if (feature != null && !string.Equals(feature.Description, fieldDescription) && !feature.Label.Equals(nestedType.Name))
                                {
                                    // Enabled is left as stored; only the two text properties are
                                    // set on the object taken from the list that SearchFeature
                                    // returned, before the whole object is sent back.
                                    feature.Description = fieldDescription;
                                    feature.Label = nestedType.Name;
                                    // An exception from UpdateFeature is not caught here. It ends
                                    // the pass, skips the cache removal below and propagates out
                                    // of the constructor.
                                    _featureService.UpdateFeature(feature);
                                }
                            }
                        }
                    }
                    // The key format must stay identical to the one in SearchFeature and
                    // _SearchFeature for this removal to reach the same entry.
                    CacheManager<List<FeatureDTO>>.Remove(string.Format("CachedFeatures_{0}", BusinessCommon.CurrentProjectId));
                }
            }
        }

        /// <summary>
        /// Answers from the stored records only; the default values in Codes are not consulted. A
        /// code with no record for the project, or a null list, yields false. A switch whose field
        /// defaults to true therefore still reads false until Initialize has created its record.
        /// For example, IsEnabled("ArticlesEnabled", 7) reads project 7's list and returns the
        /// Enabled of the record whose Code is "ArticlesEnabled".
        /// </summary>
        public bool IsEnabled(string code, int? projectId = null)
        {
            // Without an explicit id, the current project is used. An explicit id lets callers
            // read another project's switches even though the shared object's Initialize ran only
            // for the project that was current when it was built.
            if (projectId == null)
                projectId = BusinessCommon.CurrentProjectId;

            // The list may come from the cache, so a change made through Update or Save shows here
            // only after the entry for this project has been reloaded.
            var features = SearchFeature(projectId.Value);


            // Guards against a null from the cache layer. An empty list also ends in false,
            // because the lookup below finds nothing.
            if (features != null)
            {
                // The == operator compares strings ordinally and case-sensitively and accepts a
                // null Code without throwing. With duplicate records for one code, the first one
                // in the list decides.
                var feature = features.Where(x => x.Code == code).FirstOrDefault();

                if (feature != null)
                    return feature.Enabled;
            }
            // Reached for an unknown code, a project with no records, or a missing list.
            return false;
        }

        /// <summary>
        /// Returns the project's records through CacheManager under the key
        /// "CachedFeatures_{projectId}", with _SearchFeature as the loader when the entry is
        /// absent. The arguments 600 and false are passed to CacheManager unchanged. IsEnabled,
        /// Initialize and the Remove calls all rely on this exact key format, so it has to change
        /// everywhere at once.
        /// </summary>
        public static List<FeatureDTO> SearchFeature(int projectId)
        {
            // ToList on the loader's result gives the caller a List rather than a lazy sequence.
            var features = CacheManager<List<FeatureDTO>>.Get(string.Format("CachedFeatures_{0}", projectId), () => _SearchFeature(projectId).ToList(), 600, false);
            return features;
        }

        /// <summary>
        /// Loader for SearchFeature. It goes through CacheManager again with the same key, and only
        /// its innermost factory queries the service by project id. The service object lives only
        /// for this call and is disposed when it returns.
        /// </summary>
        private static List<FeatureDTO> _SearchFeature(int projectId)
        {
            using (var _featureService = new Socle.DistributedService.FeatureService())
            {
                // ToList inside the factory turns the query result into a list. What gets cached
                // is therefore data, not an enumeration that would still need the service after it
                // has been disposed.
                var features = CacheManager<List<FeatureDTO>>.Get(string.Format("CachedFeatures_{0}", projectId), () => _featureService.GetByProjectId(projectId).ToList(), 600, false);

                return features;
            }
        }

        /// <summary>
        /// Sets the Enabled flag of one record, found by its id, and writes it back; Label and
        /// Description keep their stored values. The change is also handed to a TraceLogManager
        /// together with the code and the new value.
        /// </summary>
        public void Update(int id, bool enabled)
        {
            // The service is opened for this call only and disposed at the end of the using block.
            using (var _featureService = new Socle.DistributedService.FeatureService())
            {
                // The key's project id comes from Services.Common.CurrentProjectId, not from the
                // record's own ProjectId. The removal runs before the record is read or written.
                CacheManager<string>.Remove(string.Format("CachedFeatures_{0}", Services.Common.CurrentProjectId));

                var feature = _featureService.GetFeatureById(id);
                feature.Enabled = enabled;
                // The whole fetched object is sent back, so every other property it carries is
                // written with the value just read.
                _featureService.UpdateFeature(feature);
                // The TraceLogManager is constructed and not kept. Its arguments are the action
                // "updated", the kind "option", the record id, and an anonymous object with
                // optionCode and optionEnabled.
                new TraceLogManager("updated", "option", feature.Id, new { optionCode = feature.Code, optionEnabled = enabled }, false);
            }
        }

        /// <summary>
        /// Creates or updates one record from import data whose values arrive as strings, keyed by
        /// project id and code. Nothing is done when ProjectId is not a positive integer. Save does
        /// not touch the cache, so IsEnabled can keep returning the previously loaded list until
        /// that project's entry is removed.
        /// </summary>
        public void Save(EntityFeatureImport _feature)
        {
            // One service object is used for the search and the following create or update, and it
            // is disposed when Save returns.
            using (var _featureService = new Socle.DistributedService.FeatureService())
            {
                int projectId;
                // TryParse leaves projectId at 0 for null, empty or non-numeric text, so those
                // rows fail the check below. For example, "42" gives 42 and proceeds, while "x"
                // gives 0 and "-3" gives -3, and both are skipped.
                int.TryParse(_feature.ProjectId, out projectId);
                if (projectId > 0)
                {
                    // Only the exact string "1" means on; "true", "yes", "0", an empty string and
                    // null all give false.
                    bool enabled = _feature.Enabled == "1";
                    // The lookup runs on the service side by code and project rather than through
                    // the cached list, so it sees records created after the cache was filled.
                    var features = _featureService.SearchFeature(new FeatureSearchDTO { Code = _feature.Code, ProjectId = projectId });
                    // An empty result means the code is new for this project and a record is
                    // created; otherwise the existing record is updated.
                    if (!features.Any())
                    {
                        // A new record takes Label and Description straight from the import row,
                        // not from Codes. Initialize rewrites them later only when the code is a
                        // field name in Codes and both texts differ from that field's.
                        _featureService.CreateFeature(new FeatureDTO
                        {
                            ProjectId = projectId,
                            Code = _feature.Code,
                            Enabled = enabled,
                            Label = _feature.Label,
                            Description = _feature.Description
                        });
                        // Returning here keeps the create branch from falling through into the
                        // update below.
                        return;
                    }

                    // With several matches, only the first one is changed. The import values
                    // replace Enabled, Label and Description outright, including with empty or
                    // null text.
                    var feature = features.First();
                    feature.Enabled = enabled;
                    feature.Label = _feature.Label;
                    feature.Description = _feature.Description;
                    _featureService.UpdateFeature(feature);
                }
            }
        }

        /// <summary>
        /// The catalogue that Initialize walks. Each public nested class is one group, and its name
        /// becomes the Label. Each public static field is one switch: its name is the Code, its
        /// value the initial Enabled and its Description attribute the stored text. Every
        /// class-level Description value is the name of a FeaturesGroup member. Adding a field adds
        /// a switch to each project on that project's next Initialize pass; removing a field
        /// deletes nothing.
        /// </summary>
        public static class Codes
        {
            /// <summary>
            /// Switches declared here get the Label "Organization"; the class-level "BackOffice" is
            /// not copied into the records.
            /// </summary>
            [Description("BackOffice")]
            public static class Organization
            {
                [Description("Enable organizations")]
                public static bool OrganizationEnabled = true;
                /// <summary>
                /// Declared as object but holding a boxed bool. Initialize reads it through
                /// ToString, so "False" parses to false just as a bool field would. A value whose
                /// text is not "True" or "False" in any letter case would be created as false.
                /// </summary>
                [Description("Hide Disabled Member In Organisation")]
                public static object HideDisabledMemberInOrganisationEnabled = false;
                [Description("Enable import")]
                public static bool OrganizationsImportEnabled = true;
                [Description("Enable export")]
                public static bool OrganizationsExportEnabled = true;
                [Description("Enable import member")]
                public static bool OrganizationsMemberImportEnabled = true;
                [Description("Enable export member")]
                public static bool OrganizationsMemberExportEnabled = true;
                [Description("Enable search bar backoffice")]
                public static bool OrganizationsSearchBarBackofficeEnabled = true;
                [Description("Enable create organization")]
                public static bool OrganizationsCreationEnabled = true;
                [Description("Enable Show no editable ext prop organization")]
                public static bool OrganizationsShowNoEditableExtPropEnabled = false;
                [Description("Enable transfert  member")]
                public static bool OrganizationsTransfertMemberEnabled = true;
                [Description("Enable show  destination member")]
                public static bool OrganizationsShowDestinationEnabled = false;
                [Description("Enable changing Logo acording to user organization")]
                public static bool ChangeLogoPerOrganizationEnabled = false;
                [Description("Enable changing theme primary and secondary colors acording to user organization")]
                public static bool ChangeColorsPerOrganizationEnabled = false;
            }
            /// <summary>
            /// Field names need not end in Enabled. EventRegistrationAddOrganizationExtId is stored
            /// under exactly that code, and IsEnabled must be given the same string.
            /// </summary>
            [Description("BackOffice")]
            public static class Events
            {
                [Description("Enable events")]
                public static bool EventsEnabled = true;
                [Description("Enable import member")]
                public static bool EventsMemberImportEnabled = true;
                [Description("Enable export member")]
                public static bool EventsMemberExportEnabled = true;
                [Description("Enable map")]
                public static bool EventsMapEnabled = true;
                [Description("Registration Sheet Add Organization External Id enabled")]
                public static bool EventRegistrationAddOrganizationExtId = false;
                [Description("Weekend enabled")]
                public static bool EventWeekendEnabled = true;
                [Description("Destination Enabled")]
                public static bool EventDestinationEnabled = true;
                [Description("Redirect registration to unlimited time  Enabled")]
                public static bool EventRedirectRegistrationToUnlimitedTimeEnabled = false;
                [Description("Limit sessions to collaborator visibility")]
                public static bool EventLimitToProjectMemberVisibility = false;
                [Description("Show documents tab historic form participants")]
                public static bool EventDocumentTabHistoricEnabled = false;
                [Description("Enable incomplete Status")]
                public static bool EventIncompleteStatusEnabled = false;
            }
            /// <summary>
            /// A first pass for a project creates one record here: Code "CookieMessageEnabled",
            /// Label "Cookie", Enabled true, Description "Enable cookie message".
            /// </summary>
            [Description("Presentation")]
            public static class Cookie
            {
                [Description("Enable cookie message")]
                public static bool CookieMessageEnabled = true;
            }
            /// <summary>
            /// Records are matched by code alone, not by group. ArticlesEnabled here and
            /// ArticleEnabled in the Article class are distinct codes only because the names
            /// differ.
            /// </summary>
            [Description("BackOffice")]
            public static class Articles
            {
                [Description("Enable")]
                public static bool ArticlesEnabled = true;
                [Description("Enable search")]
                public static bool ArticlesSearchEnabled = true;
            }
            [Description("BackOffice")]
            public static class DocumentDatabase
            {
                [Description("Enable")]
                public static bool DocumentDatabaseEnabled = true;
            }
            [Description("BackOffice")]
            public static class SummayHomework
            {
                [Description("Enable")]
                public static bool SummayHomeworkEnabled = true;
            }
            [Description("BackOffice")]
            public static class LearningPath
            {
                [Description("Enable learning path (spoc)")]
                public static bool LearningPathEnabled = true;
                [Description("Enable free session")]
                public static bool LearningPathFreeSessionEnabled = true;
                [Description("Enable missions session")]
                public static bool LearningPathEnableMission = false;
            }
            /// <summary>
            /// The class name is copied verbatim, so the Label keeps the underscore:
            /// "Resource_Trainings".
            /// </summary>
            [Description("BackOffice")]
            public static class Resource_Trainings
            {
                [Description("Enable resource training (assignation)")]
                public static bool ResourceTrainingsEnabled = true;
                [Description("Enable auto declaration")]
                public static bool ResourceTrainingsAutoDeclarationEnabled = true;
                [Description("Enable archive")]
                public static bool ResourceTrainingsArchiveEnabled = false;
            }
            [Description("Presentation")]
            public static class Recommendation
            {
                [Description("Enabled")]
                public static bool ResourceRecommendation = true;
            }
            /// <summary>
            /// DisplayBackButton carries no group prefix, so its code has to stay unique across all
            /// groups without one.
            /// </summary>
            [Description("BackOffice")]
            public static class Themes
            {
                [Description("Enabled")]
                public static bool ThemesEnabled = true;
                [Description("Display back button")]
                public static bool DisplayBackButton = true;
                [Description("Enable learn matching")]
                public static bool ThemesLearnMatchingEnabled = true;
                [Description("Enable duplicate")]
                public static bool ThemesDuplicateEnabled = false;
                [Description("Enable import")]
                public static bool ThemesImportEnabled = true;
                [Description("Enable export")]
                public static bool ThemesExportEnabled = true;
                [Description("Enable search")]
                public static bool ThemesSearchEnabled = true;
            }
            [Description("BackOffice")]
            public static class Destinations
            {
                [Description("Enabled")]
                public static bool DestinationsEnabled = true;
                [Description("Enable import")]
                public static bool DestinationsImportEnabled = true;
                [Description("Enable export")]
                public static bool DestinationsExportEnabled = true;
                [Description("Enable import member")]
                public static bool DestinationsMemberImportEnabled = true;
                [Description("Enable export member")]
                public static bool DestinationsMemberExportEnabled = true;
                [Description("Enable search")]
                public static bool DestinationsSearchEnabled = true;
            }
            [Description("BackOffice")]
            public static class Keywords
            {
                [Description("Enabled")]
                public static bool KeywordsEnabled = true;
                [Description("Enable import")]
                public static bool KeywordsImportEnabled = true;
                [Description("Enable export")]
                public static bool KeywordsExportEnabled = true;
                [Description("Enable search")]
                public static bool KeywordsSearchEnabled = true;
            }
            /// <summary>
            /// Every switch in this group starts true, so a project receives all six enabled on its
            /// first pass.
            /// </summary>
            [Description("BackOffice")]
            public static class AnimationPlan
            {
                [Description("Enable or disable animation plans")]
                public static bool AnimationPlanEnabled = true;
                [Description("Enable import")]
                public static bool AnimationPlanImportEnabled = true;
                [Description("Enable export")]
                public static bool AnimationPlanExportEnabled = true;
                [Description("Enable templates import")]
                public static bool AnimationPlanEmailTemplateImportEnabled = true;
                [Description("Enable templates export")]
                public static bool AnimationPlanEmailTemplateExportEnabled = true;
                [Description("Enable search")]
                public static bool AnimationPlanSearchEnabled = true;
            }
            /// <summary>
            /// Template switch codes have no Studio prefix; uniqueness across groups rests on the
            /// field names alone.
            /// </summary>
            [Description("Studio")]
            public static class StudioTemplate
            {
                [Description("Enable import")]
                public static bool TemplateImportEnabled = true;
                [Description("Enable export")]
                public static bool TemplateExportEnabled = true;
                [Description("Enable search")]
                public static bool TemplateSearchEnabled = true;
            }
            [Description("Studio")]
            public static class StudioMedia
            {
                [Description("Enable import")]
                public static bool MediaImportEnabled = true;
                [Description("Enable export")]
                public static bool MediaExportEnabled = true;
                [Description("Enable search")]
                public static bool MediaSearchEnabled = true;
            }
            [Description("BackOffice")]
            public static class Experiences
            {
                [Description("Enable")]
                public static bool ExperiencesEnabled = true;
                [Description("Enable import")]
                public static bool ExperiencesImportEnabled = true;
                [Description("Enable export")]
                public static bool ExperiencesExportEnabled = true;
                [Description("Enable search")]
                public static bool ExperiencesSearchEnabled = true;
            }
            /// <summary>
            /// The class name and the group string coincide here. Because the Label comes from the
            /// class name, renaming the class changes these records' Label only where their stored
            /// Description also differs from the field's.
            /// </summary>
            [Description("Community")]
            public static class Community
            {
                [Description("Enabled")]
                public static bool CommunityEnabled = true;
                [Description("Upload file Enabled")]
                public static bool CommunityUploadFileEnabled = true;
                [Description("Super User can block a user from a community")]
                public static bool AdminCanBlockMembers = false;
            }
            [Description("BackOffice")]
            public static class Competency
            {
                [Description("Enabled")]
                public static bool CompetencyEnabled = true;
                [Description("Enable import")]
                public static bool CompetencyImportEnabled = true;
                [Description("Enable export")]
                public static bool CompetencyExportEnabled = true;
                [Description("Enable search")]
                public static bool CompetencySearchEnabled = true;
            }
            [Description("BackOffice")]
            public static class NewsLetter
            {
                [Description("Enabled")]
                public static bool IsNewsLetterEnabled = true;
                [Description("Enable import")]
                public static bool NewsLetterImportEnabled = true;
                [Description("Enable export")]
                public static bool NewsLetterExportEnabled = true;
                [Description("Enable search")]
                public static bool NewsletterSearchEnabled = true;
            }
            [Description("BackOffice")]
            public static class Action
            {
                [Description("Enable import")]
                public static bool ActionImportEnabled = true;
                [Description("Enable export")]
                public static bool ActionExportEnabled = true;
            }
            /// <summary>
            /// This is the largest group, and its defaults vary per switch.
            /// EmailSendEmailConvocationEnabled starts false and EmailSendEmailSessionMemberEnabled
            /// starts true. These starting values matter only for projects that have no record for
            /// the code yet.
            /// </summary>
            [Description("BackOffice")]
            public static class Emails
            {
                [Description("Enable emails")]
                public static bool EmailsEnabled = true;
                [Description("Enable import")]
                public static bool EmailsImportEnabled = true;
                [Description("Enable export")]
                public static bool EmailsExportEnabled = true;
                [Description("Enable search")]
                public static bool EmailsSearchEnabled = true;
                [Description("Initialize BO emails")]
                public static bool EmailsInitializeBoEmails = true;
                [Description("Convocation enable")]
                public static bool EmailSendEmailConvocationEnabled = false;
                [Description("Convention enable")]
                public static bool EmailSendEmailConventionEnabled = false;
                [Description("Convention send to collaborators enable")]
                public static bool EmailSendEmailConventionToCollaboratorsEnabled = true;
                [Description("Attendance enabled")]
                public static bool EventSendEmailAttendanceToTrainerEnabled = false;
                [Description("Administrative documents enabled")]
                public static bool EventSendEmailDocumentsAdministrativeEnabled = false;
                [Description("Admin session enable")]
                public static bool EmailSendEmailAdminSessionMemberEnabled = false;
                [Description("Member session enable")]
                public static bool EmailSendEmailSessionMemberEnabled = true;
                [Description("Instructor session enable")]
                public static bool EmailSendEmailSessionInstructorEnabled = true;
                [Description("Request cancellation enabled")]
                public static bool EventSendEmailRequestCancellationEnabled = true;
                [Description("Request cancellation to author enabled")]
                public static bool EventSendEmailRequestCancellationToAuthorEnabled = true;
                [Description("Pending request cancellation enabled")]
                public static bool EventSendEmailPendingRequestCancellationEnabled = false;
                [Description("Refused request cancellation enabled")]
                public static bool EventSendEmailRefusedRequestCancellationEnabled = false;
                [Description("Accepted request cancellation enabled")]
                public static bool EventSendEmailAcceptedRequestCancellationEnabled = false;
                [Description("Registration to linked sessions")]
                public static bool EventSendEmailRegistrationToLinkedSessionsEnabled = false;
                [Description("Registration to inChargeOf organization")]
                public static bool EventSendEmailRegistrationToInChargeOfOrganizationEnabled = false;
                [Description("Request registration enabled")]
                public static bool EventSendEmailRequestRegistrationEnabled = true;
                [Description("Refused registration enabled")]
                public static bool EventSendEmailRefusedRegistrationEnabled = true;
                [Description("Accepted registration enabled")]
                public static bool EventSendEmailAcceptedRegistrationEnabled = true;
                [Description("Canceled registration enabled")]
                public static bool EventSendEmailCanceledRegistrationEnabled = true;
                [Description("To Assigner registration enabled")]
                public static bool EventSendEmailToAssignerRegistrationEnabled = false;
                [Description("Registration to unlimited enabled")]
                public static bool EventSendEmailRegistrationToUnlimitedEnabled = true;
                [Description("Ressource comment enable")]
                public static bool MailCommentEnabled = false;
                [Description("Recommendation enable")]
                public static bool EmailSendEmailRecommendationEnabled = true;
                [Description("Hub - Co author added enable")]
                public static bool EmailSendEmailHubCoAuthorAddedEnabled = true;
                [Description("Hub - Author switch enable")]
                public static bool EmailSendEmailHubAuthorSwitchEnabled = true;
                [Description("Member activation & reset password enable")]
                public static bool EmailSendEmailActivationMemberEnabled = true;
                [Description("Hub - member account enable")]
                public static bool EmailSendEmailHubMemberAccountEnabled = false;
                [Description("Member  post activation  enable")]
                public static bool EmailSendEmaPostActivationMemberAccountEnabled = false;
                [Description("Member  on creation  enable")]
                public static bool EmailSendOnCreationMemberAccountEnabled = true;
                [Description("Set as referent enable")]
                public static bool EmailSendEmailReferentEnabled = true;
                [Description("Send validation by digit")]
                public static bool EmailSendValidationByDigit = true;
                [Description("Import failed")]
                public static bool EmailSendEmailScormImportFailedEnabled = true;
            }
            [Description("Presentation")]
            public static class ResourcesRelated
            {
                [Description("Use classic resourceItem for related ideas")]
                public static bool ResourcesRelatedUseClassicResourceItem = true;
            }
            [Description("BackOffice")]
            public static class Modalities
            {
                [Description("Enable import")]
                public static bool ModalitiesImportEnabled = true;
                [Description("Enable export")]
                public static bool ModalitiesExportEnabled = true;
                [Description("Enable search")]
                public static bool ModalitiesSearchEnabled = true;
                [Description("Enable learn matching")]
                public static bool ModalitiesLearnMatchingEnabled = true;
            }
            [Description("BackOffice")]
            public static class DynamicalExternalProperties
            {
                [Description("Enable import")]
                public static bool DynamicalExternalPropertiesImportEnabled = true;
                [Description("Enable export")]
                public static bool DynamicalExternalPropertiesExportEnabled = true;
                [Description("Enable import value")]
                public static bool DynamicalExternalPropertiesImportValueEnabled = true;
                [Description("Enable export value")]
                public static bool DynamicalExternalPropertiesExportValueEnabled = true;
                [Description("Enable search")]
                public static bool DynamicalExternalPropertiesSearchEnabled = true;
            }
            [Description("BackOffice")]
            public static class DynamicalExternalPropertiesFamily
            {
                [Description("Enable import")]
                public static bool DynamicalExternalPropertiesFamilyImportEnabled = true;
                [Description("Enable export")]
                public static bool DynamicalExternalPropertiesFamilyExportEnabled = true;
                [Description("Enable search")]
                public static bool DynamicalExternalPropertiesFamilySearchEnabled = true;
            }
            /// <summary>
            /// WarningAdditionalEmailEnabled has no ProjectMember prefix, but it is still labelled
            /// "ProjectMember" because the Label comes from the containing class.
            /// </summary>
            [Description("BackOffice")]
            public static class ProjectMember
            {
                [Description("Enable import")]
                public static bool ProjectMemberImportEnabled = true;
                [Description("Enable export")]
                public static bool ProjectMemberExportEnabled = true;
                [Description("Enable edit phone and Linkedin")]
                public static bool ProjectMemberEditPhoneAndLinkedinEnabled = true;
                [Description("Enable email as login")]
                public static bool ProjectMemberEmailAsLoginEnabled = false;
                [Description("Additional email is required")]
                public static bool ProjectMemberAdditionalEmailIsRequiredEnabled = false;
                [Description("Can create hub account")]
                public static bool ProjectMemberCanCreateHubAccountEnabled = true;
                [Description("Show warning additional email")]
                public static bool WarningAdditionalEmailEnabled = false;
                [Description("Can activate disabled account")]
                public static bool ProjectMemberCanActivateDisabledAccount = false;
            }
            /// <summary>
            /// This is the only class in the "BackOfficeForExternal" group, which matches
            /// FeaturesGroup.BackOfficeForExternal.
            /// </summary>
            [Description("BackOfficeForExternal")]
            public static class EditProjectMemberForExternal
            {
                [Description("Enable edit name and lastname")]
                public static bool EditProjectMemberNameEnabled = false;
                [Description("Enable edit email and password")]
                public static bool EditProjectMemberEmailAndPasswordEnabled = true;
                [Description("Enable edit additional email")]
                public static bool EditProjectMemberAdditionalEmailEnabled = true;
                [Description("Enable edit Linkedin")]
                public static bool EditProjectMemberLinkedinEnabled = false;
                [Description("Enable edit phone")]
                public static bool EditProjectMemberPhoneEnabled = false;
                [Description("Enable edit role")]
                public static bool EditProjectMemberRoleEnabled = false;
                [Description("Enable edit job")]
                public static bool EditProjectMemberJobEnabled = false;
                [Description("Enable edit avatar")]
                public static bool EditProjectMemberAvatarEnabled = true;
                [Description("Enable edit extented properties")]
                public static bool EditProjectMemberExtendedPropertiesEnabled = true;
                [Description("Enable edit profil and permission")]
                public static bool EditProjectMemberProfilAndPermissionEnabled = false;
                [Description("Enable edit destinations")]
                public static bool EditProjectMemberDestinationEnabled = false;
            }
            [Description("BackOffice")]
            public static class Places
            {
                [Description("Enable import")]
                public static bool PlaceImportEnabled = true;
                [Description("Enable export")]
                public static bool PlaceExportEnabled = true;
                [Description("Enable search")]
                public static bool PlaceSearchEnabled = true;
            }
            [Description("BackOffice")]
            public static class CustomReport
            {
                [Description("Enable import")]
                public static bool CustomReportImportEnabled = true;
                [Description("Enable export")]
                public static bool CustomReportExportEnabled = true;
                [Description("Enable excel and google sheet")]
                public static bool CustomReportExcelAndGoogleSheetEnabled = true;
                [Description("Enable displayed in report")]
                public static bool CustomReportDisplayInReportEnabled = false;
            }
            [Description("BackOffice")]
            public static class RoleManager
            {
                [Description("Can activate user")]
                public static bool ManagerCanActivateUser = true;
            }
            [Description("BackOffice")]
            public static class RoleInstructor
            {
                [Description("Can display all sessions")]
                public static bool InstructorCanDisplayAllSessions = true;
                [Description("Can send attendance")]
                public static bool InstructorCanSendAttendance = true;
                [Description("Can declare absence/presence")]
                public static bool InstructorCanDeclareAbsence = true;
                [Description("Has some admin roles to manage participants")]
                public static bool InstructorHasSomeAdminRolesToManageParticipants = false;
            }
            [Description("BackOffice")]
            public static class RoleOrganizationInChargeOf
            {
                [Description("Can create user ")]
                public static bool OrganizationInChargeOfCanCreateUser = true;
                [Description("Can activate user")]
                public static bool OrganizationInChargeOfCanActivateUser = true;
                [Description("Can enable / disable user")]
                public static bool OrganizationInChargeOfCanEnableDisableUser = true;
            }
            /// <summary>
            /// ResourceSetAllOneTimeToCacheAllEnabled is stored as an ordinary switch like the
            /// others; nothing in Features reads it.
            /// </summary>
            [Description("BackOffice")]
            public static class Resources
            {
                [Description("Enable overwrite action label")]
                public static bool ResourceActionLabelEnabled = false;
                [Description("Resource Organization destination enabled")]
                public static bool ResourceOrganizationDestinationEnabled = true;
                [Description("short description enabled")]
                public static bool ResourceShortDescriptionEnabled = false;
                [Description("Resource set all to cache at one time enabled")]
                public static bool ResourceSetAllOneTimeToCacheAllEnabled = true;
                [Description("Resource synchronize enabled")]
                public static bool ResourceSynchronizeExternalEnabled = false;
            }
            [Description("BackOffice")]
            public static class Signature
            {
                [Description("Can manage session signatures")]
                public static bool CanManageSessionSignatures = true;
                [Description("Can manage Document signatures")]
                public static bool CanManageDocumentSignatures = true;
            }
            [Description("BackOffice")]
            public static class EvaluationFamily
            {
                [Description("Enable import")]
                public static bool EvaluationFamilyImportEnabled = true;
                [Description("Enable export")]
                public static bool EvaluationFamilyExportEnabled = true;
                [Description("Enable search")]
                public static bool EvaluationFamilySearchEnabled = true;
            }
            [Description("BackOffice")]
            public static class Evaluation
            {
                [Description("Enable Evaluation")]
                public static bool EvaluationEnabled = true;
                [Description("Enable import")]
                public static bool EvaluationImportEnabled = true;
                [Description("Enable export")]
                public static bool EvaluationExportEnabled = true;
                [Description("Enable search")]
                public static bool EvaluationSearchEnabled = true;
            }
            [Description("Presentation")]
            public static class Directory
            {
                [Description("Enabled")]
                public static bool DirectoryEnabled = true;
            }
            /// <summary>
            /// Two switches here, EnabledAskRequest and CanAccessIfRegistered, have names that do
            /// not follow the Resource prefix; their codes are exactly these names.
            /// </summary>
            [Description("Presentation")]
            public static class Resource_Details
            {
                [Description("Display View count")]
                public static bool ResourceDetailsViewCountEnabled = true;
                [Description("Display Comment count")]
                public static bool ResourceDetailsCommentCountEnabled = true;
                [Description("Display Navigation")]
                public static bool ResourceDetailsNavigationEnabled = false;
                [Description("Display History Back")]
                public static bool ResourceDetailsHistoryBackEnabled = false;
                [Description("Can Evaluate Resource")]
                public static bool ResourceDetailsEvaluateEnabled = true;
                [Description("Can Bookmark Resource")]
                public static bool ResourceDetailsBookmarkEnabled = true;
                [Description("Can Comment Resource")]
                public static bool ResourceDetailsCommentEnabled = true;
                [Description("Can add file to Resource")]
                public static bool ResourceDetailsUploadFileEnabled = true;
                [Description("Display Publication Date")]
                public static bool ResourceDetailsDisplayPublicationDateEnabled = true;
                [Description("Show promotions")]
                public static bool ResourceDetailsShowPromotionsEnabled = true;
                [Description("Show author")]
                public static bool ResourceDetailsShowAuthorEnabled = true;
                [Description("Display related resources")]
                public static bool ResourceDetailsDisplayRelatedResourcesEnabled = true;
                [Description("Load sessions and player asynchrone")]
                public static bool LoadSessionsAndPlayerAsynchroneEnabled = false;
                [Description("Enable ask request")]
                public static bool EnabledAskRequest = false;
                [Description("Enable Can access if registered")]
                public static bool CanAccessIfRegistered = false;
                [Description("Enable Can access if registered and mandatory")]
                public static bool CanAccessIfRegisteredAndMandatory = false;
                [Description("Hide subscribe in sessions when capacity is reached")]
                public static bool HideSubscribeInSessionsWhenCapacityIsReached = false;
            }
            [Description("BackOffice")]
            public static class Badges
            {
                [Description("Badges enabled")]
                public static bool BadgesEnabled = true;
                [Description("Enable import")]
                public static bool BadgesImportEnabled = true;
                [Description("Enable export")]
                public static bool BadgesExportEnabled = true;
                [Description("Enable search")]
                public static bool BadgesSearchEnabled = true;
            }
            /// <summary>
            /// Profil mixes defaults: the Display and CanUpdate switches mostly start true, while
            /// ProfilDisplayPlanning, ProfilDisplayCommunity and ProfilRequiredEmail start false.
            /// </summary>
            [Description("Presentation")]
            public static class Profil
            {
                [Description("Enabled")]
                public static bool ProfilEnabled = true;
                [Description("Display dashboard")]
                public static bool ProfilDisplayDashboard = true;
                [Description("Display planning (learn)")]
                public static bool ProfilDisplayPlanning = false;
                [Description("Display documents (learn)")]
                public static bool ProfilDisplayDocuments = true;
                [Description("Display community")]
                public static bool ProfilDisplayCommunity = false;
                [Description("Display comments")]
                public static bool ProfilDisplayComments = true;
                [Description("Display recommendations")]
                public static bool ProfilDisplayRecommendation = true;
                [Description("Display badge")]
                public static bool ProfilDisplayBadge = true;
                [Description("Display bookmarked")]
                public static bool ProfilDisplayBookmarked = true;
                [Description("Display formations (learn)")]
                public static bool ProfilDisplayFormation = true;
                [Description("Display activation email")]
                public static bool ProfilDisplayActivationEmail = false;
                [Description("Display disable user")]
                public static bool ProfilDisplayDisableUser = false;
                [Description("Display user email")]
                public static bool ProfilDisplayUserEmail = true;
                [Description("Can update password")]
                public static bool ProfilCanUpdatePassword = true;
                [Description("Can update firstname and lastname")]
                public static bool ProfilCanUpdateFirstNameAndLastName = true;
                [Description("Can update email")]
                public static bool ProfilCanUpdateEmail = true;
                [Description("Required email")]
                public static bool ProfilRequiredEmail = false;
                [Description("Can update avatar")]
                public static bool ProfilCanUpdateAvatar = true;
                [Description("Can update firstname,lastname,avatar if jive user")]
                public static bool ProfilCanUpdateClassicInformationIfIsJiveUser = false;
                [Description("Can update password,email if ldap user")]
                public static bool ProfilCanUpdateClassicInformationIfIsLdapUser = false;
                [Description("Can update competencies")]
                public static bool ProfilCanUpdateCompetencies = false;
                [Description("Display identity card")]
                public static bool ProfilDisplayIdentityCard = true;
                [Description("Can access profil of other collaborators")]
                public static bool ProfilCanAccessOtherProfil = true;
            }
            [Description("BackOffice")]
            public static class Language
            {
                [Description("Multi data language")]
                public static bool MultiDataLanguage = true;
                [Description("Multi display language")]
                public static bool MultiDisplayLanguage = true;
                [Description("Display language content")]
                public static bool DisplayLanguageContent = false;
            }
            /// <summary>
            /// The Description text, including its parenthesised condition, is stored only as text;
            /// no behaviour in Features depends on it.
            /// </summary>
            [Description("BackOffice")]
            public static class Import
            {
                [Description("Import e-tipi user (if off switch to addtional email)")]
                public static bool ImportJaltarelUser = true;
            }
            [Description("Presentation")]
            public static class NotationSystem
            {
                [Description("Use rating notation")]
                public static bool RatingEnabled = false;

                [Description("Use like notation")]
                public static bool LikeEnabled = true;
            }
            [Description("BackOffice")]
            public static class ThirdPartyServices
            {
                [Description("Source course (if on switch to WBTPortal)")]
                public static bool WBTPortalEnabled = false;

                [Description("ADP portal enabled  extId is WBT_'ID' (if on switch to ADP_'ID')")]
                public static bool ADPPortalEnabled = false;

                /// <summary>
                /// ThirdPartyServices mixes bool and object fields. The three object fields hold
                /// boxed false and are created disabled, just like the bool ones.
                /// </summary>
                [Description("Enable Hide resource if not associated to category")]
                public static object CheckCategoryWBTEnabled = false;

                [Description("Enable Lucca")]
                public static object ThirdPartyServicesLuccaEnabled = false;

                [Description("Enable Efficy")]
                public static object ThirdPartyServicesEfficyEnabled = false;
            }
            [Description("BackOffice")]
            public static class AdminZone
            {
                [Description("Has access to all destination in resource")]
                public static bool HasAccessToAllDestinationInResourceAdmin = true;

                [Description("Has access to all destination in event")]
                public static bool HasAccessToAllDestinationInEventAdmin = true;
                [Description("Admin can manage sessions location")]
                public static bool AdminZoneSessionsLocationEnabled = true;
                [Description("Admin can update assignation")]
                public static bool AdminZoneUpdateAssignationEnabled = true;
            }

            [Description("Presentation")]
            public static class MVC
            {
                [Description("Enabled full MVC")]
                public static bool IsFullMVCEnabled = true;
            }
            [Description("Presentation")]
            public static class Article
            {
                [Description("Enabled")]
                public static bool ArticleEnabled = true;

                [Description("New page enabled")]
                public static bool ArticleNewPage = true;

                [Description("Enable upload documents")]
                public static bool ArticleUploadDocumentsEnabled = true;
            }
            /// <summary>
            /// Share is declared as a non-static class, but GetNestedTypes returns it like the
            /// static ones, and its field is static, so GetValue(null) reads it without an
            /// instance.
            /// </summary>
            [Description("BackOffice")]
            public class Share
            {
                [Description("Enable Switch Author of resource")]
                public static bool SwitchAuthorEnabled = true;
            }
           
            /// <summary>
            /// All six sort switches start true, while most filter switches, such as
            /// OrganizationFilterEnabled and TagFilterEnabled, start false.
            /// </summary>
            [Description("Presentation")]
            public static class Search
            {
                [Description("Enabled")]
                public static bool SearchEnabled = true;
                [Description("Auto Select Current Language")]
                public static bool IsEnableAutoSelectCurrentLanguage = true;
                [Description("Available in portal filter")]
                public static bool AvailableInLearnFilterEnabled = true;
                [Description("List mode enabled")]
                public static bool ListModeEnabled = true;
                [Description("Organization filter")]
                public static bool OrganizationFilterEnabled = false;
                [Description("Root Category filter")]
                public static bool RootCategoryEnabled = false;
                [Description("Only themes with resource")]
                public static bool OnlyThemesWithResourcesEnabled = true;
                [Description("Status filter")]
                public static bool StatusFilterEnabled = false;
                [Description("Scroll search enabled")]
                public static bool SearchScrollEnabled = false;
                [Description("Tag filter")]
                public static bool TagFilterEnabled = false;
                [Description("Competencies filter")]
                public static bool SearchCompetenciesFilterEnabled = false;
                [Description("Free Access filter")]
                public static bool SearchFreeAccesEnabled = false;
                [Description("Bookmarked filter")]
                public static bool SearchBookmarkedEnabled = true;
                [Description("Catalogue history back enabled")]
                public static bool SearchHistoryBackEnabled = false;
                [Description("Sort most viewed enabled")]
                public static bool SearchSortMostViewedEnabled = true;
                [Description("Sort best rated  enabled")]
                public static bool SearchSortBestRatedEnabled = true;
                [Description("Sort most recent enabled")]
                public static bool SearchSortMostRecentEnabled = true;
                [Description("Sort best liked enabled")]
                public static bool SearchSortBestLikedEnabled = true;
                [Description("Sort alphabetical enabled")]
                public static bool SearchSortAlphabeticalEnabled = true;
                [Description("Sort relevance enabled")]
                public static bool SearchSortRelevanceEnabled = true;
                [Description("Display empty language choice")]
                public static bool IsEnableEmptyLanguageChoice = true;
            }
            /// <summary>
            /// Every switch in this group starts true, so a project has them enabled from the first
            /// pass that creates them.
            /// </summary>
            [Description("Security")]
            public static class Security
            {
                [Description("Enable scorm import file checker")]
                public static bool ScormFileCheckerEnabled = true;
                [Description("Enable white list extension file")]
                public static bool WhiteListExtensionFileEnabled = true;
                [Description("Enable scorm white list extension file")]
                public static bool ScormWhiteListExtensionFileEnabled = true;
                [Description("Enable specifics caracters checker")]
                public static bool SpecificsCaractersCherckerEnabled = true;
                [Description("Enable windows defender file checker")]
                public static bool WindowsDefenderFileEnabled = true;
            }

            /// <summary>
            /// Each SAML switch is a separate record with its own default; nothing in Features
            /// links SamlSSOEnabled to the other three.
            /// </summary>
            [Description("Login")]
            public static class SAML
            {
                [Description("SSO Enable")]
                public static bool SamlSSOEnabled = false;
                [Description("Reactivate user if disable")]
                public static bool SamlSSOReactivateUserIfDisabled = true;
                [Description("Create account if not exist")]
                public static bool SamlSSOCreateAccountIfNotExist = false;
                [Description("Map by additionnal ameil")]
                public static bool SamlSSOMapAccountByAditionnalEmail = false;
            }

            /// <summary>
            /// Same pattern as SAML. OpenIdSSOEnabled starts false, and the two behaviour switches
            /// keep their own defaults.
            /// </summary>
            [Description("Login")]
            public static class OpenId
            {
                [Description("OpenId Enable")]
                public static bool OpenIdSSOEnabled = false;
                [Description("Reactivate user if disable")]
                public static bool OpenIdSSOReactivateUserIfDisabled = true;
                [Description("Create account if not exist")]
                public static bool OpenIdSSOCreateAccountIfNotExist = false;
            }

            [Description("BackOffice")]
            public static class Planning
            {
                [Description("Enable place filter")]
                public static bool PlanningEnablePlaceFilter = true;
            }

            /// <summary>
            /// GTMEnabled has no initializer, so it holds false and its record is created disabled.
            /// Like Share, the class is not static, but its field is.
            /// </summary>
            [Description("BackOffice")]
            public class GTM
            {
                [Description("Enable google tag manager")]
                public static bool GTMEnabled;
            }

            /// <summary>
            /// BookEnabled is uninitialized and is created disabled.
            /// </summary>
            [Description("BackOffice")]
            public static class Book
            {
                [Description("Enabled Book")]
                public static bool BookEnabled;
                
            }
            [Description("BackOffice")]
            public static class DataTable
            {
                [Description("Enabled export")]
                public static bool DataTableExportEnabled;
            }
            
            /// <summary>
            /// None of these fields is initialized, so all nine switches are created disabled for a
            /// new project.
            /// </summary>
            [Description("BackOffice")]
            public static class GuestMode
            {
                [Description("Enabled")]
                public static bool GuestModeEnabled;
                
                [Description("User can Access themes page in guest mode")]
                public static bool CanAccessThemesPage;

                [Description("User can Access search page in guest mode")]
                public static bool CanAccessSearchPage;

                [Description("User can Access Resource page in guest mode")]
                public static bool CanAccessResourcePage;

                [Description("User can Access Article page in guest mode")]
                public static bool CanAccessArticlePage;
                [Description("User can Access Documents  in guest mode")]
                public static bool CanAccessDocuments;
                [Description("User can Access Agreement  in guest mode")]
                public static bool CanAccessAgreement;
                [Description("User can Access DocumentDatabase  in guest mode")]
                public static bool CanAccessDocumentDatabase;

                [Description("User Can Upload Document in guest mode")]
                public static bool CanUploadDocument;
                
            }

            /// <summary>
            /// Both fields are uninitialized, so both records start disabled.
            /// </summary>
            [Description("Presentation")]
            public static class LandingPage
            {
                [Description("Enable")]
                public static bool LandingPageEnabled;

                [Description("Can Acces LandingPage if connected")]
                public static bool CanAccessLandingPageIfConnectedEnabled;

            }

            [Description("BackOffice")]
            public static class Learn
            {
                [Description("Inherit share internal resource changes")]
                public static bool InheritShareInternalResourceChanges;
                [Description("Inherit share external resource changes")]
                public static bool InheritShareExternalResourceChanges;
                [Description("Inherit share WBT resource changes")]
                public static bool InheritShareWBTResourceChanges;
                /// <summary>
                /// Blank lines between an attribute and its field do not detach it, so
                /// InheritShareOracleResourceChanges still receives "Inherit share Oracle resource
                /// changes" as its Description.
                /// </summary>
                [Description("Inherit share Oracle resource changes")]
                
                public static bool InheritShareOracleResourceChanges;
               /// <summary>
               /// The same holds here: SynchroniseDataWBTOnConnexion keeps this Description across
               /// the blank line.
               /// </summary>
               [Description("Synchronise data WBT on connexion")]
               
                public static bool SynchroniseDataWBTOnConnexion;
               
            }
            
            

            /// <summary>
            /// The class name, the group string and FeaturesGroup.Login all read "Login", but only
            /// the class name reaches the records, as their Label.
            /// </summary>
            [Description("Login")]
            public static class Login
            {
                [Description("Double authentication (SSO + Login) Enabled")]
                public static bool DoubleAuthenticationEnabled;
                
                [Description("Redirect user to single page on login Enabled")]
                public static bool RedirectToSinglePageOnLoginEnabled;

            }

            [Description("Presentation")]
            public static class Module
            {
                [Description("Enabled new module MMH")]
                public static bool IsNewModuleMMHEnabled;

            }
            
            /// <summary>
            /// The attribute still applies to Resource_Item across the blank line, and the records
            /// are labelled "Resource_Item".
            /// </summary>
            [Description("Presentation")]

            public static class Resource_Item
            {
                [Description("Display progression bar")]
                public static bool ResourceItemDisplayProgressionBarEnabled;
            }
            
            
            [Description("BackOffice")]
            public static class Role
            {
                [Description("Enable search")]
                public static bool RoleSearchEnabled;
            }
           
            /// <summary>
            /// This is the only class in the "CommercialOffer" group. Neither field is initialized,
            /// so both switches start disabled.
            /// </summary>
            [Description("CommercialOffer")]
            public static class TMS
            {
                [Description("Enable all TMS")]
                public static bool TMSOfferEnabled;

                [Description("Enable TMS Digital")]
                public static bool TMSDigitalOfferEnabled;
            }
             
            /// <summary>
            /// ThematicPageEnabled is uninitialized, so it is created disabled.
            /// </summary>
            [Description("BackOffice")]
            public static class ThematicPage
            {
                 [Description("Enabled")]
                public static bool ThematicPageEnabled;
            }
        }

        /// <summary>
        /// The member names are the same strings as the class-level Description values in Codes;
        /// nothing in Features reads this enum. Values start at 1, so default(FeaturesGroup), which
        /// is 0, matches no named member.
        /// </summary>
        public enum FeaturesGroup
        {
            BackOffice = 1,
            Presentation = 2,
            Community = 3,
            Studio = 4,
            BackOfficeForExternal = 5,
            Security = 6,
            Login = 7,
            CommercialOffer = 8
        }

    }

}
