/*
 * Back-office operations for places, each with a name, address, capacity, type and external id,
 * within a project. Save creates a place in the current project or reloads an existing one,
 * applies the editor's values, updates it and logs a created or updated entry. Delete reads the
 * place first so its name can be logged once the service reports exactly 1 deleted row.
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
    public static class BusinessPlace
    {
        /// <summary>
        /// True only when a different place in the current project already uses externalId.
        /// </summary>
        public static bool Exist(int Id, string externalId)
        {
            EntityPlace placeExist = BusinessPlace.GetByExtId(externalId, BusinessCommon.CurrentProjectId);
            if (placeExist != null && placeExist.Id != Id)
            {
                return true;
            }
            return false;
        }

        public static List<EntityPlace> GetAll(int projectId)
        {
            return ServicesPlace.GetAll(projectId);
        }

        public static EntityPlace Get(int id)
        {
            return ServicesPlace.Get(id);
        }

        public static EntityPlace GetByExtId(string extId, int projectId)
        {
            return ServicesPlace.GetByExtId(extId, projectId);
        }

        public static int Update(EntityPlace place)
        {
            return ServicesPlace.Update(place);
        }

        public static EntityPlace Save(EditorForPlace editor, HttpRequestBase request)
        {
            bool isCreation = (editor.Place == null || editor.Place.Id == 0);
            // A capacity or type that fails to parse becomes 0, and type 0 is cast to PlaceType as
            // it is.
            int capacity;
            int.TryParse(editor.Capacity?.Value, out capacity);
            int type;
            int.TryParse(editor.Type?.Value, out type);
            if (editor != null)
            {
                if (isCreation)
                {
                    editor.Place = ServicesPlace.Create(editor.Name.Value, editor.Address.Value, capacity, type, 0 , BusinessCommon.CurrentProjectId);
                }
                else
                {
                    editor.Place = Get(editor.Place.Id);
                }
                // The values passed to Create are written again here, so creation and editing
                // share one update path. A missing address is stored as an empty string.
                editor.Place.Name = editor.Name?.Value?.Trim();
                editor.Place.Address = editor.Address?.Value?.Trim() ?? string.Empty;
                editor.Place.Capacity = capacity;
                editor.Place.Type = (PlaceType)type;

                // A blank external id keeps the current one.
                if (!string.IsNullOrWhiteSpace(editor.ExternalId?.Value?.Trim()))
                {
                    editor.Place.ExtId = editor.ExternalId?.Value?.Trim();
                }
                Update(editor.Place);

                new TraceLogManager(isCreation? TypeLogTrace.created.ToString() : TypeLogTrace.updated.ToString(),
                    TypeLogObject.place.ToString(),
                    editor.Place.Id, new { Name = editor.Place.Name });
            }
            return editor.Place;
        }

        public static int Delete(int id)
        {
            EntityPlace place = BusinessPlace.Get(id);

            int result = ServicesPlace.Delete(id);
            if (result == 1)
            {
                new TraceLogManager(TypeLogTrace.deleted.ToString(), TypeLogObject.place.ToString(),
                    id, new { Name = place.Name });
            }
            return result;
        }

        public static List<EntityPlace> GetPlaceByType(int? sessionId, PlaceType placeType)
        {
            return ServicesPlace.GetPlaceByType(sessionId, placeType);
        }
    }
}
