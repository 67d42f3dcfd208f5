/*
 * Back-office operations for studio templates with translated titles and descriptions. Save
 * creates or reloads a template and applies label, enabled flag, position, view, kind, thumbnail
 * and external id. It then updates the template, stores the title and description translations
 * posted in the request and logs a created or updated entry. GetByView finds an enabled template
 * by its view name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entities;
using Services;
using Models.Areas.BackOffice.EditorFor;
using System.Web;
using kernel.Enums;

namespace Business
{
    public class BusinessTemplate
    {
        public static EntityTemplate TemplateGet(int templateId)
        {
            return ServicesTemplate.TemplateGet(null, templateId);
        }

        public static List<EntityTemplate> TemplateGetAll(bool? enabled = null)
        {
            return ServicesTemplate.TemplateGetAll(enabled);
        }

        public static EntityTemplate GetByExtId(string extId)
        {
            return ServicesTemplate.GetByExtId(extId?.Trim());
        }

        public static EntityTemplate Create(string name, bool enabled, string view, int kind)
        {
            return ServicesTemplate.Create(name, enabled, view, kind);
        }

        public static EntityTemplate Save(EditorForTemplate editor, HttpRequestBase request)
        {
            int kind;

            // A kind or position that fails to parse becomes 0.
            int.TryParse(editor.Kind?.Value, out kind);
            if (editor != null)
            {
                bool isCreation = (editor.Template == null || editor.Template.Id == 0);
                if (isCreation)
                {
                    // New templates are created enabled; the editor's Enabled value, when present,
                    // is applied below.
                    editor.Template = Create(editor.Label?.Value, true, editor.View.Value, kind);
                }
                else
                {
                    editor.Template = TemplateGet(editor.Template.Id);
                }
                editor.Template.Name = editor.Label?.Value?.Trim();

                if (editor.Enabled != null)
                {
                    // Enabled is stored as an int, 1 for true and 0 otherwise. With no Enabled
                    // field, the stored value is kept.
                    editor.Template.Enabled = editor.Enabled.Value == true ? 1 : 0;
                }

                int position;
                int.TryParse(editor.Position?.Value, out position);
                editor.Template.Position = position;
                editor.Template.View = editor.View.Value;
                editor.Template.Kind = kind;
                editor.Template.Thumbnail = editor.Thumbnail.Value;
                // The external id is overwritten even when the posted value is empty.
                editor.Template.ExtId = editor.ExternalId.Value;
                Update(editor.Template);
                // Titles go through AddTitleTranslation while descriptions call ServicesTemplate
                // directly. Both are keyed by the template id set above.
                BusinessTranslations.Save(request, 
                   (lng,value) => 
                      BusinessTemplate.AddTitleTranslation(lng, value, editor.Template.Id), 
                    (lng, value) => 
                      ServicesTemplate.AddDescriptionTranslation(lng, value, editor.Template.Id)
                    );
                if(isCreation) 
                   new TraceLogManager(TypeLogTrace.created.ToString(),TypeLogObject.studiotemplate.ToString(),
                            editor.Template.Id, new { Name = editor.Template.Name, ExtId = editor.Template.ExtId });
                 else
                   new TraceLogManager(TypeLogTrace.updated.ToString(), TypeLogObject.studiotemplate.ToString(),
                         editor.Template.Id, new { Name = editor.Template.Name, ExtId = editor.Template.ExtId });
            }
            return editor.Template;
        }

        public static bool Update(EntityTemplate template)
        {
            return ServicesTemplate.Update(template);
        }

        public static bool Delete(int templateId)
        {
            // The template is read before deletion so its name can be logged when the service
            // reports success.
            var template = TemplateGet(templateId);
            var result = ServicesTemplate.Delete(templateId);

            if (result)
            {
                new TraceLogManager(TypeLogTrace.deleted.ToString(), TypeLogObject.group.ToString(),
                    template.Id, new { Name = template.Name });
            }
            return result;
        }

        public static bool AddTitleTranslation(string lng, string translation, int templateId)
        {
            return ServicesTemplate.AddTitleTranslation(lng, translation, templateId);
        }

        public static string GetTranslatedTitle(int templateId, string lng)
        {
            // The service takes the language first, so the arguments are swapped on the way
            // through.
            return ServicesTemplate.GetTranslatedTitle(lng, templateId);
        }

        public static int? GetByView(string viewName)
        {
            // Matching ignores case by lowering both sides, and a null viewName throws on ToLower.
            // With no match, FirstOrDefault on the int ids yields 0, so the result is never null.
            return ServicesTemplate.TemplateGetAllEnabled().Where(x => x.View.ToLower() == viewName.ToLower()).Select(x => x.Id)
                .FirstOrDefault();
        }
    }
}
