using System;
using System.Collections.Generic;
using System.Linq;
using Entities;
using mltctrl;
using Services;
using kernel;
using kernel.Enums;

namespace Business
{
    public static class BusinessMember
    {
        /// <summary>
        /// The cached flag is passed through unchanged; the one-argument overload leaves caching to
        /// ServicesMember's own default.
        /// </summary>
        public static EntityMember Get(int memberId, bool cached)
        {
            return ServicesMember.Get(memberId, cached);
        }
        public static EntityMember Get(int memberId)
        {
            return ServicesMember.Get(memberId);
        }

        public static IEnumerable<EntityMember> GetByAdditionalEmail(string email)
        {
            return ServicesMember.GetByAdditionalEmail(email);
        }
        /// <summary>
        /// With no consumer given, BusinessCommon's current consumer is used, so the result depends
        /// on the calling application.
        /// </summary>
        public static string GetExternalId(int memberId, int? apiConsumer = null)
        {
            if (!apiConsumer.HasValue) apiConsumer = BusinessCommon.Consumer.ConsumerId;
            return ServicesConsumer.GetExtIdFromMemberId(memberId, apiConsumer.Value);
        }

        /// <summary>
        /// Récupère le membre en fonction de son id utilisé dans l'application consommatrice
        /// </summary>
        /// <param name="memberExternalId">Identifiant dans l'application consommatrice</param>
        public static int GetByExternalId(string memberExternalId, int consumerId)
        {
            return ServicesConsumer.GetMemberIdFromExtId(memberExternalId, consumerId);
        }

        public static List<int> GetSuperAdmins(int projectId)
        {
            var lProjectMemberId = ServicesPMember.GetProjectMemberIdByExtProp(projectId, "SuperAdmin", "true");

            var rootM = ServicesMember.GetByEmail("root@nomail.com");
            if (rootM != null)
            {
                var rootPM = ServicesMember.GetProjectMemberId(projectId, rootM.MemberId);
                // The Contains check keeps that entry from appearing twice when it also carries
                // the SuperAdmin property.
                if (!lProjectMemberId.Contains(rootPM)) lProjectMemberId.Add(rootPM);
            }

            return lProjectMemberId;
        }
        public static List<EntityMember> GetAll(int projectId)
        {
            var lMember = ServicesMember.GetMembers(projectId);
            return lMember;
        }
        public static string GetHashedPassword(int memberId)
        {
            string query = string.Format("SELECT password from member where member_id={0}", memberId);
            // Yields null when the query returns null.
            return BusinessCommon.ExecuteScalar(query)?.ToString();
        }
        /// <summary>
        /// Returns null unless both registration and project membership return positive ids;
        /// project defaults to BusinessCommon.CurrentProject.
        /// </summary>
        public static EntityPMember Create(
            string email
            , string fname
            , string lname
            , string hashedPassword
            , string culture
            , EntityProject project = null
            , bool stateless = false)
        {
            if (project == null) project = BusinessCommon.CurrentProject;
            EntityPMember ePMember = null;

            kernel.Consumer shellConsumer = new kernel.Consumer();
            // The session's AuthKey selects the consumer when present; with no HttpContext or
            // session the null-conditional chain gives null and the configured application name is
            // used.
            string authKey = (string)System.Web.HttpContext.Current?.Session?["AuthKey"];
            if (!String.IsNullOrWhiteSpace(authKey))
                shellConsumer.LoadFromKey(authKey);
            else
                shellConsumer.LoadFromAppname(CfgVar.API_APPNAME);

            // For local requests outside stateless mode, the consumer is reloaded with id 1 and
            // its key is written back to the session, replacing the choice above.
            if (!stateless && System.Web.HttpContext.Current != null && System.Web.HttpContext.Current.Request.IsLocal)
            {
                shellConsumer.Load(1, "", "");
                System.Web.HttpContext.Current.Session["AuthKey"] = shellConsumer.ConsumerKey;
            }
            // The trimmed email fills the first two arguments.
            int newMId = shellConsumer.AutoRegisterMember(
                email?.Trim()
                , email?.Trim()
                , fname?.Trim()
                , lname?.Trim()
                , hashedPassword?.Trim()
                );

            if (newMId > 0)
            {
                Member newM = new Member(newMId)
                {
                    FirstName = fname?.Trim()
                    ,
                    LastName = lname?.Trim()
                };

                newM.Update();

                int nPMemberId = ServicesProject.AddMember(newMId, project.ProjectId, "");
                if (nPMemberId > 0)
                {
                    var m = new Member(newMId)
                    {
                        Country = "FR"
                    };

                    // Examples: "fr" becomes "fr-FR" and "en" becomes "en-US". Other values
                    // shorter than three characters go through Utils.Nvl2 with "fr-FR". Longer
                    // values such as "de-DE" are kept. A null culture skips the switch, because
                    // null?.Length < 3 is false, so Culture is set to null.
                    if (culture?.Length < 3) switch (culture.ToUpper())
                        {
                            case "FR": culture = "fr-FR"; break;
                            case "EN": culture = "en-US"; break;
                            default: culture = Utils.Nvl2(culture, "fr-FR"); break;
                        }
                    m.Culture = culture;

                    m.Update();

                    ePMember = ServicesMember.GetProjectMember(project.ProjectId, newMId);

                    // RoomBooking projects get role "LMM"; every other kind gets "USR".
                    if (project.Kind == ProjectKind.RoomBooking)
                        ServicesPMember.ApplyRole("LMM", ePMember.PMemberId, project.ProjectId);
                    else
                        ServicesPMember.ApplyRole("USR", ePMember.PMemberId, project.ProjectId);

                    // The password is written only when non-blank, keyed by the trimmed email.
                    if (!String.IsNullOrWhiteSpace(hashedPassword?.Trim()))
                        kernel.Member.UpdatePassword(hashedPassword.Trim(), email.Trim());
                }
            }
            return ePMember;
        }

        public static void RemoveAdditionalEmail(string email, int memberId)
        {
            ServicesMember.RemoveAdditionalEmail(email, memberId);
        }
        public static List<string> GetAdditionalEmails(int memberId)
        {
            return ServicesMember.GetAdditionalEmails(memberId);
        }

        /// <summary>
        /// Met à jourles informations d'un membre
        /// </summary>
        public static void Update(EntityMember member)
        {
            ServicesMember.Update(member);
        }
        public static bool IsSuperAdmin(int pmId)
        {
            // The property must parse as boolean true; a missing or unparsable value counts as
            // false.
            var isSuperAMember = bool.TryParse(ServicesPMember.GetExtProp("SuperAdmin", pmId), out var isSuperBoolean) && isSuperBoolean;
            return isSuperAMember || BusinessCommon.CurrentMember.Email == "root@nomail.com";
        }
        public static void AddAdditionalEmail(string email, int memberId)
        {
            ServicesMember.AddAdditionalEmail(email, memberId);
        }
        public static bool UpdatePassword(string password, string email, EntityPMember projectMember)
        {
            if (!string.IsNullOrWhiteSpace(password))
            {
                ServicesMember.UpdatePassword(Utils.GetMD5($"{email.ToLower()}{password.Trim()}"), projectMember.MemberId);
                ServicesPMember.DropExtProp("MustChangePassword", projectMember.PMemberId);
                return true;
            }
            return false;
        }
        public static EntityMember GetByEmail(string email)
        {
            return ServicesMember.GetByEmail(email);
        }
    }
}
