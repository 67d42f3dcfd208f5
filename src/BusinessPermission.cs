/*
 * Decides, checks and changes what project members may do in the back office, working on
 * object/action code pairs such as "ART"/"MNG". ResetPermissions rewrites a role's default
 * permission set by erasing it and then granting a fixed list of pairs for that profile.
 * UpdateProjectMemberPermission changes one member's rights and may then lower the member's PMROLE
 * profile along a fixed chain: Adm, Tmn, Cmn, Usr for Learn projects, and Ads, Ecr, Lmm for Hub
 * projects. GetAllPermissionsByProjectMemberId builds the editing screen's permission groups and
 * uses CanEditPermission's rank comparison to choose which groups are editable. Most methods read
 * the current member and project from Services.Common or BusinessCommon, so they need a request
 * where those are set.
 */
using kernel;
using kernel.Enums;
using mltctrl;
using Models.Areas.BackOffice;
using Newtonsoft.Json;
using Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
namespace Business
{
    public static class BusinessPermission
    {
        /// <summary>
        /// Compares project member ids, so a member can always edit their own profile. A project
        /// admin can edit any profile.
        /// </summary>
        public static bool CanEditProfil(int targetUser)
        {
            return Services.Common.CurrentPMember.PMemberId == targetUser || Services.Common.CurrentPMemberIsAdmin;
        }
        /// <summary>
        /// Ranks the Learn profiles for CanEditPermission; an editor must have a strictly higher
        /// number than the target. For example, Tmn (3) may edit Cmn (2) but not another Tmn (3). A
        /// profile that is not listed counts as 0.
        /// </summary>
        private static readonly Dictionary<string, int> profilsLevelLearn = new Dictionary<string, int>() { { ProjectMemberStatuses.Adm, 4 },
            { ProjectMemberStatuses.Tmn, 3 },
            { ProjectMemberStatuses.Cmn, 2 },
            { ProjectMemberStatuses.Usr, 1 } };

        /// <summary>
        /// Ranks the Hub profiles. There is no entry for a plain Hub user, so that target gets
        /// level 0, and any ranked editor (level 2 or more) outranks it.
        /// </summary>
        private static readonly Dictionary<string, int> profilsLevelHub = new Dictionary<string, int>() { { ProjectMemberStatuses.Ads, 4 },
            { ProjectMemberStatuses.Ecr, 3 },
            { ProjectMemberStatuses.Lmm, 2 } };

        /// <summary>
        /// Comma-separated object codes passed as one list to
        /// PermissionsService.HasPermissionInListObjects. ResetLearnPermissions also grants EMA,
        /// which is not in this list, so a member whose only Learn right is on EMA counts as having
        /// none here.
        /// </summary>
        private static readonly string LearnObjectPermissions = "THM,MOD,CMP,EDP,TAG,PRT,RPA";

        /// <summary>
        /// Holds the same five objects that ResetMemberPermissions grants. It is joined with the
        /// Learn list when CheckChangeProfilHub and CheckChangeProfilLearn decide whether an admin
        /// keeps that profile.
        /// </summary>
        private static readonly string MembersObjectPermissions = "MBR,MBG,ORG,PRP,EFC";

        /// <summary>
        /// ResetAnimationsPermissions also grants SIP, EVA, EVF and EVQ, which are not listed here.
        /// Rights on only those objects do not keep a member at Cmn or above in
        /// CheckChangeProfilLearn.
        /// </summary>
        private static readonly string AnimationObjectPermissions = "ART,NWL,EMP,BAD,EXP,CMU,BOK";

        /// <summary>
        /// ResetCreationPermissions also grants IDE, which is not listed here. An Ecr member with
        /// rights only on IDE is therefore moved to Lmm by CheckChangeProfilHub.
        /// </summary>
        private static readonly string CreationObjectPermissions = "SCP,SGP,DRS,ACS,AST";

        /// <summary>
        /// Checks the current member only, not a given one. It returns false at once when there is
        /// no HTTP context, no session, no current member, a member id of 0, or no current project,
        /// so work that runs outside a request never gets a permission through this method.
        /// </summary>
        public static bool HasPermission(string objectPermission, string action)
        {
            if (HttpContext.Current == null
                || HttpContext.Current.Session == null
                || Services.Common.CurrentMember == null
                || (Services.Common.CurrentMember?.MemberId == 0)
                || Services.Common.CurrentProject == null)
            {
                return false;
            }
            bool ret = Services.Common.HasPermission(objectPermission, action);
            // Only "MNG" has a fallback. For example, a member who holds ART/EDT but not ART/MNG
            // gets true for HasPermission("ART", "MNG"). A failed check on any other action stays
            // false.
            if (!ret && action == "MNG")
            {
                // en accès en mode EDT mais pas en mode MNG
                ret = Services.Common.HasPermission(objectPermission, "EDT");
            }
            return ret;
        }

        /// <summary>
        /// Rebuilds a role's default permissions. The profile code has to match the current project
        /// kind: a Hub code on a Learn project, Usr, or any unknown code matches no case, so the
        /// role is left with its permissions erased and nothing granted.
        /// </summary>
        public static void ResetPermissions(string profil)
        {
            // The role is erased before anything is granted, so after a reset it holds exactly the
            // pairs listed in the Reset helpers and none of the earlier edits.
            Services.ServicesProject.EraseRolePermission(profil);

            /* Learn */
            if (BusinessCommon.CurrentProject.Kind != ProjectKind.Hub)
            {
                switch (profil)
                {
                    case ProjectMemberStatuses.Adm:
                        LearnResetAdminPermissions(profil);
                        break;
                    case ProjectMemberStatuses.Cmn:
                        LearnResetCommunityManagerPermissions(profil);
                        break;
                    case ProjectMemberStatuses.Tmn:
                        LearnResetTrainingManagerPermissions(profil);
                        break;
                }
                return;
            }

            // Only Hub projects reach this point. The Hub profiles Ads, Ecr and Lmm each get a set
            // of groups that shrinks down the ranking.
            switch (profil)
            {
                case ProjectMemberStatuses.Ads:
                    HubResetAdminPermissions(profil);
                    break;
                case ProjectMemberStatuses.Ecr:
                    HubResetEducationalCreatorPermissions(profil);
                    break;
                case ProjectMemberStatuses.Lmm:
                    HubResetLmsManagerPermissions(profil);
                    break;
            }
        }

        /// <summary>
        /// A training manager gets resources, sessions, animations and moderation but not learn or
        /// members. This matches CheckChangeProfilLearn, which keeps a Tmn member at that profile
        /// only while the member holds a right on EVT or IDE.
        /// </summary>
        private static void LearnResetTrainingManagerPermissions(string profil)
        {
            ResetResourcesPermissions(profil);
            ResetSessionsPermissions(profil);
            ResetAnimationsPermissions(profil);
            ResetModerationPermissions(profil);
        }

        /// <summary>
        /// A community manager gets only animations and moderation. These are the groups
        /// HasPermissionInAnimationOrModeration checks before it lets a Cmn member keep that
        /// profile.
        /// </summary>
        private static void LearnResetCommunityManagerPermissions(string profil)
        {
            ResetAnimationsPermissions(profil);
            ResetModerationPermissions(profil);
        }

        /// <summary>
        /// An admin gets all six Learn groups, in the same order that BindLearnAdminPermission
        /// shows them on the editing screen.
        /// </summary>
        private static void LearnResetAdminPermissions(string profil)
        {
            ResetLearnPermissions(profil);
            ResetMemberPermissions(profil);
            ResetResourcesPermissions(profil);
            ResetSessionsPermissions(profil);
            ResetAnimationsPermissions(profil);
            ResetModerationPermissions(profil);
        }

        /// <summary>
        /// A Hub admin gets learn, members, creation and share. Learn and members are the groups
        /// whose loss moves an Ads member down to Ecr in CheckChangeProfilHub.
        /// </summary>
        private static void HubResetAdminPermissions(string profil)
        {
            ResetLearnPermissions(profil);
            ResetMemberPermissions(profil);
            ResetCreationPermissions(profil);
            ResetSharePermissions(profil);
        }

        /// <summary>
        /// An educational creator gets creation and share. Losing every creation right moves the
        /// member to Lmm.
        /// </summary>
        private static void HubResetEducationalCreatorPermissions(string profil)
        {
            ResetCreationPermissions(profil);
            ResetSharePermissions(profil);
        }

        /// <summary>
        /// An LMS manager gets only the share group, which is the lowest Hub profile's single
        /// editable group on the editing screen.
        /// </summary>
        private static void HubResetLmsManagerPermissions(string profil)
        {
            ResetSharePermissions(profil);
        }

        /// <summary>
        /// Grants ERS and SLP, each with the four actions MNG, NEW, DEL and EDT. These are the same
        /// two objects that HasPermissionInShare checks.
        /// </summary>
        private static void ResetSharePermissions(string profil)
        {
            Services.ServicesProject.SetRolePermission(profil, "ERS", "MNG");
            Services.ServicesProject.SetRolePermission(profil, "ERS", "NEW");
            Services.ServicesProject.SetRolePermission(profil, "ERS", "DEL");
            Services.ServicesProject.SetRolePermission(profil, "ERS", "EDT");

            Services.ServicesProject.SetRolePermission(profil, "SLP", "MNG");
            Services.ServicesProject.SetRolePermission(profil, "SLP", "NEW");
            Services.ServicesProject.SetRolePermission(profil, "SLP", "DEL");
            Services.ServicesProject.SetRolePermission(profil, "SLP", "EDT");
        }

        /// <summary>
        /// Grants six objects with the four actions MNG, NEW, EDT and DEL. IDE is included here,
        /// but without the DPS and ASG actions that ResetResourcesPermissions grants for Learn
        /// projects.
        /// </summary>
        private static void ResetCreationPermissions(string profil)
        {
            Services.ServicesProject.SetRolePermission(profil, "SCP", "MNG");
            Services.ServicesProject.SetRolePermission(profil, "SCP", "NEW");
            Services.ServicesProject.SetRolePermission(profil, "SCP", "EDT");
            Services.ServicesProject.SetRolePermission(profil, "SCP", "DEL");

            Services.ServicesProject.SetRolePermission(profil, "IDE", "MNG");
            Services.ServicesProject.SetRolePermission(profil, "IDE", "NEW");
            Services.ServicesProject.SetRolePermission(profil, "IDE", "EDT");
            Services.ServicesProject.SetRolePermission(profil, "IDE", "DEL");

            Services.ServicesProject.SetRolePermission(profil, "SGP", "MNG");
            Services.ServicesProject.SetRolePermission(profil, "SGP", "NEW");
            Services.ServicesProject.SetRolePermission(profil, "SGP", "EDT");
            Services.ServicesProject.SetRolePermission(profil, "SGP", "DEL");

            Services.ServicesProject.SetRolePermission(profil, "DRS", "MNG");
            Services.ServicesProject.SetRolePermission(profil, "DRS", "NEW");
            Services.ServicesProject.SetRolePermission(profil, "DRS", "EDT");
            Services.ServicesProject.SetRolePermission(profil, "DRS", "DEL");

            Services.ServicesProject.SetRolePermission(profil, "ACS", "MNG");
            Services.ServicesProject.SetRolePermission(profil, "ACS", "NEW");
            Services.ServicesProject.SetRolePermission(profil, "ACS", "EDT");
            Services.ServicesProject.SetRolePermission(profil, "ACS", "DEL");

            Services.ServicesProject.SetRolePermission(profil, "AST", "MNG");
            Services.ServicesProject.SetRolePermission(profil, "AST", "NEW");
            Services.ServicesProject.SetRolePermission(profil, "AST", "EDT");
            Services.ServicesProject.SetRolePermission(profil, "AST", "DEL");
        }

        /// <summary>
        /// Most objects here get all four actions. SIP also gets all four, while EVA, EVF and EVQ
        /// get only MNG, which is enough for HasPermission's MNG check.
        /// </summary>
        private static void ResetAnimationsPermissions(string profil)
        {
            Services.ServicesProject.SetRolePermission(profil, "ART", "MNG");
            Services.ServicesProject.SetRolePermission(profil, "ART", "NEW");
            Services.ServicesProject.SetRolePermission(profil, "ART", "EDT");
            Services.ServicesProject.SetRolePermission(profil, "ART", "DEL");

            Services.ServicesProject.SetRolePermission(profil, "NWL", "MNG");
            Services.ServicesProject.SetRolePermission(profil, "NWL", "NEW");
            Services.ServicesProject.SetRolePermission(profil, "NWL", "EDT");
            Services.ServicesProject.SetRolePermission(profil, "NWL", "DEL");

            Services.ServicesProject.SetRolePermission(profil, "EMP", "MNG");
            Services.ServicesProject.SetRolePermission(profil, "EMP", "NEW");
            Services.ServicesProject.SetRolePermission(profil, "EMP", "EDT");
            Services.ServicesProject.SetRolePermission(profil, "EMP", "DEL");

            Services.ServicesProject.SetRolePermission(profil, "BAD", "MNG");
            Services.ServicesProject.SetRolePermission(profil, "BAD", "NEW");
            Services.ServicesProject.SetRolePermission(profil, "BAD", "EDT");
            Services.ServicesProject.SetRolePermission(profil, "BAD", "DEL");

            Services.ServicesProject.SetRolePermission(profil, "EXP", "MNG");
            Services.ServicesProject.SetRolePermission(profil, "EXP", "NEW");
            Services.ServicesProject.SetRolePermission(profil, "EXP", "EDT");
            Services.ServicesProject.SetRolePermission(profil, "EXP", "DEL");

            Services.ServicesProject.SetRolePermission(profil, "CMU", "MNG");
            Services.ServicesProject.SetRolePermission(profil, "CMU", "NEW");
            Services.ServicesProject.SetRolePermission(profil, "CMU", "EDT");
            Services.ServicesProject.SetRolePermission(profil, "CMU", "DEL");

            Services.ServicesProject.SetRolePermission(profil, "BOK", "MNG");
            Services.ServicesProject.SetRolePermission(profil, "BOK", "NEW");
            Services.ServicesProject.SetRolePermission(profil, "BOK", "EDT");
            Services.ServicesProject.SetRolePermission(profil, "BOK", "DEL");

            Services.ServicesProject.SetRolePermission(profil, "SIP", "MNG");
            Services.ServicesProject.SetRolePermission(profil, "SIP", "NEW");
            Services.ServicesProject.SetRolePermission(profil, "SIP", "EDT");
            Services.ServicesProject.SetRolePermission(profil, "SIP", "DEL");

            Services.ServicesProject.SetRolePermission(profil, "EVA", "MNG");
            Services.ServicesProject.SetRolePermission(profil, "EVF", "MNG");
            Services.ServicesProject.SetRolePermission(profil, "EVQ", "MNG");
        }

        /// <summary>
        /// Moderation is the single pair CMC/DEL. HasPermissionInAnimationOrModeration adds CMC to
        /// the animation list for the same reason.
        /// </summary>
        private static void ResetModerationPermissions(string profil)
        {
            Services.ServicesProject.SetRolePermission(profil, "CMC", "DEL");
        }

        /// <summary>
        /// EVT gets NEW and ADM but no MNG, so HasPermission's fallback from MNG to EDT never
        /// applies to these two pairs.
        /// </summary>
        private static void ResetSessionsPermissions(string profil)
        {
            Services.ServicesProject.SetRolePermission(profil, "EVT", "NEW");
            Services.ServicesProject.SetRolePermission(profil, "EVT", "ADM");
        }

        /// <summary>
        /// IDE gets six actions. DPS and ASG are granted only here and not in the Hub creation set.
        /// </summary>
        private static void ResetResourcesPermissions(string profil)
        {
            Services.ServicesProject.SetRolePermission(profil, "IDE", "MNG");
            Services.ServicesProject.SetRolePermission(profil, "IDE", "NEW");
            Services.ServicesProject.SetRolePermission(profil, "IDE", "EDT");
            Services.ServicesProject.SetRolePermission(profil, "IDE", "DEL");
            Services.ServicesProject.SetRolePermission(profil, "IDE", "DPS");
            Services.ServicesProject.SetRolePermission(profil, "IDE", "ASG");
        }

        /// <summary>
        /// Grants each of the five member objects the four actions MNG, NEW, EDT and DEL. This
        /// matches the MembersObjectPermissions list used by the profile checks.
        /// </summary>
        private static void ResetMemberPermissions(string profil)
        {
            Services.ServicesProject.SetRolePermission(profil, "MBR", "MNG");
            Services.ServicesProject.SetRolePermission(profil, "MBR", "NEW");
            Services.ServicesProject.SetRolePermission(profil, "MBR", "EDT");
            Services.ServicesProject.SetRolePermission(profil, "MBR", "DEL");

            Services.ServicesProject.SetRolePermission(profil, "MBG", "MNG");
            Services.ServicesProject.SetRolePermission(profil, "MBG", "NEW");
            Services.ServicesProject.SetRolePermission(profil, "MBG", "EDT");
            Services.ServicesProject.SetRolePermission(profil, "MBG", "DEL");

            Services.ServicesProject.SetRolePermission(profil, "ORG", "MNG");
            Services.ServicesProject.SetRolePermission(profil, "ORG", "NEW");
            Services.ServicesProject.SetRolePermission(profil, "ORG", "EDT");
            Services.ServicesProject.SetRolePermission(profil, "ORG", "DEL");

            Services.ServicesProject.SetRolePermission(profil, "PRP", "MNG");
            Services.ServicesProject.SetRolePermission(profil, "PRP", "NEW");
            Services.ServicesProject.SetRolePermission(profil, "PRP", "EDT");
            Services.ServicesProject.SetRolePermission(profil, "PRP", "DEL");

            Services.ServicesProject.SetRolePermission(profil, "EFC", "MNG");
            Services.ServicesProject.SetRolePermission(profil, "EFC", "NEW");
            Services.ServicesProject.SetRolePermission(profil, "EFC", "EDT");
            Services.ServicesProject.SetRolePermission(profil, "EFC", "DEL");
        }

        /// <summary>
        /// Grants the seven Learn objects the four standard actions, plus EMA with MNG only.
        /// </summary>
        private static void ResetLearnPermissions(string profil)
        {
            Services.ServicesProject.SetRolePermission(profil, "THM", "MNG");
            Services.ServicesProject.SetRolePermission(profil, "THM", "NEW");
            Services.ServicesProject.SetRolePermission(profil, "THM", "EDT");
            Services.ServicesProject.SetRolePermission(profil, "THM", "DEL");

            Services.ServicesProject.SetRolePermission(profil, "MOD", "MNG");
            Services.ServicesProject.SetRolePermission(profil, "MOD", "NEW");
            Services.ServicesProject.SetRolePermission(profil, "MOD", "EDT");
            Services.ServicesProject.SetRolePermission(profil, "MOD", "DEL");

            Services.ServicesProject.SetRolePermission(profil, "CMP", "MNG");
            Services.ServicesProject.SetRolePermission(profil, "CMP", "NEW");
            Services.ServicesProject.SetRolePermission(profil, "CMP", "EDT");
            Services.ServicesProject.SetRolePermission(profil, "CMP", "DEL");

            Services.ServicesProject.SetRolePermission(profil, "EDP", "MNG");
            Services.ServicesProject.SetRolePermission(profil, "EDP", "NEW");
            Services.ServicesProject.SetRolePermission(profil, "EDP", "EDT");
            Services.ServicesProject.SetRolePermission(profil, "EDP", "DEL");

            Services.ServicesProject.SetRolePermission(profil, "TAG", "MNG");
            Services.ServicesProject.SetRolePermission(profil, "TAG", "NEW");
            Services.ServicesProject.SetRolePermission(profil, "TAG", "EDT");
            Services.ServicesProject.SetRolePermission(profil, "TAG", "DEL");

            Services.ServicesProject.SetRolePermission(profil, "PRT", "MNG");
            Services.ServicesProject.SetRolePermission(profil, "PRT", "NEW");
            Services.ServicesProject.SetRolePermission(profil, "PRT", "EDT");
            Services.ServicesProject.SetRolePermission(profil, "PRT", "DEL");

            Services.ServicesProject.SetRolePermission(profil, "RPA", "MNG");
            Services.ServicesProject.SetRolePermission(profil, "RPA", "NEW");
            Services.ServicesProject.SetRolePermission(profil, "RPA", "EDT");
            Services.ServicesProject.SetRolePermission(profil, "RPA", "DEL");

            Services.ServicesProject.SetRolePermission(profil, "EMA", "MNG");
        }

        /// <summary>
        /// Loads the target member's stored permissions and the project, then builds the screen
        /// groups. The layout is chosen by the profilId the caller passes; the member's PMROLE is
        /// not read here.
        /// </summary>
        public static IEnumerable<VMPermissionsGroup> GetAllPermissionsByProjectMemberId(int projectMemberId, string profilId, int projectId)
        {
            var permissions = PermissionsService.GetAllPermissionsByProjectMemberId(projectMemberId, projectId);
            var project = BusinessProject.Get(projectId);
            return BindPermissionsList(permissions, project, projectMemberId, profilId);
        }

        /// <summary>
        /// Chooses a layout from the project kind and the profile. An unknown or plain profile gets
        /// the user layout, where every group is read-only. A project kind that is neither Hub nor
        /// Learn gets an empty list.
        /// </summary>
        private static IEnumerable<VMPermissionsGroup> BindPermissionsList(IEnumerable<Entities.EntityProjectMemberPermission> permissions, Entities.EntityProject project, int projectMemberId, string profilId)
        {
            List<VMPermissionsGroup> permissionsGroups = new List<VMPermissionsGroup>();
            bool canEditPermission = CanEditPermission(projectMemberId);
            if (project.Kind == ProjectKind.Hub)
            {
                switch (profilId)
                {
                    case ProjectMemberStatuses.Ads:
                        return BindHubAdminPermission(permissions, project, projectMemberId);
                    case ProjectMemberStatuses.Ecr:
                        return BindHubEducationalCreatorPermission(permissions, project, projectMemberId);
                    case ProjectMemberStatuses.Lmm:
                        return BindHubLmsManagerPermission(permissions, project, projectMemberId);
                    default:
                        return BindHubUserPermission(permissions, project, projectMemberId);
                }
            }
            else if (project.Kind == ProjectKind.Learn)
            {
                switch (profilId)
                {
                    case ProjectMemberStatuses.Adm:
                        return BindLearnAdminPermission(permissions, project, projectMemberId);
                    case ProjectMemberStatuses.Tmn:
                        return BindLearnTrainingManagerPermission(permissions, project, projectMemberId);
                    case ProjectMemberStatuses.Cmn:
                        return BindLearnCommunityManagerPermission(permissions, project, projectMemberId);
                    default:
                        return BindLearnUserPermission(permissions, project, projectMemberId);
                }
            }

            return permissionsGroups;
        }

        /// <summary>
        /// Every group follows CanEditPermission, so the whole admin layout is either editable or
        /// read-only depending on who is viewing it.
        /// </summary>
        private static IEnumerable<VMPermissionsGroup> BindLearnAdminPermission(IEnumerable<Entities.EntityProjectMemberPermission> permissions, Entities.EntityProject project, int projectMemberId)
        {
            var permissionsList = new List<VMPermissionsGroup>();
            var readOnly = !CanEditPermission(projectMemberId);
            permissionsList.Add(BusinessPermissionTemplate.LearnPermissions(permissions, projectMemberId, readOnly));
            permissionsList.Add(BusinessPermissionTemplate.MemberPermissions(permissions, projectMemberId, readOnly));
            permissionsList.Add(BusinessPermissionTemplate.ResourcePermissions(permissions, projectMemberId, readOnly));
            permissionsList.Add(BusinessPermissionTemplate.SessionsPermissions(permissions, projectMemberId, readOnly));
            permissionsList.Add(BusinessPermissionTemplate.AnimationsPermissions(permissions, projectMemberId, readOnly));
            permissionsList.Add(BusinessPermissionTemplate.ModerationPermissions(permissions, projectMemberId, readOnly));

            return permissionsList;
        }

        /// <summary>
        /// The learn and member groups are always read-only here, because ResetPermissions never
        /// grants them to Tmn. The other four groups are editable only when CanEditPermission
        /// allows it.
        /// </summary>
        private static IEnumerable<VMPermissionsGroup> BindLearnTrainingManagerPermission(IEnumerable<Entities.EntityProjectMemberPermission> permissions, Entities.EntityProject project, int projectMemberId)
        {
            var permissionsList = new List<VMPermissionsGroup>();
            var readOnly = !CanEditPermission(projectMemberId);
            permissionsList.Add(BusinessPermissionTemplate.LearnPermissions(permissions, projectMemberId, forceReadOnly: true));
            permissionsList.Add(BusinessPermissionTemplate.MemberPermissions(permissions, projectMemberId, forceReadOnly: true));
            permissionsList.Add(BusinessPermissionTemplate.ResourcePermissions(permissions, projectMemberId, readOnly));
            permissionsList.Add(BusinessPermissionTemplate.SessionsPermissions(permissions, projectMemberId, readOnly));
            permissionsList.Add(BusinessPermissionTemplate.AnimationsPermissions(permissions, projectMemberId, readOnly));
            permissionsList.Add(BusinessPermissionTemplate.ModerationPermissions(permissions, projectMemberId, readOnly));

            return permissionsList;
        }

        /// <summary>
        /// Only animations and moderation can become editable, which matches the groups
        /// LearnResetCommunityManagerPermissions grants.
        /// </summary>
        private static IEnumerable<VMPermissionsGroup> BindLearnCommunityManagerPermission(IEnumerable<Entities.EntityProjectMemberPermission> permissions, Entities.EntityProject project, int projectMemberId)
        {
            var permissionsList = new List<VMPermissionsGroup>();
            var readOnly = !CanEditPermission(projectMemberId);
            permissionsList.Add(BusinessPermissionTemplate.LearnPermissions(permissions, projectMemberId, forceReadOnly: true));
            permissionsList.Add(BusinessPermissionTemplate.MemberPermissions(permissions, projectMemberId, forceReadOnly: true));
            permissionsList.Add(BusinessPermissionTemplate.ResourcePermissions(permissions, projectMemberId, forceReadOnly: true));
            permissionsList.Add(BusinessPermissionTemplate.SessionsPermissions(permissions, projectMemberId, forceReadOnly: true));
            permissionsList.Add(BusinessPermissionTemplate.AnimationsPermissions(permissions, projectMemberId, readOnly));
            permissionsList.Add(BusinessPermissionTemplate.ModerationPermissions(permissions, projectMemberId, readOnly));
            return permissionsList;
        }

        /// <summary>
        /// Every group is forced read-only, so CanEditPermission is not consulted for a plain Learn
        /// user.
        /// </summary>
        private static IEnumerable<VMPermissionsGroup> BindLearnUserPermission(IEnumerable<Entities.EntityProjectMemberPermission> permissions, Entities.EntityProject project, int projectMemberId)
        {
            return new List<VMPermissionsGroup>()
            {
                BusinessPermissionTemplate.LearnPermissions(permissions, projectMemberId, forceReadOnly: true),
                BusinessPermissionTemplate.MemberPermissions(permissions, projectMemberId, forceReadOnly: true),
                BusinessPermissionTemplate.ResourcePermissions(permissions, projectMemberId, forceReadOnly: true),
                BusinessPermissionTemplate.SessionsPermissions(permissions, projectMemberId, forceReadOnly: true),
                BusinessPermissionTemplate.AnimationsPermissions(permissions, projectMemberId, forceReadOnly: true),
                BusinessPermissionTemplate.ModerationPermissions(permissions, projectMemberId, forceReadOnly: true)
            };
        }

        /// <summary>
        /// Hub admin layout: all four Hub groups follow the single CanEditPermission result for the
        /// target.
        /// </summary>
        private static IEnumerable<VMPermissionsGroup> BindHubAdminPermission(IEnumerable<Entities.EntityProjectMemberPermission> permissions, Entities.EntityProject project, int projectMemberId)
        {
            var permissionsList = new List<VMPermissionsGroup>();
            var readOnly = !CanEditPermission(projectMemberId);
            permissionsList.Add(BusinessPermissionTemplate.LearnPermissions(permissions, projectMemberId, readOnly));
            permissionsList.Add(BusinessPermissionTemplate.MemberPermissions(permissions, projectMemberId, readOnly));
            permissionsList.Add(BusinessPermissionTemplate.CreationPermissions(permissions, projectMemberId, readOnly));
            permissionsList.Add(BusinessPermissionTemplate.SharePermissions(permissions, projectMemberId, readOnly));

            return permissionsList;
        }

        /// <summary>
        /// Only the share group can become editable, which matches HubResetLmsManagerPermissions.
        /// </summary>
        private static IEnumerable<VMPermissionsGroup> BindHubLmsManagerPermission(IEnumerable<Entities.EntityProjectMemberPermission> permissions, Entities.EntityProject project, int projectMemberId)
        {
            var permissionsList = new List<VMPermissionsGroup>();
            var readOnly = !CanEditPermission(projectMemberId);
            permissionsList.Add(BusinessPermissionTemplate.LearnPermissions(permissions, projectMemberId, forceReadOnly: true));
            permissionsList.Add(BusinessPermissionTemplate.MemberPermissions(permissions, projectMemberId, forceReadOnly: true));
            permissionsList.Add(BusinessPermissionTemplate.CreationPermissions(permissions, projectMemberId, forceReadOnly: true));
            permissionsList.Add(BusinessPermissionTemplate.SharePermissions(permissions, projectMemberId, readOnly));

            return permissionsList;
        }

        /// <summary>
        /// Creation and share follow CanEditPermission, while learn and members stay read-only, in
        /// line with HubResetEducationalCreatorPermissions.
        /// </summary>
        private static IEnumerable<VMPermissionsGroup> BindHubEducationalCreatorPermission(IEnumerable<Entities.EntityProjectMemberPermission> permissions, Entities.EntityProject project, int projectMemberId)
        {
            var permissionsList = new List<VMPermissionsGroup>();
            var readOnly = !CanEditPermission(projectMemberId);
            permissionsList.Add(BusinessPermissionTemplate.LearnPermissions(permissions, projectMemberId, forceReadOnly: true));
            permissionsList.Add(BusinessPermissionTemplate.MemberPermissions(permissions, projectMemberId, forceReadOnly: true));
            permissionsList.Add(BusinessPermissionTemplate.CreationPermissions(permissions, projectMemberId, readOnly));
            permissionsList.Add(BusinessPermissionTemplate.SharePermissions(permissions, projectMemberId, readOnly));

            return permissionsList;
        }

        /// <summary>
        /// Every Hub group is forced read-only for members without a ranked Hub profile.
        /// </summary>
        private static IEnumerable<VMPermissionsGroup> BindHubUserPermission(IEnumerable<Entities.EntityProjectMemberPermission> permissions, Entities.EntityProject project, int projectMemberId)
        {
            return new List<VMPermissionsGroup>()
            {
                BusinessPermissionTemplate.LearnPermissions(permissions, projectMemberId, forceReadOnly: true),
                BusinessPermissionTemplate.MemberPermissions(permissions, projectMemberId, forceReadOnly: true),
                BusinessPermissionTemplate.CreationPermissions(permissions, projectMemberId, forceReadOnly: true),
                BusinessPermissionTemplate.SharePermissions(permissions, projectMemberId, forceReadOnly: true),
            };
        }

        /// <summary>
        /// Checks in order: the project owner, then a current PMROLE of Adm or Ads, then a rank
        /// comparison. For example, on a Learn project a current Cmn (2) editing a target Usr (1)
        /// gets true because 2 &gt; 1, while Tmn editing Tmn gets false because 3 &gt; 3 fails.
        /// </summary>
        private static bool CanEditPermission(int projectMemberId)
        {
            if (BusinessCommon.CurrentPMember.IsOwner)
                return true;
            var currentMemberProfil = BusinessProjectMember.GetExtProp(BusinessCommon.CurrentPMember.PMemberId, "PMROLE");
            if (currentMemberProfil == ProjectMemberStatuses.Adm || currentMemberProfil == ProjectMemberStatuses.Ads)
                return true;
            var targetProfil = BusinessProjectMember.GetExtProp(projectMemberId, "PMROLE");
            // The table is chosen by BusinessCommon.IsShare, not by project.Kind. When either
            // profile is empty, the method returns false without looking up ranks.
            var profilsLevel = BusinessCommon.IsShare ? profilsLevelHub : profilsLevelLearn;
            if (!string.IsNullOrEmpty(currentMemberProfil) && !string.IsNullOrEmpty(targetProfil))
            {
                // A code missing from the chosen table counts as 0. A target at 0 can be edited by
                // any ranked editor, and an editor at 0 can edit no one.
                int currentUserLevel = profilsLevel.ContainsKey(currentMemberProfil) ? profilsLevel[currentMemberProfil] : 0;
                int targetUserLevel = profilsLevel.ContainsKey(targetProfil) ? profilsLevel[targetProfil] : 0;
                return currentUserLevel > targetUserLevel;
            }
            return false;
        }

        /// <summary>
        /// This sets rights to the given value. It returns false and
        /// changes nothing when the member belongs to another project.
        /// </summary>
        public static bool UpdateProjectMemberPermission(int projectMemberId, string objectPermission, string actionPermission, bool allowed)
        {
            // The profile is recalculated after every accepted change, so removing one right can
            // lower the member's PMROLE in the same call.
            if (BusinessProjectMember.Get(projectMemberId).ProjectId == BusinessCommon.CurrentProjectId)
            {
                // The chosen right is set to the requested state.
                SetPermissionUnitary(projectMemberId, objectPermission, actionPermission, allowed);
                // mise à jour des autres permissions en fonction de celle selectionnée
                if (actionPermission == "MNG")
                {
                    // After MNG, the NEW, EDT and DEL rights are each set to the same state as
                    // MNG.
                    SetPermissionUnitary(projectMemberId, objectPermission, "NEW", allowed);
                    SetPermissionUnitary(projectMemberId, objectPermission, "EDT", allowed);
                    SetPermissionUnitary(projectMemberId, objectPermission, "DEL", allowed);
                }
                // The profile checks only ever move a member down the chain. Granting a right
                // therefore never raises the profile: an Ecr member who gains MBR/MNG stays Ecr.
                if (BusinessCommon.CurrentProject.Kind == ProjectKind.Hub) // Hub
                {
                    ///je mets à jour le Profile de l'utilisateur
                    CheckChangeProfilHub(projectMemberId);
                }
                else
                {
                    ///je mets à jour le Profile de l'utilisateur
                    CheckChangeProfilLearn(projectMemberId);
                }

                // True means the request applied to the current project, even when every right
                // already had the requested state and nothing was written.
                return true;
            }
            return false;
        }

        /// <summary>
        /// An Ads member who has no right on any learn or member object becomes Ecr, and then Lmm
        /// as well if no creation right remains. For example, an Ads member who loses the last MBR
        /// right but still holds SCP/NEW becomes Ecr. Lmm and other profiles are never changed
        /// here.
        /// </summary>
        private static void CheckChangeProfilHub(int projectMemberId)
        {
            //////////j'ai le profile ADMIN
            var projectMemberProfil = BusinessProjectMember.GetExtProp(projectMemberId, "PMROLE");
            if (projectMemberProfil == ProjectMemberStatuses.Ads)
            {
                ////je vérifie si il ne switch pas en Educational creator
                if (!HasPermissionInLearnOrMembers(projectMemberId))
                {
                    // When both checks fail, SetProfil is called first with Ecr and then with Lmm,
                    // and Lmm is the profile set last.
                    BusinessProjectMember.SetProfil(projectMemberId, ProjectMemberStatuses.Ecr, BusinessCommon.CurrentProjectId);
                    ////je vérifie si il ne switch pas en LMS manager
                    if (!HasPermissionInCreation(projectMemberId))
                    {
                        BusinessProjectMember.SetProfil(projectMemberId, ProjectMemberStatuses.Lmm, BusinessCommon.CurrentProjectId);
                    }
                }
            }
            else if (projectMemberProfil == ProjectMemberStatuses.Ecr)
            {
                ////je vérifie si il ne switch pas en LMS manager
                if (!HasPermissionInCreation(projectMemberId))
                {
                    BusinessProjectMember.SetProfil(projectMemberId, ProjectMemberStatuses.Lmm, BusinessCommon.CurrentProjectId);
                }
            }
        }

        /// <summary>
        /// Reads the current state and toggles only when it differs from the requested one. Asking
        /// for true on a right that is already granted does nothing. This matters because
        /// UpdatePermissionUnitary flips the right instead of setting it.
        /// </summary>
        private static void SetPermissionUnitary(int projectMemberId, string objectPermission, string actionPermission, bool allowed)
        {
            // Only a value of 1 counts as granted; every other value is treated as not granted.
            bool granted = ServicesPMember.GetPermission(objectPermission, actionPermission, projectMemberId, false, BusinessCommon.CurrentProjectId) == 1;
            if (granted != allowed)
            {
                UpdatePermissionUnitary(projectMemberId, objectPermission, actionPermission);
            }
        }

        private static bool HasPermissionInShare(int projectMemberId)
        {
            // Checks the same two objects, ERS and SLP, that ResetSharePermissions grants.
            return PermissionsService.HasPermissionInListObjects(projectMemberId, "ERS,SLP");
        }

        private static bool HasPermissionInCreation(int projectMemberId)
        {
            // A true result keeps an Ecr member at Ecr. For an Ads member it decides between Ecr
            // and Lmm once the learn and member rights are gone.
            return PermissionsService.HasPermissionInListObjects(projectMemberId, CreationObjectPermissions);
        }

        /// <summary>
        /// Flips one right. It first removes the cache entry whose key is built from the object,
        /// action, member and project; for ART, MNG, member 42 and project 7 the key is
        /// "CachedPermission_ART_MNG_42_7". It then re-reads the state, deletes the right if it was
        /// granted or sets it if not, and logs "disallowed" or "allowed". Calling it directly
        /// always toggles, so callers go through SetPermissionUnitary.
        /// </summary>
        private static void UpdatePermissionUnitary(int projectMemberId, string objectPermission, string actionPermission)
        {
            CacheManager<int>.Remove($"CachedPermission_{objectPermission}_{actionPermission}_{projectMemberId}_{BusinessCommon.CurrentProjectId}");
            if (ServicesPMember.GetPermission(objectPermission, actionPermission, projectMemberId, false, BusinessCommon.CurrentProjectId) == 1)
            {
                Services.ServicesPMember.DeletePermission(objectPermission, actionPermission, projectMemberId, false, Services.Common.CurrentProjectId);
                new TraceLogManager("disallowed", "pmember", projectMemberId, new { objectPermission, actionPermission }, false);
            }
            else
            {
                Services.ServicesPMember.SetPermission(objectPermission, actionPermission, true, projectMemberId, false, BusinessCommon.CurrentProjectId);
                new TraceLogManager("allowed", "pmember", projectMemberId, new { objectPermission, actionPermission }, false);
            }
        }

        /// <summary>
        /// Walks the Learn chain down from the member's current profile. For example, a Tmn member
        /// with no EVT or IDE right becomes Cmn, and then Usr if no animation object or CMC right
        /// remains. Usr is never changed.
        /// </summary>
        private static void CheckChangeProfilLearn(int projectMemberId)
        {
            var projectMemberProfil = BusinessProjectMember.GetExtProp(projectMemberId, "PMROLE");
            if (projectMemberProfil == ProjectMemberStatuses.Adm)
            {
                ////je vérifie si il ne switch pas en Training manager
                if (!HasPermissionInLearnOrMembers(projectMemberId))
                {
                    BusinessProjectMember.SetProfil(projectMemberId, ProjectMemberStatuses.Tmn, BusinessCommon.CurrentProjectId);
                    if (!HasPermissionInResourcesOrSessions(projectMemberId))
                    {
                        BusinessProjectMember.SetProfil(projectMemberId, ProjectMemberStatuses.Cmn, BusinessCommon.CurrentProjectId);
                        if (!HasPermissionInAnimationOrModeration(projectMemberId))
                        {
                            // This point is reached only when the member has lost every right in
                            // the learn, member, resource, session, animation and moderation
                            // checks. At that point SetProfil has been called three times, and Usr
                            // is the last profile set.
                            BusinessProjectMember.SetProfil(projectMemberId, ProjectMemberStatuses.Usr, BusinessCommon.CurrentProjectId);
                        }
                    }
                }
            }
            else if (projectMemberProfil == ProjectMemberStatuses.Tmn)
            {
                ////je vérifie si il ne switch pas en Community manager
                if (!HasPermissionInResourcesOrSessions(projectMemberId))
                {
                    BusinessProjectMember.SetProfil(projectMemberId, ProjectMemberStatuses.Cmn, BusinessCommon.CurrentProjectId);
                    if (!HasPermissionInAnimationOrModeration(projectMemberId))
                    {
                        BusinessProjectMember.SetProfil(projectMemberId, ProjectMemberStatuses.Usr, BusinessCommon.CurrentProjectId);
                    }
                }
            }
            else if (projectMemberProfil == ProjectMemberStatuses.Cmn)
            {
                if (!HasPermissionInAnimationOrModeration(projectMemberId))
                {
                    BusinessProjectMember.SetProfil(projectMemberId, ProjectMemberStatuses.Usr, BusinessCommon.CurrentProjectId);
                }
            }
        }

        private static bool HasPermissionInResourcesOrSessions(int projectMemberId)
        {
            // The object list is written out directly: EVT is the sessions object and IDE is the
            // resources object granted by the Reset helpers.
            return PermissionsService.HasPermissionInListObjects(projectMemberId, "EVT,IDE");
        }

        private static bool HasPermissionInLearnOrMembers(int projectMemberId)
        {
            // The joined list has twelve codes: the seven Learn objects followed by the five
            // member objects, separated by commas.
            return PermissionsService.HasPermissionInListObjects(projectMemberId, LearnObjectPermissions + "," + MembersObjectPermissions);
        }

        private static bool HasPermissionInAnimationOrModeration(int projectMemberId)
        {
            // The list has eight codes: the seven animation objects plus CMC for moderation.
            return PermissionsService.HasPermissionInListObjects(projectMemberId, AnimationObjectPermissions + ",CMC");
        }

        /// <summary>
        /// Reapplies each member's own current PMROLE profile through SetProfil. Members with an
        /// empty profile are skipped. The method always returns true.
        /// </summary>
        public static bool ResetPermissionUsersWithProfil()
        {
            var lstProjectMember = ServicesProject.GetAllProjectMembers(BusinessCommon.CurrentProjectId);
            foreach (var projectMember in lstProjectMember)
            {
                var profilId = BusinessProjectMember.GetExtProp(projectMember.PMemberId, "PMROLE");
                if (!string.IsNullOrEmpty(profilId))
                {
                    BusinessProjectMember.SetProfil(projectMember.PMemberId, profilId, projectMember.ProjectId);
                }
            }
            return true;
        }

        /// <summary>
        /// Ignores each member's current profile. Members whose "admin" extended property is
        /// exactly the string "true" get the admin profile, and everyone else gets Lmm or Usr,
        /// depending on BusinessCommon.IsShare. The method always returns true.
        /// </summary>
        public static bool ResetPermissionUsers()
        {
            var lstProjectMember = ServicesProject.GetAllProjectMembers(BusinessCommon.CurrentProjectId);
            var profilUser = BusinessCommon.IsShare ? ProjectMemberStatuses.Lmm : ProjectMemberStatuses.Usr; //Super user hub / Super user learn
            var profilAdmin = BusinessCommon.IsShare ? ProjectMemberStatuses.Ads : ProjectMemberStatuses.Adm;// Adminstrateur hub // Adminstrateur learn
            foreach (var projectMember in lstProjectMember)
            {
                // This is an exact, case-sensitive string comparison, so a value such as "True"
                // does not count as admin.
                var isAdminSpecial = Services.ServicesPMember.GetExtProp("admin", projectMember.PMemberId) == "true";
                if (isAdminSpecial)
                {
                    BusinessProjectMember.SetProfil(projectMember.PMemberId, profilAdmin, projectMember.ProjectId);
                }
                else
                {
                    BusinessProjectMember.SetProfil(projectMember.PMemberId, profilUser, projectMember.ProjectId);
                }
            }
            return true;
        }

        /// <summary>
        /// Détérmine si le user a accès au back-office suivant ses permissions
        /// </summary>
        public static bool HasAccessToBackoffice()
        {
            // Access is granted in three steps: first the ETIPI right or admin status, then a
            // PMROLE profile, then the role flags. The first step that passes returns true.
            if (BusinessCommon.HasETIPIRight() || BusinessCommon.CurrentPMemberIsAdmin)
            {
                return true;
            }
            var currentMemberProfil = BusinessProjectMember.GetExtProp(BusinessCommon.CurrentPMember.PMemberId, "PMROLE");
            // Ecr, Lmm and Usr are not in this list, so members with those profiles reach access
            // only through the role flags below.
            if (!string.IsNullOrWhiteSpace(currentMemberProfil) && (currentMemberProfil.Equals(ProjectMemberStatuses.Adm) || currentMemberProfil.Equals(ProjectMemberStatuses.Tmn) || currentMemberProfil.Equals(ProjectMemberStatuses.Cmn) || currentMemberProfil.Equals(ProjectMemberStatuses.Ads)))
            {
                return true;
            }
            var currentMemberFullProfil = BusinessProjectMember.GetRoles(BusinessCommon.CurrentPMember.PMemberId);
            // Passes when any one of the five flags is set. The two checks below can still refuse
            // a member in this branch.
            if (currentMemberFullProfil.HasFlag(ProjectMemberRole.Directory) || currentMemberFullProfil.HasFlag(ProjectMemberRole.Manager) || currentMemberFullProfil.HasFlag(ProjectMemberRole.Promoter) || currentMemberFullProfil.HasFlag(ProjectMemberRole.LikeSuperAdmin) || currentMemberFullProfil.HasFlag(ProjectMemberRole.CWS))
            {
                //On exclu l'offre MetaQuizz
                if (currentMemberFullProfil.Equals(ProjectMemberRole.Promoter) && !FeaturesManager.CommercialOffer.TMS.Enabled)
                {
                    // Equals needs an exact match, so only a member whose roles are Promoter alone
                    // is refused when the TMS offer is disabled. Promoter combined with Directory,
                    // for example, still gets true.
                    return false;
                }
                //On exclu l'offre Unless
                if (currentMemberFullProfil.Equals(ProjectMemberRole.Manager) && !FeaturesManager.CommercialOffer.TMS.Enabled)
                {
                    // This works the same way for Manager: only a member with exactly the Manager
                    // role is refused, and only while the TMS offer is disabled.
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Détérmine si le user a accès à panorama+ suivant ses permissions
        /// </summary>
        public static bool HasAccesToPanoramaPlus()
        {
            // The IsShare check runs first, so on a Hub project even admins and holders of the
            // ETIPI right are refused.
            if (BusinessCommon.IsShare)
            {
                return false;
            }
            if (BusinessCommon.HasETIPIRight() || BusinessCommon.CurrentPMemberIsAdmin)
            {
                return true;
            }
            var currentMemberProfil = BusinessProjectMember.GetExtProp(BusinessCommon.CurrentPMember.PMemberId, "PMROLE");
            // Tmn is not among the profiles with access by default. A Tmn member gets in only
            // through the Promoter or Manager role check below.
            if (!string.IsNullOrWhiteSpace(currentMemberProfil) && (currentMemberProfil.Equals(ProjectMemberStatuses.Adm) || currentMemberProfil.Equals(ProjectMemberStatuses.Cmn))) //Ces deux profils ont accès par défaut
            {
                return true;
            }
            // On exlue les autres par défaut mais on leurs attribue la visibilité s'ils sont promoter ou manager
            if (BusinessProjectMember.HasRole(BusinessCommon.CurrentPMember.PMemberId, ProjectMemberRole.Promoter) || BusinessProjectMember.HasRole(BusinessCommon.CurrentPMember.PMemberId, ProjectMemberRole.Manager))
            {
                return true;
            }
            // Reached when there is no profile match and neither role is held, which covers Usr
            // members and Tmn members without those roles.
            return false;
        }

        public static bool CanEditResourceOnHub(int resourceId, int projectMemberId, int projectId)
        {
            // projectMemberId is compared with the resource's AuthorId, with each co-author's
            // PMemberId, and with the super admin ids of projectId. Any one match allows editing.
            var resource = BusinessResource.Get(resourceId, true);
            var coAuthorsPmembers = BusinessResource.GetCoAuthor(resourceId).ToList();
            var superAdmins = BusinessMember.GetSuperAdmins(projectId);
            if (resource.AuthorId == projectMemberId || coAuthorsPmembers.Any(x => x.PMemberId == projectMemberId) ||
                superAdmins.Any(x => x == projectMemberId))
                return true;
            // Any member who is neither the author, nor a co-author, nor a super admin of the
            // given project is refused, whatever their PMROLE profile.
            return false;
        }
    }
}
