using Entities;
using Services;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;

namespace Business
{
    /// <summary>
    /// BUSINESS
    /// </summary>
    public static class BusinessList
    {
        /// <summary>
        /// rupère ou créé la liste des corbeilles
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="projectMemberId"></param>
        /// <returns></returns>
        public static EntityList GetTrashList(int projectId, int projectMemberId = 0)
        {
            // A member id of 0 means "use the current member". This needs a current member in
            // context, so calls made outside a request must pass the id explicitly.
            if (projectMemberId == 0) projectMemberId = Common.CurrentPMember.PMemberId;
            var obj = ServicesList.GetByExtId(projectId, "ETIPI_TRASH");
            if (obj == null)
            {
                // The group is created first and the fixed external id is then set and saved in a
                // second call. The title comes from the "tTrash" localized string.
                obj = ServicesList.Create(projectId, projectMemberId, Common.GetLocString("tTrash", false), "", true, null, false);
                obj.ExtId = "ETIPI_TRASH";
                ServicesList.Save(obj);
            }
            return obj;
        }

        /// <summary>
        /// GET OR CREATE A LIST
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="listExtId"></param>
        /// <param name="isSystem"></param>
        /// <param name="projectMemberId"></param>
        /// <param name="title"></param>
        /// <returns></returns>
        public static EntityList GetOrCreateList(int projectId, string listExtId, bool isSystem, int projectMemberId = 0, string title = "")
        {
            if (projectMemberId == 0) projectMemberId = Common.CurrentPMember.PMemberId;
            // The external id is trimmed before the lookup. An id with spaces around it therefore
            // finds the same group.
            var obj = ServicesList.GetByExtId(projectId, listExtId.Trim());
            if (obj == null)
            {
                // A blank title falls back to the trimmed external id.
                if (string.IsNullOrWhiteSpace(title)) title = listExtId.Trim();
                // Unlike the trash and draft groups, the external id is passed straight to Create
                // and no second Save is done here.
                obj = ServicesList.Create(projectId, projectMemberId, title.Trim(), "", isSystem, listExtId, false);
            }
            return obj;
        }


        /// <summary>
        /// create a list
        /// </summary>
        /// <param name="list">l'objet 'Liste'</param>
        /// <returns></returns>
        static public EntityList Create(EntityList list)
        {
            return ServicesList.Create(list.ProjectId, list.AuthorId, list.Title, list.Description, list.IsSystem, list.ExtId, list.IsDynamic);
        }

        /// <summary>
        /// RETOURNE UNE LISTE
        /// </summary>
        /// <param name="listId"></param>
        /// <returns></returns>
        static public EntityList Get(int listId)
        {
            return ServicesList.Get(listId);
        }


        /// <summary>
        /// Liste qui esxiste
        /// </summary>
        /// <param name="listId"></param>
        /// <param name="externalId"></param>
        /// <returns></returns>
        static public bool Exist(int listId , string externalId)
        {
            var obj = ServicesList.GetByExtId(BusinessCommon.CurrentProjectId, externalId);
            // True only when another group in the current project already uses this external id.
            // The group being edited, identified by listId, does not count as a conflict.
            if (obj != null && obj.ListId != listId && obj.ProjectId == BusinessCommon.CurrentProjectId)
                return true;
            return false;
        }


        /// <summary>
        /// Liste qui esxiste
        /// </summary>
        /// <param name="externalId"></param>
        /// <returns></returns>
        static public bool ExtIdSystemExist(string externalId)
        {
            var obj = ServicesList.GetByExtId(BusinessCommon.CurrentProjectId, externalId);
            // True only when the group found with this external id is a system group.
            if (obj != null && obj.IsSystem) return true;
            return false;
        }

        /// <summary>
        /// retire les idées de la corbeille
        /// </summary>
        /// <param name="ideaId"></param>
        /// <param name="projectId"></param>
        /// <returns></returns>
        static public bool RemoveIdeaFromTrashList(int ideaId, int projectId)
        {
            // Returns false when the project has no trash group yet, and no idea is touched.
            var c = ServicesList.GetByExtId(projectId, "ETIPI_TRASH");
            if (c != null)
            {
                ServicesIdea.RemoveDestination(c.ListId, ideaId);
                return true;
            }
            return false;
        }

        /// <summary>
        /// retire les idées de la salle d'attente
        /// </summary>
        /// <param name="ideaId"></param>
        /// <param name="projectId"></param>
        /// <returns></returns>
        static public bool RemoveIdeaFromWaitingList(int ideaId, int projectId)
        {
            var c = ServicesList.GetByExtId(projectId, "ETIPI_WaitingRoomResource");
            if (c != null)
            {
                ServicesIdea.RemoveDestination(c.ListId, ideaId);
                return true;
            }
            return false;
        }


        /// <summary>
        /// DONNE LES DROITS DES LISTES A TOUS LES GESTIONNAIRES
        /// </summary>
        /// <param name="projectId"></param>
        public static void AddAllListForSuperAdmin(int projectId)
        {
            // Calls the bulk grant once for each super admin of the project.
            BusinessMember.GetSuperAdmins(projectId).ForEach(x =>
            {
                Services.ServicesList.BulkListForProjectMember(projectId, x);
            });
        }


        /// <summary>
        /// retourne la liste de brouillon de la ressource ou la crée
        /// </summary>
        /// <param name="ideaId"></param>
        /// <returns></returns>
        public static EntityList GetDraftList(int ideaId)
        {
            // Each idea has its own draft group, found through the key "RESOURCE-DRAFT-" followed
            // by the idea id. Example: idea 42 uses "RESOURCE-DRAFT-42".
            var external_id = string.Format("RESOURCE-DRAFT-{0}", ideaId);
            var obj = ServicesList.GetByExtId(Common.CurrentProjectId, external_id);
            if (obj == null)
            {
                // Uses the current project and the current member. The overload below is for
                // callers that have no current member.
                obj = ServicesList.Create(Common.CurrentProjectId, Common.CurrentPMember.PMemberId, "Draft Idea " + ideaId.ToString(), "", true, null, false);
                obj.ExtId = external_id;
                ServicesList.Save(obj);
            }
            return obj;
        }

        /// <summary>
        /// retourne la liste de brouillon de la ressource ou la crée sans prendre en compte l'utilsateur courant mais un utilsateur passé en paramètre
        /// </summary>
        /// <param name="ideaId"></param>
        /// <param name="projectId"></param>
        /// <param name="projectMemberId"></param>
        /// <returns></returns>
        public static EntityList GetDraftList(int ideaId, int projectId, int projectMemberId)
        {
            var external_id = string.Format("RESOURCE-DRAFT-{0}", ideaId);
            var obj = ServicesList.GetByExtId(projectId, external_id);
            if (obj == null)
            {
                obj = ServicesList.Create(projectId, projectMemberId, "Draft Idea " + ideaId.ToString(), "", true, null, false);
                obj.ExtId = external_id;
                ServicesList.Save(obj);
            }
            return obj;
        }

        /// <summary>
        /// met une  ressource en ressource courante
        /// </summary>
        /// <param name="destinationId"></param>
        /// <param name="resourceId"></param>
        public static void AddResource(int destinationId, int resourceId)
        {
            ServicesIdea.AddDestination(destinationId, resourceId);
        }

        /// <summary>
        /// retire une ressource en ressource courantesupprime la ressorrce de la liste en cours
        /// </summary>
        /// <param name="destinationId"></param>
        /// <param name="resourceId"></param>
        public static void RemoveResource(int destinationId, int resourceId)
        {
            ServicesIdea.RemoveDestination(destinationId, resourceId);
        }

        /// <summary>
        /// indique si le membre courant a accès à la liste de brouillon de la ressource
        /// </summary>
        /// <param name="ideaId"></param>
        /// <returns></returns>
        public static bool IsInDraftList(int ideaId)
        {
            EntityIdea resource = BusinessResource.Get(ideaId, true);
            // Calling this creates the draft group if it does not exist yet, so checking access
            // can write to storage.
            List<EntityPMember> membersEn = Services.ServicesList.GetMembers(BusinessList.GetDraftList(ideaId).ListId).ToList();
            if (resource != null)
            {
                // The idea's author is always counted as a member of the draft group, even without
                // a stored membership row.
                if (!membersEn.Select(x => x.PMemberId).Contains(resource.AuthorId))
                {
                    membersEn.Add(BusinessProjectMember.Get(resource.AuthorId));
                }
            }

            if (membersEn != null)
            {
                // Access is granted to members of the group and to super admins of the current
                // project.
                if (membersEn.Any(x => x.PMemberId == Common.CurrentPMember.PMemberId)
                    || BusinessMember.GetSuperAdmins(Common.CurrentProjectId).Any(x => x == Common.CurrentPMember.PMemberId))
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// recupère les membres d'une liste
        /// </summary>
        /// <param name="listId"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        public static IEnumerable<EntityPMember> GetProjectMembers(int listId, string input = null)
        {
            return Services.ServicesList.GetMembers(listId, input);
        }



        /// <summary>
        /// Ajout PM
        /// </summary>
        /// <param name="projectMemberId"></param>
        /// <param name="listId"></param>
        /// <returns></returns>
        public static bool AddProjectMember(int projectMemberId, int listId)
        {

            // The audit entry is written only when at least one row was added. Adding a member who
            // is already there is assumed to report 0 and return false.
            if (Services.ServicesList.AddPMember(projectMemberId, listId) > 0)
            {

                var projectMember = BusinessProjectMember.Get(projectMemberId);
                new TraceLogManager("added", "group", listId, new { projectMember.PMemberId, projectMember.LastName, projectMember.FirstName, projectMember.Email, projectMember.Member.ExternalId }, false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Enlève un PM d'une liste
        /// </summary>
        /// <param name="projectMemberId"></param>
        /// <param name="listId"></param>
        /// <returns></returns>
        public static bool RemoveProjectMember(int projectMemberId, int listId)
        {
            // Non-positive ids return false without doing anything.
            if (listId > 0 && projectMemberId > 0)
            {
                // The member is loaded before the removal so that the audit entry can still show
                // their name and email.
                var projectMember = BusinessProjectMember.Get(projectMemberId);
                if (Services.ServicesList.RemovePMember(projectMemberId, listId) > 0)
                {
                    new TraceLogManager("dropped", "group", listId, new { projectMemberId, projectMember.LastName, projectMember.FirstName, projectMember.Email, projectMember.Member.ExternalId }, false);
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Retourne les listes système associées a un membre en particulier
        /// </summary>
        /// <param name="projectMemberId"></param>
        /// <returns></returns>
        public static List<EntityList> GetProjectMemberSystemList(int projectMemberId)
        {
            return Services.ServicesPMember.GetLists(projectMemberId, true);
        }

        /// <summary>
        /// Retourne les listes associés a un membre en particulier
        /// </summary>
        /// <param name="projectMemberId"></param>
        /// <returns></returns>
        public static List<EntityList> GetProjectMemberList(int projectMemberId)
        {
            return Services.ServicesPMember.GetLists(projectMemberId, false);
        }

        /// <summary>
        /// Retourne toutes les groupes pour ce projet
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="system"></param>
        /// <returns></returns>
        public static List<EntityList> GetAll(int projectId, bool system)
        {
            return ServicesProject.GetLists(system, projectId);
        }


        /// <summary>
        /// Retourne toutes les groupes pour ce projet
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="system"></param>
        /// <returns></returns>
        public static List<EntityList> GetAllClassic(int projectId, bool system)
        {
            // Keeps only the classic groups, those with IsDynamic false.
            return ServicesProject.GetLists(system, projectId).Where(x => !x.IsDynamic).ToList();
        }

        /// <summary>
        /// retourne le nombre de membres de projet d'une liste
        /// </summary>
        /// <param name="listId"></param>
        /// <returns></returns>
        public static object GetMemberCount(int listId)
        {
            return ServicesList.GetMemberCount(listId); ;
        }


        /// <summary>
        /// Retourne toutes les sets pour ce projet
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="system"></param>
        /// <returns></returns>
        public static List<EntityList> GetAllDynamical(int projectId, bool system = false)
        {
            // Keeps only the dynamic groups, those with IsDynamic true.
            return ServicesProject.GetLists(system, projectId).Where(x => x.IsDynamic).ToList();
        }

        /// <summary>
        /// Retourne une liste par l'identifiant 
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="extId"></param>
        /// <returns></returns>
        public static EntityList GetByExtId(int projectId, string extId)
        { 
            return Services.ServicesList.GetByExtId(projectId, extId);
        }


        /// <summary>
        /// Clear all PMs from a group
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public static bool Clear(int groupId)
        {
            return Services.ServicesList.Clear(groupId);

        }

        /// <summary>
        /// Suprppime une list en effaçant tout
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool Delete(int id)
        {
            // The group is read before it is deleted so that its title can go into the audit
            // entry. This expects the id to exist.
            var list = Get(id);
            var result = Services.ServicesList.Delete(id);
            if (result)
            {
                new TraceLogManager("deleted", "group", list.ListId, new { list.Title }, false);
            }
            return result;
        }

        /// <summary>
        /// SAuve un editor
        /// </summary>
        /// <param name="editor"></param>
        /// <param name="request"></param>
        /// <param name="projectId"></param>
        /// <param name="projectMemberId"></param>
        /// <returns></returns>
        public static EntityList Save(Models.Areas.BackOffice.EditorFor.EditorForDestination editor, HttpRequestBase request, int projectId = 0, int? projectMemberId = null)
        {
            if (projectId == 0) projectId = BusinessCommon.CurrentProjectId;
            if (!projectMemberId.HasValue) projectMemberId = BusinessCommon.CurrentPMember.PMemberId;
            if (editor != null)
            {
                // A missing Destination or a ListId of 0 means create. Otherwise the group is
                // reloaded from storage, so editor fields other than the ones copied below are
                // dropped.
                var creation = editor.Destination == null || editor.Destination.ListId == 0;
                if (creation)
                {
                    // Creates a classic, non-system group. The editor values then overwrite title
                    // and description, and the group is saved a second time.
                    editor.Destination = Services.ServicesList.Create(projectId, projectMemberId.Value, editor.Label?.Value, editor.Description?.Value, false, null, false);
                }
                else
                {
                    editor.Destination = Get(editor.Destination.ListId);
                }
                //Title
                editor.Destination.Title = editor.Label?.Value?.Trim();
                //Description
                editor.Destination.Description = editor.Description?.Value?.Trim() ?? String.Empty;
                //ExtId
                if (!string.IsNullOrWhiteSpace(editor.ExternalId?.Value?.Trim()))
                    editor.Destination.ExtId = editor.ExternalId?.Value;
                //IsSystem
                if (editor.System != null) editor.Destination.IsSystem = editor.System.Value;
                //ON SAUVE
                Services.ServicesList.Save(editor.Destination);

                if (creation)
                {
                    new TraceLogManager("created", "group", editor.Destination.ListId, new { editor.Destination.Title }, false);
                }
                else
                {
                    new TraceLogManager("updated", "group", editor.Destination.ListId, new { editor.Destination.Title }, false);
                }
            }
            // Returns null when the editor is null. In that case nothing is saved and nothing is
            // logged.
            return editor?.Destination;
        }


        /// <summary>
        /// Save the Dynamical List
        /// </summary>
        /// <param name="editor"></param>
        /// <param name="request"></param>
        /// <param name="projectId"></param>
        /// <param name="projectMemberId"></param>
        /// <returns></returns>
        public static EntityList Save(Models.Areas.BackOffice.EditorFor.EditorForDynamicDestination editor, HttpRequestBase request, int projectId = 0, int? projectMemberId = null)
        {
            if (projectId == 0) projectId = BusinessCommon.CurrentProjectId;
            if (!projectMemberId.HasValue) projectMemberId = BusinessCommon.CurrentPMember.PMemberId;

            if (editor != null)
            {
                var creation = editor.Destination == null || editor.Destination.ListId == 0;
                //create ro update object
                if (creation)
                {
                    // The last argument marks the new group as dynamic. Title and description are
                    // set again further down from the trimmed editor values.
                    editor.Destination = Services.ServicesList.Create(projectId, projectMemberId.Value, editor.Label?.Value, editor.Description?.Value, false, null, true);
                }
                else
                {
                    editor.Destination = Get(editor.Destination.ListId);
                }
                //Title
                editor.Destination.Title = editor.Label?.Value?.Trim();
                //Description
                editor.Destination.Description = editor.Description?.Value?.Trim() ?? String.Empty;
                //ExtId
                if (!string.IsNullOrWhiteSpace(editor.ExternalId?.Value?.Trim()))
                   editor.Destination.ExtId = editor.ExternalId?.Value;

                //Query sanitize
                string sql = editor.Query?.Value?.Trim().ToUpper();
                // The query is replaced only when the current member has the ETIPI right and the
                // text passes the check. If either test fails, the previous query stays on the
                // group without any error.
                if (BusinessCommon.HasETIPIRight() && mltctrl.Utils.SqlQueryIsSanitize(sql))
                    editor.Destination.SqlRequest = sql;

                //System flag
                if (editor.System != null && BusinessCommon.HasETIPIRight())
                    editor.Destination.IsSystem = editor.System.Value;
                
                //ON SAUVE
                Services.ServicesList.Save(editor.Destination);

                if (creation)
                {
                    new TraceLogManager("created", "group", editor.Destination.ListId, new { editor.Destination.Title, IsDynamicalList = true }, false);
                }
                else
                {
                    new TraceLogManager("updated", "group", editor.Destination.ListId, new { editor.Destination.Title, IsDynamicalList = true }, false);
                }

            }
            return editor?.Destination;
        }


        /// <summary>
        /// save a list
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static void Save(EntityList list)
        {
            Services.ServicesList.Save(list);
        }

        /// <summary>
        /// Regenerate List 
        /// </summary>
        /// <param name="destinationId"></param>
        /// <returns></returns>
        public static bool GenerateDynamicalProjectMembers(int destinationId)
        {
            if (destinationId > 0)
            {
                var entityList = BusinessList.Get(destinationId);
                if (entityList != null)
                {
                    // The stored query is checked again here, even though Save already checked it.
                    // Queries saved by other paths go through the same check before they are run.
                    if (!string.IsNullOrWhiteSpace(entityList.SqlRequest)
                        && mltctrl.Utils.SqlQueryIsSanitize(entityList.SqlRequest))
                    {
                        DataSet resultSqlquery = Services.Common.ExecuteDataSet(entityList.SqlRequest);
                        // The first column of the first result table is read as int for each row.
                        // The query must therefore put the member id in column 0, and that column
                        // must be an int.
                        var pmIds = resultSqlquery?.Tables[0].AsEnumerable().Select(r => r.Field<int>(0));
                        // The ids are passed as a list. An empty result means no rebuild and
                        // false, as handled inside BulkProjectMemberList.
                        if (BulkProjectMemberList(destinationId, pmIds.ToList()))
                        {
                            // The audit entry is written only when the bulk update reports
                            // success.
                            new TraceLogManager("regenerated", "group", destinationId, new { entityList.Title, IsDynamicalList = true}, true);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// bulkage dans la liste
        /// </summary>
        /// <param name="listId"></param>
        /// <param name="projectMembers"></param>
        /// <returns></returns>
        public static bool BulkProjectMemberList(int listId, List<int> projectMembers)
        {
            try
            {
                var list = Services.ServicesList.Get(listId);
                // An empty id set skips the rebuild entirely and returns false. A dynamic query
                // that matches nobody therefore leaves the current members in place, and the group
                // is not emptied.
                if (list != null && projectMembers.Any())
                {
                    var sb = new System.Text.StringBuilder();
                    sb.Append("BEGIN TRY\n");
                    // The transaction name carries the list id. The BEGIN, COMMIT and ROLLBACK
                    // statements must all use the same name.
                    sb.Append(string.Format("BEGIN TRANSACTION UPDATEPROJECTMEMBERLIST_{0}\n", listId));

                    // Drops only the members that are absent from the new id set. Members who stay
                    // keep their existing rows, so the table is not emptied and refilled. Example:
                    // current {3,5,8} and new {5,8,9}: member 3 is deleted.
                    sb.Append(string.Format("DELETE PMList where list_id = {0} AND pm_id NOT IN (SELECT  nval FROM dbo.IntListToTable('{1}') ) \n"
                                                , listId
                                                , string.Join(",", projectMembers.Select(x => x.ToString()))));

                    sb.Append("INSERT INTO PMList(list_id, pm_id) \n");
                    // Inserts only the ids that are not already in the list. This keeps the delete
                    // step above from producing duplicates. With the same example, only 9 is
                    // inserted, and 5 and 8 are left alone.
                    sb.Append(string.Format("SELECT {0} AS list_id, nval FROM dbo.IntListToTable('{1}') WHERE nval NOT IN (SELECT pm_id FROM PMLIST WHERE list_id={2})\n", listId, string.Join(",", projectMembers.Select(x => x.ToString())), listId));

                    // The script returns 1 on commit and -1 in the catch block. The caller treats
                    // only a positive parsed value as success, so a rollback, a null result or a
                    // non-numeric result all give false.
                    sb.Append("SELECT 1 \n");
                    sb.Append(string.Format("COMMIT TRANSACTION UPDATEPROJECTMEMBERLIST_{0} \n", listId));
                    sb.Append("END TRY \n");
                    sb.Append("BEGIN CATCH \n");
                    sb.Append("IF @@TRANCOUNT > 0 \n");
                    sb.Append(string.Format("ROLLBACK TRANSACTION UPDATEPROJECTMEMBERLIST_{0} \n", listId));
                    sb.Append("SELECT -1 \n");
                    sb.Append("END CATCH \n");

                    var result = Services.Common.ExecuteScalar(sb.ToString());
                    
                    if (int.TryParse(result?.ToString(), out int res))
                    {
                        if (res > 0)
                        {
                       
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                BusinessElmah.Log(ex, $"error rebuild list {listId}");
            }
          
            return false;
        }

        /// <summary>
        /// Obtient la date de dernière mise à jour d'une liste dynamique
        /// </summary>
        /// <returns></returns>
        public static DateTime? GetDynamicalListLastUpdateDate(int projectId, int listId)
        {
            return Services.ServicesList.GetDynamicalListLastUpdateDate(projectId,listId);
        }


    }
}
