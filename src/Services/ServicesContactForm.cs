/*
 * Saves messages from the contact form. Save inserts or updates a form through one shared
 * parameter object, SetExtProp keeps one value per key for each form, and GetAllContacts lists
 * every form, newest first.
 */
using System.Collections.Generic;
using Entities;

namespace Services
{
    /// <summary>
    /// Messages sent through the contact form (table ContactForm, extended properties in ContactFormExtProp).
    /// </summary>
    public static class ServicesContactForm
    {
        /// <summary>
        /// Inserts the form (or updates it when it has an id) and returns its id.
        /// </summary>
        public static int Save(EntityContactForm form)
        {
            // One anonymous object feeds both statements, so its property names must match the @
            // parameters, including Subscruption as the column is spelled.
            var values = new
            {
                form.Id, form.ProjectId, form.Gender, form.FirstName, form.LastName, form.Company, form.Function, form.Email, form.Phone,
                form.CollaboratorsNumber, form.Subscruption, form.CommercialInfos, form.Message, form.UrgentNeed, form.Type
            };
            // An id above 0 means an existing row. The given id is returned even when the update
            // matched no row.
            if (form.Id > 0)
            {
                Db.Execute("update ContactForm set project_id = @ProjectId, gender = @Gender, first_name = @FirstName, last_name = @LastName, " +
                    "company = @Company, function = @Function, email = @Email, phone = @Phone, collaborators_number = @CollaboratorsNumber, " +
                    "subscruption = @Subscruption, commercial_infos = @CommercialInfos, message = @Message, urgent_need = @UrgentNeed, type = @Type " +
                    "where id = @Id", values);
                return form.Id;
            }
            // Forms without an id are inserted, and the new id comes back through "returning".
            return Db.Scalar<int>("insert into ContactForm (project_id, gender, first_name, last_name, company, function, email, phone, " +
                "collaborators_number, subscruption, commercial_infos, message, urgent_need, type) values (@ProjectId, @Gender, @FirstName, " +
                "@LastName, @Company, @Function, @Email, @Phone, @CollaboratorsNumber, @Subscruption, @CommercialInfos, @Message, @UrgentNeed, @Type) " +
                "returning id", values);
        }

        public static void SetExtProp(string key, string value, int contactFormId)
        {
            // Upserts on (contact_form_id, ep_key), so each form keeps one value per key and a
            // repeated key overwrites it.
            Db.Execute("insert into ContactFormExtProp (contact_form_id, ep_key, ep_value) values (@contactFormId, @key, @value) " +
                "on conflict (contact_form_id, ep_key) do update set ep_value = excluded.ep_value", new { contactFormId, key, value });
        }

        public static List<EntityContactForm> GetAllContacts()
        {
            // Every column of every project's forms, sorted by cdate newest first.
            return Db.Query<EntityContactForm>("select * from ContactForm order by cdate desc");
        }
    }
}
