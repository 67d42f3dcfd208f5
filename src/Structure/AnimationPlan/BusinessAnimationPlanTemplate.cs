/*
 * Wraps Services.ServicesEmpTemplate calls for loading, updating, deleting and translating
 * templates, and turns an editor form into a saved template with per-language translations.
 * Lookups that need a project use BusinessCommon.CurrentProjectId.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Entities;
using kernel;
using Models.Areas.BackOffice.EditorFor;

namespace Business.Structure.AnimationPlan
{
    public class BusinessAnimationPlanTemplate
    {
        public static EntityEmpTemplate Get(int templateId) => Services.ServicesEmpTemplate.Load(templateId);

        /// <summary>
        /// The external id is trimmed before lookup; a null id stays null.
        /// </summary>
        public static EntityEmpTemplate GetByExtId(int projectId, string extId) => Services.ServicesEmpTemplate.LoadByExtId(extId?.Trim(), projectId);

        public static int Update(EntityEmpTemplate templateEmail) => Services.ServicesEmpTemplate.Update(templateEmail.Label, templateEmail.Description, templateEmail.Subject, templateEmail.Body, templateEmail.TemplateId, templateEmail.ExtId);

        /// <summary>
        /// True when the current project already has a template with this external id under a
        /// different TemplateId, so a template may keep its own id when it is edited.
        /// </summary>
        public static bool Exist(int templateId, string externalId)
        {
            var emailTamplateModel = GetByExtId(BusinessCommon.CurrentProjectId, externalId);
            if (emailTamplateModel != null && emailTamplateModel.TemplateId != templateId)
                return true;

            return false;
        }

        /// <summary>
        /// When the editor has no template or its TemplateId is 0, a template is first created from
        /// the label and subject and then filled in; otherwise the stored one is reloaded and
        /// overwritten from the form. A zero projectId or null member id falls back to the current
        /// project and member.
        /// </summary>
        public static EntityEmpTemplate Save(EditorForEmailTemplate editor, HttpRequestBase request, int projectId = 0, int? projectMemberId = null)
        {
            var editing = editor.EmailTemplate == null || editor.EmailTemplate.TemplateId == 0;
            if (projectId == 0) projectId = BusinessCommon.CurrentProjectId;
            if (projectMemberId == null) projectMemberId = BusinessCommon.CurrentPMember.PMemberId;

            if (editor != null)
            {
                if (editing) editor.EmailTemplate = Services.ServicesEmpTemplate.Create(editor.Label.Value, string.Empty, editor.Subject.Value, string.Empty, projectMemberId.Value, projectId);
                else editor.EmailTemplate = Get(editor.EmailTemplate.TemplateId);

                editor.EmailTemplate.Label = editor.Label?.Value?.Trim();
                editor.EmailTemplate.Description = editor.Description?.Value?.Trim() ?? string.Empty;
                editor.EmailTemplate.Subject = editor.Subject?.Value?.Trim();
                editor.EmailTemplate.Body = editor.Body?.Value?.Trim() ?? string.Empty;
                // A blank external id leaves the stored ExtId unchanged rather than clearing it.
                if (!string.IsNullOrWhiteSpace(editor.ExternalId?.Value?.Trim()))
                    editor.EmailTemplate.ExtId = editor.ExternalId?.Value?.Trim() ?? string.Empty;

                Update(editor.EmailTemplate);
                string subject = string.Empty;
                // The first callback keeps each language's subject in a local variable that the
                // second callback reads, so the body callback for a language must run after its
                // subject callback.
                BusinessTranslations.Save(request,
                  (lng, value) => subject = value,
                  (lng, value) => Services.ServicesEmpTemplate.AddTranslation(lng, subject, value, editor.EmailTemplate.TemplateId));
            }

            return editor.EmailTemplate;
        }

        public static bool Drop(int templateId) => Services.ServicesEmpTemplate.Drop(templateId);

        public static string GetTranslatedSubject(string Lng, int templateId) => Services.ServicesEmpTemplate.GetTranslatedSubject(Lng, templateId);

        public static string GetTranslatedBody(string Lng, int templateId) => Services.ServicesEmpTemplate.GetTranslatedBody(Lng, templateId);

        public static int AddTranslation(string Lng, string SubjectTranslation, string BodyTranslation, int templateId) => Services.ServicesEmpTemplate.AddTranslation(Lng, SubjectTranslation, BodyTranslation, templateId);

        public static List<EntityEmpTemplate> GetRootTemplateTree(bool pUsedOnly = false, string pLng = "") => Services.ServicesProject.GetRootTemplateTree(pUsedOnly, pLng, BusinessCommon.CurrentProjectId);

    }
}
