/*
 * Reads and upserts per-project configuration entries through AppConfigurationService, matched by
 * code and project id. GetConfiguration returns the first search match and GetConfigurationValue
 * unwraps its value. Save(dto) creates an entry when none matches, or copies the found id onto the
 * dto and updates it. The email-editor Save first writes per-language subject-prefix and template
 * entries from the posted form, then the two default entries, and reports success only for that
 * default pair.
 */
using kernel;
using Models.Areas.BackOffice.EditorFor;
using Socle.Contract.AppConfigurationBlock;
using Socle.DistributedService;
using System;
using System.Linq;
using System.Web;

namespace Business
{
    public class BusinessConfiguration : CfgVar
    {
        public static AppConfigurationDTO GetConfiguration(string code, int projectId)
        {
            using (AppConfigurationService svc = new AppConfigurationService())
            {
                // Only the first match is returned; when the search finds nothing this is null,
                // which GetConfigurationValue passes on as a null value.
                return svc.SearchAppConfiguration(new AppConfigurationSearchDTO { Code = code, ProjectId = projectId }).FirstOrDefault();
            }
        }

        public static string GetConfigurationValue(string code, int projectId)
        {
            return GetConfiguration(code, projectId)?.Value;
        }

        public static bool Save(EditorForEmailConfiguration editor, HttpRequestBase request, int projectId)
        {
            var subjectPrefix = new AppConfigurationDTO { Code = "EmailSubjectPrefix", Value = editor.SubjectPrefix?.Value, Label = "EmailSubjectPrefix", ProjectId = projectId };
            var template = new AppConfigurationDTO { Code = "EmailTemplate", Value = editor.Template?.Value, Label = "EmailTemplate", ProjectId = projectId };

            // Per-language codes are the base code with the language key appended, e.g.
            // "EmailTemplate" with key "en" gives "EmailTemplateen"; the results of these saves
            // are discarded, so a failure here does not affect the return value.
            BusinessTranslations.Save(request, (lng, value) => Save(new AppConfigurationDTO { Code = "EmailSubjectPrefix" + lng, Value = value, Label = "EmailSubjectPrefix" + lng, ProjectId = projectId }), (lng, value) => Save(new AppConfigurationDTO { Code = "EmailTemplate" + lng, Value = value, Label = "EmailTemplate" + lng, ProjectId = projectId }));

            // Short-circuits: if the subject prefix fails to save, the template save is never
            // attempted.
            if (Save(subjectPrefix) && Save(template))
                return true;
            return false;
        }

        public static bool Save(AppConfigurationDTO dto)
        {
            try
            {
                using (AppConfigurationService svc = new AppConfigurationService())
                {
                    // ProjectId.Value throws when the dto has no project id; that exception is
                    // caught below and reported as false.
                    var entity = svc.SearchAppConfiguration(new AppConfigurationSearchDTO { Code = dto.Code, ProjectId = dto.ProjectId.Value }).FirstOrDefault();
                    if (entity == null)
                        svc.CreateAppConfiguration(new AppConfigurationDTO { Code = dto.Code, Value = dto.Value, Label = dto.Label, ProjectId = dto.ProjectId });
                    else
                    {
                        // Copying the found id makes the update target the existing row without
                        // relying on the caller to supply it.
                        dto.Id = entity.Id;
                        svc.UpdateAppConfiguration(dto);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in lookup, create or update is logged and turned into false instead
                // of propagating.
                BusinessElmah.Log(ex);
                return false;
            }

            return true;
        }
    }
}
