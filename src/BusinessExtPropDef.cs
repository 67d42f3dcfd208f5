/*
 * Manages a project's extended property definitions and the values that members, ideas, messages,
 * organisations and simple pages hold for them. Definition reads and writes go through
 * ServicesExtPropDef and ServicesProject. Per-object values are sent by an ExtPropDefKind switch
 * to the service that owns the target entity. The editor-based Save creates or reloads a
 * definition, copies the editor fields onto it, persists it, stores translations taken from the
 * raw form, writes a trace log and then runs a stored procedure. The display helpers build
 * label-to-value dictionaries and swap a stored list value for its translated label when a
 * definition value matches it.
 */
using System;
using System.Collections.Generic;
using Entities;
using Services;
using kernel;
using kernel.Enums;
using System.Data;
using System.Linq;
using System.Web;
using Models.Areas.Shared;
using Models.Areas.BackOffice.EditorFor;
using System.Web.Mvc;

namespace Business
{
    /// <summary>
    /// Stateless: every method reads or writes through the service layer, and several methods fall
    /// back to the current project when given projectId 0.
    /// </summary>
    public static class BusinessExtPropDef
    {
        /// <summary>
        /// Used as a uniqueness check on the external id. If definition 5 is being edited and the
        /// id is found on definition 5, the result is false. If it is found on definition 7, the
        /// result is true. For a new definition (0), any match returns true.
        /// </summary>
        public static bool Exist(int extPropDefId, string externalId)
        {
            // GetByExtId trims the id before the lookup, so values that differ only by surrounding
            // spaces count as the same id.
            var extProp = GetByExtId(Common.CurrentProjectId, externalId);

            // NOTE: Si l'extProp a été trouvée via le extId, et que cet ext prop n'est pas l'élément
            // en cours d'édition (extPropDefId != 0), alors l'extId sélectionné existe déjà pour un autre objet
            if (extProp != null && extProp.ExtPropDefId != extPropDefId) return true;
            return false;
        }

        /// <summary>
        /// Returns null for a blank key, without touching storage. Otherwise it inserts a
        /// definition whose only public flag is the idea one, with the local creation time.
        /// </summary>
        public static EntityExtPropDef Save(int projectId, string key, string type, string label, bool isPublicIdea, ExtPropDefKind kind)
        {
            if (!String.IsNullOrWhiteSpace(key))
            {
                // NOTE: Toutes les validations sont faites en amont dans les forms, rien n'est donc fait ici !

                var extentedProp = new ExtPropDef
                {
                    Key = key,
                    Type = type,
                    Label = label,
                    IsIdeaPublic = isPublicIdea,
                    IsArticlePublic = false,
                    IsEventPublic = false,
                    IsPMPublic = false,
                    ProjectId = projectId,
                    Kind = kind,
                    CreationDate = DateTime.Now
                };

                // The value returned by AddExtPropDef is used as the id to reload. The caller
                // therefore gets the stored row, not the object built above.
                return ServicesExtPropDef.Get(ServicesProject.AddExtPropDef(extentedProp));
            }
            return null;
        }

        public static EntityExtPropDef Get(int id)
        {
            return ServicesExtPropDef.Get(id);
        }

        /// <summary>
        /// A null extId stays null; any other value is trimmed before the service lookup.
        /// </summary>
        public static EntityExtPropDef GetByExtId(int projectId, string extId)
        {
            return ServicesExtPropDef.GetByExtId(projectId, extId?.Trim());
        }

        /// <summary>
        /// Only the label is trimmed; the language is passed unchanged.
        /// </summary>
        public static EntityExtPropDef GetByLabel(int projectId, string label, string lng)
        {
            return ServicesExtPropDef.GetByLabel(projectId, label?.Trim(), lng);
        }

        /// <summary>
        /// projectId 0 means the current project. A null editor does nothing and returns null.
        /// </summary>
        public static EntityExtPropDef Save(EditorForDynamicalExternalProperty editor, HttpRequestBase request, int projectId = 0)
        {

            if (projectId == 0) projectId = BusinessCommon.CurrentProjectId;

            if (editor != null)
            {
                // Destination values are added together into a kind bitmask. Selecting "1" and "4"
                // gives 5. Empty entries are ignored, and int.Parse throws on text that is not
                // numeric.
                var kind = 0;

                if (editor.Destination != null && editor.Destination.Values != null)
                {
                    editor.Destination?.Values.Where(x => !string.IsNullOrEmpty(x))?.ToList()
                        .ForEach(x => kind += int.Parse(x));
                }

                // A missing or non-numeric family leaves familyId at 0, which is stored as null
                // further down.
                int.TryParse(editor.Family?.Value, out int familyId);

                // A missing entity or id 0 both mean a new definition.
                var isCreation = editor.ExternalProperty == null || editor.ExternalProperty.ExtPropDefId == 0;
                if (isCreation)
                {
                    // The insert only carries key, type, label, the public flag and kind. The
                    // common block below then overwrites these and sets the remaining fields on
                    // the reloaded entity.
                    editor.ExternalProperty = Save(projectId,
                                                   editor.Key?.Value,
                                                   editor.Type?.Value,
                                                   editor.Title?.Value,
                                                   editor.DisplayOutsideForm != null ? editor.DisplayOutsideForm.Value : false,
                                                   (ExtPropDefKind)kind);
                }
                else
                {
                    // Reloading from storage keeps the stored values of fields the editor does not
                    // set, such as ExtId when no external id is posted.
                    editor.ExternalProperty = Get(editor.ExternalProperty.ExtPropDefId);
                }

                // A blank external id leaves the existing ExtId untouched, so it can't be cleared
                // from here.
                if (!String.IsNullOrWhiteSpace(editor.ExternalId?.Value?.Trim()))
                {
                    editor.ExternalProperty.ExtId = editor.ExternalId?.Value?.Trim();
                }

                // These assignments always overwrite. An absent editor field becomes null for text
                // and false for flags.
                editor.ExternalProperty.Label = editor.Title?.Value?.Trim();
                editor.ExternalProperty.Key = editor.Key?.Value?.Trim();
                editor.ExternalProperty.Type = editor.Type?.Value?.Trim();
                editor.ExternalProperty.IsIdeaPublic = editor.DisplayOutsideForm != null ? editor.DisplayOutsideForm.Value : false;
                editor.ExternalProperty.Mandatory = editor.Mandatory != null ? editor.Mandatory.Value : false;
                // Search filtering is kept only for "list" and "bool" types. A "text" property
                // posted with EnableForSearch true is stored with IsSearchFilter false.
                var isListOrBool = editor.Type?.Value.Trim() == "list" || editor.Type?.Value.Trim() == "bool";
                editor.ExternalProperty.IsSearchFilter = editor.EnableForSearch != null && isListOrBool? editor.EnableForSearch.Value : false;
                editor.ExternalProperty.IsSearchFilterGuest = editor.EnableForSearchGuest != null && isListOrBool ? editor.EnableForSearchGuest.Value : false;
                editor.ExternalProperty.DisplayInReport = editor.DisplayInReport != null ? editor.DisplayInReport.Value : false;
                editor.ExternalProperty.Editable = editor.Editable != null ? editor.Editable.Value : false;
                editor.ExternalProperty.ForcedInLearn = editor.ForcedInLearn != null ? editor.ForcedInLearn.Value : false;

                // Kind changes only when a destination was posted; otherwise an edit keeps the
                // stored kind.
                if (editor.Destination != null)
                    editor.ExternalProperty.Kind = (ExtPropDefKind)kind;

                editor.ExternalProperty.FamilyId = familyId > 0 ? familyId : (int?)null;

                // A missing or unparsable sort order is stored as 0.
                int.TryParse(editor.SortOrder?.Value, out int _sortOrder);
                editor.ExternalProperty.SortOrder = _sortOrder;

                // Persisted before the translations below, which are attached by ExtPropDefId.
                ServicesExtPropDef.Update(editor.ExternalProperty);

                // Enregistrement des valeurs pour le type select
                if (request != null && request.Unvalidated.Form != null)
                    foreach (var name in request.Unvalidated.Form)
                    {
                        // Expects names like "DynamicalExternalPropertyEdit.Values.12.fr". Split
                        // on '.', segment 2 ("12") is the value id and segment 3 ("fr") is the
                        // label key.
                        if (name.ToString().Contains("DynamicalExternalPropertyEdit.Values"))
                        {
                            var labelKey = name.ToString().Split('.')[3];
                            int.TryParse(name.ToString().Split('.')[2], out int valueId);
                            // A translation is stored only for a positive id that still exists,
                            // with a non-empty key and a posted value. Only the first posted value
                            // is used.
                            if (valueId > 0 && !String.IsNullOrEmpty(labelKey) && request.Unvalidated.Form.GetValues(name.ToString()) != null && BusinessExtPropDefValue.Get(valueId) != null)
                            {
                                ServicesExtPropDefValue.AddTranslation(labelKey, request.Unvalidated.Form.GetValues(name.ToString())[0], valueId);
                            }
                        }
                    }

                // Label translations in the request are handed to BusinessTranslations.Save. Both
                // callbacks store through ServicesExtPropDef.AddTranslation against this
                // definition's id.
                BusinessTranslations.Save(request, (lng, value) => ServicesExtPropDef.AddTranslation(lng, value, editor.ExternalProperty.ExtPropDefId),
                                        (lng, value) => ServicesExtPropDef.AddTranslation(lng, value, editor.ExternalProperty.ExtPropDefId));

                if (isCreation)
                {
                    // The trace entry records the definition id and its label at the time of
                    // saving.
                    new TraceLogManager("created", "extprop", editor.ExternalProperty.ExtPropDefId, new { name = editor.ExternalProperty.Label });
                }
                else
                {
                    new TraceLogManager("updated", "extprop", editor.ExternalProperty.ExtPropDefId, new { name = editor.ExternalProperty.Label });
                }

                // Runs after every create or update, once the definition and its translations have
                // been written.
                BusinessCommon.ExecuteScalar("exec BuildAllViewDynamicExtPropDestinationKind");
            }
            // Returns the reloaded or created entity with the editor values applied.
            return editor?.ExternalProperty;
        }

        public static string GetTranslatedLabel(string key, int extPropDefId)
        {
            return ServicesExtPropDef.GetTranslatedLabel(key, extPropDefId);
        }

        /// <summary>
        /// The definition is read before it is dropped so the trace entry can still name it.
        /// Nothing is logged when the drop reports failure.
        /// </summary>
        public static bool Delete(int externalPropertyId)
        {
            var extProp = Get(externalPropertyId);
            var returnVal = ServicesExtPropDef.Drop(externalPropertyId);
            if (returnVal)
            {
                new TraceLogManager("deleted", "extprop", extProp.ExtPropDefId, new { name = extProp.Label });
            }
            return returnVal;
        }

        /// <summary>
        /// Returns false without dropping anything when the key is unknown or resolves to id 0. The
        /// &amp;&amp; chain stops before Delete is reached.
        /// </summary>
        public static bool Delete(int projectId, string key)
        {
            var extProp = GetByKey(projectId, key);
            return extProp != null && extProp.ExtPropDefId > 0 && Delete(extProp.ExtPropDefId);
        }

        /// <summary>
        /// Lookup with a null language. If no definition has the key, one is created with the given
        /// type, not public, and the lookup is repeated. All matches are returned.
        /// </summary>
        public static IEnumerable<EntityExtPropDef> GetOrCreateBool(int projectId, string key, string title, ExtPropDefKind kind, string type)
        {
            var list = ServicesExtPropDef.GetByKey(key, projectId, null);
            if (!list.Any())
            {
                Save(projectId, key, type, title, false, kind);
                list = ServicesExtPropDef.GetByKey(key, projectId, null);
            }

            return list;
        }

        /// <summary>
        /// The form field for each definition is prefix + key. Only definitions whose Kind contains
        /// the requested flag are processed, and values are written under the requested kind, not
        /// the definition's own kind.
        /// </summary>
        public static void Save(string prefix, int id, ExtPropDefKind kind, HttpRequestBase request, int projectId = 0)
        {
            if (request != null)
            {
                // NOTE: Toutes les validations sont faites en amont dans les forms, rien n'est donc fait ici !

                if (projectId == 0)
                {
                    projectId = Common.CurrentProjectId;
                }

                // HasFlag keeps a definition whose Kind is IdeaIdea|IdeaLearn both for a call with
                // IdeaIdea and for one with IdeaLearn.
                foreach (var extProp in ServicesProject.GetExtPropDef(projectId).Where(x => x.Kind.HasFlag(kind)).ToList())
                {
                    var values = request?.Unvalidated.Form.GetValues(prefix + extProp.Key);

                    // Only a field posted exactly once is handled. Absent fields, including
                    // unchecked checkboxes, which browsers do not submit, keep their stored value.
                    if (values?.Count() == 1)
                    {
                        var value = values[0];
                        if (!String.IsNullOrEmpty(value))
                        {
                            // A checked HTML checkbox posts "on", which is stored as "true" for
                            // bool definitions.
                            if (extProp.Type.Equals("bool") && value.Equals("on"))
                                value = "true";

                            SetExtProp(kind, extProp.Key, value, id);
                        }
                        else
                        {
                            // A field posted empty removes the stored value.
                            DropExtProp(kind, extProp.Key, id);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks the owning service by kind. Kinds without a case, such as SimplePage or a combined
        /// flag value, do nothing.
        /// </summary>
        public static void DropExtProp(ExtPropDefKind kind, string key, int id)
        {
            switch (kind)
            {
                case ExtPropDefKind.PMember:
                    ServicesPMember.DropExtProp(key, id);
                    break;

                case ExtPropDefKind.IdeaIdea:
                case ExtPropDefKind.IdeaLearn:
                case ExtPropDefKind.IdeaProblem:
                case ExtPropDefKind.IdeaChallenge:
                case ExtPropDefKind.IdeaInitiative:
                    ServicesIdea.DropExtProp(key, id);
                    break;

                case ExtPropDefKind.MessageArticle:
                case ExtPropDefKind.MessageSession:
                case ExtPropDefKind.MessageBirth:
                    ServicesMessage.DropExtProp(key, id);
                    break;

                case ExtPropDefKind.Organisation:
                    ServicesOrganisation.DropExtProp(key, id);
                    break;
            }
        }

        /// <summary>
        /// Blank values are stored as an empty string rather than dropped. Kinds without a case are
        /// ignored.
        /// </summary>
        public static void SetExtProp(ExtPropDefKind kind, string key, string value, int id)
        {
            //An extPropDef can be created without value in Library -> Extended properties -> Idea, Article params
            if (String.IsNullOrWhiteSpace(value)) value = string.Empty;

            switch (kind)
            {
                case ExtPropDefKind.PMember:
                    ServicesPMember.SetExtProp(key, value, id);
                    break;

                case ExtPropDefKind.IdeaIdea:
                case ExtPropDefKind.IdeaLearn:
                case ExtPropDefKind.IdeaProblem:
                case ExtPropDefKind.IdeaChallenge:
                case ExtPropDefKind.IdeaInitiative:
                    ServicesIdea.SetExtProp(key, value, id);
                    break;

                case ExtPropDefKind.MessageArticle:
                case ExtPropDefKind.MessageSession:
                case ExtPropDefKind.MessageBirth:
                    ServicesMessage.SetExtProp(key, value, id);
                    break;

                case ExtPropDefKind.Organisation:
                    // This service takes the target id first, unlike the other setters.
                    ServicesOrganisation.SetExtProp(id, key, value);
                    break;

                case ExtPropDefKind.SimplePage:
                    BusinessSimplePage.SetExtProp(key, value, id);
                    break;
            }
        }

        /// <summary>
        /// Returns null for kinds without a case or when the service finds no value.
        /// </summary>
        public static string GetExtProp(ExtPropDefKind kind, string key, int id)
        {
            string extProp = null;

            switch (kind)
            {
                case ExtPropDefKind.PMember:
                    extProp = ServicesPMember.GetExtProp(key, id);
                    break;

                case ExtPropDefKind.IdeaIdea:
                case ExtPropDefKind.IdeaLearn:
                case ExtPropDefKind.IdeaProblem:
                case ExtPropDefKind.IdeaChallenge:
                case ExtPropDefKind.IdeaInitiative:
                    extProp = ServicesIdea.GetExtProp(key, id);
                    break;

                case ExtPropDefKind.MessageArticle:
                case ExtPropDefKind.MessageSession:
                case ExtPropDefKind.MessageBirth:
                    extProp = ServicesMessage.GetExtProp(key, id);
                    break;

                case ExtPropDefKind.Organisation:
                    extProp = ServicesOrganisation.GetExtProp(key, id);
                    break;

                case ExtPropDefKind.SimplePage:
                    extProp = BusinessSimplePage.GetExtProp(id, key);
                    break;
            }

            return extProp;
        }

        /// <summary>
        /// No translation happens here: TranslatedValue is a copy of the raw value. Unmapped kinds,
        /// including SimplePage, return null rather than an empty list.
        /// </summary>
        public static List<EntityExtentedProperty> GetAllExtProp(ExtPropDefKind kind, int id, string culture)
        {
            switch (kind)
            {
                case ExtPropDefKind.PMember:
                    {
                        var prop = ServicesPMember.GetExtProps(id).Select(x => new EntityExtentedProperty
                        {
                            Key = x.Key,
                            Value = x.Value,
                            TranslatedValue = x.Value
                        });
                        return prop.ToList();
                    }

                case ExtPropDefKind.IdeaIdea:
                case ExtPropDefKind.IdeaLearn:
                case ExtPropDefKind.IdeaProblem:
                case ExtPropDefKind.IdeaChallenge:
                case ExtPropDefKind.IdeaInitiative:
                    {
                        var prop = ServicesIdea.GetExtProps(id).Select(x => new EntityExtentedProperty
                        {
                            Key = x.Key,
                            Value = x.Value,
                            TranslatedValue = x.Value
                        });
                        return prop.ToList();
                    }

                case ExtPropDefKind.MessageArticle:
                case ExtPropDefKind.MessageSession:
                case ExtPropDefKind.MessageBirth:
                    {
                        var prop = ServicesMessage.GetExtProps(id).Select(x => new EntityExtentedProperty
                        {
                            Key = x.Key,
                            Value = x.Value,
                            TranslatedValue = x.Value
                        });
                        return prop.ToList();
                    }

                case ExtPropDefKind.Organisation:
                    {
                        var prop = ServicesOrganisation.GetExtProps(id).Select(x => new EntityExtentedProperty
                        {
                            Key = x.Key,
                            Value = x.Value,
                            TranslatedValue = x.Value
                        });
                        return prop.ToList();
                    }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns false only when both parent ids are given, the key's definition in the parent
        /// project has ForcedInLearn set, and the parent idea holds a non-empty value. Every other
        /// case returns true.
        /// </summary>
        public static bool IsEditableInLearn(ExtPropDefKind kind, string key, int? parentIdeaId, int? parentProjectId)
        {
            if (parentIdeaId.HasValue && parentProjectId.HasValue)
            {
                // Only the first definition returned by GetByKeyLower for the parent project is
                // considered.
                var extProp = ServicesExtPropDef.GetByKeyLower(key, parentProjectId.Value).FirstOrDefault();

                return extProp == null || extProp.ExtPropDefId == 0 || !extProp.ForcedInLearn || string.IsNullOrEmpty(GetExtProp(kind, key, parentIdeaId.Value));
            }

            return true;
        }

        /// <summary>
        /// An empty or blank language falls back to the current culture.
        /// </summary>
        public static List<EntityExtPropDefValue> GetValues(int extPropDefId, string lng = "")
        {
            if (string.IsNullOrWhiteSpace(lng))
                lng = BusinessCommon.CurrentCulture;

            var lines = ServicesExtPropDef.GetValues(extPropDefId, true);
            // Makes one translation lookup per value, filling TranslatedLabel on each entity of
            // the returned list.
            lines.ForEach(x => x.TranslatedLabel = ServicesExtPropDefValue.GetTranslatedLabel(lng, x.ExtPropDefValueId));

            return lines;
        }

        /// <summary>
        /// Filters by kind flag and compares the type case-insensitively, so "List" matches "list".
        /// Results are ordered by SortOrder.
        /// </summary>
        public static List<EntityExtPropDef> GetExtProps(ExtPropDefKind kind, string type, int projectId = 0)
        {
            if (projectId == 0)
            {
                projectId = Common.CurrentProjectId;
            }
            return ServicesProject.GetExtPropDef(projectId).Where(x => x.Kind.HasFlag(kind) && x.Type.ToLower() == type.ToLower()).OrderBy(x => x.SortOrder).ToList();
        }

        /// <summary>
        /// Returns the service list as is, unfiltered and unsorted.
        /// </summary>
        public static List<EntityExtPropDef> GetAll(int projectId = 0)
        {
            if (projectId == 0)
            {
                projectId = Common.CurrentProjectId;
            }
            return ServicesProject.GetExtPropDef(projectId);
        }

        /// <summary>
        /// Maps translated label to display value for the idea's public, non-textEditor properties.
        /// For a child idea in a DreamIdea project, public ForcedInLearn keys from the parent
        /// idea's project are added as well.
        /// </summary>
        public static Dictionary<string, string> GetValuesForResource(EntityIdea idea)
        {
            var returnVal = new Dictionary<string, string>();

            var extPropDef = ServicesProject.GetExtPropDef(Common.CurrentProjectId).Where(x => x.IsIdeaPublic && x.Type != "textEditor").ToList();

            var extPropDefKeys = extPropDef.Select(x => x.Key).ToList();

            // Only keys the idea actually holds can appear in the result; the Intersect below
            // enforces this.
            var extPropKeys = idea.IdeaExpPropList.Select(x => x.Key).ToList();

            var extPropDefLearnKeys = new List<string>();

            EntityIdea ideaLearn = null;

            var extPropDefLearn = new List<EntityExtPropDef>();

            if (idea.ParentIdeaId.HasValue && Common.CurrentProject.Kind == ProjectKind.DreamIdea)
            {
                ideaLearn = ServicesIdea.Get((int)idea.ParentIdeaId);

                if (ideaLearn != null)
                {
                    extPropDefLearn = ServicesProject.GetExtPropDef(ideaLearn.ProjectId);
                    if (extPropDefLearn != null && extPropDefLearn.Count > 0)
                        foreach (var extProp in extPropDefLearn.Where(x => x.IsIdeaPublic && x.ForcedInLearn && x.Type != "textEditor"))
                            extPropDefLearnKeys.Add(extProp.Key);
                }
            }

            extPropDefKeys.AddRange(extPropDefLearnKeys);
            // Intersect also removes duplicate keys, so each key is processed once.
            var intersectKeys = extPropKeys.Intersect(extPropDefKeys).ToList();

            foreach (var key in intersectKeys)
            {
                var value = idea.GetExtPropKey(key);
                var extProp = extPropDef.Where(x => x.Key == key).FirstOrDefault();
                var extPropLearn = extPropDefLearn.Where(x => x.Key == key).FirstOrDefault();

                // A value of a parent-project key is first replaced by the matching list value's
                // translated label in the parent definition. extPropLearn is non-null here because
                // the learn keys were taken from extPropDefLearn.
                if (ideaLearn != null)
                {
                    if (!string.IsNullOrEmpty(value) && extPropDefLearnKeys.Contains(key))
                    {
                        ServicesExtPropDef.GetTranslatedLabel(Common.CurrentCulture,
                                                             extPropDefLearn.Where(x => x.Key == key).Select(x => x.ExtPropDefId).FirstOrDefault()); // <==== N'est jamais utilisé...
                        var test = ServicesExtPropDef.GetValues(extPropLearn.ExtPropDefId, true).Where(x => x.Value == value).FirstOrDefault();
                        if (test != null)
                            value = test.TranslatedLabel;
                    }
                }

                // The current project's list values then apply to the value, which may already
                // have been translated by the parent step.
                if (!string.IsNullOrEmpty(value) && extProp != null)
                {
                    ServicesExtPropDef.GetTranslatedLabel(Common.CurrentCulture,
                                                          extPropDef.Where(x => x.Key == key).Select(x => x.ExtPropDefId).FirstOrDefault()); // <==== N'est jamais utilisé...

                    var test = ServicesExtPropDef.GetValues(extProp.ExtPropDefId, true).Where(x => x.Value == value).FirstOrDefault();
                    if (test != null)
                        value = test.TranslatedLabel;
                }

                // The current project's label wins and the parent label is the fallback. When two
                // keys share a label, only the first is kept. Empty values are still added here.
                if (extProp != null && !returnVal.ContainsKey(extProp.TranslatedLabel))
                    returnVal.Add(extProp.TranslatedLabel, value);
                else if (extPropLearn != null && !returnVal.ContainsKey(extPropLearn.TranslatedLabel))
                    returnVal.Add(extPropLearn.TranslatedLabel, value);
            }

            return returnVal;
        }

        /// <summary>
        /// Selects public MessageArticle definitions, either only textEditor ones or all but them.
        /// IsIdeaPublic is the flag that decides visibility.
        /// </summary>
        public static Dictionary<string, string> GetValuesForArticle(EntityArticle article, bool textEditor) // <==== Mauvais nom pour le second paramètre. "isTextEditor" serait plus approprié.
        {
            var returnVal = new Dictionary<string, string>();

            var extPropDef = ServicesProject.GetExtPropDef(Common.CurrentProjectId).Where(x => x.IsIdeaPublic && x.Kind.HasFlag(ExtPropDefKind.MessageArticle) && (textEditor ? x.Type == "textEditor" : x.Type != "textEditor")).ToList();

            var extPropDefKeys = extPropDef.Select(x => x.Key).ToList();

            foreach (var key in extPropDefKeys)
            {
                var value = article.GetExtPropKey(key);
                var extProp = extPropDef.Where(x => x.Key == key).FirstOrDefault();

                if (!string.IsNullOrEmpty(value) && extProp != null)
                {
                    ServicesExtPropDef.GetTranslatedLabel(Common.CurrentCulture,
                                                          extPropDef.Where(x => x.Key == key).Select(x => x.ExtPropDefId).FirstOrDefault()); // <==== N'est jamais utilisé...

                    var test = ServicesExtPropDef.GetValues(extProp.ExtPropDefId, true).Where(x => x.Value == value).FirstOrDefault();
                    if (test != null)
                        value = test.TranslatedLabel;
                }

                // Unlike the idea version, blank values are left out of the result.
                if (extProp != null && !returnVal.ContainsKey(extProp.TranslatedLabel)
                    && !string.IsNullOrWhiteSpace(value))
                    returnVal.Add(extProp.TranslatedLabel, value);
            }
            return returnVal;
        }

        /// <summary>
        /// Unlike the (projectId, key) overloads, this one does not trim the key, uses the current
        /// culture and returns every match.
        /// </summary>
        public static IEnumerable<EntityExtPropDef> GetByKey(string key, int projectId)
        {
            return ServicesExtPropDef.GetByKey(key, projectId, BusinessCommon.CurrentCulture);
        }

        /// <summary>
        /// Same shape as the article version, but the kind is passed in and values are read
        /// directly from the message service by event id.
        /// </summary>
        public static Dictionary<string, string> GetValuesForSession(EntityEvent _event, bool textEditor, ExtPropDefKind kind) // <==== Mauvais nom pour le second paramètre. "isTextEditor" serait plus approprié.
        {
            var returnVal = new Dictionary<string, string>();

            var extPropDef = ServicesProject.GetExtPropDef(Common.CurrentProjectId).Where(x => x.IsIdeaPublic && x.Kind.HasFlag(kind) && (textEditor ? x.Type == "textEditor" : x.Type != "textEditor")).ToList();

            var extPropDefKeys = extPropDef.Select(x => x.Key).ToList();

            foreach (var key in extPropDefKeys)
            {
                var value = ServicesMessage.GetExtProp(key, _event.EventId);

                var extProp = extPropDef.Where(x => x.Key == key).FirstOrDefault();

                if (!string.IsNullOrEmpty(value) && extProp != null)
                {
                    ServicesExtPropDef.GetTranslatedLabel(Common.CurrentCulture,
                                                          extPropDef.Where(x => x.Key == key).Select(x => x.ExtPropDefId).FirstOrDefault()); // <==== N'est jamais utilisé...

                    var test = ServicesExtPropDef.GetValues(extProp.ExtPropDefId, true).Where(x => x.Value == value).FirstOrDefault();
                    if (test != null)
                        value = test.TranslatedLabel;
                }

                if (extProp != null && !returnVal.ContainsKey(extProp.TranslatedLabel)
                    && !string.IsNullOrWhiteSpace(value))
                    returnVal.Add(extProp.TranslatedLabel, value);
            }

            return returnVal;
        }

        /// <summary>
        /// The textEditor counterpart of GetValuesForResource. The parent-project keys here are not
        /// filtered on IsIdeaPublic.
        /// </summary>
        public static Dictionary<string, string> GetTextEditorValuesForResource(EntityIdea idea)
        {
            var returnVal = new Dictionary<string, string>();

            var extPropDef = ServicesProject.GetExtPropDef(Common.CurrentProjectId).Where(x => x.IsIdeaPublic && x.Type == "textEditor").ToList();

            var extPropDefKeys = extPropDef.Select(x => x.Key).ToList();

            var extPropKeys = idea.IdeaExpPropList.Select(x => x.Key).ToList();

            var extPropDefLearnKeys = new List<string>();

            if (idea.ParentIdeaId.HasValue && Common.CurrentProject.Kind == ProjectKind.DreamIdea)
            {
                var ideaLearn = ServicesIdea.Get((int)idea.ParentIdeaId);

                if (ideaLearn != null)
                {
                    var extPropDefLearn = ServicesProject.GetExtPropDef(ideaLearn.ProjectId);
                    if (extPropDefLearn != null && extPropDefLearn.Count > 0)
                        foreach (var extProp in extPropDefLearn.Where(x => x.ForcedInLearn && x.Type == "textEditor"))
                            extPropDefLearnKeys.Add(extProp.Key);
                }
            }

            // Parent-project keys join the candidate list, but a key with no definition in the
            // current project is skipped when the result is built.
            extPropDefKeys.AddRange(extPropDefLearnKeys);
            var intersectKeys = extPropKeys.Intersect(extPropDefKeys).ToList();

            foreach (var key in intersectKeys)
            {
                var value = idea.GetExtPropKey(key);
                var extProp = extPropDef.Where(x => x.Key == key).FirstOrDefault();

                if (!string.IsNullOrEmpty(value) && extProp != null)
                {
                    ServicesExtPropDef.GetTranslatedLabel(Common.CurrentCulture,
                                                         extPropDef.Where(x => x.Key == key).Select(x => x.ExtPropDefId).FirstOrDefault()); // <==== N'est jamais utilisé...
                    var test = ServicesExtPropDef.GetValues(extProp.ExtPropDefId, true).Where(x => x.Value == value).FirstOrDefault();
                    if (test != null)
                        value = test.TranslatedLabel;
                }

                // Only current-project definitions can add an entry, and their values are kept
                // even when empty.
                if (extProp != null && !returnVal.ContainsKey(extProp.TranslatedLabel))
                    returnVal.Add(extProp.TranslatedLabel, value);
            }

            return returnVal;
        }

        /// <summary>
        /// Retourne les extendedProp d'une target ainsi que les valeurs associées
        /// </summary>
        /// <param name="kind"></param>
        /// <param name="projectId"></param>
        /// <param name="targetId">l'id de l'objet qui tient les extendedProp</param>
        /// <returns></returns>
        public static Dictionary<EntityExtPropDef, string> GetExtPropsAndValues(ExtPropDefKind kind, int projectId, int targetId)
        {
            // Public definitions containing the kind flag, in ExtPropDefId order, each paired with
            // the target's value or null when it has none.
            var results = new Dictionary<EntityExtPropDef, string>();

            ServicesProject.GetExtPropDef(projectId)
                           .Where(x => x.Kind.HasFlag(kind) && x.IsIdeaPublic).OrderBy(x => x.ExtPropDefId).ToList()
                           .ForEach(x => results.Add(x, GetExtProp(kind, x.Key, targetId)));

            return results;
        }


        /// <summary>
        /// Enregistre les extProp dans les ressources d'apprentissage d'une idée
        /// </summary>
        /// <param name="ideaId">Id de l'idée</param>
        public static void SaveExtPropInAllLearnResources(int ideaId)
        {
            // Only runs inside an HTTP request and when BusinessCommon.IsShare is set.
            if (HttpContext.Current != null && BusinessCommon.IsShare)
            {

                // Récupération des projets d'apprentissage accessibles
                var learnProjects = BusinessProject.GetProjectsAccess(ProjectKind.DreamIdea);

                foreach (var project in learnProjects)
                {
                    // Each accessible DreamIdea project may hold a learn resource for the idea;
                    // projects without one are skipped.
                    var lear = BusinessResource.GetLearnResource(ideaId, project.ProjectId);
                    if (lear != null)
                    {
                        UpdateExtPropOfLearnResource(ideaId, lear);
                    }
                }
            }
        }

        /// <summary>
        /// Copies only non-empty values whose key has a ForcedInLearn definition in the current
        /// project. Values already on the learn resource are overwritten but never cleared.
        /// </summary>
        private static void UpdateExtPropOfLearnResource(int ideaId, EntityIdea learnResource)
        {
            var extProps = ServicesIdea.GetExtProps(ideaId);

            foreach (var item in extProps)
            {
                if (ServicesExtPropDef.GetByKey(item.Key, BusinessCommon.CurrentProjectId, null)
                    .Any(m => m.ForcedInLearn)
                    && !string.IsNullOrEmpty(item.Value))
                {
                    ServicesIdea.SetExtProp(item.Key, item.Value, learnResource.IdeaId);
                }
            }
        }

        public static int AddTranslation(string lng, string translation, int extPropDefId)
        {
            return ServicesExtPropDef.AddTranslation(lng, translation, extPropDefId);
        }

        public static EntityExtPropDef GetByKey(int projectId, string key)
        {
            // Trims the key, looks it up with a null language and returns the first match, or null
            // when none exists.
            return ServicesExtPropDef.GetByKey(key?.Trim(), projectId, null).FirstOrDefault();
        }

        public static EntityExtPropDef GetByKey(int projectId, string key, string lng)
        {
            // Same as above, but passes the language through to the lookup.
            return ServicesExtPropDef.GetByKey(key?.Trim(), projectId, lng).FirstOrDefault();
        }
    }
}
