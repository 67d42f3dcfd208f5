/*
 * A static facade that manages organizations, meaning the nodes of a per-project tree that project
 * members are attached to. Most methods pass straight through to ServicesOrganisation or
 * ServicesProject. The heavier ones combine the distributed OrganisationService, the
 * project-member helpers and the trace log. Many defaults come from the ambient current project,
 * member, project member and culture in BusinessCommon or Services.Common, so those paths depend
 * on a live request context. Each organization can also own a destination list, which Save,
 * GetOrCreateOrganizationDestination and DeleteOrganization create or remove. The tree is walked
 * upward through ParentOrganisationId, with 0 meaning no parent.
 */
namespace Business
{
    using System.Collections.Generic;
    using System.Linq;
    using kernel;
    using Entities;
    using kernel.Enums;
    using System.Web;
    using Newtonsoft.Json;
    using System;
    using HtmlAgilityPack;
    using System.IO;
    using System.Web.UI;
    using System.Reflection;
    using Models.Areas.BackOffice;
    using Models.Areas.BackOffice.EditorFor;
    using Socle.DistributedService;
    using Socle.Contract.OrganisationBlock;
    using Socle.Contract;
    using Services;
    using static Services.Tags.Bases.Obset.ExtProps.OrganizationAutomaticTagsData;

    public static class BusinessOrganization
    {
        #region methods
        public static string GetExtProp(string pKey, int organizationId)
        {
            return ServicesOrganisation.GetExtProp(pKey, organizationId);
        }

        /// <summary>
        /// Supprime l'organisation si elle n'a plus de salariés dessus
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool DeleteOrganization(int id)
        {
            try
            {
                // The organisation is loaded first because its Id, ProjectId, DestinationId and
                // Label are all needed after the row itself is deleted.
                var organisationService = new Socle.DistributedService.OrganisationService();
                OrganisationDTO organisation = organisationService.GetOrganisationById(id);
                // Deletion is allowed only when the membership search for this one organization
                // returns nothing, so an organization that still has project members attached is
                // left untouched and the method returns false.
                if (
                        organisationService
                            .SearchProjectMemberOrganisation(
                                 new OrganisationProjectMemberSearchDTO()
                                 {
                                     OrganizationIds = new List<int>() { (int)organisation.Id }
                                 }
                            ).Any() == false
                   )
                {
                    // An organization that belongs to another project than the current one is
                    // never deleted here, even when it is empty.
                    if (organisation.ProjectId == Services.Common.CurrentProjectId)
                    { 
                        // Before deleting, the label and description translations are overwritten
                        // with empty strings for every language returned by the configuration, so
                        // no translated text stays attached to the removed id.
                        foreach (var lng in BusinessCommon.GetTranslationsLanguagesFromConfig(true))
                        {
                            ServicesOrganisation.AddDescrTranslation(lng.Key, string.Empty, id);
                            ServicesOrganisation.AddTranslation(lng.Key, string.Empty, id);
                        }
                        organisationService.DeleteOrganisation(id);

                        // The destination list is deleted only after the organisation itself, and
                        // only when one was ever created for it.
                        if (organisation.DestinationId != null)
                        {
                            BusinessList.Delete((int)organisation.DestinationId);
                        }

                        new TraceLogManager("deleted", "organization", organisation.Id, new { Label = organisation.Label });

                        return true;
                    }
                }
            }
            catch (Exception e)
            {
            }
            // Reached when members remain, when the project differs, or when any call in the try
            // block throws, so callers only learn that nothing was deleted.
            return false;
        }

        internal static bool GenerateProjectMembersDestination(int organizationId, int authorId)
        {
            return ServicesOrganisation.GenerateProjectMembersDestination(organizationId, authorId);
        } 

        /// <summary>
        /// A projectId of 0 means the current project; only organisations flagged as not disabled
        /// are returned.
        /// </summary>
        public static List<ShortOrganisationDTO> GetAllEnabled(int projectId = 0)
        {
            if (projectId == 0)
            {
                projectId = Services.Common.CurrentProjectId;
            }

            var organisationService = new Socle.DistributedService.OrganisationService();
            return organisationService.SearchOrganisation(
                            new OrganisationSearchDTO()
                            {
                                ProjectId = projectId,
                                Disabled = false
                            }
                        );
        }

        public static EntityOrganization Get(int organizationId)
        {
            return ServicesOrganisation.Get(organizationId);
        }

        public static void Update(EntityOrganization organization)
        {
            ServicesOrganisation.Update(organization);
        }

        public static void SetExternalProperty(int organizationId, string key, string value)
        {
            ServicesOrganisation.SetExtProp(organizationId, key, value);
        }

        public static EntityOrganization Create(int projectId, string label, int projectMemberId, int sortCat, int parentId)
        {
            return ServicesOrganisation.Create(projectId, label, projectMemberId, sortCat, parentId);
        }

        public static List<EntityOrganization> GetOrganisationTree(int projectId, int organizationId, string culture)
        {
            return ServicesProject.GetOrganisationTree(projectId, organizationId, culture);
        }

        /// <summary>
        /// An empty or null language falls back to the configured default culture. The external id
        /// is trimmed before the lookup, and a null external id is passed on as null.
        /// </summary>
        public static EntityOrganization GetByExtId(string extId, int projectId, string lng = "")
        {
            if (string.IsNullOrEmpty(lng))
            {
                lng = CfgVar.DEFAULT_CULTURE;
            }
            return ServicesOrganisation.GetByExtId(extId?.Trim(), projectId, lng);
        }

        /// <summary>
        /// Climbs the tree FRONT_ORGANIZATION_PARENT_LVL times from the member's direct
        /// organisations. Each pass replaces every organisation by its parent and removes duplicate
        /// parents. An organisation without a loadable parent is kept as is. For example, with a
        /// level of 2 and organisations A and B both under P, which sits under R, pass one gives
        /// [P] and pass two gives [R]. A level of 0 returns the direct organisations unchanged.
        /// </summary>
        public static List<EntityOrganization> GetByProjectMember(int projectMemberId, string lng)
        {
            var organisations = ServicesPMember.GetOrganisations(projectMemberId, false, null, lng);

            for (int i = 0; i < CfgVar.FRONT_ORGANIZATION_PARENT_LVL; i++)
            {
                var disctinctOrg = new List<EntityOrganization>();
                foreach (var organisation in organisations)
                {
                    var parentOrganization = ServicesOrganisation.Get(organisation.ParentOrganisationId);
                    if (parentOrganization != null && parentOrganization.OrganizationId > 0)
                    {
                        var exist = disctinctOrg.Any(x => x.OrganizationId == parentOrganization.OrganizationId);
                        if (exist == false)
                        {
                            // The parent's translated label is filled in the current culture
                            // rather than in the lng argument, which is only used for the initial
                            // lookup.
                            parentOrganization.TranslatedLabel = ServicesOrganisation.GetTranslatedLabel(parentOrganization.OrganizationId, Services.Common.CurrentCulture);
                            disctinctOrg.Add(parentOrganization);
                        }
                    }
                    else
                    {
                        // Organisations with no parent are added without the duplicate check, so
                        // the same root can appear more than once if several inputs resolve to it.
                        disctinctOrg.Add(organisation);
                    }
                }
                organisations = disctinctOrg;
            }
            return organisations;
        }

        /// <summary>
        /// Only the member's first organisation is followed. The loop climbs until it reaches a
        /// node whose ParentOrganisationId is 0. It returns null when the member has no
        /// organisation or when a parent cannot be loaded.
        /// </summary>
        public static EntityOrganization GetRootOrganizationForProjectMember(int projectMemberId)
        {
            EntityOrganization parentorganisation = ServicesPMember.GetOrganisations(projectMemberId).FirstOrDefault();
            while (parentorganisation != null && parentorganisation.ParentOrganisationId != 0)
            {
                parentorganisation = Get(parentorganisation.ParentOrganisationId);
            }
            return parentorganisation;
        }

        public static void Revoke(int organizationId)
        {
            ServicesOrganisation.Revoke(organizationId);
        }

        public static List<EntityOrganization> GetAllOrganisations(bool isLowest, bool returnEmptyOrg)
        {
            return ServicesOrganisation.GetAllOrganisations(isLowest, returnEmptyOrg);
        }

        /// <summary>
        /// Ajoute le salarié dans une organization
        /// </summary>
        /// <param name="projectMemberId"></param>
        /// <param name="organizationId"></param>
        public static bool AddProjectMember(int projectMemberId, int organizationId, bool isStateless = false)
        {
            // Returns false and changes nothing when the member already belongs to the
            // organisation, so calling it twice is harmless.
            PMember pmember = new PMember(projectMemberId);
            if(pmember.GetOrganisations().Select(x => x.OrganizationId).ToList().Any(x => x.Equals(organizationId)) == false)
            {
                // The order matters. The membership row is written first, then the project-manager
                // link and the destination list are updated, and the trace entry is logged last.
                ServicesPMember.AddOrganisation(organizationId, 0, pmember.PMemberId);
                BusinessProjectMemberOrganisation.UpdateProjectManagerMemberInOrganisation(pmember.MemberId, organizationId);
                BusinessProjectMember.SaveToDestinationOrganization(projectMemberId, organizationId, null, isStateless);

                new TraceLogManager("added", "organization", organizationId, new { ProjectMemberId = pmember.PMemberId, LastName = pmember.Member.LastName, FirstName = pmember.Member.FirstName, Email = pmember.Member.Email, ExternalId = pmember.Member.ExternalId }); 
                
                return true;
            }
            return false;
        }

        /// <summary>
        /// Retire le salarié d'une organisation
        /// </summary>
        /// <param name="id"></param>
        /// <param name="projectMemberId"></param>
        public static void RemoveProjectMember(int id, int projectMemberId, bool isStateless = false)
        {
            // Does nothing when the project member cannot be found or has no positive id.
            EntityPMember pmember = BusinessProjectMember.Get(projectMemberId);
            if (pmember != null && pmember.PMemberId > 0)
            {
                // The organisation being left is recorded as SYS_LAST_ORGANISATION before the
                // membership is removed, so the value is already stored when the destination
                // update runs.
                BusinessProjectMember.SetExtProp("SYS_LAST_ORGANISATION", id.ToString(), pmember.PMemberId);
                // The service is disposed by the using block once the member is removed and the
                // destination list is updated.
                using (var os = new Socle.DistributedService.OrganisationService())
                {
                    os.RemoveMember(id, pmember.MemberId);
                    BusinessProjectMember.SaveToDestinationOrganization(projectMemberId, null, id, isStateless);
                }

                new TraceLogManager("dropped", "organization", id, new { ProjectMemberId = pmember.PMemberId, LastName = pmember.Member.LastName, FirstName = pmember.Member.FirstName, Email = pmember.Member.Email, ExternalId = pmember.Member.ExternalId });
            }
        }

        /// <summary>
        /// When no language is passed, the labels are requested in fr-FR;
        /// GetCurrentOrganizationsForProjectMember relies on this default.
        /// </summary>
        public static List<EntityOrganization> GetChildren(int organizationId, string lng = "fr-FR")
        {
            return ServicesOrganisation.GetChildren(organizationId, lng);
        }

        /// <summary>
        /// Renvoi les id des affectations et sous affectations qu'un pmember a en responsabilité
        /// </summary>
        /// <param name="projectMemberId"></param>
        /// <returns></returns>
        public static IEnumerable<int> GetAllOrganizationsForProjectMembersWithChildrens(int projectMemberId, OrganizationMemberRole? role = null)
        {
            // The membership search with AllMemberBelow returns the member's organisation links.
            // Each link is then expanded by a second search over its organisation with
            // AllOrganisationBelow. For example, two memberships whose subtrees share an
            // organisation contribute that id twice, and Distinct keeps it once.
            var _services = new Socle.DistributedService.OrganisationService();
            var ids = new List<int>();
            var organizations = _services.SearchProjectMemberOrganisation(
                        new OrganisationProjectMemberSearchDTO()
                        {
                            ProjectMemberId = projectMemberId,
                            AllMemberBelow = true
                        }
                    );
            // With a role given, only links whose stored role equals that enum value are expanded;
            // without one, every link is expanded.
            if (role != null)
            {
                organizations = organizations.Where(x => x.Role.Value == (int)role.Value).ToList();
            }

            organizations.ForEach(x =>
            {
                ids.AddRange(
                        _services.SearchOrganisation(
                                new OrganisationSearchDTO()
                                {
                                    OrganisationId = x.OrganisationId.Value,
                                    AllOrganisationBelow = true
                                }
                            ).Select(y => (int)y.Id.Value)
                    );
            });
            return ids.Distinct().ToList();
        }

        #region Bootstrap Select

        /// <summary>
        /// Matches case-insensitively on the label or on a non-empty ExtId. Because the term is
        /// trimmed, a blank term matches every organisation. The result is a JSON array of objects
        /// with value set to the id and text and data both set to LabelAndExtId, the shape a
        /// Bootstrap select autocomplete consumes. A null term is not accepted, because Trim is
        /// called on it.
        /// </summary>
        public static string GetForAutoComplete(string term, List<EntityOrganization> organizations)
        {
            term = term.Trim();
            var results = new List<object>();
            organizations.Where(x => x.Label.ToLower().Contains(term.ToLower()) || (string.IsNullOrEmpty(x.ExtId) == false && x.ExtId.ToLower().Contains(term.ToLower()))).ToList().ForEach(x => results.Add(new { value = x.OrganizationId, text = x.LabelAndExtId, data = x.LabelAndExtId }));
            return JsonConvert.SerializeObject(results);
        }

        #endregion

        public static void UnRevoke(int organizationId)
        {
            ServicesOrganisation.UnRevoke(organizationId);
        }

        internal static void SaveProjectMemberToChildOrganizationDestination(int projectMemberId, int organizationId, bool add, int authorId)
        {
            ServicesOrganisation.SaveProjectMemberToChildOrganizationDestination(projectMemberId, organizationId, add, authorId);
        }

        #endregion

        #region Front

        /// <summary>
        /// Retourne TRUE si l'orga correspondant à l'extId du projet courant n'existe pas en base, ou s'il existe avec l'organizationId passé.
        /// </summary>
        public static bool Exist(int organizationId, string externalId)
        {
            // Returns true only when an organisation of the current project already carries this
            // external id under a different id. It returns false when nothing is found or when the
            // match is the organisation itself, so callers can use a true result to detect an
            // external id that is already taken.
            EntityOrganization organizationExistForExternalId = ServicesOrganisation.GetByExtId(externalId, BusinessCommon.CurrentProjectId, BusinessCommon.CurrentCulture);
            if (organizationExistForExternalId != null && organizationExistForExternalId.OrganizationId != organizationId && organizationExistForExternalId.ProjectId == BusinessCommon.CurrentProjectId)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Handles both creation and update. Creation first creates a bare organisation with the
        /// trimmed title, then reloads it as a short DTO, so both cases continue along the same
        /// update path. The changed DTO is saved, then reloaded as an entity. The destination list,
        /// dynamic extended properties and translations are saved against the reloaded id, and a
        /// trace entry is logged. A projectId of 0 and a null memberId fall back to the current
        /// project and member.
        /// </summary>
        public static EntityOrganization Save(EditorForOrganization editor, HttpRequestBase request, int projectId = 0, int? memberId = null)
        {
            Socle.DistributedService.OrganisationService organisationService = new Socle.DistributedService.OrganisationService();
            ShortOrganisationDTO shortOrganisationDTO = null;
            if (projectId == 0)
            {
                projectId = BusinessCommon.CurrentProjectId;
            }
            if (memberId == null)
            {
                memberId = BusinessCommon.CurrentMemberId;
            }
            int projectMemberId = BusinessProjectMember.GetProjectMemberId(projectId, memberId.Value);
            if (editor != null)
            {
                // An editor without an organisation, or with an organisation id of 0, is treated
                // as a creation.
                bool creation = editor.Organization == null || editor.Organization.OrganizationId == 0;
                if (creation == true)
                {
                    // On creation the title must be present, because Title.Value is dereferenced
                    // without a null check here.
                    shortOrganisationDTO = new ShortOrganisationDTO()
                    {
                        ProjectId = projectId,
                        Label = editor.Title.Value.Trim()
                    };
                    OrganisationDTO organization = organisationService.CreateOrganisationByProjectMemberId(shortOrganisationDTO, projectMemberId);
                    shortOrganisationDTO = organisationService.GetShortOrganisationById((int)organization.Id);
                }
                else
                {
                    shortOrganisationDTO = organisationService.GetShortOrganisationById(editor.Organization.OrganizationId);
                }
                shortOrganisationDTO.Label = editor.Title?.Value?.Trim();
                shortOrganisationDTO.Description = editor.Content?.Value?.Trim();
                // The previous ancestor is captured before being overwritten, with 0 when there
                // was none. It is compared after the save to decide whether member destinations
                // must be regenerated.
                int oldParentId = shortOrganisationDTO.AncestorId.GetValueOrDefault();
                int parentId;
                // The parent must parse to a positive integer different from the organisation's
                // own id. For example, with organisation 5, a value of "12" gives ancestor 12,
                // while "5", "0" or "abc" give 0, which is then stored as null so the organisation
                // becomes a root.
                shortOrganisationDTO.AncestorId = int.TryParse(editor.Parents?.Value, out parentId) && parentId > 0 && parentId != editor.Organization?.OrganizationId ? parentId : 0;
                if (shortOrganisationDTO.AncestorId == 0)
                {
                    shortOrganisationDTO.AncestorId = null;
                }
                shortOrganisationDTO.Address = editor.Address?.Value?.Trim();

                // A blank external id in the editor leaves the stored external id unchanged
                // instead of clearing it.
                if (!string.IsNullOrWhiteSpace(editor.ExternalId?.Value?.Trim()))
                {
                    shortOrganisationDTO.ExternalId = editor.ExternalId?.Value;
                }
                // Saving through the editor always re-enables the organisation.
                shortOrganisationDTO.Disabled = false;
                // The colors are stored as extended properties keyed by the DTO id. This works for
                // creations too, because the organisation was created above before this point.
                if (editor.PrimaryColor?.Value != null)
                {
                    SetExternalProperty((int)shortOrganisationDTO.Id, "SYS_OrganizationPrimaryColor", editor.PrimaryColor?.Value?.Trim());
                }
                if (editor.SecondaryColor?.Value != null)
                {
                    SetExternalProperty((int)shortOrganisationDTO.Id, "SYS_OrganizationSecondaryColor", editor.SecondaryColor?.Value?.Trim());
                }
                // An updatable illustration is saved from the media storage folder, whose path is
                // built from the configured root, the numeric Organization media type, a backslash
                // and the file name. A non-updatable illustration with an empty path clears the
                // image; any other illustration state keeps the current one.
                if (editor.Illustration != null && editor.Illustration.Updatable)
                {
                    shortOrganisationDTO.Illustration = ServicesOrganisation.SaveIllustration(CfgVar.MEDIA_STORAGE_PATH + ((int)kernel.Enums.MediaType.Organization).ToString() + "\\" + editor.Illustration.Name, (int)shortOrganisationDTO.Id, projectId);
                }
                else if (editor.Illustration != null && string.IsNullOrEmpty(editor.Illustration.Path))
                {
                    shortOrganisationDTO.Illustration = null;
                }
                organisationService.UpdateOrganisation(shortOrganisationDTO);
                // The entity is reloaded after the update so the destination and translation steps
                // work on the persisted values, including any existing ListId.
                editor.Organization = Get((int)shortOrganisationDTO.Id);
                SaveOrganizationDestination(editor.Organization, projectMemberId);
                // Regeneration on a parent change runs only for updates, only inside a web
                // request, and only when the parsed parent differs from the previous ancestor. It
                // uses the current project member as the author.
                if (HttpContext.Current != null && creation == false && oldParentId != parentId)
                {
                    GenerateProjectMembersDestinationParentChange((int)shortOrganisationDTO.Id, oldParentId, BusinessCommon.CurrentPMember.PMemberId);
                }

                // Save de ExtProps avec les items du JSON de l'éditeur
                BusinessExtPropDef.Save("dynamicalExtProp.", editor.Organization.OrganizationId, ExtPropDefKind.Organization, request);

                // Sauvegarde des traductions
                BusinessTranslations.Save(request, (lng, value) => ServicesOrganisation.AddTranslation(lng, value, editor.Organization.OrganizationId), (lng, value) => ServicesOrganisation.AddDescrTranslation(lng, value, editor.Organization.OrganizationId));

                new TraceLogManager(creation ? "created" : "updated", "organization", editor.Organization.OrganizationId, new { Label = editor.Organization.Label });

            }
            // The client post-process always runs, even when editor is null. In that case
            // it receives a null organization.
            return BusinessCommonClient.Instance.InvokeClientPostProcess(MethodInfo.GetCurrentMethod(), editor?.Organization);
        }

        private static void GenerateProjectMembersDestinationParentChange(int organizationId, int oldOrganizationId, int authorId)
        {
            ServicesOrganisation.GenerateProjectMembersDestinationParentChange(organizationId, oldOrganizationId, authorId);
        }

        /// <summary>
        /// Creates the destination list only when the organisation has none. The entity is then
        /// updated even if the service returned no list. The result is the list id, which can still
        /// be null. Without a project member id, the current project member is used as the author.
        /// </summary>
        private static int? SaveOrganizationDestination(EntityOrganization organization, int? projectMemberId = null)
        {
            if (projectMemberId == null)
            {
                projectMemberId = BusinessCommon.CurrentPMember.PMemberId;
            }
            if (organization.ListId == null)
            {
                EntityList tmpList = ServicesOrganisation.SaveOrganizationDestination(organization.ProjectId, projectMemberId.Value, organization.OrganizationId);
                if (tmpList != null)
                {
                    organization.ListId = tmpList.ListId;
                }
                Update(organization);
            }
            return organization.ListId;
        }

        public static int? GetOrCreateOrganizationDestination(int organizationId)
        {
            var organization = BusinessOrganization.Get(organizationId);
            // Outside a web request, or without a current member with a positive id and a current
            // project, the fixed id 1 is passed as the author instead of the current project
            // member.
            int member = 1;
            if(HttpContext.Current != null && Services.Common.CurrentMember != null && Services.Common.CurrentMember.MemberId > 0 && Services.Common.CurrentProject != null)
            {
                member = BusinessCommon.CurrentPMember.PMemberId;
            }

            
            return SaveOrganizationDestination(organization, member);
        }

        /// <summary>
        /// Builds the organisations the current user may see in the back office. Members with the
        /// in-charge-of visibility role get the organisations where they are ResponsableIF.
        /// Supervisors get those where they are Superviseur. Everyone else gets the enabled root
        /// organisations from allEnabledOrganizations, which is only read in that last branch.
        /// </summary>
        public static List<EntityOrganization> GetCurrentOrganizationsForProjectMember(List<ShortOrganisationDTO> allEnabledOrganizations, bool withChildren = false)
        {
            var _organizations = new List<EntityOrganization>();
            if (BusinessCommon.IsBackOfficeVisibilityRoleOrganizationInChargeOf())
            {
                var organisationService = new Socle.DistributedService.OrganisationService();
                var roles = organisationService.SearchProjectMemberOrganisation(
                            new OrganisationProjectMemberSearchDTO()
                            {
                                ProjectMemberId = BusinessCommon.CurrentPMember.PMemberId
                            }
                        );
                roles.Where(x => x.Role.GetValueOrDefault() == (int)OrganizationMemberRole.ResponsableIF).ToList().ForEach(x => _organizations.Add(ServicesOrganisation.Get((int)x.OrganisationId)));
                if (withChildren)
                {
                    // The loop runs over a copy because children are appended to the list being
                    // built; only the originally selected organisations are expanded.
                    foreach (var org in new List<EntityOrganization>(_organizations))
                    {
                        _organizations.AddRange(GetChildren(org.OrganizationId));
                    }
                }
                // Disabled organisations are dropped before the parent links are computed, so a
                // disabled parent does not hold its children under it.
                _organizations = _organizations.Where(x => x.IsDisabled == false).ToList();
                var orgsId = _organizations.Select(x => x.OrganizationId);
                // Each kept organisation whose parent is not in the kept set gets
                // ParentOrganisationId 0 on the loaded entity, so it shows up as a top level node.
                // For example, with organisations 7 and 9 where 9 has parent 7 and 7 has parent 2,
                // only 7 is reset to 0.
                foreach (var org in _organizations.Where(x => orgsId.Contains(x.ParentOrganisationId) == false).ToList())
                {
                    org.ParentOrganisationId = 0;
                }
            }
            else if (BusinessCommon.IsBackOfficeVisibilityRoleSupervisor())
            {
                var organisationService = new Socle.DistributedService.OrganisationService();
                var roles = organisationService.SearchProjectMemberOrganisation(
                            new OrganisationProjectMemberSearchDTO()
                            {
                                ProjectMemberId = BusinessCommon.CurrentPMember.PMemberId
                            }
                        );
                roles.Where(x => x.Role.GetValueOrDefault() == (int)OrganizationMemberRole.Superviseur).ToList().ForEach(x => _organizations.Add(ServicesOrganisation.Get((int)x.OrganisationId)));
                if (withChildren)
                {
                    foreach (var org in new List<EntityOrganization>(_organizations))
                    {
                        _organizations.AddRange(GetChildren(org.OrganizationId));
                    }
                }
                _organizations = _organizations.Where(x => x.IsDisabled == false).ToList();
                var orgsId = _organizations.Select(x => x.OrganizationId);
                // Same reset as in the in-charge-of branch, applied to the supervised
                // organisations.
                foreach (var org in _organizations.Where(x => orgsId.Contains(x.ParentOrganisationId) == false).ToList())
                {
                    org.ParentOrganisationId = 0;
                }
            }
            else
            {
                // Si aucun role d'audience n'est défini en back-office, toutes les organizations racines activées sont ajoutées
                allEnabledOrganizations.Where(x => x.AncestorId == null).ToList().ForEach(x => _organizations.Add(ServicesOrganisation.Get((int)x.Id)));
            }
            return _organizations;
        }

        /// <summary>
        /// Wrapper vers ServicesOrganisation
        /// </summary>
        /// <param name="pPrefix">Préfix du média à récupérer</param>
        /// <param name="projectId">Id du projet</param>
        /// <param name="organization">Rubrique à récupérer</param>
        /// <returns>Chemin de l'image à récupérer</returns>
        public static string GetIllustration(string pPrefix, int projectId, EntityOrganization organization)
        {
            return ServicesOrganisation.GetIllustration(pPrefix, projectId, organization);
        }

        /// <summary>
        /// Ajoute une description traduit à une rubrique
        /// </summary>
        /// <param name="lng">Libellé de la langue</param>
        /// <param name="translation">Traduction</param>
        /// <param name="organizationId">Id de l'Objet</param>
        /// <returns>Retourne un entier</returns>
        public static int AddDescriptionTranslation(string lng, string translation, int organizationId)
        {
            return ServicesOrganisation.AddDescrTranslation(lng, translation, organizationId);
        }

        /// <summary>
        /// Retourne une description traduite
        /// </summary>
        /// <param name="lng">Libellé de la langue</param>
        /// <param name="organizationId">Organization</param>
        /// <returns></returns>
        public static string GetTranslatedDescription(string lng, int organizationId)
        {
            return ServicesOrganisation.GetTranslatedDescr(lng, organizationId);
        }

        /// <summary>
        /// Ajoute une traduction à une rubrique
        /// </summary>
        /// <param name="lng">Libellé de la langue</param>
        /// <param name="translation">Traduction</param>
        /// <param name="organizationId">id de l'objet</param>
        /// <returns>Retourne un entier</returns>
        public static int AddTranslation(string lng, string translation, int organizationId)
        {
            return ServicesOrganisation.AddTranslation(lng, translation, organizationId);
        }

        /// <summary>
        /// Récupère la traduction d'un libellé de rubrique
        /// </summary>
        /// <param name="organizationId">Id de l'Organization</param>
        /// <param name="pLng">Langue recherché</param>
        /// <returns></returns>
        public static string GetTranslatedLabel(int organizationId, string pLng)
        {
            return ServicesOrganisation.GetTranslatedLabel(organizationId, pLng);
        }

        /// <summary>
        /// Returns false and changes nothing when the project member is not linked to the
        /// organisation; the role is only updated on an existing link.
        /// </summary>
        public static bool SetRole(int organizationId, int projectMemberId, OrganizationMemberRole role)
        {
            var organisationService = new Socle.DistributedService.OrganisationService();
            var organization = organisationService.SearchProjectMemberOrganisation(
                        new OrganisationProjectMemberSearchDTO()
                        {
                            OrganizationId = organizationId
                        }
                    ).Where(x => x.ProjectMemberId.HasValue && x.ProjectMemberId.Value == projectMemberId).FirstOrDefault();
            if (organization != null)
            {
                organisationService.UpdateRole(organizationId, projectMemberId, (int)role);
                // Granting ResponsableIF also adds the global ChargeMissionGlobal project-member
                // role when it is missing. Because the flag was checked as absent, adding its
                // value sets just that flag. The global role is not touched for any other
                // organisation role.
                if (role == OrganizationMemberRole.ResponsableIF)
                {
                    var projectMemberRole = BusinessProjectMember.GetRoles(projectMemberId);
                    if (projectMemberRole.HasFlag(ProjectMemberRole.ChargeMissionGlobal) == false)
                    {
                        projectMemberRole += (int)ProjectMemberRole.ChargeMissionGlobal;
                        BusinessProjectMember.SetRoles(projectMemberId, projectMemberRole);
                    }
                }
                new TraceLogManager("added", "projectmemberorganizationrole", projectMemberId, new { OrganizationId = organizationId, Role = (int)role });
                return true;
            }
            return false;
        }

        /// <summary>
        /// Transfert un collaborateur vers une autre organisation
        /// </summary>
        /// <param name="organizationId">L'id de l'organisation de destination</param>
        /// <param name="projectMemberId">L'id du collaborateur</param>
        /// <returns></returns>
        public static bool Transfert(int organizationId, int projectMemberId)
        {
            // A transfer is done only for a member who belongs to exactly one organisation; a
            // member with zero or several organisations gets false and nothing changes.
            var pmember = BusinessProjectMember.Get(projectMemberId);
            if (pmember != null && pmember.Organizations.Count == 1)
            {
                var originalOrganizationId = pmember.Organizations.First().OrganizationId;
                // Removal runs before the add, so the member is never linked to both organisations
                // at once. The removal also stores SYS_LAST_ORGANISATION, while the two properties
                // below record the source organisation and the transfer day.
                RemoveProjectMember(originalOrganizationId, projectMemberId);
                AddProjectMember(projectMemberId, organizationId);
                BusinessProjectMember.SaveToDestinationOrganization(projectMemberId, organizationId, originalOrganizationId);

                BusinessProjectMember.SetExtProp("SYS_LAST_TRANSFERED_ORGANISATION", originalOrganizationId.ToString(), projectMemberId);
                // ToShortDateString formats the date with the server's current culture, so the
                // stored text follows that culture's short date pattern.
                BusinessProjectMember.SetExtProp("SYS_LAST_TRANSFERED_ORGANISATION_DATE", DateTime.Now.ToShortDateString(), projectMemberId);
                
                // The client post-process receives the project member as loaded before the move,
                // with the destination organisation id as an extra argument.
                BusinessCommonClient.Instance.InvokeClientPostProcess(MethodInfo.GetCurrentMethod(), pmember, new List<object> { organizationId });
                
                return true;
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Builds the label path by prepending each ancestor's translated label in the current
        /// culture. For example, C under B under A gives "A / B / C". The climb stops at a parent
        /// of 0 or at a node that is its own parent. A non-blank currentPath is used as the
        /// starting text instead of the organisation's own label.
        /// </summary>
        public static string GetOrganizationPath(EntityOrganization organization, string currentPath = null)
        {
            if (string.IsNullOrWhiteSpace(currentPath))
            {
                currentPath = GetTranslatedLabel(organization.OrganizationId, BusinessCommon.CurrentCulture);
            }
            if (organization != null && organization.ParentOrganisationId != organization.OrganizationId && organization.ParentOrganisationId != 0)
            {
                var parentOrganization = Get(organization.ParentOrganisationId);
                currentPath = GetTranslatedLabel(parentOrganization.OrganizationId, BusinessCommon.CurrentCulture) + " / " + currentPath;
                currentPath = GetOrganizationPath(parentOrganization, currentPath);
            }
            return currentPath;
        }

        /// <summary>
        /// Retourne la liste des ids des parents d'une organization
        /// </summary>
        /// <param name="organization"></param>
        /// <param name="result"></param>
        /// <returns></returns>
		public static List<int> GetParentsIds(EntityOrganization organization, List<int> result = null)
        {
            if(result == null)
            {
                result = new List<int>();
            }
            if (organization != null && organization.ParentOrganisationId != organization.OrganizationId && organization.ParentOrganisationId != 0)
            {
                var parentOrganization = Get(organization.ParentOrganisationId);
                if (parentOrganization != null && result.Contains(parentOrganization.ParentOrganisationId) == false)
                {
                    result.Add(parentOrganization.OrganizationId);
                    GetParentsIds(parentOrganization, result);
                }
            }
            return result;
        }

        #region InChargeOf

        /// <summary>
        /// Retourne la liste des ids d'organization dont un ChargeMissionGlobal est responsable
        /// </summary>
        /// <param name="projectMemberId">L'id du collaborateur</param>
        /// <returns></returns>
        public static IEnumerable<int> GetCollaboratorForOrganizationInChargeOf(int projectMemberId)
        {
            return ServicesOrganisation.GetCollaboratorForOrganizationInChargeOf(projectMemberId);
        }

        /// <summary>
        /// Retourne la liste des id de collaborateurs enabled dont un ChargeMissionGlobal est responsable
        /// </summary>
        /// <param name="projectMemberId">L'id du collaborateur</param>
        /// <returns></returns>
        public static IEnumerable<int> GetEnabledCollaboratorForOrganizationInChargeOf(int projectMemberId)
        {
            return ServicesOrganisation.GetEnabledCollaboratorForOrganizationInChargeOf(projectMemberId);
        }

        /// <summary>
        /// Retourne la liste des collaborateurs dont un ChargeMissionGlobal est responsable
        /// </summary>
        /// <param name="projectMemberId">L'id du collaborateur</param>
        /// <returns></returns>
        public static IEnumerable<EntityPMember> GetCollaboratorWithInformationForOrganizationInChargeOf(int projectMemberId)
        {
            return ServicesOrganisation.GetCollaboratorWithInformationForOrganizationInChargeOf(projectMemberId);
        }
        #endregion

        #region Supervisor

        public static IEnumerable<int> GetCollaboratorForSupervisor(int projectMemberId)
        {
            return ServicesOrganisation.GetCollaboratorForSupervisor(projectMemberId);
        }

        public static IEnumerable<EntityPMember> GetCollaboratorWithInformationForSupervisor(int projectMemberId)
        {
            return ServicesOrganisation.GetCollaboratorWithInformationForSupervisor(projectMemberId);
        }
        #endregion

        /// <summary>
        /// Retourne toutes les organizations d'un projet
        /// </summary>
        /// <param name="projectId">L'id du projet</param>
        /// <returns></returns>
        public static IEnumerable<EntityOrganization> GetOrganisations(int projectId)
        {
            return ServicesProject.GetOrganisations(projectId);
        }

        /// <summary>
        /// When useLike is true the value is passed on for a pattern match instead of an exact
        /// match; the matching itself happens in ServicesOrganisation.
        /// </summary>
        public static List<EntityOrganization> GetOrganizationsByExtProp(string key, string value, bool useLike = false)
        {
            return ServicesOrganisation.GetOrganizationsByExtProp(key, value, useLike);
        }
    }
}
