/*
 * Back-office operations for studio media, stored as modality records through ServicesModality.
 * Save creates or reloads a modality, copies name, kind, view, URL, flags, thumbnail and position
 * from the editor, updates it and logs a created or updated entry. Delete logs the removed item's
 * name, and Exist checks that an external id is not already taken.
 */
using System;
using System.Collections.Generic;
using Entities;
using Services;
using Models.Areas.BackOffice.EditorFor;
using System.Web;
using kernel.Enums;

namespace Business
{
    public class BusinessStudioMedia
    {
        public static EntityModality GetByExtId(string extId)
        {
            return ServicesModality.GetByExtId(extId);
        }
        public static EntityModality Get(int value)
        {
            return ServicesModality.Get(value);
        }

        /// <summary>
        /// The service returns only the new id, so the record is read back to return a full entity.
        /// </summary>
        public static EntityModality Create(string name, int kind, string view, bool enabled)
        {
            return ServicesModality.Get(ServicesModality.Create(name, kind, view, enabled));
        }

        public static EntityModality Save(EditorForStudioMedia editor, HttpRequestBase request)
          {
            int kind;
            // A kind that fails to parse becomes 0, and the same holds for position below.
            int.TryParse(editor.Kind.Value, out kind);
            if (editor != null)
            {
                bool isCreation = (editor.StudioMedia == null || editor.StudioMedia.Id == 0);
                if (isCreation)
                {
                    editor.StudioMedia = Create(editor.Name.Value, kind, editor.View.Value, editor.Enabled.Value);
                }
                else
                {
                    editor.StudioMedia = Get(editor.StudioMedia.Id);
                }

                editor.StudioMedia.Name = editor.Name?.Value?.Trim();
                editor.StudioMedia.Kind = kind;
                editor.StudioMedia.View = editor.View?.Value?.Trim();

                // A blank external id keeps the current one, while Url and Thumbnail are
                // overwritten even when blank.
                if (!string.IsNullOrWhiteSpace(editor.ExternalId?.Value?.Trim()))
                {
                    editor.StudioMedia.ExtId = editor.ExternalId?.Value?.Trim();
                }
                editor.StudioMedia.Url = editor.Url?.Value?.Trim();

                editor.StudioMedia.Enabled = editor.Enabled.Value;
                editor.StudioMedia.DisplayAsMedia = editor.DisplayAsMedia.Value;
                editor.StudioMedia.Thumbnail = editor.Thumbnail?.Value;
                int position;

                int.TryParse(editor.Position.Value, out position);
                editor.StudioMedia.Position = position;
                Update(editor.StudioMedia);

                new TraceLogManager( isCreation ? TypeLogTrace.created.ToString() : TypeLogTrace.updated.ToString(),
                    TypeLogObject.studiomedia.ToString(),
                    editor.StudioMedia.Id, new { Name = editor.StudioMedia.Name });
            }
            return editor.StudioMedia;
        }

        public static int Update(EntityModality studioMedia)
        {
            return ServicesModality.Update(studioMedia);
        }

        public static List<EntityModality> GetAll()
        {
            return ServicesModality.GetAll();
        }

        /// <summary>
        /// An Id of 0 or less returns false without calling the service. Otherwise the modality is
        /// read first so its name can be logged when deletion succeeds.
        /// </summary>
        public static bool Delete(int Id)
        {
            if(Id > 0)
            {
                var modality = Get(Id);
                
                var result = ServicesModality.Delete(Id);

                if (result)
                {
                    new TraceLogManager(TypeLogTrace.deleted.ToString(), TypeLogObject.studiomedia.ToString(),
                    modality.Id, new { Name = modality.Name });
                }

                return result;
            }

            return false;
        }

        /// <summary>
        /// True only when a different modality already uses externalId; the lookup is not limited
        /// to a project.
        /// </summary>
        public static bool Exist(int Id, string externalId)
        {
            EntityModality modality = ServicesModality.GetByExtId(externalId);
            if (modality != null && modality.Id != Id)
            {
                return true;
            }
            return false;
        }
    }
}
