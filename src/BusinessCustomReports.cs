/*
 * Wraps the custom report services for the back office: lookups, creation, updates and
 * per-language title and description translations all pass straight through to
 * ServicesCustomReports. Save ties them together. It creates or reloads a report from the editor
 * model, copies the edited fields onto the stored copy and updates it. It then writes trace log
 * entries and stores the translations found in the request. Exist checks whether an external id is
 * already taken within the current project.
 */
using Models.Areas.BackOffice.EditorFor;
using Services;
using Entities;
using kernel;
using System.Collections.Generic;
using System;
using System.Net.Http;
using System.Web;
using kernel.Enums;
using Newtonsoft.Json;

namespace Business
{
    public class BusinessCustomReports
    {
        /// <summary>
        /// An empty or null lng falls back to BusinessCommon.CurrentCulture, so callers can omit
        /// the language and get the current one.
        /// </summary>
        public static List<EntityCustomReports> GetAll(int projectId, string lng = "")
        {
            string cultre = lng;
            if (string.IsNullOrEmpty(lng))
            {
                cultre = BusinessCommon.CurrentCulture;
            }
            return ServicesCustomReports.GetAll(cultre, projectId);
          
        }

        public static EntityCustomReports Get(int id)
        {
            return ServicesCustomReports.Get(id);
           
        }

        public static EntityCustomReports GetByFileName(string fileName, int projectId)
        {
            return ServicesCustomReports.GetByFileName(fileName, projectId);
        }

        public static EntityCustomReports Create(string title, string fileName, string description, string extId, int projectId)
        {
            return ServicesCustomReports.Create(title,  fileName,description, extId, projectId);
        }

        public static int Update(EntityCustomReports report)
        {
            return ServicesCustomReports.Update(report);
        }

        public static string GetTranslatedTitle(int Id, string Lng)
        {
            return ServicesCustomReports.GetTranslatedTitle(Id, Lng);
        }

        public static int AddTranslationTitle(int id, string lng, string translation)
        {
            return ServicesCustomReports.AddTranslationTitle(id, lng, translation);
        }

        public static string GetTranslatedDescr(int Id, string Lng)
        {
            return ServicesCustomReports.GetTranslatedDescr(Id, Lng);
        }

        public static int AddDescrTranslation(int id, string lng, string translation)
        {
            return ServicesCustomReports.AddDescrTranslation(id, lng, translation);
        }

        /// <summary>
        /// Returns true only when a report in the current project already holds externalId and it
        /// is a different report from Id. No match, or a match on the same report, gives false, so
        /// an edited report can keep its own external id.
        /// </summary>
        public static bool Exist(int Id, string externalId)
        {
            EntityCustomReports tmpReportsId = ServicesCustomReports.GetByExtId(BusinessCommon.CurrentProjectId, externalId);
            if (tmpReportsId != null && tmpReportsId.Id != Id)
            {
                return true;
            }
            return false;
        }

        public static EntityCustomReports Save(EditorForReport editor, HttpRequestBase request, int projectId)
        {
            EntityCustomReports report = null;
            bool isCreation = (editor.Report == null || editor.Report.Id == 0);
            if (editor != null)
            {
                if (isCreation)
                {
                    report = Create(editor.Title?.Value, editor.FileName, editor.Description?.Value, editor.ExternalId?.Value, projectId);
                    new TraceLogManager(TypeLogTrace.created.ToString(), TypeLogObject.customReport.ToString(),
                        report.Id, new { FileName = editor.FileName });
                }
                else
                {
                    report = editor.Report;
                }

                // Reloads the report from storage after creation or for an edit, so the fields
                // below are applied to the stored copy rather than to the object posted in the
                // editor.
                editor.Report = Get(report.Id);

                editor.Report.Title = editor?.Title?.Value;
                // Line breaks become HTML breaks: a description typed as "a", newline, "b" is
                // stored as "a<br/>b". The translation callbacks below do the same for each
                // language.
                editor.Report.Description = editor?.Description?.Value?.Replace("\n", "<br/>");
                editor.Report.ExtId = editor?.ExternalId?.Value;


                

                Update(editor.Report);
                // Creation was already logged above, so the update entry is written only when
                // editing an existing report.
                if(!isCreation)
                new TraceLogManager(TypeLogTrace.updated.ToString(), TypeLogObject.customReport.ToString(),
                report.Id, new { Name = report.Title });


                BusinessTranslations.Save(request,
              (lng, value) => AddTranslationTitle(editor.Report.Id, lng, value?.Replace("\n", "<br/>")
              ),
              (lng, value) => AddDescrTranslation(editor.Report.Id, lng, value?.Replace("\n", "<br/>")

              ));
            }
            return editor.Report;
        }

    }
}
