/*
 * Builds the permission groups for the back office. Each public method pairs a title key with a
 * fixed list of (object, action) pairs, and Group turns each pair into one row holding the
 * member's granted value for it. Pairs joins one object code to several actions. Objects applies
 * one action list to several object codes, object by object: Objects(Crud, "A", "B") gives A/MNG,
 * A/NEW, A/EDT, A/DEL, then the same four for B. A group is read-only when readOnly or
 * forceReadOnly is true.
 */
using System.Collections.Generic;
using System.Linq;
using Entities;
using Models.Areas.BackOffice;

namespace Business
{
    /// <summary>
    /// The permission groups shown in the back office: each group lists the (object, action) pairs that the matching
    /// Reset*Permissions of BusinessPermission grants, with the member's value for each (0 when not granted).
    /// </summary>
    public static class BusinessPermissionTemplate
    {
        /// <summary>
        /// The four actions that Objects gives to each object code; their order here is the order
        /// of each object's rows.
        /// </summary>
        static readonly string[] Crud = { "MNG", "NEW", "EDT", "DEL" };

        /// <summary>
        /// Seven object codes with four actions each, then one EMA/MNG row at the end: 7 × 4 + 1 =
        /// 29 rows.
        /// </summary>
        public static VMPermissionsGroup LearnPermissions(IEnumerable<EntityProjectMemberPermission> permissions, int projectMemberId, bool readOnly = false, bool forceReadOnly = false)
        {
            return Group("tPermissionsGroup_Learn", permissions, readOnly || forceReadOnly,
                Objects(Crud, "THM", "MOD", "CMP", "EDP", "TAG", "PRT", "RPA").Concat(Pairs("EMA", "MNG")));
        }

        /// <summary>
        /// Five object codes with four actions each: 20 rows.
        /// </summary>
        public static VMPermissionsGroup MemberPermissions(IEnumerable<EntityProjectMemberPermission> permissions, int projectMemberId, bool readOnly = false, bool forceReadOnly = false)
        {
            return Group("tPermissionsGroup_Members", permissions, readOnly || forceReadOnly, Objects(Crud, "MBR", "MBG", "ORG", "PRP", "EFC"));
        }

        /// <summary>
        /// A single object code, IDE, with seven actions: the four CRUD ones plus DPS and ASG.
        /// </summary>
        public static VMPermissionsGroup ResourcePermissions(IEnumerable<EntityProjectMemberPermission> permissions, int projectMemberId, bool readOnly = false, bool forceReadOnly = false)
        {
            return Group("tPermissionsGroup_Resources", permissions, readOnly || forceReadOnly, Pairs("IDE", "MNG", "NEW", "EDT", "DEL", "DPS", "ASG"));
        }

        public static VMPermissionsGroup SessionsPermissions(IEnumerable<EntityProjectMemberPermission> permissions, int projectMemberId, bool readOnly = false, bool forceReadOnly = false)
        {
            return Group("tPermissionsGroup_Sessions", permissions, readOnly || forceReadOnly, Pairs("EVT", "NEW", "ADM"));
        }

        /// <summary>
        /// Eight object codes with four actions each make 32 rows, followed by single MNG rows for
        /// EVA, EVF and EVQ: 35 rows.
        /// </summary>
        public static VMPermissionsGroup AnimationsPermissions(IEnumerable<EntityProjectMemberPermission> permissions, int projectMemberId, bool readOnly = false, bool forceReadOnly = false)
        {
            return Group("tPermissionsGroup_Animations", permissions, readOnly || forceReadOnly,
                Objects(Crud, "ART", "NWL", "EMP", "BAD", "EXP", "CMU", "BOK", "SIP").Concat(Pairs("EVA", "MNG")).Concat(Pairs("EVF", "MNG")).Concat(Pairs("EVQ", "MNG")));
        }

        public static VMPermissionsGroup ModerationPermissions(IEnumerable<EntityProjectMemberPermission> permissions, int projectMemberId, bool readOnly = false, bool forceReadOnly = false)
        {
            return Group("tPermissionsGroup_Moderation", permissions, readOnly || forceReadOnly, Pairs("CMC", "DEL"));
        }

        /// <summary>
        /// Six object codes with four actions each: 24 rows.
        /// </summary>
        public static VMPermissionsGroup CreationPermissions(IEnumerable<EntityProjectMemberPermission> permissions, int projectMemberId, bool readOnly = false, bool forceReadOnly = false)
        {
            return Group("tPermissionsGroup_Creation", permissions, readOnly || forceReadOnly, Objects(Crud, "SCP", "IDE", "SGP", "DRS", "ACS", "AST"));
        }

        public static VMPermissionsGroup SharePermissions(IEnumerable<EntityProjectMemberPermission> permissions, int projectMemberId, bool readOnly = false, bool forceReadOnly = false)
        {
            return Group("tPermissionsGroup_Share", permissions, readOnly || forceReadOnly, Objects(Crud, "ERS", "SLP"));
        }

        /// <summary>
        /// Gives one pair per action in the order given, all with the same object code; no actions
        /// gives an empty sequence.
        /// </summary>
        static IEnumerable<(string Object, string Action)> Pairs(string objectCode, params string[] actions)
        {
            return actions.Select(action => (objectCode, action));
        }

        /// <summary>
        /// Object-major: all actions of the first code, then all actions of the next.
        /// </summary>
        static IEnumerable<(string Object, string Action)> Objects(string[] actions, params string[] objectCodes)
        {
            return objectCodes.SelectMany(objectCode => Pairs(objectCode, actions));
        }

        static VMPermissionsGroup Group(string titleKey, IEnumerable<EntityProjectMemberPermission> permissions, bool readOnly, IEnumerable<(string Object, string Action)> pairs)
        {
            // Turned into a list once, so the lookup for each row reads a list and not the source
            // again; null permissions leaves every value at 0.
            var granted = (permissions ?? Enumerable.Empty<EntityProjectMemberPermission>()).ToList();
            // Rows follow the template's order, not the order of the grants. Where several grants
            // match a pair, FirstOrDefault takes the first one in list order. A grant whose pair
            // is not in the template gets no row.
            return new VMPermissionsGroup
            {
                Title = Services.Common.GetLocString(titleKey),
                ReadOnly = readOnly,
                Permissions = pairs.Select(p => new EntityProjectMemberPermission
                {
                    ObjectPermission = p.Object,
                    ActionPermission = p.Action,
                    Value = granted.FirstOrDefault(g => g.ObjectPermission == p.Object && g.ActionPermission == p.Action)?.Value ?? 0
                }).ToList()
            };
        }
    }
}
