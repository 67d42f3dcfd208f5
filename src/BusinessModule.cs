/*
 * Stores and reads modules: a module is an idea whose sections are themselves ideas, joined to it
 * by linked-idea rows that hold the module id, a linked resource id, a link order, the project,
 * the section id and the section position. Save creates or reloads the module idea and deletes all
 * of its links. It then rewrites each section's idea, extended properties, illustration thumbnail
 * and links, one section at a time, before it flags the idea as a module and resets caches. The
 * read helpers all start from the module's linked-idea rows. DataModel builds on them to assemble
 * the current member's view of a module, derive section completion and a progression percentage,
 * and write assignment statuses back as it goes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using Entities;
using kernel;
using Models.Areas.Envision.ViewModels;
using Models.Areas.Presentation;
using Models.Areas.Studio.EditorFor;
using mltctrl;
using Services;

namespace Business
{
    public static class BusinessModule
    {
        /// <summary>
        /// A resource counts as a module when at least one linked-idea row names it as the main
        /// idea, so a module whose rows are all gone no longer reads as one.
        /// </summary>
        public static bool IsModule(int resourceId)
        {
            return Services.ServicesIdeaLinkedIdea.GetByMainIdeaId(resourceId).Any();
        }
        /// <summary>
        /// Returns the module idea id. An editor Resource.IdeaId of zero or less creates a new
        /// module; otherwise the existing idea is only logged as updated and then reloaded. For
        /// sections, an IdeaId below zero is skipped, zero creates a new section idea and a
        /// positive id reuses the stored one.
        /// </summary>
        public static int Save(EditorForModule editor)
        {
            // The trimmed resource title, or a translated placeholder when it is empty. It becomes
            // the creation title of the module and of new sections, and the title of any section
            // whose Title value is null.
            string defaultTitle = !string.IsNullOrEmpty(editor.Resource.Title) ? editor.Resource.Title.Trim() : BusinessResourceManager.GetStaticTranslation("STUDIO_NO_TITLE");

            if (editor.Resource.IdeaId <= 0)
            {
                // Create replaces editor.Resource, so the new IdeaId is available from here on.
                // The title given to Create is overwritten next, because the editor's Title field
                // takes precedence over Resource.Title.
                editor.Resource = Services.ServicesIdea.Create(Common.CurrentProjectId, Common.CurrentPMember.PMemberId, defaultTitle, "");
                if (!String.IsNullOrEmpty(editor.Title?.Value?.ToString()))
                {
                    editor.Resource.Title = editor.Title?.Value?.ToString();
                }
                else 
                {
                    // With no Title value, the new id goes into the name, e.g. IdeaId 42 gives
                    // "Module - 42".
                    editor.Resource.Title = $"Module - {editor.Resource.IdeaId}";
                }
           
                Services.ServicesIdea.Save(editor.Resource);

                //Set module tag
                var moduleTag = BusinessSystemTag.GetAll(BusinessCommon.CurrentProjectId, new List<Enums.SystemTagType>() { Enums.SystemTagType.DisplayType_Module }, BusinessCommon.CurrentCulture).FirstOrDefault();
                // When the project has no module display-type system tag, the new module is saved
                // without one.
                if (moduleTag != null)
                {
                    Services.ServicesIdea.AddTag(moduleTag.TagId, editor.Resource.IdeaId, true);
                }

                new TraceLogManager(TraceLogKind.created, TraceLogComponent.idea, editor.Resource.IdeaId, new { DataFor = "Studio", Resource = "Module" });
            }
            else 
            {
                new TraceLogManager(TraceLogKind.updated, TraceLogComponent.idea, editor.Resource.IdeaId, new { DataFor = "Studio", Resource = "Module" });
            }
                

            
            // Reloads the stored idea, so later steps, including the AuthorId used near the end,
            // work on persisted data rather than the editor's copy.
            editor.Resource = BusinessResource.Get(editor.Resource.IdeaId);
           
            // All of the module's links are removed before the loop writes them again, so only the
            // sections and resources sent in this editor stay linked.
            ServicesIdeaLinkedIdea.DeleteAll(editor.Resource.IdeaId);

            // Title and description are kept as extended properties of the module idea; a missing
            // field passes null.
            BusinessExtPropDef.SetExtProp(Enums.ExtPropDefKind.Idea, "SYS_Module_Title", editor.Title?.Value?.ToString(), editor.Resource.IdeaId);
            BusinessExtPropDef.SetExtProp(Enums.ExtPropDefKind.Idea, "SYS_Module_Description", editor.Content?.Value?.ToString(), editor.Resource.IdeaId);
           
            // A failure in any section is logged and thrown to the caller; the sections saved
            // before it keep their new links.
            try
            {
                if (editor.Sections != null)
                {
                    foreach (EditorForModuleSection section in editor.Sections)
                    {
                        if (section.Section.IdeaId >= 0)
                        {
                            EntityIdea sectionModel = null;

                            // Looked up, and created when absent, for each section; every saved
                            // section is added as a destination of this hidden list.
                            EntityList moduleList = BusinessList.GetOrCreateList(BusinessCommon.CurrentProjectId, "ETIPI_Hidden", true, BusinessCommon.CurrentPMember.PMemberId);

                            if (section.Section.IdeaId == 0)
                            {
                                sectionModel = Services.ServicesIdea.Create(Common.CurrentProjectId, Common.CurrentPMember.PMemberId, defaultTitle, "");
                            }
                            else
                            {
                                sectionModel = BusinessResource.Get(section.Section.IdeaId);
                            }

                            // section.Title is dereferenced without a null check, unlike Content,
                            // so every sent section needs a Title object.
                            sectionModel.Title = section.Title.Value != null ? section.Title.Value : defaultTitle;

                            sectionModel.Content = section.Content?.Value;


                            // The illustration is processed only when a path is given, the path is
                            // not already under a thumbnails folder, and FILER_PATH plus the path
                            // resolves inside FILER_PATH.
                            if (section.Illustration != null && section.Illustration.Path != null && !section.Illustration.Path.Contains("/thumbnails/")
                                && IsInsideFolder(CfgVar.FILER_PATH + section.Illustration.Path, CfgVar.FILER_PATH))
                            {
                                string tmpFilePath = CfgVar.FILER_PATH + section.Illustration.Path;

                                // File name
                                string tmpFileName = Path.GetFileName(section.Illustration.Path.Split('_')[section.Illustration.Path.Split('_').Length-1]);
                                // The resized copy goes into a per-project thumbnail folder with a
                                // fixed prefix, e.g. project 7 and "photo.png" give
                                // "...tipi_7\MODULE_SECTION_photo.png".
                                string tmpNewFilePath = CfgVar.THUMBNAIL_STORAGE_PATH + "tipi_" + BusinessCommon.CurrentProjectId.ToString() + "\\MODULE_SECTION_" + tmpFileName;
                                mltctrl.Utils.PrepareImage(tmpFilePath, tmpNewFilePath, CfgVar.IDEA_MODULE_SECTION_ILLUSTRATION_WIDTH, CfgVar.IDEA_MODULE_SECTION_ILLUSTRATION_HEIGHT);
                                
                                // Only the short file name is stored on the section, not the
                                // thumbnail path.
                                sectionModel.Illustration = tmpFileName;
                            }
                            

                            // Ajouter la section à la liste "ETIPI_Hidden"
                            if (moduleList != null)
                            {
                                ServicesIdea.AddDestination(moduleList.ListId, sectionModel.IdeaId);
                            }

                            BusinessExtPropDef.SetExtProp(Enums.ExtPropDefKind.Idea, "SYS_Color", section.Color?.Value, sectionModel.IdeaId);
                            BusinessExtPropDef.SetExtProp(Enums.ExtPropDefKind.Idea, "SYS_TextColor", section.TextColor?.Value, sectionModel.IdeaId);
                            // Stored as text; GetMandatorySections and DataModel read it back with
                            // bool.TryParse, so only a value whose text parses as true marks the
                            // section mandatory.
                            BusinessExtPropDef.SetExtProp(Enums.ExtPropDefKind.Idea, "SYS_Mandatory", section.Madantory?.Value.ToString(), sectionModel.IdeaId);
                            // Mandatory resource ids are stored as a comma list, e.g. values 5 and
                            // 9 give "5,9". The property is left untouched when MadantoryResources
                            // is null and set to null when its Values are null.
                            if (section.MadantoryResources != null)
                                BusinessExtPropDef.SetExtProp(Enums.ExtPropDefKind.Idea, "SYS_MandatoryResources", section.MadantoryResources.Values != null ? string.Join(",", section.MadantoryResources.Values) : null, sectionModel.IdeaId);


                            
                            // Saved after its properties are set; a new section already got its
                            // IdeaId from Create, so the list destination and extended properties
                            // above could use it.
                            Services.ServicesIdea.Save(sectionModel);
                            if (section.LinkedResourcesJoin != null)
                            {
                                int lloop = 1;
                                // Link order follows the comma list, starting at 1; a non-numeric
                                // entry throws and ends the whole save.
                                foreach (int linkedIdeaId in (section.LinkedResourcesJoin.Split(',').Select(int.Parse)).ToList())
                                {
                                    // One row per linked id: the module id, the linked id, the
                                    // running order lloop, the project, the section id and
                                    // section.Position.
                                    Services.ServicesIdeaLinkedIdea.Save(new EntityLinkedIdea(editor.Resource.IdeaId, linkedIdeaId, lloop, BusinessCommon.CurrentProjectId, sectionModel.IdeaId, section.Position));
                                    lloop++;
                                }
                            }
                            else
                            {
                                // With no linked resources, a row with linked id 0 and order 1
                                // still ties the section and its position to the module, so
                                // GetSections and DataModel can find it.
                                Services.ServicesIdeaLinkedIdea.Save(new EntityLinkedIdea(editor.Resource.IdeaId, 0, 1, BusinessCommon.CurrentProjectId, sectionModel.IdeaId, section.Position));
                            }

                            BusinessCacheManager.ResetCacheResource(sectionModel.IdeaId);

                        }
                    }
                }
            }
            catch (Exception e)
            {
                BusinessElmah.Log(e);
                throw;
            }

            // Set only after every section is saved; a section that throws leaves the module
            // without this flag from this call.
            Services.ServicesIdea.SetExtProp("SYS_IsModule", "true", editor.Resource.IdeaId);

            // Passes the author and the ids of the members already on the module's draft list.
            BusinessStudio.AddUserToDraftList(editor.Resource.IdeaId, editor.Resource.AuthorId, BusinessStudio.GetProjectMembersFromDraftList(editor.Resource.IdeaId).Select(x => x.PMemberId).ToList());

            BusinessCacheManager.ResetCacheResource(editor.Resource.IdeaId);

            return editor.Resource.IdeaId;
        }

        /// <summary>
        /// Return a list of LinkedIdea by ModuleId
        /// </summary>
        /// <param name="mainIdeaId">Module id</param>
        public static List<EntityLinkedIdea> GetLinkedIdeaByMainIdeaId(int mainIdeaId)
        {
            return ServicesIdeaLinkedIdea.GetByMainIdeaId(mainIdeaId);
        }

        /// <summary>
        /// Return section list of module params.id
        /// </summary>
        public static List<int> GetSections(int moduleId)
        {
            // Builds the list of section ids, one per linked row.
            List<int> sections = new List<int>();
            ServicesIdeaLinkedIdea.GetByMainIdeaId(moduleId).ForEach(x => sections.Add(x.SectionIdeaId));
            // Distinct is needed because a section with several linked resources has one row for
            // each; the first occurrence keeps its order.
            return sections.Distinct().ToList();
        }

        /// <summary>
        /// Return mandatory sections
        /// </summary>
        public static List<int> GetMandatorySections(int moduleId)
        {
            // Sections that no longer load are skipped; the rest are kept only when their
            // SYS_Mandatory property parses as true.
            List<int> linkedIdeaSections = GetSections(moduleId);
            List<int> mandatorySections = new List<int>();
            foreach (int sectionId in linkedIdeaSections)
            {
                EntityIdea section = BusinessResource.Get(sectionId);
                if (section != null)
                {
                    bool mandatory;
                    // A failed parse sets mandatory to false, so a missing or unparsable property
                    // means not mandatory.
                    bool.TryParse(section.GetExtPropKey("SYS_Mandatory"), out mandatory);
                    if (mandatory)
                        mandatorySections.Add(sectionId);
                }
            }
            return mandatorySections;
        }


        /// <summary>
        /// Return class of the text color of section
        /// </summary>
        public static string GetTextColorClass(int sectionId)
        {
            string textColor;
            textColor = ServicesIdea.GetExtProp("SYS_TextColor", sectionId);

            // Only "dark", in any letter case, gives the dark class; null or any other value gives
            // the light one.
            if (textColor?.ToLower() == "dark")
            {
                return "ModuleDarkColor";
            }
            else
            {
                return "ModuleLightColor";
            }
        }

        /// <summary>
        /// Get list of resource by section
        /// </summary>
        public static List<EntityIdea> GetResourcesBySection(List<EntityLinkedIdea> moduleResources, int sectionId)
        {
            List<EntityIdea> lstResults = new List<EntityIdea>();

            // Keeps the input order of the rows for this section, and repeated linked ids stay
            // repeated; ideas that no longer load are dropped below.
            List<int> linkedIdeaId = moduleResources.Where(y => y.SectionIdeaId == sectionId).Select(x => x.LinkedIdeaId).ToList();

            foreach (int _ideaId in linkedIdeaId)
            {
                EntityIdea idea = BusinessResource.Get(_ideaId);
                if (idea != null)
                {
                    lstResults.Add(idea);
                }
            }
            return lstResults;
        }
        
        /// <summary>
        /// Builds the current member's view of module id, where resource is that module's idea
        /// loaded by the caller. firstTime is only ever set to true here, when the winning popup
        /// should show; it is never reset to false.
        /// </summary>
        public static VMModule DataModel(int id, EntityIdea resource, ref bool firstTime)
        {
            EntityIdeaAsgn ideaAsngn = BusinessAssignedResource.Get(BusinessCommon.CurrentPMember.PMemberId, id);

            // In the Learn context a missing assignment is created with an empty status and read
            // again; elsewhere ModuleTraining may stay null.
            if(ideaAsngn == null && BusinessCommon.IsLearn)
            {
                Services.IdeaAsgn.CreateOrUpdateStatus(BusinessCommon.CurrentPMember.PMemberId, id, string.Empty);
                ideaAsngn = BusinessAssignedResource.Get(BusinessCommon.CurrentPMember.PMemberId, id);
            }
            int numberResource;
            VMModule module = new VMModule()
            {
                Resource = resource,
                Color = resource.GetExtPropKey("SYS_Color"),
                ModuleTraining = ideaAsngn,
                NumberSectionForValidation = int.TryParse(resource.GetExtPropKey("SYS_NumberSectionForValidation"), out numberResource) ? numberResource : 0
            };

            List<int> sections = new List<int>();
            // get module linkedIdeas
            var linkedIdeaByModuleId = GetLinkedIdeaByMainIdeaId(id);
            // loop for set the sections by position
            linkedIdeaByModuleId.OrderBy(x => x.SectionPosition).ToList().ForEach(x => sections.Add(x.SectionIdeaId));

            // Ids of everything the member has completed; section ids can appear here because
            // sections get status "C" further down.
            module.SuccededResources = BusinessAssignedResource.GetAssignedResourceTrainingSuccessed(BusinessCommon.CurrentPMember.PMemberId).Select(x=>x.IdeaId).ToList();


            // Loop for sections
            foreach (int _sectionId in sections.Where(x => x != 0).Distinct().ToList())
            {
                EntityIdea ideaSection = BusinessResource.Get(_sectionId);
                bool mandatory;
                bool.TryParse(ideaSection.GetExtPropKey("SYS_Mandatory"), out mandatory);
                var section = new VMModuleSection()
                {
                    Section = ideaSection,
                    Color = ideaSection.GetExtPropKey("SYS_Color"),
                    Position = linkedIdeaByModuleId.Where(y => y.SectionIdeaId == _sectionId).First().SectionPosition,
                    MandatoryForValidation = mandatory ? (numberResource > 0 ? mandatory : false): false
                };
                section.TextColor = GetTextColorClass( _sectionId);
                section.Resources = GetResourcesBySection(linkedIdeaByModuleId, _sectionId);
                // A section already recorded as completed is marked done without checking its
                // resources again.
                if (module.SuccededResources.Contains(_sectionId))
                {
                    // If the section is finish first time
                    section.SectionCompleted = true;
                }
                else if(section.MandatoryForValidation)
                {
                    //we need to check if all mandatory resource are complete for set the secion complete
                   
                    bool isSectionMandatoryCompleted = true;// if false the section is marked as "in progress"
                    string mandatoryResourcesStr = ideaSection.GetExtPropKey("SYS_MandatoryResources");
                    // The stored comma list is parsed into ints, and a non-numeric entry throws
                    // here.
                    List<int> _mandatoryResource = !string.IsNullOrWhiteSpace(mandatoryResourcesStr) ? mandatoryResourcesStr.Split(',').Select(int.Parse).ToList() : new List<int>();
                    var _mandatoryResourceLearn = new List<int>();

                    //if Studio context we have to keep IdeaId 
                    //if Learn context we have to retrieve learn resource Id
                    if (BusinessCommon.IsLearn)
                    {
                        _mandatoryResource.ForEach(x =>
                        {
                            // In Learn, each studio id is mapped to the member's learn resource id
                            // so it can match the section's resources and the completed list.
                            _mandatoryResourceLearn.Add(BusinessResource.GetLearnResource(x, BusinessCommon.CurrentProjectId).IdeaId);
                        });
                    }
                    else
                    {
                        _mandatoryResourceLearn = _mandatoryResource;
                    }

                    // Only the section's own resources that are in the mandatory list are checked.
                    // When none of them are, the section stays incomplete and no status is
                    // written.
                    bool validResourceSection = section.Resources.Any(x => _mandatoryResourceLearn.Contains(x.IdeaId));
                    //if mandatory Resource 
                    if (validResourceSection)
                    {
                        foreach (int _resourceId in section.Resources.Where(x => _mandatoryResourceLearn.Contains(x.IdeaId)).Select(x => x.IdeaId))
                        {
                            module.MandatoryCapsules.Add(_resourceId);

                            if (!module.SuccededResources.Contains(_resourceId))
                            {
                                //One of mandatory resource is false
                                isSectionMandatoryCompleted = false;
                            }
                        }

                        //if persons is in Learn
                        if (BusinessCommon.IsLearn)
                        {
                            // if all resources mandatory true so set the states section to complete and the progression to 100
                            if (isSectionMandatoryCompleted)
                            {
                                // "C" marks the section complete for the member and "I" marks it
                                // in progress. These statuses are written only in Learn, and
                                // outside Learn the computed result is not applied to
                                // SectionCompleted.
                                Services.IdeaAsgn.CreateOrUpdateStatus(BusinessCommon.CurrentPMember.PMemberId, _sectionId, "C");
                                section.SectionCompleted = true;
                            }
                            else
                            {
                                // if one of resource of section is false and the mandatoryResources parameter is != empty
                                // so set the section to Inprogress
                                Services.IdeaAsgn.CreateOrUpdateStatus(BusinessCommon.CurrentPMember.PMemberId, _sectionId, "I");
                            }
                        }
                    }
                }

                //Add this section with all training data to module train data
                if (section.Resources.Any())
                    module.Sections.Add(section); 
            }
            // Counts completed sections that also count for validation.
            int countSuccessedMandatory = module.Sections.Where(x => x.SectionCompleted && x.MandatoryForValidation).Count();


            if(numberResource > 0 && countSuccessedMandatory > 0)
            {
                // Integer division, e.g. 2 completed of 3 required gives 66.
                module.Progression = (countSuccessedMandatory * 100) / numberResource;
            }
            else if(numberResource == 0 && countSuccessedMandatory > 0)
            {
                module.Progression = 100;
            }

            // Caps the result, e.g. 4 completed of 3 required gives 133, which becomes 100.
            module.Progression = module.Progression >= 100 ? 100 : module.Progression;

            //Update module assigned if success
            if (countSuccessedMandatory  >= numberResource)
            {
                // A complete module with no computed progression, such as one needing 0 sections,
                // is shown at 100.
                if (module.Progression == 0)
                    module.Progression = 100;
                
                if (module.ModuleTraining != null)
                {
                    BusinessAssignedResource.Update(module.ModuleTraining.IdeaAsgnId, "C", module.Progression);
                }

                bool displayWinningPopup;
                bool.TryParse(resource.GetExtPropKey("SYS_DisplayWinningPopup"), out displayWinningPopup);
                // Status comes from the assignment read at the start, so the popup is flagged when
                // the module reaches completion on a member not yet at "C"; a null assignment also
                // passes this test.
                if (module.ModuleTraining?.Status != "C" && displayWinningPopup)
                {
                    firstTime = true;
                }
            }
            else if (module.ModuleTraining != null)
            {
                // The assignment is marked in progress with the computed percentage.
                BusinessAssignedResource.Update(module.ModuleTraining.IdeaAsgnId, "I", module.Progression);
            }

            return module;     
        }

        /// <summary>
        /// Both paths are resolved to full paths, and an empty base means the current directory. A
        /// trailing separator is added so that, e.g., "C:\files" does not match "C:\files2\a.png";
        /// the comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string path, string baseFolder)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        

    }
}
