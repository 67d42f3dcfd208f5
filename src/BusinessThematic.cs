/*
 * Manages thematic pages that hang off idea resources. A thematic is linked to its resource
 * through the "Thematic_Id" extended property stored on the idea, and most lookups begin by
 * reading that property and parsing it to an integer. Get adds the referent member ids from the
 * resource referents store to the stored thematic, and the editor, display, delete and access
 * methods all build on it. Save reads the editor form back from the request, persists the
 * thematic, then links it to the resource and stores its referents. Publication windows are
 * compared with DateTime.Now, inclusive at both ends.
 */
using Entities;
using kernel;
using kernel.Enums;
using Models.Areas.BackOffice.EditorFor;
using Models.Areas.Shared;
using Services;

namespace Business
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;

    public static class BusinessThematic
    {
        /// <summary>
        /// Builds the back-office editor model. The themeId argument is kept only when the resource
        /// has no linked thematic; otherwise the stored thematic's ThemeId replaces it. When there
        /// is no resource or no link, an empty EntityThematic supplies every field value and
        /// ThematicId stays 0.
        /// </summary>
        public static EditorForThematicPagePersonalization LoadEditorPersonalisation(int? resourceId, int themeId)
        {
            var thematic = new EntityThematic();
            var thematicId = 0;
            if (resourceId.HasValue)
            {
                // TryParse leaves thematicId at 0 when the property is absent or not numeric, and
                // the check below reads that as "no thematic yet".
                int.TryParse(Services.ServicesIdea.GetExtProp("Thematic_Id", resourceId.Value), out thematicId);
                if (thematicId != 0)
                {
                    thematic = Get(thematicId);
                    // The override matters because the studio paths below end with this theme id,
                    // so theme 7 gives "STUDIOTARGETPATH_7".
                    themeId = thematic.ThemeId;
                }
            }

            // Initial UI state comes from emptiness checks. An empty PathVideo unticks the video
            // box and makes the connector read-only. An empty Community unticks the link box and
            // adds "hidden" to both community text boxes. Referent choices are keyed by member id
            // as a string so they match the string ids in thematic.Referents.
            return new EditorForThematicPagePersonalization
                {
                    ThematicId = thematicId,
                    ThemeId = themeId,

                    // template color picker
                    Color = new VMColorPicker { Label = "tBackgroundColor", Placement = "bottom", Value = thematic.Color },

                    //video
                    AddVideo = new VMCheckbox { Label = "tUploadVideoTeasing", Value = !string.IsNullOrEmpty(thematic.PathVideo), OnChange = "Thematic.EnableDisableUploadVideoThematic(this)" },
                    VideoThematic = new VMStudioConnectorGeneric
                        {
                            Label = string.Empty,
                            Kind = ModalityKind.Video_Uploaded,
                            Position = -3,
                            WindowLevel = 2,
                            Path = thematic.PathVideo,
                            StudioIllustrationPathTarget = "STUDIOTARGETPATH_" + themeId,
                            StudioIllustrationPath = "STUDIOILLUSTRATIONPATH_" + themeId,
                            ReadOnly = string.IsNullOrEmpty(thematic.PathVideo)
                        },

                    // referents
                    Referents = new VMListBox(BusinessProjectMember.GetAll(BusinessCommon.CurrentProjectId).ToDictionary(x => x.ToString(), x => BusinessProjectMember.Get(x).FullName), "tReferents", thematic.Referents, true, false, false),

                    LinkToCommunity = new VMCheckbox { Label = "tLinkToCommunity", Value = !string.IsNullOrEmpty(thematic.Community), OnChange = "Thematic.EnableDisableAddCommunity(this)" },
                    Community = new VMTextBox { Label = "tLink", Value = thematic.Community, AdditionalClass = "CommunityThematic " + (string.IsNullOrEmpty(thematic.Community) ? "hidden" : string.Empty) },
                    CommunityName = new VMTextBox { Label = "tLastName", Value = thematic.CommunityName, AdditionalClass = "CommunityThematic " + (string.IsNullOrEmpty(thematic.Community) ? "hidden" : string.Empty) },
                    EnableNews = new VMCheckbox { Label = "tEnableNews", Value = thematic.EnableNews },
                    Publish = new VMCheckboxAndDate { Label = "tPublication", ClassDiv = "col-md-6", Value = thematic.Publish, StartDate = thematic.PublishStartDateString, EndDate = thematic.PublishEndDateString },
                    Template = new VMDropDownList { Label = "tChooseTemplateThematic", Value = thematic.Template.ToString(), List = new List<BusinessEnums.ThematicTemplates> { BusinessEnums.ThematicTemplates.Template_1, BusinessEnums.ThematicTemplates.Template_2 }.ToDictionary(x => ((int)x).ToString(), x => BusinessResourceManager.GetStaticTranslationFromEnumDescription(x)), OnChange = "Thematic.LoadTemplate(this)" }
                };
        }

        /// <summary>
        /// on vérifie uniquement qui si on a les droits d'éditer le contenu de la page
        /// </summary>
        /// <param name="resourceId"></param>
        /// <param name="thematicId"></param>
        /// <param name="authorId"></param>
        /// <returns></returns>
        public static bool HasAccesEditorForThematic(int resourceId, int thematicId, int? authorId)
        {
            // l'auteur d'une thematique dispose toujours des droits a l'édition
            if (authorId.HasValue && Common.CurrentPMember.PMemberId == authorId)
            {
                // The author may edit whatever the publication dates are.
                return true;
            }

            // sinon si il est référent dans le dictionnaire de ressource
            if (ServicesResourceReferents.GetAllByResourceId(resourceId).Any(x => x.ProjectMemberId == Common.CurrentPMember.PMemberId))
            {
                // et qu'on se trouve dans la période de publication de la page
                EntityThematic entityThematic = Get(thematicId);
                // A referent may edit only inside the publication window, and both bounds are
                // inclusive. A missing start or end date denies access, and so does a thematic
                // that Get cannot find. The Publish flag itself is not checked here.
                if (entityThematic != null && entityThematic.PublishStartDate.HasValue && entityThematic.PublishEndDate.HasValue && DateTime.Compare(DateTime.Now, entityThematic.PublishStartDate.Value) >= 0 && DateTime.Compare(DateTime.Now, entityThematic.PublishEndDate.Value) <= 0)
                {
                    return true;
                }

                // The member is a referent but is outside the window.
                return false;
            }

            // The member is neither the author nor a referent of the resource.
            return false;
        }

        /// <summary>
        /// Charge un dictionnary de thematique 
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetAllForSelect()
        {
            // These are all thematics of the current project.
            IEnumerable<EntityThematic> thematics = GetAllByProject();
            // These are the ids of the resources on which the current member is a referent.
            IEnumerable<int> resourceIdOfCurrentProjectMember = BusinessResourceReferents.GetAll().Where(x => x.ProjectMemberId == Common.CurrentPMember.PMemberId).Select(x => x.ResourceId);

            // Keeps only the thematics whose resource the member referents and maps the thematic
            // id as a string to the resource title. ToDictionary throws ArgumentException if two
            // thematics share an id.
            return thematics.Where(item => resourceIdOfCurrentProjectMember.Contains(item.ResourceId)).ToDictionary(item => item.ThematicId.ToString(), item => item.ResourceTitle);
        }

        public static EntityThematic Get(int thematicId)
        {
            // The thematic is loaded by id, keyed on the "Thematic_Id" property name.
            EntityThematic entityThematic = ServicesThematic.Get(thematicId, "Thematic_Id");

            // Referents are rebuilt from the resource referents store as member-id strings, the
            // same format the editor list box and Save use.
            entityThematic.Referents = ServicesResourceReferents.GetAllByResourceId(entityThematic.ResourceId).Select(x => x.ProjectMemberId.ToString()).ToList();

            return entityThematic;
        }

        public static EntityThematic GetByTagId(int tagId)
        {
            // A tag with no thematic returns a blank entity rather than null, so callers can read
            // properties without a null check.
            EntityThematic def = ServicesThematic.GetByTagId(tagId);
            if (def == null)
            {
                return new EntityThematic();
            }

            // ResourceId is found by the reverse lookup: the idea whose "Thematic_Id" property
            // equals this thematic's id.
            EntityIdea idea = Services.ServicesIdea.GetByExtValue("Thematic_Id", def.ThematicId.ToString());
            def.ResourceId = idea.IdeaId;

            return def;

        }
        
        public static EntityThematic LoadDisplay(int thematicId)
        {
            EntityThematic entityThematic = Get(thematicId);

            // Starts empty so display code gets a list even when there are no referents.
            entityThematic.EntitiesReferents = new List<EntityPMember>();

            if (entityThematic.Referents.Any())
            {
                foreach (string item in entityThematic.Referents)
                {
                    int i;
                    // Each id string is turned back into a member id. An entry that fails to parse
                    // leaves i at 0, which is then passed to BusinessProjectMember.Get.
                    int.TryParse(item, out i);
                    entityThematic.EntitiesReferents.Add(BusinessProjectMember.Get(i));
                }
            }

            return entityThematic;
        }

        public static bool Delete(int thematicId)
        {
            // The thematic is loaded before deletion because its ResourceId and referents are
            // needed after the thematic row is gone.
            EntityThematic entityThematic = Get(thematicId);

            //prélèvement des référents avant suppression pour notifier leur retrait de la page.
            NotifyReferentOnDelete(entityThematic);

            ServicesThematic.Delete(thematicId, "Thematic_Id");

            // The result reflects only the deletion of the linked resource in the current project.
            return BusinessResource.Delete(entityThematic.ResourceId, BusinessCommon.CurrentProjectId);
        }

        private static void NotifyReferentOnDelete(EntityThematic entityThematic)
        {
            if (entityThematic.Referents == null) return;

            foreach (string r in entityThematic.Referents)
            {
                int referent;
                int.TryParse(r, out referent);
            }
        }

        /// <summary>
        /// The request keys follow the editor model's property paths under "ResourceEdit", such as
        /// Color.Value and Referents.Values. A ThematicId of 0 comes from an editor opened for a
        /// resource with no link yet. The order matters: the link property can only be written once
        /// ServicesThematic.Save has returned the id, and referents are stored against the idea id
        /// rather than the thematic.
        /// </summary>
        public static void Save(HttpRequestBase request, EntityIdea resource)
        {
            EntityThematic entityThematic = new EntityThematic
            {
                ThematicId = BusinessCommon.GetValueFromRequest(request, "ResourceEdit.ThematicId", typeof(int)),
                ThemeId = BusinessCommon.GetValueFromRequest(request, "ResourceEdit.ThemeId", typeof(int)),
                Color = BusinessCommon.GetValueFromRequest(request, "ResourceEdit.Color.Value", typeof(string)),
                Community = BusinessCommon.GetValueFromRequest(request, "ResourceEdit.Community.Value", typeof(string)),
                CommunityName = BusinessCommon.GetValueFromRequest(request, "ResourceEdit.CommunityName.Value", typeof(string)),
                EnableNews = BusinessCommon.GetValueFromRequest(request, "ResourceEdit.EnableNews.Value", typeof(bool)),
                PathVideo = BusinessCommon.GetValueFromRequest(request, "ResourceEdit.VideoThematic.Path", typeof(string)),
                Publish = BusinessCommon.GetValueFromRequest(request, "ResourceEdit.Publish.Value", typeof(bool)),
                PublishStartDate = BusinessCommon.GetValueFromRequest(request, "ResourceEdit.Publish.StartDate", typeof(DateTime)),
                PublishEndDate = BusinessCommon.GetValueFromRequest(request, "ResourceEdit.Publish.EndDate", typeof(DateTime)),
                Referents = BusinessCommon.GetValueFromRequest(request, "ResourceEdit.Referents.Values", typeof(List<string>)),
                Template = BusinessCommon.GetValueFromRequest(request, "ResourceEdit.Template.Value", typeof(int))
            };

            // Creation ou Mise a jour d 'une thematique
            int thematicId = ServicesThematic.Save(entityThematic);

            // Ajout du lien Thematic sur la resource
            ServicesIdea.SetExtProp("Thematic_Id", thematicId.ToString(), resource.IdeaId);

            // Insert des referents dans resourceReferents
            BusinessResourceReferents.SaveList(entityThematic.Referents, resource.IdeaId);

            // Notifier les referents non referents sur la resource precedemment qu’ils sont référents sur la thematique tout propablement créée
            NotifyReferentOnCreate(entityThematic.Referents, thematicId, resource);
        }

        private static void NotifyReferentOnCreate(List<string> referents, int thematicId, EntityIdea resource)
        {
            if (referents == null) return;
            foreach (string item in referents)
            {
                int referent;
                int.TryParse(item, out referent);
            }
        }

        public static bool IsThematic(int resourceId)
        {
            // The id stays 0 when the property is missing or not numeric.
            int thematicId;
            int.TryParse(ServicesIdea.GetExtProp("Thematic_Id", resourceId), out thematicId);
            // Only a positive parsed id counts as a thematic, so 0 or a negative value returns
            // false.
            return thematicId > 0;
        }

        public static int GetCurrentThemeIdByRessource(int? resourceId)
        {
            if (!resourceId.HasValue)
            {
                // Without a resource there is no theme, and 0 stands for none.
                return 0;
            }

            int thematicId;
            int.TryParse(ServicesIdea.GetExtProp("Thematic_Id", resourceId.Value), out thematicId);

            // If the property is missing, thematicId stays 0 and Get is called with 0.
            return Get(thematicId).ThemeId;
        }

        /// <summary>
        /// Retourne une collection de thematique en fonction du projet courrant
        /// </summary>
        /// <returns></returns>
        private static IEnumerable<EntityThematic> GetAllByProject()
        {
            // Limits the thematics to the current project, keyed on the "Thematic_Id" property
            // name.
            return ServicesThematic.GetAllByProject(Common.CurrentProjectId, "Thematic_Id");
        }

        /// <summary>
        /// retourne la collection de thematique a afficher sur le tableau de bord du container
        /// c'est a dire, celle ou les dates de creation permettent l'affichage
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<EntityThematic> GetAllByProjectForDashBoard()
        {
            // Stricter than the editor access check: the Publish flag must be set, both dates must
            // be present, and now must fall within them, inclusive. For example, a published
            // thematic whose end date has already passed is left out.
            return GetAllByProject().Where(entityThematic => entityThematic.Publish && entityThematic.PublishStartDate.HasValue && entityThematic.PublishEndDate.HasValue &&
                                                             DateTime.Compare(DateTime.Now, entityThematic.PublishStartDate.Value) >= 0 && DateTime.Compare(DateTime.Now, entityThematic.PublishEndDate.Value) <= 0);
        }
    }
}
