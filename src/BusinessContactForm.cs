/*
 * Stores contact form submissions and, by default, emails the sender. Save maps the editor model
 * to an entity, persists it and passes it to SendEmail. SendEmail picks a template by form type,
 * sends it, and then hands the entity to the client post-process hook.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Entities;
using Services;
using Models.Areas.Presentation.EditorFor;
using System.Reflection;

namespace Business
{
    public class BusinessContactForm
    {
        public static int Save(EditorForContactForm model, bool sendEmail = true)
        {
            // Missing editor fields become null strings, and the two flags become false.
            EntityContactForm entityContactForm = new EntityContactForm
            { 
               Id = model.Id,
               ProjectId = model.ProjectId,
               Gender = model.Gender?.Value,
               FirstName = model.FirstName?.Value,
               LastName = model.LastName?.Value,
               Company = model.Company?.Value,
               Function = model.Function?.Value,
               Email = model.Email?.Value,
               Phone = model.Phone?.Value,
               CollaboratorsNumber = model.CollaboratorsNumber?.Value,
               Subscruption = model.Subscruption?.Value,
               CommercialInfos = model.CommercialInfos?.Value ?? false,
               Message = model.Message?.Value,
               UrgentNeed = model.UrgentNeed?.Value ?? false,
               Type = (int) model.Type,
            };
            int ressourceId = ServicesContactForm.Save(entityContactForm);
            entityContactForm.Id = ressourceId;
            // A saved id of 0 still triggers the email. A session must exist here, and when no
            // culture is stored in it the mail goes out in fr-FR.
            if (ressourceId >= 0 && sendEmail)
            {
                var project = BusinessProject.Get(model.ProjectId.GetValueOrDefault());
                var currentCulture = HttpContext.Current.Session["Session_Culture"] != null ? BusinessCommon.CurrentCulture : "fr-FR";
                SendEmail(entityContactForm, project, currentCulture);
            }
            return ressourceId;
        }

        private static void SendEmail(EntityContactForm entityContactForm, EntityProject project, string culture)
        {
            var entityExtPropDef = BusinessExtPropDef.GetByKey("SYS_Gender", project.ProjectId).FirstOrDefault();
            String titleText = string.Empty;
            if (entityExtPropDef != null)
            {
                // The salutation is the translated label of the gender list value that matches the
                // form. It stays empty or null when no definition or value matches.
                titleText = BusinessExtPropDef.GetValues(entityExtPropDef.ExtPropDefId).FirstOrDefault(x => x.Value == entityContactForm.Gender)?.TranslatedLabel;
            }
            // Parameters are joined with semicolons in this order: title, first name, last name,
            // project URL.
            string parms = titleText + ";" + entityContactForm.FirstName + ";" + entityContactForm.LastName + ";" + project.Url;
            // Form type 2 looks up CONTACT_FORM_2 and falls back to contact_form_email_2.xml. Type
            // 0 uses both names without a suffix.
            var entityEmail = BusinessEmail.Get(project.ProjectId, "CONTACT_FORM" + (entityContactForm.Type>0 ? $"_{entityContactForm.Type}":""), culture);
            if (entityEmail != null)
            {
                BusinessEmail.SendBodyEmailAsync(new EntityEmailAsynchrone
                {
                    To = entityContactForm.Email,
                    Subject = entityEmail.Subject,
                    Body = entityEmail.Body,
                    Parameters = parms,
                    Culture = culture
                });
            }
            else
            {
                BusinessEmail.SendEmail(entityContactForm.Email, "contact_form_email" + (entityContactForm.Type > 0 ? $"_{entityContactForm.Type}" : "") + ".xml", parms, culture);
            }
            // The hook receives this method, the saved entity, and the project and culture.
            BusinessCommonClient.Instance.InvokeClientPostProcess(MethodBase.GetCurrentMethod(), entityContactForm, new List<Object>() { project, culture });
        }

        public static void SetExtProp(string key, string value, int contactFormId)
        {
            ServicesContactForm.SetExtProp(key, value, contactFormId);
        }

        public static List<EntityContactForm> GetAllContacts()
        {
            return ServicesContactForm.GetAllContacts();
        }
    }
}
