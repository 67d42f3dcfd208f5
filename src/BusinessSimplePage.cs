/*
 * Forwards simple page storage calls and builds a page from its back-office editor. The editor
 * Save fills in the page, stores it, stores the dynamic extended properties posted with the
 * request, and logs the change. Exist checks whether an external id is already used in a project.
 */
using System;
using System.Collections.Generic;
using Entities;
using Services;
using Socle.DistributedService;
using Models.Areas.BackOffice.EditorFor;
using System.Web;

namespace Business
{
    public static class BusinessSimplePage
    {
        #region CRUD

        public static IEnumerable<EntitySimplePage> GetAll(int projectId)
        {
            return ServiceSimplePage.GetAll(projectId);
        }

        public static EntitySimplePage Get(int id)
        {
            return ServiceSimplePage.Get(id);
        }

        /// <summary>
        /// The external id is trimmed before the lookup, and a null id stays null.
        /// </summary>
        public static EntitySimplePage Get(string extId, int projectId)
        {
            return ServiceSimplePage.Get(extId?.Trim(), projectId);
        }

        public static EntitySimplePage Save(EntitySimplePage simplePage)
        {
            return ServiceSimplePage.Save(simplePage);
        }

        public static bool Delete(int id)
        {
            return ServiceSimplePage.Delete(id);
        }

        /// <summary>
        /// Returns true only when another page in the project holds the external id. For a new page
        /// the id is null, so any match counts as taken.
        /// </summary>
        public static bool Exist(int? id, string externalId, int projectId)
        {
            var entity = BusinessSimplePage.Get(externalId, projectId);

            if (entity != default(EntitySimplePage)
                && entity.Id != id)
            {
                return true;
            }

            return false;
        }

        public static EntitySimplePage Save(EditorForSimplePage editor, int projectId, HttpRequestBase request)
        {
            if (editor != default(EditorForSimplePage))
            {
                // A missing page, or one with no id, is new. An existing page is reloaded from
                // storage, so fields the editor does not set keep their stored values.
                var isNewPage = editor.SimplePage == default(EntitySimplePage) || !editor.SimplePage.Id.HasValue;

                if (isNewPage)
                {
                    editor.SimplePage = new EntitySimplePage { ProjectId = projectId };
                }
                else
                {
                    editor.SimplePage = BusinessSimplePage.Get((int)editor.SimplePage.Id);
                }

                editor.SimplePage.Title = editor.Title?.Value?.Trim();
                editor.SimplePage.Layout = editor.Layout?.Value?.Trim();
                editor.SimplePage.Description = editor.Description?.Value?.Trim();
                // The code is stored in slugified form, not as typed.
                editor.SimplePage.Code = mltctrl.Utils.Slugify(editor.Code?.Value?.Trim());

                // Guest mode keeps its stored value when the editor omits it, while ConnectedMode
                // must be present.
                if (editor.GuestMode != default(Models.Areas.Shared.VMBool))
                {
                    editor.SimplePage.GuestMode = editor.GuestMode.Value;
                } 

                editor.SimplePage.ConnectedMode = editor.ConnectedMode.Value;
                editor.SimplePage = BusinessSimplePage.Save(editor.SimplePage);

                // Extended properties are saved after the page so that its id exists. Their form
                // fields carry the dynamicalExtProp. prefix.
                if (request != null)
                {
                    //save extprop
                    BusinessExtPropDef.Save("dynamicalExtProp.", (int) editor.SimplePage.Id, kernel.Enums.ExtPropDefKind.SimplePage, request, projectId);
                }

                new TraceLogManager(isNewPage ? "created" : "updated", "simplepage", editor.SimplePage.Id, additionnalInfo: new { Title = editor.SimplePage.Title });
            }

            return editor.SimplePage;
        }

        public static void SetExtProp(string key, string value, int id)
        {
            ServiceSimplePage.SetExtProp(key, value, id);
        }
        
        public static void DropExtProp(string key, int id)
        {
            ServiceSimplePage.DropExtProp(key, id);
        }

        public static string GetExtProp(int id, string key)
        {
            return ServiceSimplePage.GetExtProp(id, key);
        }

        #endregion
    }
}
