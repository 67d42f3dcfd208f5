/*
 * Provides a static business layer for project members that mostly delegates to service classes
 * and adds the steps around those calls. It covers lookups, disabling and re-enabling,
 * self-registration, back-office saves and profile edits, role flags, group and organization
 * membership, autocomplete JSON, member documents and small helpers. Many methods read the current
 * project, member, consumer or HTTP session through BusinessCommon or Services.Common, so they
 * depend on a live request unless a project id or a stateless flag is passed in. Save and
 * SaveProfil first load or create the member, then write the fields, and only then drop the
 * "CachedPMember_{id}" cache entry so the next read reloads the data. Several operations end by
 * calling BusinessCommonClient.Instance.InvokeClientPostProcess with
 * MethodBase.GetCurrentMethod(), the entity or id, and any extra arguments.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Web;

namespace Business
{
    /// <summary>
    /// Holds no state of its own. Every member is static and works either on the ids it is given or
    /// on the current request context read through BusinessCommon.
    /// </summary>
    public static class BusinessProjectMember
    {
        /// <summary>
        /// Get by project id and member id.
        /// </summary>
        public static Entities.EntityPMember Get(int projectId, int memberId)
        {
            // Resolves the project member id from the project and member pair first, then loads
            // the entity by that id through the service's normal Get path.
            return Services.ServicesPMember.Get(Services.ServicesMember.GetProjectMemberId(projectId, memberId));
        }

        /// <summary>
        /// Get by project member id.
        /// </summary>
        public static Entities.EntityPMember Get(int projectMemberId)
        {
            // Loads through the service's normal Get, which is the call the rest of this class
            // uses when it reloads an entity after a write.
            return Services.ServicesPMember.Get(projectMemberId);
        }

        /// <summary>
        /// Get by project member id without cache.
        /// </summary>
        public static Entities.EntityPMember GetWithoutCache(int projectMemberId)
        {
            // Calls the service's uncached variant, for callers that must see a value written
            // moments before.
            return Services.ServicesPMember.GetWithoutCache(projectMemberId);
        }

        /// <summary>
        /// Passes includeDisabled as true to the id lookup, so this resolves members the
        /// two-argument Get overload may not find.
        /// </summary>
        public static Entities.EntityPMember GetWithDisabled(int projectId, int memberId)
        {
            return Services.ServicesPMember.Get(Services.ServicesMember.GetProjectMemberId(projectId, memberId, true));
        }

        public static IEnumerable<int> GetProjectMembersIds(string extPropKey, string keyword, int? organizationId, int projectId, int consumerId)
        {
            // Passes the five filter arguments to ServicesProject unchanged and returns its id
            // sequence without materializing it.
            return Services.ServicesProject.GetProjectMembersIds(extPropKey, keyword, organizationId, projectId, consumerId);
        }

        public static Entities.EntityPMember GetSimple(int projectMemberId)
        {
            // Forwards the project member id to ServicesPMember.GetSimple and returns its entity
            // unchanged.
            return Services.ServicesPMember.GetSimple(projectMemberId);
        }

        public static Entities.EntityPMember GetLongCached(int projectMemberId)
        {
            // GetForAutoComplete uses this long-cached read for each candidate id, which keeps
            // repeated keystrokes from reloading the same members.
            return Services.ServicesPMember.GetLongCached(projectMemberId);
        }

        public static IEnumerable<Entities.EntityPMember> Filter(Entities.EntitySearchMember entitySearchMember)
        {
            // Passes the whole search entity to the service filter and returns its result sequence
            // unchanged.
            return Services.ServicesPMember.Filter(entitySearchMember);
        }

        /// <summary>
        /// Disable project member by admin.
        /// </summary>
        public static void DisableByAdmin(int projectMemberId)
        {
            // Writes the SYS_DisabledByAdmin marker before revoking. An enable through
            // DisableOrEnable(false) drops this same key again.
            SetExtProp("SYS_DisabledByAdmin", "true", projectMemberId);
            // Reuses the general revoke path so the member-level post-process and the "revoked"
            // trace entry are recorded as well.
            DisableOrEnable(true, projectMemberId);
            // Runs a second post-process tagged with this method and the id. The DisableOrEnable
            // call above already ran its own hook.
            BusinessCommonClient.Instance.InvokeClientPostProcess<int>(MethodBase.GetCurrentMethod(), projectMemberId, null);
        }

        /// <summary>
        /// Disable project member by other.
        /// </summary>
        public static void DisableByOther(int projectMemberId, string DisabledByExtProp)
        {
            // The caller chooses the marker key, and the value is always "true". Enabling later
            // only drops SYS_DisabledByAdmin, so a key written here stays in place.
            SetExtProp(DisabledByExtProp, "true", projectMemberId);
            // Revokes directly through the service. Unlike DisableByAdmin, this path runs no
            // post-process hook and writes no trace entry.
            Services.ServicesPMember.Revoke(projectMemberId);
        }

        /// <summary>
        /// Disable or enable project member.
        /// </summary>
        public static void DisableOrEnable(bool revoke, int projectMemberId, kernel.Enums.ProjectKind? projectKind = null)
        {
            // Project Member Information.
            Entities.EntityPMember projectMemberEntity = Get(projectMemberId);

            // The entity is loaded before the revoke or un-revoke, so the post-process and the
            // trace below get the member's names and email from that earlier read.
            if (revoke)
            {
                // The revoke branch does nothing else. The disabled-by markers are written by the
                // callers, not here.
                Services.ServicesPMember.Revoke(projectMemberId);
            }
            else
            {
                // Clear and reenable project member.
                DropExtProp("SYS_DisabledByAdmin", projectMemberId);
                // SYS_DisabledByAdmin is dropped before the un-revoke, so a member enabled here no
                // longer counts as disabled by an admin. Marker keys written by DisableByOther are
                // left in place.
                Services.ServicesPMember.UnRevoke(projectMemberId);

                // Project is share or not (+ shareImportUser, to improve speed when enabled project member from share).
                if (!projectKind.HasValue)
                {
                    // With no kind passed in, the current project from the session decides.
                    // Callers without a session, or that already know the kind, should pass it in.
                    projectKind = BusinessCommon.CurrentProject.Kind;
                }

                // Send Email only for share project.
                if (projectKind == kernel.Enums.ProjectKind.Share)
                {
                    // Reloads the member after the un-revoke, and its email and culture address
                    // the share-account notification.
                    Entities.EntityPMember projectMember = Services.ServicesPMember.Get(projectMemberId);
                    // The notification is sent only on the enable path and only when the project
                    // kind is Share.
                    BusinessEmail.SendShareAccountEnabled(projectMember.Email, projectMember.Culture);
                }
            }

            // Post Disable/Enable project member.
            BusinessCommonClient.Instance.InvokeClientPostProcess<Entities.EntityPMember>(MethodBase.GetCurrentMethod(), projectMemberEntity, new List<object> { revoke });

            // Trace log.
            new TraceLogManager(revoke ? "revoked" : "unrevoked", "pmember", projectMemberEntity.PMemberId, new
            {
                projectMemberEntity.LastName,
                projectMemberEntity.FirstName,
                projectMemberEntity.Email
            });
        }

        /// <summary>
        /// Loads the target project from the model so that Save creates the account in that project
        /// rather than in the session's current one.
        /// </summary>
        public static bool Register(Models.Areas.Presentation.EditorFor.EditorForRegister model, HttpRequestBase request)
        {
            // The project entity is passed to Save, where its id wins over
            // BusinessCommon.CurrentProjectId.
            Entities.EntityProject project = BusinessProject.Get(model.ProjectId);

            // New token for account activation.

            // Create account.
            Entities.EntityPMember member = Save(new Models.Areas.BackOffice.EditorFor.EditorForProjectMember()
            {
                ProjectMember = null,
                Gender = model.Gender,
                FirstName = model.FirstName,
                LastName = model.LastName,
                Culture = "fr-FR",
                Email = model.Email,
                Jobs = new Models.Areas.Shared.VMDropDownList(model.Job?.Value),
                Digit = NextRandomInt(1000000).ToString("D6"),
                Token = Guid.NewGuid().ToString(),
                HashedConfirmPassword = model.HashedConfirmPassword,
                HashedPassword = model.HashedPassword
            }, request, null, project);

            // Save returns null when it cannot create or load the member, so a null here maps to a
            // false result and no post-process runs.
            if (member != null)
            {
                // The post-process gets the saved entity plus the original registration model as
                // its single extra argument.
                BusinessCommonClient.Instance.InvokeClientPostProcess<Entities.EntityPMember>(MethodBase.GetCurrentMethod(), member, new List<object>() { model });
                // Returns true once the member exists, whatever the client hook did. Save has
                // already sent any creation or activation emails, because Digit and Token are
                // always set here.
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Uniformly distributed random integer in [0, maxExclusive).
        /// </summary>
        private static int NextRandomInt(int maxExclusive)
        {
            // Builds a uniform value in [0, maxExclusive) from a cryptographic generator by
            // rejection sampling. Register uses it for six-digit activation codes, where
            // ToString("D6") pads a value such as 42 to "000042".
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                byte[] bytes = new byte[4];
                // With maxExclusive 1000000 the remainder 4294967295 % 1000000 is 967295, so the
                // limit is 4294000000. That is exactly 4294 full blocks of one million, so every
                // residue has the same chance.
                uint limit = uint.MaxValue - (uint.MaxValue % (uint)maxExclusive);
                uint value;
                do
                {
                    rng.GetBytes(bytes);
                    value = BitConverter.ToUInt32(bytes, 0);
                } while (value >= limit);
                // Reducing modulo the range is uniform only because of the rejection above.
                // Without it, the low residues from 0 to 967294 would come up slightly more often.
                return (int)(value % (uint)maxExclusive);
            }
        }

        public static List<Entities.EntityCompetency> GetCompetencies(int projectMemberId)
        {
            // Reads through kernel.PMemberServices rather than through the Services layer that the
            // other members of this class use.
            return kernel.PMemberServices.GetCompetencies(projectMemberId);
        }
        /// <summary>
        /// Set profile for project member.
        /// </summary>
        public static void SetProfil(int projectMemberId, string profil, int projectId = 0)
        {
            // Get project id from session.
            if (projectId == 0)
            {
                // A projectId of 0 means "use the session's project". Save passes its own project
                // id so this fallback is not hit during creation.
                projectId = BusinessCommon.CurrentProjectId;
            }

            if(string.IsNullOrEmpty(profil))
            {
                // A null or empty profile becomes "USR", so every member gets some role applied.
                profil = "USR";
            }

            // The role is applied and stored in the PMROLE ext prop upper-cased. GetProfilTitle
            // reads PMROLE back to look up the profile label.
            Services.ServicesPMember.ApplyRole(profil.ToUpper(), projectMemberId, projectId);
            Services.ServicesPMember.SetExtProp("PMROLE", profil.ToUpper(), projectMemberId);

            // Permissions for administration area.
            if(profil == "ADS" || profil == "ADM")
            {
                // Only the ADS and ADM profiles grant the "admin" ext prop, which gates the
                // administration area.
                Services.ServicesPMember.SetExtProp("admin", "true", projectMemberId);
            }
            else
            {
                // Any other profile drops "admin", so a member demoted from ADS or ADM loses the
                // flag in the same call.
                Services.ServicesPMember.DropExtProp("admin", projectMemberId);
            }
        }

        /// <summary>
        /// Verify if this idea not a draft and has a resource access.
        /// </summary>
        /// <returns></returns>
        public static bool HasAccesToResourceId(int ideaId, int currentPmemberId)
        {
            // The whole check is done by ServicesPMember.HasIdeaAccess with the idea id and the
            // member id.
            return Services.ServicesPMember.HasIdeaAccess(ideaId, currentPmemberId);
        }

        /// <summary>
        /// Get project member id by project and member id.
        /// </summary>
        public static int GetProjectMemberId(int projectId, int memberId)
        {
            // Uses the service overload without the includeDisabled flag. The three-argument
            // overload further down lets the caller choose.
            return Services.ServicesMember.GetProjectMemberId(projectId, memberId);
        }

        /// <summary>
        /// Get last organization of project member.
        /// </summary>
        public static string LastOrganization(int projectMemberId)
        {
            int organizationId;
            // TryParse leaves organizationId at 0 when the ext prop is missing or not numeric,
            // which sends control to the empty-string return.
            int.TryParse(BusinessProjectMember.GetExtProp(projectMemberId, "SYS_LAST_ORGANISATION"), out organizationId);

            if (organizationId > 0)
            {
                // The null-conditional returns null, not an empty string, when the stored id no
                // longer matches an organization.
                return BusinessOrganization.Get(organizationId)?.Label;
            }

            return string.Empty;
        }

        /// <summary>
        /// Lists the members of the session's current project that the organization service reports
        /// as not assigned to any organization.
        /// </summary>
        public static IEnumerable<Entities.EntityPMember> NotAssignedProjectMemberToOrganization()
        {
            return Services.ServiceProjectMemberOrganisation.GetNotAssignedProjectMember(BusinessCommon.CurrentProjectId);
        }

        /// <summary>
        /// Get profil title.
        /// </summary>
        public static string GetProfilTitle(int projectMemberId)
        {
            // Recuperer le role utilisateur.
            string profil = BusinessProjectMember.GetExtProp(projectMemberId, "PMROLE");

            // Recuperer le titre du profil.
            return BusinessProfils.Get(BusinessCommon.CurrentProjectId, profil)?.TranslatedLabel;
        }

        /// <summary>
        /// Get all probative project members.
        /// </summary>
        public static IEnumerable<Entities.EntityPMember> UnderTheResponsibilityOf(Entities.EntityPMember projectMember, int projectId = 0)
        {
            // Get project id.
            if (projectId == 0)
            {
                projectId = BusinessCommon.CurrentProjectId;
            }

            // These ids are every organization the given member belongs to, and each one is
            // searched for its managers.
            IEnumerable<int> organizationManagerIds = projectMember.Organizations.Select(x => x.OrganizationId);

            List<Entities.EntityPMember> projectMembers = new List<Entities.EntityPMember>();
            foreach (int organizationId in organizationManagerIds)
            {
                // All members of the organization in this project are fetched, then filtered per
                // member with one role check per row.
                IEnumerable<Entities.EntityPMember> allCollaborators = Services.ServicesPMember.GetProjectMembersByOrganizationId(projectId, organizationId);

                // Only members holding the Manager organization role on that same organization are
                // kept, so ordinary colleagues are skipped.
                projectMembers.AddRange(allCollaborators.Where(x => HasRoleOnOrganization(x.PMemberId, organizationId, kernel.Enums.OrganizationMemberRole.Manager)));
            }
            // Filter on project manager on the same project.
            projectMembers.AddRange(GetManagers(projectMember.PMemberId).Where(x => HasRole(x.ProjectManagerId, kernel.Enums.ProjectMemberRole.ProjectManager)).Select(x => Get(x.ProjectManagerId)).ToList());

            // A manager can be found through several organizations and through the manager link,
            // so duplicates are removed with EntityPMemberComparer. The member itself is excluded
            // last, in case it manages its own organization.
            return projectMembers.Distinct(new Entities.EntityPMemberComparer()).Where(x => x.PMemberId != projectMember.PMemberId);
        }

        /// <summary>
        /// Set property for project member.
        /// </summary>
        public static void SetExtProp(string key, string value, int projectMemberId)
        {
            // Forwards key, value and id to ServicesPMember.SetExtProp. Many flows in this class
            // store flags and text values through this call.
            Services.ServicesPMember.SetExtProp(key, value, projectMemberId);
        }

        public static void DropExtProp(string key, int projectMembreId)
        {
            // Removes the key for this member through the service. DisableOrEnable uses it to
            // clear the admin-disabled marker.
            Services.ServicesPMember.DropExtProp(key, projectMembreId);
        }

        /// <summary>
        /// Builds the JSON array for an autocomplete box, with the candidate source chosen by kind.
        /// Most kinds produce member rows of id, label and value, while Stock, Theme, Resources and
        /// Training return their own JSON straight away.
        /// </summary>
        public static string GetForAutoComplete(Socle.DistributedService.ProjectService _projectService, string term, kernel.Enums.AutoCompleteKind kind, int? targetId)
        {
            List<object> results = new List<object>();

            string epKey = string.Empty;

            // The optional AutoCompleteMember_EP app setting names the ext prop key used by the
            // id-based member searches. When it is missing, an empty key is passed.
            if (System.Configuration.ConfigurationManager.AppSettings["AutoCompleteMember_EP"] != null)
            {
                epKey = System.Configuration.ConfigurationManager.AppSettings["AutoCompleteMember_EP"];
            }

            // Terms of two characters or fewer skip every search, and the method serializes the
            // empty list to "[]".
            if (term.Length > 2)
            {
                List<Entities.EntityPMember> projectMembers = new List<Entities.EntityPMember>();

                // Each list branch below matches the term case-insensitively against full name or
                // email, and most of them also restrict the rows to the current project.
                if (kind == kernel.Enums.AutoCompleteKind.Manage)
                {
                    // Instead of return all project member, we just return managed project members.
                    projectMembers = Services.ServicesPMemberManager.GetManages(BusinessCommon.CurrentPMember.PMemberId)
                        .Where(x => x.ProjectId == BusinessCommon.CurrentProjectId
                                 && (x.FullName.ToLower().Contains(term.ToLower())
                                 || x.Email.ToLower().Contains(term.ToLower())))
                        .ToList();
                }
                else if (kind == kernel.Enums.AutoCompleteKind.ManaggedOrganization)
                {
                    // property can have multiple organization (but one is enough to manage it).
                    projectMembers = BusinessOrganization.GetCollaboratorWithInformationForOrganizationInChargeOf(BusinessCommon.CurrentPMember.PMemberId)
                        .Where(x => x.ProjectId == BusinessCommon.CurrentProjectId && (x.FullName.ToLower().Contains(term.ToLower()) || x.Email.ToLower().Contains(term.ToLower()))).ToList();
                }
                else if (kind == kernel.Enums.AutoCompleteKind.OrganizationSupervisor)
                {
                    // property can have multiple organization (but one is enough to manage it).
                    projectMembers = BusinessOrganization.GetCollaboratorWithInformationForSupervisor(BusinessCommon.CurrentPMember.PMemberId)
                        .Where(x => x.ProjectId == BusinessCommon.CurrentProjectId && (x.FullName.ToLower().Contains(term.ToLower()) || x.Email.ToLower().Contains(term.ToLower()))).ToList();
                }
                else if (kind == kernel.Enums.AutoCompleteKind.ProjectMemberAdmin)
                {
                    // Admins come from Services.Common.CurrentProjectId, not from BusinessCommon,
                    // and no project filter is applied after the call.
                    projectMembers = Services.ServicesProject.GetAdminList(Services.Common.CurrentProjectId, "")
                                                .Where(x => x.FullName.ToLower().Contains(term.ToLower()) || x.Email.ToLower().Contains(term.ToLower())).ToList();
                }
                else if (kind == kernel.Enums.AutoCompleteKind.ProjectMemberAccepted && targetId != null)
                {
                    // When targetId is null, this branch does not match and control falls through
                    // the remaining checks to the final plain member search.
                    Services.ServicesEvent.GetRegistrationList(targetId.Value, "ACCEPTED").ToList()
                        .Where(x => x.FullName.ToLower().Contains(term.ToLower()) || x.Email.ToLower().Contains(term.ToLower())).ToList().ForEach(x =>
                        {
                            // Each matching registration is reloaded as a full member so it has
                            // the fields the result builder below reads.
                            projectMembers.Add(Services.ServicesPMember.Get(x.PMemberId));
                        });
                }
                else if (kind == kernel.Enums.AutoCompleteKind.Stock)
                {
                    // Stock returns resources rather than members, so it serializes its own rows
                    // of idea id and title and never reaches the member result builder.
                    List<Entities.EntityIdea> resources = new List<Entities.EntityIdea>();
                    // The keyword is the trimmed term with an asterisk and a space appended, and
                    // only the first 15 ids of the search are loaded.
                    Business.BusinessSearch.Search(
                                    new Entities.EntityResourceSearch
                                    {
                                        MemberId = BusinessCommon.CurrentMemberId,
                                        ProjectId = BusinessCommon.CurrentProjectId,
                                        SortOrder = string.Empty,
                                        Keywords = term.Trim() + "* ",
                                        Category = string.Empty,
                                        SystemTag = string.Empty,
                                        TagList = string.Empty,
                                        AuthorId = 0,
                                        Status = string.Empty,
                                        Bookmarked = false,
                                        Highlighted = false,
                                        ExtendedProperties = false,
                                        ExtendedPropertyKey = string.Empty,
                                        ExtendedPropertyValue = string.Empty,
                                        ExtPropPublish = null
                                    }).Take(15).Select(int.Parse).ToList().ForEach(x =>
                                    {
                                        // Search returns ids as strings, which int.Parse converts
                                        // before each resource is loaded with the boolean argument
                                        // set to true.
                                        resources.Add(Business.BusinessResource.Get(x, true));
                                    });
                    resources.ForEach(x =>
                    {
                        results.Add(new { id = x.IdeaId, label = x.Title, value = x.Title });
                    });
                    // Returns early, so the hidden and disabled filter further down does not apply
                    // to resources.
                    return Newtonsoft.Json.JsonConvert.SerializeObject(results);
                }
                else if (kind == kernel.Enums.AutoCompleteKind.Theme)
                {
                    // Theme completion is handled in full by BusinessThemes and returned as is.
                    return Business.BusinessThemes.GetForAutoComplete(term);
                }
                else if (kind == kernel.Enums.AutoCompleteKind.Resources)
                {
                    // Resources and Training share one resource helper and differ only in the
                    // system tag type passed, Document or Procedure.
                    return BusinessResource.GetForAutoComplete(_projectService, term, kind, targetId, kernel.Enums.SystemTagType.Document);
                }
                else if (kind == kernel.Enums.AutoCompleteKind.Training)
                {
                    // Same call as the Resources branch, with the Procedure tag type.
                    return BusinessResource.GetForAutoComplete(_projectService, term, kind, targetId, kernel.Enums.SystemTagType.Procedure);
                }
                else if (kind == kernel.Enums.AutoCompleteKind.ManageExternalsMembers)
                {
                    // At most 30 ids are loaded. Members are then dropped when their email or
                    // calculated email is in the JALTAREL email list, ends with the fixed
                    // publisher domain, or ends with "root".
                    projectMembers =
                        Services.ServicesProject.GetProjectMembersIds(epKey, term)
                        .Take(30)
                        .Select(projectMemberId => GetLongCached(projectMemberId))
                        .Where(x => !BusinessCommon.JALTARELEmail().Contains(x.Email) && !x.Email.EndsWith("@publisher.example") && !x.Email.EndsWith("root") && !BusinessCommon.JALTARELEmail().Contains(x.Member.EmailCalcultated)).ToList();
                }
                else if (kind == kernel.Enums.AutoCompleteKind.IncludeJALTARELMembers)
                {
                    // The query stays deferred, so the 30 members are loaded only when one of the
                    // ToList calls below runs.
                    var projectMembersList = Services.ServicesProject.GetProjectMembersIds(epKey, term)
                        .Take(30)
                        .Select(projectMemberId => GetLongCached(projectMemberId));
                    // Without the JALTAREL right, the same exclusions as ManageExternalsMembers
                    // apply. With it, all 30 candidates are kept.
                    if (!BusinessCommon.HasJALTARELRight())
                    {
                        projectMembers = projectMembersList.Where(x => !BusinessCommon.JALTARELEmail().Contains(x.Email) && !x.Email.EndsWith("@publisher.example") && !x.Email.EndsWith("root") && !BusinessCommon.JALTARELEmail().Contains(x.Member.EmailCalcultated)).ToList();
                    }
                    else
                    {
                        // Materializes the full candidate list with no email exclusions.
                        projectMembers = projectMembersList.ToList();
                    }
                }
                else // ProjectMember.
                {
                    // The default branch also catches ProjectMemberAccepted with a null targetId.
                    // It takes the first 30 ids matching the term and ext prop key.
                    projectMembers =
                        Services.ServicesProject.GetProjectMembersIds(epKey, term)
                        .Take(30)
                        .Select(projectMemberId => GetLongCached(projectMemberId))
                        .ToList();
                }

                // Resultat, remove hidden project member.
                projectMembers.Where(x => x.IsHidden == false && x.IsDisabled == false).ToList().ForEach(x =>
                {
                    // The label shows the email in parentheses. A placeholder "@nomail.com"
                    // address, as made by ConvertLoginToEmail, is replaced by the first additional
                    // email or by the localized tNoAvailableEmail text.
                    results.Add(new
                    {
                        id = x.PMemberId,
                        label = x.FullName + " ( " +
                            (x.Email.Contains("@nomail.com") ? (x.Member.AdditionalEmails.Count > 0 ? x.Member.AdditionalEmails.First() : Services.Common.GetLocString("tNoAvailableEmail")) : x.Email) + " )",
                        value = x.FirstName + " " + x.LastName
                    });
                });
            }

            // Every member-list branch ends here, as does a short term, which yields "[]".
            return Newtonsoft.Json.JsonConvert.SerializeObject(results);
        }

        /// <summary>
        /// Keeps an organization's destination list in step with a member joining or leaving it. A
        /// new organization id adds the member to the list and an old one removes it, and child
        /// organizations are updated when the context allows.
        /// </summary>
        internal static void SaveToDestinationOrganization(int projectMemberId, int? newOrganizationId, int? oldOrganizationId, bool isStateless = false)
        {
            // Super admin.
            int adminIds = 0;
            // Without a session, the acting admin is the first super admin of the member's own
            // project, or 0 if the project has none. Otherwise it is the current session member.
            if (isStateless)
            {
                adminIds = Business.BusinessMember.GetSuperAdmins(Get(projectMemberId).ProjectId).FirstOrDefault();
            }
            else
                adminIds = Business.BusinessCommon.CurrentPMember.PMemberId;

            if (newOrganizationId.HasValue)
            {
                // The destination list is created on demand, so a null result means none could be
                // produced, and the membership change is skipped.
                int? newOrganizationDestination = BusinessOrganization.GetOrCreateOrganizationDestination(newOrganizationId.Value);
                if (newOrganizationDestination.HasValue)
                {
                    BusinessList.AddProjectMember(projectMemberId, newOrganizationDestination.Value);

                    // Child destinations are updated only when stateless, or when a request has a
                    // signed-in member and a current project.
                    if (isStateless || HttpContext.Current != null && Services.Common.CurrentMember != null && Services.Common.CurrentMember.MemberId > 0 && Services.Common.CurrentProject != null)
                    {
                        // The true flag marks an addition, with the admin id passed as the acting
                        // member.
                        BusinessOrganization.SaveProjectMemberToChildOrganizationDestination(projectMemberId, newOrganizationId.Value, true, adminIds);
                    }
                }
            }

            if (oldOrganizationId.HasValue)
            {
                // Removal also goes through GetOrCreateOrganizationDestination, so a missing
                // destination list may be created just to remove the member from it.
                int? oldOrganizationDestination = BusinessOrganization.GetOrCreateOrganizationDestination(oldOrganizationId.Value);
                if (oldOrganizationDestination.HasValue)
                {
                    BusinessList.RemoveProjectMember(projectMemberId, oldOrganizationDestination.Value);

                    // The removal side checks only HttpContext.Current, not the member and project
                    // that the addition side checks.
                    if (isStateless || HttpContext.Current != null)
                    {
                        // The false flag marks a removal from the child destinations.
                        BusinessOrganization.SaveProjectMemberToChildOrganizationDestination(projectMemberId, oldOrganizationId.Value, false, adminIds);
                    }
                }
            }

            // Post SaveToDestinationOrganization.
            BusinessCommonClient.Instance.InvokeClientPostProcess<int>(MethodBase.GetCurrentMethod(), projectMemberId, new List<object>() { newOrganizationId, oldOrganizationId });
        }

        public static IEnumerable<Entities.EntityPMemberManager> GetManagers(int projectMemberId)
        {
            // Returns the manager links for this member from ServicesPMemberManager.GetManagers.
            // UnderTheResponsibilityOf reads each link's ProjectManagerId.
            return Services.ServicesPMemberManager.GetManagers(projectMemberId);
        }

        public static void DeleteManaged(int managerId, int managedId)
        {
            // Deletes the manager link through the service. It does not change the manager's
            // roles.
            Services.ServicesPMemberManager.Delete(managerId, managedId);
        }

        public static bool HasRoleOnOrganization(int projectMemberId, int organisationId, kernel.Enums.OrganizationMemberRole role)
        {
            // The role is checked on the given organization only, not on its parents or children.
            return Services.ServicesPMember.HasRoleOnOrganization(projectMemberId, organisationId, role);
        }

        /// <summary>
        /// Get extened property for project member.
        /// </summary>
        public static string GetExtProp(int projectMemberId, string key)
        {
            // Both overloads call the same service method. This one takes the id first, the next
            // one takes the key first.
            return Services.ServicesPMember.GetExtProp(key, projectMemberId);
        }

        /// <summary>
        /// Get extened property for project member.
        /// </summary>
        public static string GetExtProp(string key, int projectMemberId)
        {
            // Same lookup as the overload above, with the arguments in key-then-id order.
            return Services.ServicesPMember.GetExtProp(key, projectMemberId);
        }

        /// <summary>
        /// Get all project members matching with a project id.
        ///
        /// </summary>
        public static IEnumerable<int> GetAll(int projectId)
        {
            // Passes 0 as the second argument to ServicesProject.GetMembersIds together with the
            // project id.
            return Services.ServicesProject.GetMembersIds(projectId, 0);
        }

        /// <summary>
        /// Get project member id.
        /// </summary>
        public static int GetProjectMemberId(int projectId, int memberId, bool includeDisabled)
        {
            // Same lookup as the two-argument overload, but the caller decides whether disabled
            // members are found.
            return Services.ServicesMember.GetProjectMemberId(projectId, memberId, includeDisabled);
        }

        /// <summary>
        /// Get all project members with the project member.
        /// </summary>
        public static List<Entities.EntityPMember> GetProjectMembersByRole(int projectId, kernel.Enums.ProjectMemberRole role)
        {
            // Forwards the project id and role to ServicesPMember.GetProjectMembersByRole and
            // returns its list.
            return Services.ServicesPMember.GetProjectMembersByRole(projectId, role);
        }

        /// <summary>
        /// Get all roles by project member.
        /// </summary>
        public static kernel.Enums.ProjectMemberRole GetRoles(int projectMemberId)
        {
            // The stored roles come back as one flag value that can combine several roles, which
            // HasRole and AddManaged test bit by bit.
            return Services.ServicesPMember.GetRoles(projectMemberId);
        }

        /// <summary>
        /// Verify if project member has role.
        /// </summary>
        public static bool HasRole(int projectMemberId, kernel.Enums.ProjectMemberRole role)
        {
            // HasFlag is true only when every bit of role is set. A combined argument such as
            // Instructor plus Manager therefore needs both roles.
            return Services.ServicesPMember.GetRoles(projectMemberId).HasFlag(role);
        }

        /// <summary>
        /// Add role to project member.
        /// </summary>
        public static bool SetRoles(int projectMemberId, kernel.Enums.ProjectMemberRole role)
        {
            // A trace entry is written only when the service reports that the roles were saved.
            if (Services.ServicesPMember.SetRoles(projectMemberId, role))
            {
                // The member is reloaded after the write so the trace records its current names
                // and email.
                Entities.EntityPMember projectMemberEntity = Get(projectMemberId);
                // The trace stores the role as its integer flag value, for example 5 for
                // Instructor plus Manager.
                new TraceLogManager("updated", "projectmemberrole", projectMemberId, new
                {
                    role = (int)role,
                    projectMemberEntity.LastName,
                    projectMemberEntity.FirstName,
                    projectMemberEntity.Email
                });
                // Returns true only on the branch where the service reported the roles as saved.
                return true;
            }

            return false;
        }

        public static List<Entities.EntityOrganization> GetOrganisations(int projectMemberId, bool isthelowest, kernel.Enums.OrganizationMemberRole? role = null)
        {
            // With role left null, the role argument is passed as null. isthelowest is passed to
            // the service unchanged.
            return Services.ServicesPMember.GetOrganisations(projectMemberId, isthelowest, role);
        }

        /// <summary>
        /// Remove all roles by project member.
        /// </summary>
        public static bool DeleteRole(int projectMemberId)
        {
            // Trace and reload happen only when the service reports that a deletion took place.
            if (Services.ServicesPMember.DeleteRole(projectMemberId))
            {
                // The member is reloaded after the deletion so the trace records its names and
                // email.
                Entities.EntityPMember projectMemberEntity = Get(projectMemberId);
                new TraceLogManager("deleted", "projectmemberrole", projectMemberId, new
                {
                    projectMemberEntity.LastName,
                    projectMemberEntity.FirstName,
                    projectMemberEntity.Email
                });
                // Returns true only when the service reported the deletion.
                return true;
            }

            return false;
        }

        public static List<Entities.EntityComment> GetComments(int projectMemberId)
        {
            // Passes 0 as the first argument to GetAllComments and then runs MapDelegates over the
            // result before returning it.
            return Services.ServicesComment.MapDelegates(Services.ServicesPMember.GetAllComments(0, projectMemberId));
        }

        /// <summary>
        /// Save the project member into database.
        /// </summary>
        public static Entities.EntityPMember Save(Models.Areas.BackOffice.EditorFor.EditorForProjectMember editor, HttpRequestBase request, List<object> clientObjects, Entities.EntityProject project = null, bool stateless = false)
        {
            // Project.
            int projectId = project != null ? project.ProjectId : BusinessCommon.CurrentProjectId;

            // Consumer.
            int consumerId = BusinessCommon.Consumer == null ? kernel.CfgVar.ConsumerId : BusinessCommon.Consumer.ConsumerId;

            // A null editor skips all work and returns null at the end.
            if (editor != null)
            {
                // An editor with no entity, or with an entity whose id is 0, creates a new
                // account. Anything else edits the existing member.
                bool isNew = (editor.ProjectMember == null || editor.ProjectMember.PMemberId == 0);

                if (isNew)
                {
                    // Create account.
                    editor.ProjectMember = Business.BusinessMember.Create(
                        editor.Email?.Value,
                        editor.FirstName?.Value,
                        editor.LastName?.Value,
                        editor.HashedPassword,
                        string.IsNullOrWhiteSpace(editor.Culture) ? kernel.CfgVar.DEFAULT_CULTURE : editor.Culture,
                        project,
                        stateless: stateless);

                    // Update password for stateless.
                    BusinessMember.UpdatePassword(editor.Password?.Value, editor.Email?.Value, editor.ProjectMember);

                    // A new member is attached to the chosen organization straight away. For
                    // existing members, organization changes go through the destinations step
                    // below.
                    if (editor.OrganizationId != null)
                    {
                        BusinessOrganization.AddProjectMember(editor.ProjectMember.PMemberId, (int)editor.OrganizationId, false);
                    }
                }
                else
                {
                    // Load projetc member.
                    editor.ProjectMember = Get(editor.ProjectMember.PMemberId);
                }

                // Verify project member.
                if (editor.ProjectMember == null)
                {
                    // Returns null when creation failed or the id no longer matches a member.
                    // Register turns that into false.
                    return null;
                }

                // Update email.
                if (!string.IsNullOrEmpty(editor.NewEmail?.Value))
                {
                    // The new email is only set on the entity here. It is persisted with the other
                    // member fields by ServicesMember.Update below.
                    editor.ProjectMember.Member.Email = editor.NewEmail?.Value;

                    // Erase password if the new password is null or empty.
                    if (string.IsNullOrEmpty(editor.NewPassword?.Value))
                    {
                        // Changing the email without a new password erases the stored password for
                        // the new email.
                        Services.ServicesMember.ErasePassword(editor.ProjectMember.Member.Email, editor.ProjectMember.MemberId);
                    }
                }

                // Update password.
                if (!string.IsNullOrEmpty(editor.HashedPassword))
                {
                    // The hash is kept in CurrentPasswordForEmail so a later email check can use
                    // the password just set.
                    editor.CurrentPasswordForEmail = editor.HashedPassword;

                    // A non-empty hash replaces the password and clears MustChangePassword in the
                    // same save.
                    Services.ServicesMember.UpdatePassword(editor.HashedPassword, editor.ProjectMember.MemberId);
                    Services.ServicesPMember.DropExtProp("MustChangePassword", editor.ProjectMember.PMemberId);
                }

                // First name and last name can be updated from the private profile.
                editor.ProjectMember.Member.FirstName = editor.FirstName?.Value?.Trim().FirstCharToUpper() ?? string.Empty;
                // The last name is trimmed and fully upper-cased, so " abc " is stored as "ABC".
                editor.ProjectMember.Member.LastName = editor.LastName?.Value?.Trim().ToUpper() ?? string.Empty;

                // Update avatar.
                // Path by default.
                // Prepare image only if user changed the image.

                try
                {
                    // Holds the new avatar file name, or stays empty when no image was prepared.
                    // The profile-illustration fallback below depends on that.
                    string avatar = string.Empty;
                    // Ne pas encoder encore une fois l'avatar s'il n'y a pas de changement.
                    if (editor.ProjectMember.Member.AvatarFileName != editor.Avatar?.Path)
                    {
                        // Only a local upload path qualifies. Paths that contain "/thumbnails/" or
                        // "http" are left as they are.
                        if ((!string.IsNullOrWhiteSpace(editor.Avatar?.Path) && !editor.Avatar.Path.Contains("/thumbnails/") && !editor.Avatar.Path.ToLower().Contains("http")))
                        {

                            // Keeps the part after the last slash or backslash, so
                            // "/media/3/pic.png" gives "pic.png".
                            avatar = editor.Avatar.Path.Split('/', '\\')[editor.Avatar.Path.Split('/', '\\').Length - 1];
                            // The source is the avatar-kind folder under media storage. The image
                            // is prepared into avatar storage with the configured maximum width
                            // used for both size arguments.
                            mltctrl.Utils.PrepareImage(kernel.CfgVar.MEDIA_STORAGE_PATH + ((int)kernel.Enums.StaticFileKind.AVATAR).ToString() + @"\" + avatar, kernel.CfgVar.AVATAR_STORAGE_PATH + avatar, kernel.CfgVar.AVATAR_MAX_WIDTH, kernel.CfgVar.AVATAR_MAX_WIDTH);
                            // The stored name is the web path under /avatars/, and CustomAvatar
                            // marks it as chosen by the user.
                            editor.ProjectMember.Member.AvatarFileName = "/avatars/" + avatar;
                            editor.ProjectMember.Member.CustomAvatar = true;
                        }
                    }
                    // Falls back to the profile's illustration when a permission value is given,
                    // no new avatar was prepared in this save, and the member has no stored avatar
                    // file name.
                    if (!string.IsNullOrEmpty(editor.PermissionValue) && ((string.IsNullOrEmpty(avatar))) && ((string.IsNullOrEmpty(editor.ProjectMember.Member.AvatarFileName)) || (avatar.Contains("avatar_user.png") || string.IsNullOrEmpty(editor.ProjectMember.Member.AvatarFileName))))
                    {
                        // Passed by ref so the helper sets the avatar on the same editor entity
                        // that is saved next.
                        CopyAvatarFromProfil(editor.PermissionValue, ref editor, projectId);
                    }
                }
                catch (Exception ex)
                {
                    // Avatar failures are logged and swallowed so the member update below still
                    // runs.
                    BusinessElmah.Log(ex, "");
                }


                // Persists the name, email and avatar changes gathered so far to the member
                // record.
                Services.ServicesMember.Update(editor.ProjectMember.Member);

                // Linkedin.
                if (!string.IsNullOrWhiteSpace(editor.Linkedin?.Value))
                {
                    // LinkedIn and phone are written only when given, so a blank field leaves the
                    // stored value in place. SaveProfil, by contrast, overwrites them with "".
                    Services.ServicesPMember.SetExtProp("SYS_Linkedin", editor.Linkedin?.Value?.Trim(), editor.ProjectMember.PMemberId);
                }

                // Phone number.
                if (!string.IsNullOrWhiteSpace(editor.Phone?.Value))
                {
                    Services.ServicesPMember.SetExtProp("SYS_PhoneNumber", editor.Phone?.Value?.Trim(), editor.ProjectMember.PMemberId);
                }

                // Convert Project member role into integer to avoid problems.
                //
                // Instructor : convert to 1
                // Referent : convert to 2
                // Manager : convert to 4
                // ... ^ 2

                if (CanEditRoleProjectMember() && !stateless)
                {
                    int roleInt = 0;

                    if (editor.IsInstructor != null && editor.IsInstructor.Value)
                    {
                        // Each checked box adds its own bit: Instructor 1, Referent 2, Manager 4,
                        // OrganizationInChargeOf 8, Supervisor 16.
                        ++roleInt;
                    }

                    if (editor.IsReferent != null && editor.IsReferent.Value)
                    {
                        roleInt += 2;
                    }

                    if (editor.IsManager != null && editor.IsManager.Value)
                    {
                        roleInt += 4;
                    }

                    if (editor.IsOrganizationInChargeOf != null && editor.IsOrganizationInChargeOf.Value)
                    {
                        roleInt += 8;
                    }

                    if (editor.IsSupervisor != null && editor.IsSupervisor.Value)
                    {
                        roleInt += 16;
                    }

                    // Referent plus Supervisor gives 2 + 16 = 18, which is cast to the flag enum
                    // and saved. A total of 0 means no box was checked.
                    if (roleInt > 0)
                    {
                        // Set roles.
                        SetRoles(editor.ProjectMember.PMemberId, (kernel.Enums.ProjectMemberRole)roleInt);
                    }
                    else
                    {
                        // Drop roles.
                        DeleteRole(editor.ProjectMember.PMemberId);
                    }
                }

                // Dynamical ext prop.
                if (request != null)
                {
                    // Dynamic ext props are read from the posted form with the "dynamicalExtProp."
                    // prefix. For external members the EditForExternal feature flag must also
                    // allow it.
                    if (!editor.ProjectMember.Member.IsExternal || (editor.ProjectMember.Member.IsExternal && FeaturesManager.ProjectMember.EditForExternal.IsEditExtentedPropertiesEnabled))
                    {
                        Business.BusinessExtPropDef.Save("dynamicalExtProp.", editor.ProjectMember.PMemberId, kernel.Enums.ExtPropDefKind.ProjectMember, request, projectId);
                    }
                }

                // Gender.
                if (editor.Gender != null)
                {
                    // Gender is stored only when the editor field is present.
                    SetExtProp("SYS_Gender", editor.Gender.Value, editor.ProjectMember.PMemberId);
                }

                // Activation by Digit.
                if (!string.IsNullOrWhiteSpace(editor.Digit))
                {
                    // Register always sets Digit and Token, so these activation values are stored
                    // for every self-registered account.
                    SetExtProp("SYS_AccountValidationDigit", editor.Digit, editor.ProjectMember.PMemberId);
                }

                if (!string.IsNullOrWhiteSpace(editor.Token))
                {
                    SetExtProp("SYS_AccountValidationToken", editor.Token, editor.ProjectMember.PMemberId);
                }

                // Save external ID into api consumer member.
                if (!string.IsNullOrWhiteSpace(editor.ExternalId?.Value?.Trim()))
                {
                    // The external id is linked to the member for the consumer resolved at the top
                    // of this method.
                    Services.ServicesConsumer.UpdateApiConsumerMemberExternalId(editor.ProjectMember.MemberId, consumerId, editor.ExternalId?.Value);
                }

                // Destination project members.
                if (editor.DestinationsProjectMembers != null)
                {
                    // Group and organization membership changes follow the same external-member
                    // feature gate as the ext props.
                    if (!editor.ProjectMember.Member.IsExternal || (editor.ProjectMember.Member.IsExternal && FeaturesManager.ProjectMember.EditForExternal.IsEditDistinationEnabled))
                    {
                        SaveDestinationProjectMember(editor);
                    }
                }

                // Jobs.
                // Recuperer le metier precedent.
                string oldJob = string.Empty;
                if (editor.Jobs != null)
                {
                    // UpdateJob returns the job stored before this save, which is passed to the
                    // post-process below.
                    oldJob = UpdateJob(editor);
                }

                // Competencies.
                UpdateCompetencies(editor.ProjectMember, editor.Competencies);

                // Affecter le role Administrateur a l'utilisateur.
                if (isNew)
                {
                    // The profile and its admin flag are applied only at creation. Later saves
                    // leave them alone.
                    SetProfil(editor.ProjectMember.PMemberId, editor.PermissionValue, projectId);
                }

                // Additional email.
                Services.ServicesMember.UpdateAdditionalEmail(editor.ProjectMember.MemberId, editor.AdditionalEmail?.Value);

                // Cache remove.
                mltctrl.CacheManager<System.Data.DataSet>.Remove(string.Format("CachedPMember_{0}", editor.ProjectMember.PMemberId));

                // Send email only if creation AND not stateless.
                if (!stateless)
                {
                    // Emails need a live session and are sent only for newly created members.
                    if (HttpContext.Current != null && HttpContext.Current.Session != null && isNew)
                    {
                        // A placeholder "@nomail.com" address gets mail only when an additional
                        // email was given.
                        if (!editor.Email.Value.Contains("@nomail.com") || (!string.IsNullOrEmpty(editor.AdditionalEmail?.Value)))
                        {
                            // A password hash triggers the creation email. One of the activation
                            // emails below is still sent as well, so such an account can receive
                            // two messages.
                            if (!string.IsNullOrEmpty(editor.HashedPassword))
                            {
                                // Envoi d'un email lors de la creation d'un compte utilisateur.
                                BusinessEmail.SendEmailCreation(editor.ProjectMember, BusinessCommon.CurrentCulture);
                            }

                            // When Digit and Token are both set, the activation-by-digit email is
                            // sent. Otherwise the project-member activation email goes out.
                            if (!string.IsNullOrWhiteSpace(editor.Digit) && !string.IsNullOrWhiteSpace(editor.Token))
                            {
                                // SAML Creation account activation (true if no email send).
                                if (!string.IsNullOrWhiteSpace(editor.Digit) && !string.IsNullOrWhiteSpace(editor.Token))
                                {
                                    // Envoyer un email pour activer le compte utilisateur avec digit and token for url.
                                    BusinessEmail.SendActivationByDigit(editor.ProjectMember, editor.Digit, editor.Token);
                                }
                                else
                                {
                                    BusinessEmail.SendEmailCreation(editor.ProjectMember, BusinessCommon.CurrentCulture);
                                }
                            }
                            else
                            {
                                // Reached when the digit-and-token pair is incomplete, for example
                                // when an admin creates the account from the back office.
                                BusinessEmail.SendActivationForProjectMember(editor.ProjectMember.PMemberId, BusinessCommon.CurrentCulture);
                            }
                        }
                    }
                }

                // Trace log.
                new TraceLogManager(isNew ? "created" : "updated", "pmember", editor.ProjectMember.PMemberId, new
                {
                    editor.ProjectMember.LastName,
                    editor.ProjectMember.FirstName,
                    editor.ProjectMember.Email
                });

                // Post Save processing for project member.
                if (clientObjects == null)
                    clientObjects = new List<object>();
                // The previous job and the organization id are appended after any objects the
                // caller passed, so the post-process sees caller objects first.
                clientObjects.Add(oldJob);
                clientObjects.Add(editor.OrganizationId);

                // The saved member returned to callers is whatever the client post-process returns
                // for it.
                return BusinessCommonClient.Instance.InvokeClientPostProcess<Entities.EntityPMember>(MethodBase.GetCurrentMethod(), editor.ProjectMember, clientObjects);
            }

            // Only reached when the editor is null.
            return null;
        }


        /// <summary>
        /// Check if current member can edit project member role.
        /// Admin and Referent can affect instructor role.
        /// </summary>
        public static bool CanEditRoleProjectMember()
        {
            // Any exception, for example from reading session-backed values, is treated as "not
            // allowed".
            try
            {
                // BO is accessed throw a session variable.
                if (HttpContext.Current != null && HttpContext.Current.Session != null)
                {
                    // Dont display if share && is organization manager of
                    return ((!BusinessCommon.IsBackOfficeVisibilityRoleOrganizationInChargeOf()) && !BusinessCommon.IsShare);
                }

                // Without a session, such as stateless imports, role editing is refused.
                return false;
            }
            catch (Exception)
            {
                // Any exception thrown inside the check is also reported as not allowed.
                return false;
            }
        }




        /// <summary>
        /// Update competencies for current project member.
        /// </summary>
        /// <param name="projectMember">project member entiy.</param>
        /// <param name="competencies">Competencies list.</param>
        private static void UpdateCompetencies(Entities.EntityPMember projectMember, Models.Areas.Shared.VMListBox competencies)
        {
            // Get all joined competencies.
            IEnumerable<int> previousValues = projectMember.Competencies?.Select(x => x.CompetenciesId) ?? Enumerable.Empty<int>();

            // Loop on all joined competencies and remove them.
            previousValues.ToList().ForEach(x =>
            {
                // Every previous competency is removed first, and the selected ones are then added
                // back, so the result matches the submitted list exactly.
                Services.ServicesPMCompetencies.RemoveCompetencies(x, projectMember.PMemberId);
            });

            // All new values.
            List<int> newValues = new List<int>();

            // Add selected values.
            if (competencies?.Values != null)
            {
                // Values that do not parse as integers are skipped.
                foreach (string value in competencies?.Values)
                {
                    int result;
                    if (int.TryParse(value, out result))
                    {
                        newValues.Add(result);
                        // The current session member is recorded as the one who added the
                        // competency, so this needs a signed-in member.
                        Services.ServicesPMCompetencies.AddCompetencies(result, projectMember.PMemberId, BusinessCommon.CurrentPMember.PMemberId);
                    }
                }
            }

            // If sequences are differents remove Ideas filter.
            if (!previousValues.SequenceEqual(newValues))
            {
                // On any change, the DashboardIdeas ext prop is reset to the serialized empty list
                // "[]".
                BusinessProjectMember.SetExtProp("DashboardIdeas", Newtonsoft.Json.JsonConvert.SerializeObject(new List<Tuple<string, int>>()), projectMember.PMemberId);
            }
        }



        /// <summary>
        /// Get all project members managed by a other project member.
        /// </summary>
        public static IEnumerable<Entities.EntityPMember> GetManages(int projectMemberId)
        {
            // Returns the members linked to this manager through ServicesPMemberManager.
            // GetForAutoComplete narrows this list further.
            return Services.ServicesPMemberManager.GetManages(projectMemberId);
        }

        /// <summary>
        /// Get all administrators for the current project.
        /// </summary>
        public static List<Entities.EntityPMember> GetAllAdminProjectMembers(int currentProjectId)
        {
            // Forwards the project id to ServicesProject.GetAllAdminProjectMembers and returns its
            // list.
            return Services.ServicesProject.GetAllAdminProjectMembers(currentProjectId);
        }

        /// <summary>
        /// Update job for project member.
        /// </summary>
        private static string UpdateJob(Models.Areas.BackOffice.EditorFor.EditorForProjectMember editor)
        {
            // Recuperer le metier precedent.
            string previousJobForPostSaveProcess = BusinessProjectMember.GetExtProp(editor.ProjectMember.PMemberId, "SYS_JOB");
            // Verifier que ce dernier est different de celui a enregistre.
            // Dans le cas d'un metier supprime la valeur sera enregistree avec un string empty par le MVC.
            if (!previousJobForPostSaveProcess.Equals(editor.Jobs.Value))
            {
                // Stores the new job under the SYS_JOB ext prop for this member.
                BusinessProjectMember.SetExtProp("SYS_JOB", editor.Jobs.Value, editor.ProjectMember.PMemberId);
            }

            // Returns the job stored before the update, so Save can pass it to the post-process.
            return previousJobForPostSaveProcess;
        }

        /// <summary>
        /// Copy avatar from user's profil.
        /// </summary>
        /// <param name="permissionValue"></param>
        /// <param name="editor"></param>
        private static void CopyAvatarFromProfil(string permissionValue, ref Models.Areas.BackOffice.EditorFor.EditorForProjectMember editor, int projectId)
        {
            // Associer un avatar en fonction du profil
            var perso = BusinessProfils.Get(projectId, permissionValue);
            // Uses the "T2_" illustration variant of the profile. An unknown profile gives an
            // empty path and nothing is copied.
            var pathAvatar = perso != null ? BusinessProfils.GetIllustration("T2_", perso) : string.Empty;
            if (!string.IsNullOrEmpty(pathAvatar) && !string.IsNullOrWhiteSpace(perso.Illustration))
            {
                // Maps the illustration's web path to disk through the current HTTP context, so
                // this needs a live request.
                mltctrl.Utils.PrepareImage(System.Web.HttpContext.Current.Server.MapPath(pathAvatar), kernel.CfgVar.AVATAR_STORAGE_PATH + perso?.Illustration, kernel.CfgVar.AVATAR_MAX_WIDTH, kernel.CfgVar.AVATAR_MAX_WIDTH);
                // The profile's illustration file name becomes the avatar's name under /avatars/.
                editor.ProjectMember.Member.AvatarFileName = "/avatars/" + perso?.Illustration;
                editor.ProjectMember.Member.CustomAvatar = true;
            }
        }

        public static bool Exist(int memberId, string externalId)
        {
            // The external id is looked up for the session's consumer. GetByExtId uses the
            // configured consumer instead.
            int existingMemberId = Services.ServicesConsumer.GetMemberIdFromExtId(externalId, BusinessCommon.Consumer.ConsumerId);

            // True when the external id is already held by another member. For a mapped member 7,
            // a check for member 7 gives false and a check for member 9 gives true. An unmapped id
            // (0) gives false.
            return (existingMemberId > 0 && existingMemberId != memberId);
        }

        /// <summary>
        /// Update email and password.
        /// </summary>
        /// <param name="newEmail">New email.</param>
        /// <param name="currentPasswordForEmail">Current password.</param>
        /// <param name="projectMember">Targeted project member.</param>
        /// <returns>True if editions were perfromed.</returns>
        private static bool UpdatePasswordAndEmail(string newEmail, string currentPasswordForEmail, Entities.EntityPMember projectMember)
        {
            // Stays false when the current password does not match, so the caller can tell no
            // change was made.
            bool edited = false;

            // Required to check if current password match with database.
            // Because of Hashing Md5, we cannot do a simple == comparaison.
            string passwordHash = mltctrl.Utils.GetMD5(projectMember.Email.ToLower() + currentPasswordForEmail.Trim());


            // A member found with this id and hash means the supplied current password is correct.
            if (Services.ServicesMember.GetMember(projectMember.Member.MemberId, passwordHash) != null)
            {
                // Is SuperAdmin
                if (Services.Common.CurrentPMember.MemberId != projectMember.MemberId)
                {
                    // When someone other than the target makes the change, the email is changed
                    // with the password erased.
                    Services.ServicesMember.ErasePassword(newEmail, projectMember.MemberId);
                }
                else
                    Services.ServicesMember.UpdatePasswordAndEmail(mltctrl.Utils.GetMD5(newEmail.ToLower() + currentPasswordForEmail.Trim()), newEmail.ToLower(), projectMember.MemberId);
                edited = true;
            }

            // Returns true only on the branch where the password check matched and the email was
            // changed.
            return edited;
        }

        /// <summary>
        /// Save destination project member.
        /// </summary>
        private static void SaveDestinationProjectMember(Models.Areas.BackOffice.EditorFor.EditorForProjectMember editorForProjectMember)
        {
            // Destinations.
            if (editorForProjectMember.DestinationsProjectMembers != null)
            {
                // Get current groups.
                List<Entities.EntityList> groupsToDelete = Services.ServicesPMember.GetLists(editorForProjectMember.ProjectMember.PMemberId, false);

                // Remove from deletion elemets not in the view.
                if (editorForProjectMember.DestinationsProjectMembers.List?.Values != null)
                {
                    editorForProjectMember.DestinationsProjectMembers.List?.Values.ForEach(x =>
                    {
                        // A list whose id appears in the submitted values is kept.
                        groupsToDelete.RemoveAll(y => y.ListId == int.Parse(x));
                    });
                }

                // Only lists missing from the submission are left here. An empty submission clears
                // all of them.
                ClearProjectMemberFromDestinations(groupsToDelete.Select(x => x.ListId), editorForProjectMember.ProjectMember.PMemberId);

                // Add groups.
                if (editorForProjectMember.DestinationsProjectMembers.List != null && editorForProjectMember.DestinationsProjectMembers.List.Values != null)
                {
                    // Every submitted list is added again, including ones the member is already
                    // in.
                    foreach (string add in editorForProjectMember.DestinationsProjectMembers.List?.Values)
                    {
                        int projectMemberDestinationId;
                        int.TryParse(add, out projectMemberDestinationId);

                        // Values that do not parse become 0 and are skipped.
                        if (projectMemberDestinationId > 0)
                        {
                            BusinessList.AddProjectMember(editorForProjectMember.ProjectMember.PMemberId, projectMemberDestinationId);
                        }
                    }
                }
            }

            // Organization.
            if (editorForProjectMember.DestinationsProjectMembers?.Organizations != null)
            {
                // Get organization root directories.
                List<Entities.EntityOrganization> organizations = Services.ServicesPMember.GetOrganisations(editorForProjectMember.ProjectMember.PMemberId, false);

                // We drop members from list with ''suppressive'' organizations.
                Socle.DistributedService.OrganisationService organisationService = new Socle.DistributedService.OrganisationService();
                List<int> organizationsToDetach = new List<int>();

                organizations.ForEach(x =>
                {
                    // An empty selection detaches every current organization. Otherwise only those
                    // missing from the list are detached. With current {4,9} and selection "9,12",
                    // 4 is detached.
                    if (string.IsNullOrEmpty(editorForProjectMember.DestinationsProjectMembers.Organizations.SelectedOrganizations) ||
                        !editorForProjectMember.DestinationsProjectMembers.Organizations.SelectedOrganizations.Split(',').Contains(x.OrganizationId.ToString()))
                    {
                        organizationsToDetach.Add(x.OrganizationId);
                    }
                });

                // Detach.
                ClearProjectMemberFromOrganizations(organizationsToDetach, editorForProjectMember.ProjectMember, organisationService);

                // Attach.
                if (editorForProjectMember.DestinationsProjectMembers?.Organizations.SelectedOrganizations != null)
                {
                    // Prepare score.
                    List<int> organizationsToAsigned = new List<int>();

                    // splitted by comma.
                    foreach (string text in editorForProjectMember.DestinationsProjectMembers.Organizations.SelectedOrganizations.Split(','))
                    {
                        if (!string.IsNullOrWhiteSpace(text))
                        {
                            // Only organizations the member is not in yet are attached, so in the
                            // example above only 12 is added.
                            if (!organizations.Select(x => x.OrganizationId).Contains(int.Parse(text)))
                            {
                                organizationsToAsigned.Add(int.Parse(text));
                            }
                        }
                    }

                    // Attach organization.
                    foreach (int addToOrganization in organizationsToAsigned)
                    {
                        if (addToOrganization > 0)
                        {
                            // The member is added to the organization by member id, not project
                            // member id.
                            organisationService.AddMember(addToOrganization, editorForProjectMember.ProjectMember.MemberId);

                            // Updates the destination list as an addition only, with no old
                            // organization id.
                            SaveToDestinationOrganization(editorForProjectMember.ProjectMember.PMemberId, addToOrganization, null);

                            // trace log.
                            new TraceLogManager("added", "organization", addToOrganization, new
                            {
                                editorForProjectMember.ProjectMember.PMemberId,
                                editorForProjectMember.ProjectMember.LastName,
                                editorForProjectMember.ProjectMember.FirstName,
                                editorForProjectMember.ProjectMember.Email,
                                editorForProjectMember.ProjectMember.Member.ExternalId
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drops the member from each listed group and records one "dropped" trace entry per group.
        /// </summary>
        private static void ClearProjectMemberFromDestinations(IEnumerable<int> destinationsId, int projectMemberId)
        {
            // Used for traceLog.
            Entities.EntityPMember projectMember = Get(projectMemberId);

            // Drop links.
            foreach (int destinationId in destinationsId)
            {
                // The service removes the membership link. Each removal is traced with the
                // member's names and external id, read from the entity loaded once above.
                Services.ServicesList.RemovePMember(projectMemberId, destinationId);

                // trace log.
                new TraceLogManager("dropped", "group", destinationId, new
                {
                    projectMember.PMemberId,
                    projectMember.LastName,
                    projectMember.FirstName,
                    projectMember.Email,
                    projectMember.Member.ExternalId
                });
            }
        }

        /// <summary>
        /// Detaches the member from each listed organization and records a "dropped" trace entry
        /// per organization.
        /// </summary>
        private static void ClearProjectMemberFromOrganizations(List<int> organizationsId, Entities.EntityPMember projectMember, Socle.DistributedService.OrganisationService organisationService)
        {
            // Drop links.
            foreach (int organizationId in organizationsId)
            {
                // this fire OnMemberRemovedToOrganisation callback.
                organisationService.RemoveMember(organizationId, projectMember.MemberId);
                // Passes only the old organization id so the member leaves its destination list
                // and, when the context allows, the child destinations.
                SaveToDestinationOrganization(projectMember.PMemberId, null, organizationId);
                // trace log.
                new TraceLogManager("dropped", "organization", organizationId, new
                {
                    projectMember.PMemberId,
                    projectMember.LastName,
                    projectMember.FirstName,
                    projectMember.Email,
                    projectMember.Member.ExternalId
                });
            }
        }


        /// <summary>
        /// Recup. les informations d'un profil.
        /// </summary>
        /// <param name="profil"></param>
        /// <param name="request"></param>
        /// <returns>true en cas de succes.</returns>
        public static bool SaveProfil(Models.Areas.Presentation.EditorFor.EditorForProfil profil, HttpRequestBase request)
        {
            // Applies a member's own profile form and returns false when the profile or member is
            // missing.
            if (profil != null)
            {
                // User.
                Entities.EntityPMember member = Services.ServicesPMember.Get(profil.ProjectMemberId);
                // A member id that matches no record skips all updates and returns false.
                if (member != null)
                {
                    #region Personnal informations

                    if (!string.IsNullOrWhiteSpace(profil.FirstName))
                    {
                        // Blank first or last names are ignored here. Save, by contrast, stores an
                        // empty string.
                        member.Member.FirstName = profil.FirstName;
                    }
                    if (!string.IsNullOrWhiteSpace(profil.LastName))
                    {
                        member.Member.LastName = profil.LastName;
                    }

                    // Avatar.
                    if (profil.AvatarPath.Contains("/media/"))
                    {
                        // Only a freshly uploaded path under "/media/" is prepared into avatar
                        // storage. The file name after the last separator is used.
                        string avatar = profil.AvatarPath.Split('/', '\\')[profil.AvatarPath.Split('/', '\\').Length - 1];
                        mltctrl.Utils.PrepareImage(kernel.CfgVar.MEDIA_STORAGE_PATH + ((int)kernel.Enums.StaticFileKind.AVATAR).ToString() + @"\" + avatar, kernel.CfgVar.AVATAR_STORAGE_PATH + avatar, kernel.CfgVar.AVATAR_MAX_WIDTH, kernel.CfgVar.AVATAR_MAX_WIDTH);
                        member.Member.AvatarFileName = "/avatars/" + avatar;
                        member.Member.CustomAvatar = true;
                    }

                    // Saves the names and avatar before the password and email steps.
                    Services.ServicesMember.Update(member.Member);

                    #endregion

                    #region Security

                    // Password.
                    if (!string.IsNullOrWhiteSpace(profil.HashedPassword))
                    {
                        // The password is changed for the session's current member, not for
                        // profil.ProjectMemberId.
                        Services.ServicesMember.UpdatePassword(profil.HashedPassword, BusinessCommon.CurrentPMember.MemberId);
                        Services.ServicesPMember.DropExtProp("MustChangePassword", BusinessCommon.CurrentPMember.PMemberId);
                        // Keeps the new hash so the email change below can check against the
                        // password just set.
                        profil.CurrentPasswordForEmail = profil.HashedPassword;
                    }

                    // Email (with password and email verification).
                    if (!string.IsNullOrWhiteSpace(profil.NewEmail) && !string.IsNullOrWhiteSpace(profil.HashedCurrentPasswordForEmail) && !kernel.SQLUtils.EmailExists(profil.NewEmail))
                    {
                        // The new password's hash is used when one was set in this request.
                        // Otherwise the submitted current-password hash is checked.
                        UpdatePasswordAndEmail(profil.NewEmail, !string.IsNullOrWhiteSpace(profil.HashedPassword) ? profil.CurrentPasswordForEmail : profil.HashedCurrentPasswordForEmail, member);
                    }

                    #endregion

                    #region Professionnals informations.

                    // Linkedin.
                    Services.ServicesPMember.SetExtProp("SYS_Linkedin", profil.Linkedin ?? "", member.PMemberId);
                    // Phone number.
                    Services.ServicesPMember.SetExtProp("SYS_PhoneNumber", profil.PhoneNumber ?? "", member.PMemberId);

                    // Gender.
                    if (profil.Gender != null)
                    {
                        // Gender is written only when the profile carries one.
                        SetExtProp("SYS_Gender", profil.Gender.Value, member.PMemberId);
                    }

                    #endregion

                    #region Additional emails

                    // Additional emails are updated only when email-as-login is enabled.
                    if (FeaturesManager.ProjectMember.IsEmailAsLoginEnabled)
                    {
                        // For email login.
                        Services.ServicesMember.UpdateAdditionalEmail(member.Member.MemberId, profil.AdditionalEmail);
                    }
                    #endregion

                    #region Competencies.
                    // Competencies change only when the profile feature allows it, and then with
                    // the same replace-all rule as Save.
                    if (FeaturesManager.Profil.CanUpdateCompetenciesEnabled)
                    {
                        UpdateCompetencies(member, profil.Competencies);
                    }
                    #endregion

                    #region Dynamical ext prop.
                    // Dynamic ext props are saved with project id 0.
                    Business.BusinessExtPropDef.Save("dynamicalExtProp.", member.PMemberId, kernel.Enums.ExtPropDefKind.ProjectMember, request, 0);
                    #endregion

                    // Cache remove.
                    mltctrl.CacheManager<System.Data.DataSet>.Remove(string.Format("CachedPMember_{0}", member.PMemberId));

                    // Post UpdateProfile processing.
                    BusinessCommonClient.Instance.InvokeClientPostProcess<int>(MethodBase.GetCurrentMethod(), profil.ProjectMemberId, null);

                    // Returns true once all profile steps have run for a found member.
                    return true;
                }
            }

            return false;
        }

        public static string IsAttachedToOrganization(int pmId)
        {
            // Returns the JSON text "true" or "false" depending on whether any organization is
            // linked.
            return Newtonsoft.Json.JsonConvert.SerializeObject(Services.ServicesPMember.GetOrganisations(pmId, false).Any());
        }

        /// <summary>
        /// Verifier si le collaborateur est manager.
        /// </summary>
        /// <param name="projectMemberId"></param>
        /// <returns></returns>
        public static bool IsManager(int projectMemberId)
        {
            // Passes 0 as the second argument to IsPMemberManager.
            return Services.ServicesPMemberManager.IsPMemberManager(projectMemberId, 0);
        }

        public static bool IsManager(int managerId, int projectMemberId = 0)
        {
            // A call with one id binds to the overload above, so the default here is used only
            // when the argument is named.
            return Services.ServicesPMemberManager.IsPMemberManager(managerId, projectMemberId);
        }

        public static int GetMemberIdByExtProp(string extPropKey, string extPropValue, int projectId = 0)
        {
            // Forwards the key, value and project id to the service. The project id defaults to 0.
            return Services.ServicesPMember.GetMemberIdByExtProp(extPropKey, extPropValue, projectId);
        }

        public static List<int> GetProjectMemberIdByExtProp(int projectId, string key, string value)
        {
            // Forwards the project id, key and value to the service and returns its list of ids.
            return Services.ServicesPMember.GetProjectMemberIdByExtProp(projectId, key, value);
        }

        /// <summary>
        /// Get all co author of the current document.
        /// </summary>
        /// <param name="resourceId">Resource/Idea identifier.</param>
        public static List<Entities.EntityPMember> GetCoAuthorForResource(int resourceId)
        {
            // Co-authors are members of a list whose external id is built from the resource id,
            // for example "RESOURCE-DRAFT-15".
            string extId = string.Format("RESOURCE-DRAFT-{0}", resourceId);

            // Looked up in Services.Common.CurrentProjectId, the session's current project.
            Entities.EntityList entityList = Services.ServicesList.GetByExtId(Services.Common.CurrentProjectId, extId);

            List<Entities.EntityPMember> members = new List<Entities.EntityPMember>();
            if (entityList != null)
            {
                foreach (Entities.EntityPMember pmember in Services.ServicesList.GetMembers(entityList.ListId))
                {
                    members.Add(pmember);
                }
            }

            // Empty when the resource has no such list.
            return members;
        }

        public static int GetPersonalViewCount(int pmemberId, int ideaId)
        {
            // Counted within the session's current project.
            return Services.ServicesPMember.GetPersonalViewCount(pmemberId, ideaId, BusinessCommon.CurrentProjectId);
        }

        public static string ConvertLoginToEmail(string login)
        {
            if (!string.IsNullOrWhiteSpace(login) && !login.Contains("@"))
            {
                login += "@nomail.com";
            }

            return login;
        }

        public static void ConnectToAnotherUser(int projectMemberId, HttpContext context)
        {
            // The target member is loaded first. Nothing changes unless it exists with a positive
            // id.
            Entities.EntityPMember user = BusinessProjectMember.Get(projectMemberId);

            if (user != null && user.PMemberId > 0)
            {
                // Trace log.
                new TraceLogManager("fakeconnect", "pmember", user.PMemberId, new
                {
                    TypeEcran = "BackOffice",
                    user.PMemberId,
                    user.Member.Email
                });

                // Consumer of current user.
                Entities.EntityConsumer consumer = BusinessCommon.Consumer;

                // Current project of current user.
                int currentProjectId = BusinessCommon.CurrentProjectId;


                // Clear session.
                context.Session.Clear();

                // Store initial values.
                Services.Common.CurrentMemberId = user.Member.MemberId;
                // Guest mode is turned off for the impersonated session.
                Services.Common.GuestModeEnabled = false;
                Services.Common.Consumer = consumer;
                Services.Common.CurrentProjectId = currentProjectId;
                // The session culture becomes the target member's own culture.
                Services.Common.CurrentCulture = user.Member.Culture;

                // Since OWIN Connection set Cookies.
                kernel.Member member = new kernel.Member(BusinessCommon.CurrentPMember.MemberId);

                // Issues the OWIN sign-in for the target member with their stored password value,
                // so the cookie matches the switched session.
                BusinessCommon.SetOwinAuthentication(BusinessCommon.CurrentPMember.Email, member.GetPassword(BusinessCommon.CurrentPMember.Email));
            }
        }

        /// <summary>
        /// Return all PMembers.
        /// </summary>
        public static List<Entities.EntityTag> GetUsedCategoryTree(int systemTagId = 0, string culture = "", int projectMemberId = 0, string extProp = "", string extPropValue = "")
        {
            // Forwards all five filter arguments to ServicesPMember.GetUsedCategoryTree and
            // returns its list.
            return Services.ServicesPMember.GetUsedCategoryTree(systemTagId, culture, projectMemberId, extProp, extPropValue);
        }

        /// <summary>
        /// Add document into the database
        /// </summary>
        /// <param name="fileName">document filename</param>
        /// <param name="projectMemberId">project memnber identifier</param>
        public static Entities.EntityDocument AddDocument(string fileName, int projectMemberId)
        {
            // The allowed extensions come from a comma-separated configuration value and are
            // matched exactly.
            var extensions = kernel.CfgVar.ALLOWED_EXTENSIONS_DOCUMENTS.Split(',');
            // Get file extension
            string extension = fileName.Substring(fileName.LastIndexOf(".") + 1).ToLower();
            if (extensions.Contains(extension))
            {
                // The document is created as private with size 0, in the current project, with the
                // current member as sender.
                var doc = Services.ServicesDocument.Create(new Entities.EntityDocument
                {
                    ProjectId = BusinessCommon.CurrentProjectId,
                    SenderId = BusinessCommon.CurrentPMember.PMemberId,
                    OriginalFileName = fileName,
                    FileSize = 0,
                    IsPrivate = true
                });
                // Attribute document to current pmember
                if (doc.DocumentId > 0)
                {
                    // The new document is assigned to the target member only when creation
                    // returned a positive id.
                    kernel.Document.AssignToUser(projectMemberId, doc.DocumentId, "");
                }
                // Returns the created entity even when its id is 0. A disallowed extension returns
                // null instead.
                return doc;
            }
            else
                return null;
        }

        public static bool DeleteDocument(int projectMemberId, int documentId)
        {
            Entities.EntityProjectMemberDocument pmDocument = Services.ServicesDocument.GetProjectMemberDocumentByDocumentId(documentId);
            // Documents with a code may be tied to an event registration whose sent flag has to be
            // reset before deletion.
            if (pmDocument != null && !string.IsNullOrEmpty(pmDocument.Code))
            {
                Entities.EntityEventRegistration evtReg = null;
                // The prefix checks run in order and only the first match applies.
                if (pmDocument.Code.Contains("PMDocument_Code_ATTENDANCE_SPOC_SESSION_SECTION_"))
                {
                    int eventId;
                    // The text between the prefix and the next underscore is the event id, so
                    // "PMDocument_Code_CONVENTION_42_x" gives 42. Unparsable text gives 0 and is
                    // skipped.
                    int.TryParse(pmDocument.Code.Replace("PMDocument_Code_ATTENDANCE_SPOC_SESSION_SECTION_", "").Split('_')[0], out eventId);
                    if (eventId > 0)
                    {
                        evtReg = Business.BusinessEvent.GetEventRegistrationByEvent(projectMemberId, eventId);
                        if (evtReg != null)
                        {
                            // Clearing AttendanceSent lets the attendance document be sent again.
                            evtReg.AttendanceSent = false;
                        }
                    }
                }
                else if (pmDocument.Code.Contains("PMDocument_Code_CONVOCATION_SPOC_SESSION_SECTION_"))
                {
                    int eventId;
                    int.TryParse(pmDocument.Code.Replace("PMDocument_Code_CONVOCATION_SPOC_SESSION_SECTION_", "").Split('_')[0], out eventId);
                    if (eventId > 0)
                    {
                        evtReg = Business.BusinessEvent.GetEventRegistrationByEvent(projectMemberId, eventId);
                        if (evtReg != null)
                        {
                            // Clearing ConvocationSent lets the convocation document be sent
                            // again.
                            evtReg.ConvocationSent = false;
                        }
                    }
                }
                else if (pmDocument.Code.Contains("PMDocument_Code_CONVENTION_"))
                {
                    int eventId;
                    int.TryParse(pmDocument.Code.Replace("PMDocument_Code_CONVENTION_", "").Split('_')[0], out eventId);
                    if (eventId > 0)
                    {
                        evtReg = BusinessEvent.GetEventRegistrationByEvent(projectMemberId, eventId);
                        if (evtReg != null)
                        {
                            // Clearing ConventionSent lets the convention document be sent again.
                            evtReg.ConventionSent = false;
                        }
                    }
                }
                if (evtReg != null)
                {
                    // The registration is saved once, only when one of the branches found it.
                    Business.BusinessEvent.UpdateRegistration(evtReg);
                }

            }
            // The document is deleted whatever its code, and the method always reports true.
            Business.BusinessDocument.Delete(Services.ServicesDocument.Get(documentId));
            return true;
        }

        public static IEnumerable<int> GetAllFromOrganization(int organizationId)
        {
            // Projectmember.
            List<Socle.Contract.OrganisationBlock.OrganisationProjectMemberDTO> organizationProjectMembership = new Socle.DistributedService.OrganisationService().SearchProjectMemberOrganisation(new Socle.Contract.OrganisationBlock.OrganisationProjectMemberSearchDTO()
            {
                OrganizationIds = new List<int>() { organizationId },
            });

            // Projects each membership record to its project member id.
            return organizationProjectMembership.Select(x => x.ProjectMemberId.Value);
        }

        public static Entities.EntityPMember GetByExtId(string externalId, int projectId)
        {
            // ConsumerId from CfgVar.
            int memberId = Services.ServicesConsumer.GetMemberIdFromExtId(externalId, kernel.CfgVar.ConsumerId);
            // The resolved member id is turned into a project member in the given project.
            return BusinessProjectMember.Get(projectId, memberId);
        }

        /// <summary>
        /// Add a managed projet.
        /// </summary>
        /// <param name="managerId">manager projet member identifier.</param>
        /// <param name="managedId">managed projet member identifier.</param>
        public static void AddManaged(int managerId, int managedId, string source = "")
        {
            // The manager gets the ProjectManager role if missing. The flag is added only when
            // absent, so the addition works like a bitwise OR.
            kernel.Enums.ProjectMemberRole roles = BusinessProjectMember.GetRoles(managerId);
            if (!roles.HasFlag(kernel.Enums.ProjectMemberRole.ProjectManager))
            {
                roles += (int)kernel.Enums.ProjectMemberRole.ProjectManager;
                // Saves the updated flags, which also writes a role trace entry.
                BusinessProjectMember.SetRoles(managerId, roles);
            }

            // Trace log.
            new TraceLogManager("added", "projectmembermanager", managedId, new
            {
                managedId
            });

            // The manager link is created after the role and trace steps, with the optional source
            // text.
            Services.ServicesPMemberManager.Create(managerId, managedId, source);
        }

        /// <summary>
        /// Create an hub account to the project member.
        /// </summary>
        /// <param name="projectMemberId">projectMemberId</param>
        /// <returns>True if success.</returns>
        public static bool CreateHubAccount(int projectMemberId)
        {
            // Project Member Information.
            Entities.EntityPMember projectMemberEntity = Get(projectMemberId);

            // Hub project.
            Entities.EntityProject projectHub = Services.ServicesProject.GetAll().Where(x => x.Kind == kernel.Enums.ProjectKind.Share).ToList().FirstOrDefault();

            // The checks short-circuit, so AddMember runs only for a found member with no hub
            // account yet. Success means AddMember returned a positive id.
            return (projectMemberEntity != null && projectHub != null && !HasHubAccount(projectMemberEntity.MemberId) && Services.ServicesProject.AddMember(projectMemberEntity.MemberId, projectHub.ProjectId, string.Empty) > 0);
        }

        /// <summary>
        /// Verify if member has hub account.
        /// </summary>
        /// <param name="memberId">memberId</param>
        /// <returns>True if the account is here.</returns>
        public static bool HasHubAccount(int memberId)
        {
            // Hub project.
            Entities.EntityProject projectHub = Services.ServicesProject.GetAll().Where(x => x.Kind == kernel.Enums.ProjectKind.Share).ToList().FirstOrDefault();

            // A member id of 0 or below, a missing hub, or no membership in it gives false.
            return (memberId > 0 && projectHub != null && Services.ServicesMember.GetProjectMemberId(projectHub.ProjectId, memberId) > 0);
        }



        /// <summary>
        /// Check if a current project member can Delete the session according to the registration count 
        /// </summary>
        /// <param name="session"></param>
        /// <param name="projectMemberId"></param>
        /// <returns></returns>
        public static bool CanDeleteSessionFromFront(Entities.EntityEvent session, int projectMemberId)
        {

            // Deletion needs the EVT/NEW permission, a session that is not canceled, and zero
            // registrations. It is the complement of the cancel check below.
            return BusinessCommon.HasPermission("EVT", "NEW")
                && session.EventType != "CANCELED"
                && Services.ServicesEvent.GetRegistrationCount(session.EventId) == 0;
        }



        /// <summary>
        /// Check if a current project member can Cancel the session according to the registration count 
        /// </summary>
        /// <param name="session"></param>
        /// <param name="projectMemberId"></param>
        /// <returns></returns>
        public static bool CanCancelSessionFromFront(Entities.EntityEvent session, int projectMemberId)
        {

            // Cancellation needs the same permission and a non-canceled session, but at least one
            // registration. Exactly one of the two checks can be true for such a session.
            return BusinessCommon.HasPermission("EVT", "NEW")
                && session.EventType != "CANCELED"
                && Services.ServicesEvent.GetRegistrationCount(session.EventId) > 0;
        }

        /// <summary>
        /// Check if extended property exist in the internal catalog.
        /// </summary>
        public static bool CheckExistExtProp(string key, string value, int? projectMemberId = null)
        {
            // Arguments are passed by name. A null projectMemberId is handed through as null.
            return Services.ServicesPMember.CheckExistExtProp(key: key, value: value, projectMemberId: projectMemberId);
        }

        public static void RemoveManagers(int managedId)
        {
            // Removes the manager links for the managed member. It does not touch the managers'
            // roles.
            Services.ServicesPMemberManager.RemoveManagers(managedId);
        }

        public static IEnumerable<Entities.EntityTag> GetUsedSystemTags(int rowCount, int projectId, int projectMemberId, bool guestmodeSessionEnabled = false)
        {
            // Each tag row is replaced by a full BusinessTag.Get lookup, one call per tag.
            return Services.ServicesPMember.GetUsedSystemTags(rowCount, projectId, projectMemberId, guestmodeSessionEnabled).Select(x => BusinessTag.Get(x.TagId));
        }

        /// <summary>
        /// Get collaborator of the same organisation with the specified role
        /// and a property GED .
        /// </summary>
        /// <param name="projectMemberId">project member id.</param>
        /// <returns>return project member list.</returns>
        public static IEnumerable<int> GetCollaboratorCompletionByResourceExtProp(int projectMemberId, string role, string epKey, string epValue)
        {
            // Queries a table-valued function with the current project, role, member id, ext prop
            // key and ext prop value. Text arguments are escaped and put in single quotes.
            IEnumerable<System.Data.DataRow> result = Services.Common.ExecuteDataSet(
                                                                    string.Format(@"select pm_id from GetCollaboratorCompletionByResourceExtProp({0},", BusinessCommon.CurrentProjectId)
                                                                  + string.Format(@"'{0}',{1},'{2}','{3}')", EscapeSqlLiteral(role), projectMemberId, EscapeSqlLiteral(epKey), EscapeSqlLiteral(epValue))).Tables[0].AsEnumerable();

            // Reads the pm_id column of each returned row as an integer.
            return result.Select(x => x.Field<int>("pm_id"));
        }

        public static List<int> GetProjectMemberByOrganisationAndJob(int OrganisationId, string Job)
        {
            return Services.ServicesPMember.GetProjectMemberByOrganisationAndJob(OrganisationId, Job);
        }

        public static IEnumerable<int> GetCollaboratorCompletionByResourceExtPropNonRH(int projectMemberId, string role, string epKey, string epValue)
        {
            // Same query shape as the function above, against the NonRH variant of the database
            // function.
            IEnumerable<System.Data.DataRow> result = Services.Common.ExecuteDataSet(
                                                                   string.Format(@"select pm_id from GetCollaboratorCompletionByResourceExtPropNonRH({0},", BusinessCommon.CurrentProjectId)
                                                                 + string.Format(@"'{0}',{1},'{2}','{3}')", EscapeSqlLiteral(role), projectMemberId, EscapeSqlLiteral(epKey), EscapeSqlLiteral(epValue))).Tables[0].AsEnumerable();

            // Reads the pm_id column of each returned row as an integer.
            return result.Select(x => x.Field<int>("pm_id"));
        }

        /// <summary>
        /// Escape a value for use inside a quoted SQL string literal.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            // Doubles each single quote, so "it's" becomes "it''s". A null stays null, which
            // string.Format turns into an empty quoted literal.
            return value?.Replace("'", "''");
        }

        public static int PostActivateAccountBusinessLogic(int projectMemberId)
        {
            // Returns whatever integer the client post-process gives for this id.
            return BusinessCommonClient.Instance.InvokeClientPostProcess<int>(MethodBase.GetCurrentMethod(), projectMemberId, null);
        }

        internal static int UpdateEfficyMember(int currentMemberId)
        {
            // Passes an empty extra-argument list and returns the client hook's integer result.
            return BusinessCommonClient.Instance.InvokeClientPostProcess<int>(MethodBase.GetCurrentMethod(), currentMemberId, new List<object>()); ;
        }

        public static void PostProcessAccountCreatedClient(Entities.EntityPMember projectMember, ComponentPro.Saml2.Assertion assertion)
        {
            // Hands the SAML assertion to the client hook as its only extra argument.
            BusinessCommonClient.Instance.InvokeClientPostProcess<Entities.EntityPMember>(MethodBase.GetCurrentMethod(), projectMember, new List<object> { assertion });
        }
    }
}
