/*
 * Data access for project members, built on shared SQL fragments. PMSelect reads a member with
 * names, culture and flags, OrgSelect reads organisations with a translation joined for @lng, and
 * Visible and MessageVisible are where-clause fragments that need @pmId and decide which ideas and
 * messages that member may see: his own, those without a destination list, or those sent to a list
 * he is on. Most idea and message queries here append one of these fragments, so changing one
 * changes visibility in all of them. Get composes a full member from several queries, and
 * GetLongCached keeps that result in a process-wide dictionary for 30 minutes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Entities;
using kernel.Enums;

namespace Services
{
    /// <summary>
    /// Data access of project members: membership, extended properties, roles, permissions, organisations, event
    /// registrations and the ideas and messages a project member can see.
    /// </summary>
    public static class ServicesPMember
    {
        /// <summary>
        /// Store key handed to ExtPropStore; CheckExistExtProp and the lookups below query
        /// ProjectMemberExtProp directly, so the table name appears in both places.
        /// </summary>
        internal const string Store = "ProjectMemberExtProp:pm_id";

        /// <summary>
        /// trim keeps a missing name from leaving a stray space, e.g. fname null and lname "Doe"
        /// give full_name "Doe"; the project member's culture wins over the member's. The text has
        /// no where clause, so callers append one (or a join) starting with a space.
        /// </summary>
        internal const string PMSelect =
            "select pm.pm_id as p_member_id, pm.project_id, pm.member_id, m.email, m.fname as first_name, m.lname as last_name, " +
            "trim(coalesce(m.fname, '') || ' ' || coalesce(m.lname, '')) as full_name, " +
            "trim(coalesce(m.lname, '') || ' ' || coalesce(m.fname, '')) as reverted_full_name, " +
            "coalesce(pm.culture, m.culture) as culture, pm.disabled <> 0 as is_disabled, pm.ishidden <> 0 as is_hidden, " +
            "pm.isowner <> 0 as is_owner from ProjectMember pm join Member m on m.member_id = pm.member_id";

        internal const string OrgSelect =
            "select o.org_id as organization_id, o.project_id, coalesce(o.parent_org, 0) as parent_organisation_id, o.label, " +
            "coalesce(ol.value, o.label) as translated_label, o.ext_id, o.label || ' (' || coalesce(o.ext_id, '') || ')' as label_and_ext_id, " +
            "o.disabled <> 0 as is_disabled, coalesce(o.listid, 0) as list_id from Organisation o " +
            "left join ObjectLng ol on ol.kind = 'Organisation' and ol.field = 'label' and ol.object_id = o.org_id and ol.lng = @lng";

        /// <summary>Published ideas with no destination, written by the member, or sent to one of the member's lists.</summary>
        internal const string Visible =
            "i.published <> 0 and (i.author_id = @pmId or not exists (select 1 from IdeaList d where d.idea_id = i.idea_id) " +
            "or exists (select 1 from IdeaList d join PMList p on p.list_id = d.list_id where d.idea_id = i.idea_id and p.pm_id = @pmId))";

        /// <summary>
        /// Unlike Visible this has no published check; it is wrapped in parentheses so it can be
        /// and-ed. Example: a message sent to list 4 is visible to member 10 only when PMList holds
        /// (4, 10), or when member 10 wrote it.
        /// </summary>
        const string MessageVisible =
            "(m.author_id = @pmId or not exists (select 1 from MessageList d where d.message_id = m.message_id) " +
            "or exists (select 1 from MessageList d join PMList p on p.list_id = d.list_id where d.message_id = m.message_id and p.pm_id = @pmId))";

        /// <summary>
        /// Built from ServicesMessage.Columns, so messages read here map the same columns as in
        /// ServicesMessage.
        /// </summary>
        static string MessageSelect => "select " + ServicesMessage.Columns + " from Message m";

        /// <summary>
        /// Resolves a member's project for the methods that are given no project id.
        /// </summary>
        static int ProjectOf(int pmId) => Db.Scalar<int>("select project_id from ProjectMember where pm_id = @pmId", new { pmId });

        /// <summary>The project member with its member, organisations, competencies and extended properties.</summary>
        public static EntityPMember Get(int projectMemberId)
        {
            // GetSimple runs first, and a missing member stops before the four further queries.
            var projectMember = GetSimple(projectMemberId);
            if (projectMember == null)
                return null;
            projectMember.Member = ServicesMember.Get(projectMember.MemberId);
            // Organisation labels are translated into the member's culture, or read untranslated
            // when it has none.
            projectMember.Organizations = GetOrganisations(projectMemberId, projectMember.Culture ?? "");
            projectMember.Competencies = Db.Query<EntityCompetency>(
                "select c.competencies_id, c.ext_id, c.label, c.descriptif, c.type, c.disabled <> 0 as disabled from PMCompetencies x " +
                "join Competencies c on c.competencies_id = x.competencies_id where x.pm_id = @projectMemberId order by c.label", new { projectMemberId });
            // TranslatedValue is filled with the raw value; no translation is looked up here.
            projectMember.ExtendedProperties = GetExtProps(projectMemberId)
                .Select(x => new EntityExtentedProperty { Key = x.Key, Value = x.Value, TranslatedValue = x.Value }).ToList();
            return projectMember;
        }

        /// <summary>
        /// Same as Get: it always reads the database and never touches LongCache.
        /// </summary>
        public static EntityPMember GetWithoutCache(int projectMemberId) => Get(projectMemberId);

        public static EntityPMember GetSimple(int projectMemberId) =>
            Db.First<EntityPMember>(PMSelect + " where pm.pm_id = @projectMemberId", new { projectMemberId });

        /// <summary>
        /// Keyed by project member id, each value pairs an expiry time with the entity. No code
        /// here removes entries, only overwrites them, and the same entity instance is handed to
        /// every caller, so changing a returned object changes the cached one.
        /// </summary>
        static readonly ConcurrentDictionary<int, Tuple<DateTime, EntityPMember>> LongCache = new ConcurrentDictionary<int, Tuple<DateTime, EntityPMember>>();

        /// <summary>The project member as Get reads it, kept 30 minutes in memory.</summary>
        public static EntityPMember GetLongCached(int projectMemberId)
        {
            // An expired entry is read again, e.g. one cached at 10:00 expires at 10:30 and a call
            // at 10:31 queries anew.
            if (LongCache.TryGetValue(projectMemberId, out var cached) && cached.Item1 > DateTime.Now)
                return cached.Item2;
            var projectMember = Get(projectMemberId);
            // A missing member is not cached, so each call for it queries again.
            if (projectMember != null)
                LongCache[projectMemberId] = Tuple.Create(DateTime.Now.AddMinutes(30), projectMember);
            return projectMember;
        }

        /// <summary>
        /// A null sequence gives an empty list; each member is reread with Get, several queries
        /// apiece, and the original is kept when Get finds nothing.
        /// </summary>
        public static List<EntityPMember> MapDelegates(IEnumerable<EntityPMember> projectMembers) =>
            (projectMembers ?? Enumerable.Empty<EntityPMember>()).Select(x => Get(x.PMemberId) ?? x).ToList();

        /// <summary>
        /// An empty keyword matches every member of the project; otherwise it is a case-insensitive
        /// substring of the email or of "first last", e.g. "ann d" matches Ann Doe. A ProjectId of
        /// 0 or less falls back to Common.CurrentProjectId.
        /// </summary>
        public static IEnumerable<EntityPMember> Filter(EntitySearchMember search) =>
            Db.Query<EntityPMember>(PMSelect +
                " where pm.project_id = @projectId and (@term = '' or m.email ilike '%' || @term || '%' " +
                "or (coalesce(m.fname, '') || ' ' || coalesce(m.lname, '')) ilike '%' || @term || '%') order by m.lname, m.fname",
                new { projectId = search.ProjectId > 0 ? search.ProjectId : Common.CurrentProjectId, term = search.Keyword ?? "" });

        /// <summary>
        /// Only the disabled flag changes; roles, permissions and memberships stay.
        /// </summary>
        public static void Revoke(int projectMemberId) =>
            Db.Execute("update ProjectMember set disabled = 1 where pm_id = @projectMemberId", new { projectMemberId });

        public static void UnRevoke(int projectMemberId) =>
            Db.Execute("update ProjectMember set disabled = 0 where pm_id = @projectMemberId", new { projectMemberId });

        /// <summary>The value of the member's extended property; an empty string when it has none (callers compare and parse it directly).</summary>
        public static string GetExtProp(string key, int projectMemberId) => ExtPropStore.Get(Store, key, projectMemberId) ?? string.Empty;

        public static List<KeyValuePair<string, string>> GetExtProps(int projectMemberId) => ExtPropStore.GetAll(Store, projectMemberId);

        public static void SetExtProp(string key, string value, int projectMemberId) => ExtPropStore.Set(Store, key, value, projectMemberId);

        public static void DropExtProp(string key, int projectMemberId) => ExtPropStore.Drop(Store, key, projectMemberId);

        /// <summary>
        /// Tells whether any member holds this key and value; a given projectMemberId is left out
        /// so his own value does not count, and null checks everyone. The ::int cast lets Postgres
        /// type a null parameter.
        /// </summary>
        public static bool CheckExistExtProp(string key, string value, int? projectMemberId = null) =>
            Db.Scalar<bool>("select exists (select 1 from ProjectMemberExtProp where ep_key = @key and ep_value = @value and (@pmId::int is null or pm_id <> @pmId))",
                new { key, value, pmId = projectMemberId });

        /// <summary>
        /// Only members of the given project are returned, one id per matching row.
        /// </summary>
        public static List<int> GetProjectMemberIdByExtProp(int projectId, string key, string value) =>
            Db.Query<int>("select e.pm_id from ProjectMemberExtProp e join ProjectMember pm on pm.pm_id = e.pm_id " +
                "where pm.project_id = @projectId and e.ep_key = @key and e.ep_value = @value", new { projectId, key, value });

        /// <summary>
        /// coalesce gives 0 when nothing matches; projectId 0 searches every project, and the
        /// lowest pm_id wins among several matches.
        /// </summary>
        public static int GetMemberIdByExtProp(string key, string value, int projectId = 0) =>
            Db.Scalar<int>("select coalesce((select pm.member_id from ProjectMemberExtProp e join ProjectMember pm on pm.pm_id = e.pm_id " +
                "where (@projectId = 0 or pm.project_id = @projectId) and e.ep_key = @key and e.ep_value = @value order by pm.pm_id limit 1), 0)",
                new { key, value, projectId });

        /// <summary>Gives the project member the permissions of the role (RolePermission rows of the project).</summary>
        public static void ApplyRole(string role, int projectMemberId, int projectId)
        {
            // A projectId of 0 or less is replaced with the member's own project.
            if (projectId <= 0)
                projectId = ProjectOf(projectMemberId);
            // Every permission of the member in the project is deleted first, so permissions set
            // one by one with SetPermission are replaced by the role's.
            Db.Execute("delete from PMPermission where pm_id = @projectMemberId and project_id = @projectId", new { projectMemberId, projectId });
            // Each RolePermission row of the role is copied with allowed 1; role must equal the
            // stored role text exactly.
            Db.Execute("insert into PMPermission (pm_id, project_id, object, action, allowed) " +
                "select @projectMemberId, @projectId, object, action, 1 from RolePermission where project_id = @projectId and role = @role",
                new { projectMemberId, projectId, role });
        }

        /// <summary>
        /// 0 when no row exists, otherwise the stored allowed value.
        /// </summary>
        public static int GetPermission(string objectPermission, string actionPermission, int projectMemberId, bool useCache, int projectId) =>
            Db.Scalar<int>("select coalesce((select allowed from PMPermission where pm_id = @projectMemberId and project_id = @projectId " +
                "and object = @objectPermission and action = @actionPermission), 0)",
                new { objectPermission, actionPermission, projectMemberId, projectId });

        /// <summary>
        /// Upserts on (pm_id, project_id, object, action), storing true as 1 and false as 0, so the
        /// row exists afterwards either way.
        /// </summary>
        public static void SetPermission(string objectPermission, string actionPermission, bool allowed, int projectMemberId, bool useCache, int projectId) =>
            Db.Execute("insert into PMPermission (pm_id, project_id, object, action, allowed) values (@projectMemberId, @projectId, @objectPermission, @actionPermission, @allowed) " +
                "on conflict (pm_id, project_id, object, action) do update set allowed = excluded.allowed",
                new { objectPermission, actionPermission, allowed = allowed ? 1 : 0, projectMemberId, projectId });

        public static void DeletePermission(string objectPermission, string actionPermission, int projectMemberId, bool useCache, int projectId) =>
            Db.Execute("delete from PMPermission where pm_id = @projectMemberId and project_id = @projectId and object = @objectPermission and action = @actionPermission",
                new { objectPermission, actionPermission, projectMemberId, projectId });

        /// <summary>
        /// The role column holds the enum's integer value; a missing member gives 0.
        /// </summary>
        public static ProjectMemberRole GetRoles(int projectMemberId) =>
            (ProjectMemberRole)Db.Scalar<int>("select coalesce((select role from ProjectMember where pm_id = @projectMemberId), 0)", new { projectMemberId });

        /// <summary>
        /// true when the member row was updated.
        /// </summary>
        public static bool SetRoles(int projectMemberId, ProjectMemberRole role) =>
            Db.Execute("update ProjectMember set role = @role where pm_id = @projectMemberId", new { projectMemberId, role = (int)role }) > 0;

        public static bool DeleteRole(int projectMemberId) =>
            Db.Execute("update ProjectMember set role = 0 where pm_id = @projectMemberId", new { projectMemberId }) > 0;

        /// <summary>
        /// The bitwise test requires every flag of role: a role of 6 (flags 2 and 4) matches a
        /// stored 7 but not a stored 2. Disabled members are left out.
        /// </summary>
        public static List<EntityPMember> GetProjectMembersByRole(int projectId, ProjectMemberRole role) =>
            Db.Query<EntityPMember>(PMSelect + " where pm.project_id = @projectId and (pm.role & @role) = @role and pm.disabled = 0",
                new { projectId, role = (int)role });

        /// <summary>
        /// Adding a member already linked to the unit only updates his role.
        /// </summary>
        public static void AddOrganisation(int organisationId, int role, int projectMemberId) =>
            Db.Execute("insert into PMemberOrganisation (pm_id, org_id, role) values (@projectMemberId, @organisationId, @role) " +
                "on conflict (pm_id, org_id) do update set role = excluded.role", new { projectMemberId, organisationId, role });

        public static void RemoveOrganisation(int organisationId, int projectMemberId) =>
            Db.Execute("delete from PMemberOrganisation where pm_id = @projectMemberId and org_id = @organisationId", new { projectMemberId, organisationId });

        /// <summary>
        /// Reads every role without the lowest-unit filter, translating labels into culture.
        /// </summary>
        public static List<EntityOrganization> GetOrganisations(int projectMemberId, string culture) =>
            GetOrganisations(projectMemberId, false, null, culture);

        /// <summary>The member's organisations, with the given role only when one is given; isTheLowest keeps those without a child among them.</summary>
        public static List<EntityOrganization> GetOrganisations(int projectMemberId, bool isTheLowest = false, OrganizationMemberRole? role = null, string lng = "")
        {
            // A null role matches every role and a null lng becomes "", which OrgSelect still
            // needs as a parameter.
            var organisations = Db.Query<EntityOrganization>(OrgSelect +
                " join PMemberOrganisation po on po.org_id = o.org_id where po.pm_id = @projectMemberId and (@role::int is null or po.role = @role) order by o.label",
                new { projectMemberId, role = (int?)role, lng = lng ?? "" });
            if (isTheLowest)
                organisations = organisations.Where(o => !organisations.Any(c => c.ParentOrganisationId == o.OrganizationId)).ToList();
            return organisations;
        }

        /// <summary>
        /// Checks the exact role on that unit only, not on its parents or children.
        /// </summary>
        public static bool HasRoleOnOrganization(int projectMemberId, int organisationId, OrganizationMemberRole role) =>
            Db.Scalar<bool>("select exists (select 1 from PMemberOrganisation where pm_id = @projectMemberId and org_id = @organisationId and role = @role)",
                new { projectMemberId, organisationId, role = (int)role });

        /// <summary>
        /// projectId 0 matches every project; members of the unit and of every unit from
        /// dbo.GetOrgChildren are returned.
        /// </summary>
        public static List<EntityPMember> GetProjectMembersByOrganizationId(int projectId, int organizationId) =>
            Db.Query<EntityPMember>(PMSelect + " join PMemberOrganisation po on po.pm_id = pm.pm_id " +
                "where (@projectId = 0 or pm.project_id = @projectId) and po.org_id in (select org_id from dbo.GetOrgChildren(@organizationId))",
                new { projectId, organizationId });

        /// <summary>
        /// The job is the member's 'Job' extended property; only direct members of the unit are
        /// checked.
        /// </summary>
        public static List<int> GetProjectMemberByOrganisationAndJob(int organisationId, string job) =>
            Db.Query<int>("select po.pm_id from PMemberOrganisation po join ProjectMemberExtProp e on e.pm_id = po.pm_id " +
                "where po.org_id = @organisationId and e.ep_key = 'Job' and e.ep_value = @job", new { organisationId, job });

        /// <summary>
        /// The boolean of is_system is compared with system, so the default false returns only
        /// non-system lists.
        /// </summary>
        public static List<EntityList> GetLists(int projectMemberId, bool system = false) =>
            Db.Query<EntityList>("select l.list_id, l.project_id, l.author_id, l.title, l.description, l.ext_id, l.is_dynamic <> 0 as is_dynamic, " +
                "l.is_system <> 0 as is_system, l.sql_request from List l join PMList p on p.list_id = l.list_id " +
                "where p.pm_id = @projectMemberId and (l.is_system <> 0) = @system order by l.title", new { projectMemberId, system });

        /// <summary>
        /// Takes a member id, not a project member id.
        /// </summary>
        public static List<EntityMemberBadge> GetBadges(int memberId) =>
            Db.Query<EntityMemberBadge>("select mb.member_badge_id, mb.member_id, mb.badge_id, mb.badge_scale_id, mb.cdate as creation_date " +
                "from MemberBadge mb where mb.member_id = @memberId order by mb.cdate", new { memberId });

        /// <summary>
        /// Visible requires publication, so an unpublished idea gives false even for its author.
        /// </summary>
        public static bool HasIdeaAccess(int ideaId, int projectMemberId) =>
            Db.Scalar<bool>("select exists (select 1 from Idea i where i.idea_id = @ideaId and " + Visible + ")", new { ideaId, pmId = projectMemberId });

        /// <summary>
        /// Counts the member's 'viewed' trace rows for the idea in that project.
        /// </summary>
        public static int GetPersonalViewCount(int projectMemberId, int ideaId, int projectId) =>
            Db.Scalar<int>("select count(*)::int from TraceLog where pm_id = @projectMemberId and project_id = @projectId and verb = 'viewed' and object = 'idea' and object_id = @ideaId",
                new { projectMemberId, ideaId, projectId });

        /// <summary>
        /// Keyed on the member, not the project member, so views from any project count; null when
        /// none exists.
        /// </summary>
        public static DateTime? GetLastResourceViewed(int memberId, int resourceId) =>
            Db.Scalar<DateTime?>("select max(cdate) from TraceLog where member_id = @memberId and verb = 'viewed' and object = 'idea' and object_id = @resourceId",
                new { memberId, resourceId });

        public static DateTime? GetLastResourceLaunched(int memberId, int resourceId) =>
            Db.Scalar<DateTime?>("select max(cdate) from TraceLog where member_id = @memberId and verb = 'launched' and object = 'idea' and object_id = @resourceId",
                new { memberId, resourceId });

        /// <summary>The member's assignment (resource training) of that id, with the resource title.</summary>
        public static EntityIdeaAsgn GetIdeaAsgn(int projectMemberId, int ideaAsgnId) =>
            Db.First<EntityIdeaAsgn>("select a.ideaasgn_id as idea_asgn_id, a.idea_id, a.pm_id as project_member_id, a.event_id, a.status, a.status_date, a.score::int as score, " +
                "a.score_date, a.elapsedtime, a.target_date, i.title from IdeaAsgn a join Idea i on i.idea_id = a.idea_id where a.pm_id = @projectMemberId and a.ideaasgn_id = @ideaAsgnId",
                new { projectMemberId, ideaAsgnId });

        /// <summary>
        /// Every idea by the member, published or not, newest first.
        /// </summary>
        public static List<EntityIdea> GetIdeas(int projectMemberId) =>
            Db.Query<EntityIdea>(ServicesProject.IdeaSelect + " where i.author_id = @projectMemberId order by i.cdate desc", new { projectMemberId });

        public static int GetNbComments(int projectMemberId) =>
            Db.Scalar<int>("select count(*)::int from IdeaComment where author_id = @projectMemberId", new { projectMemberId });

        public static int GetPMemberNbIdeaLikes(int projectMemberId) =>
            Db.Scalar<int>("select count(*)::int from IdeaLike l join Idea i on i.idea_id = l.idea_id where i.author_id = @projectMemberId", new { projectMemberId });

        public static int GetNbLikesOnCommentFromPosts(int projectMemberId) =>
            Db.Scalar<int>("select count(*)::int from CommentLike l join IdeaComment c on c.comment_id = l.comment_id where c.author_id = @projectMemberId", new { projectMemberId });

        /// <summary>
        /// An ideaId of 0 returns the member's comments on all ideas, every column of IdeaComment.
        /// </summary>
        public static DataSet GetAllComments(int ideaId, int projectMemberId) =>
            DataSetQuery.Fill("select c.* from IdeaComment c where (@ideaId = 0 or c.idea_id = @ideaId) and c.author_id = @projectMemberId order by c.cdate desc",
                new { ideaId, projectMemberId });

        public static DataSet GetPortfolio(string kind, int projectMemberId)
        {
            // Any kind other than "commented" reads IdeaMark rows; the table and column put into
            // the SQL come only from these literals, never from kind itself.
            var table = kind == "commented" ? "IdeaComment" : "IdeaMark";
            var column = kind == "commented" ? "author_id" : "pm_id";
            // distinct lists an idea commented several times once, and Visible leaves out ideas
            // the member cannot see.
            var ids = Db.Query<int>($"select distinct x.idea_id from {table} x join Idea i on i.idea_id = x.idea_id where x.{column} = @pmId and " + Visible,
                new { pmId = projectMemberId });
            return ServicesProject.IdsToDataSet(ids);
        }

        /// <summary>
        /// Latest activity the member can see over the last 30 days: new ideas (I), idea comments (IC), articles (A), article comments (AC),
        /// signatures to give (SIGNATURE) and notifications sent to the member; columns oType, oId, title, ccount, isNew (1 when after the last connection).
        /// </summary>
        public static DataSet GetNotificationForLatestActivity(int projectMemberId, string culture = "", bool lngNullAllowed = true) =>
            DataSetQuery.Fill("with me as (select pm.pm_id, pm.project_id, coalesce(m.lastconn, '-infinity'::timestamp) as lastconn from ProjectMember pm " +
                "join Member m on m.member_id = pm.member_id where pm.pm_id = @pmId), acts as (" +
                "select 'I' as otype, i.idea_id as oid, i.title, 1 as ccount, i.cdate as odate from Idea i, me where i.project_id = me.project_id and " + Visible +
                " and (@lng = '' or i.language = @lng or (@nullAllowed and i.language is null)) " +
                "union all select 'IC', i.idea_id, i.title, count(*)::int, max(c.cdate) from IdeaComment c join Idea i on i.idea_id = c.idea_id, me " +
                "where i.project_id = me.project_id and c.author_id <> @pmId and " + Visible + " group by i.idea_id, i.title " +
                "union all select 'A', m.message_id, m.title, 1, m.cdate from Message m, me where m.project_id = me.project_id and m.type = 'A' and " + MessageVisible +
                " union all select 'AC', m.message_id, m.title, count(*)::int, max(c.cdate) from MessageComment c join Message m on m.message_id = c.message_id, me " +
                "where m.project_id = me.project_id and m.type = 'A' and c.author_id <> @pmId and " + MessageVisible + " group by m.message_id, m.title " +
                "union all select 'SIGNATURE', s.signature_id, coalesce(s.comment, ''), 1, s.cdate from Signature s where s.pm_id = @pmId and not s.is_signed and not s.is_disabled " +
                "union all select upper(n.kind), n.object_id, '', 1, n.cdate from Notification n where n.pm_id = @pmId) " +
                "select acts.otype as \"oType\", acts.oid as \"oId\", acts.title, acts.ccount, (acts.odate > me.lastconn)::int as \"isNew\" from acts, me " +
                "where acts.odate > now() - interval '30 days' order by acts.odate desc limit 50",
                new { pmId = projectMemberId, lng = culture ?? "", nullAllowed = lngNullAllowed });

        public static List<EntityTag> GetUsedCategoryTree(int systemTagId, string culture, int projectMemberId, string extProp = "", string extPropValue = "") =>
            Db.Query<EntityTag>(ServicesProject.TagSelect +
                " where t.type = 1 and t.project_id = (select project_id from ProjectMember where pm_id = @pmId) and exists (select 1 from IdeaCategory c join Idea i on i.idea_id = c.idea_id where c.tag_id = t.tag_id and " + Visible +
                " and (@systemTagId = 0 or exists (select 1 from IdeaTag st where st.idea_id = i.idea_id and st.tag_id = @systemTagId)) " +
                "and (@extProp = '' or exists (select 1 from IdeaExtProp e where e.idea_id = i.idea_id and e.ep_key = @extProp and e.ep_value = @extPropValue))) " +
                "order by coalesce(tt.value, t.label)",
                new { lng = culture ?? "", pmId = projectMemberId, systemTagId, extProp = extProp ?? "", extPropValue = extPropValue ?? "" });

        /// <summary>
        /// The project comes from the member.
        /// </summary>
        public static List<EntityTag> GetCategoryTree(int rootCategoryId, string culture, int projectMemberId) =>
            ServicesProject.GetCategoryTree(culture, rootCategoryId, ProjectOf(projectMemberId));

        public static List<EntityTag> GetRootCategoryTree(string culture, int projectMemberId) =>
            ServicesProject.GetRootCategoryTree(ProjectOf(projectMemberId), false, culture);

        /// <summary>
        /// System tags are those of type 2 or more with at least one visible idea; limit with null
        /// (rowCount 0 or less) means no limit in Postgres.
        /// </summary>
        public static List<EntitySysTag> GetUsedSystemTags(int rowCount, int projectId, int projectMemberId, bool guestModeSessionEnabled = false) =>
            Db.Query<EntitySysTag>("select t.tag_id, t.tag_id as sys_tag_id, t.project_id, t.ext_id, t.label, t.type, true as is_system from Tag t " +
                "where t.project_id = @projectId and t.type >= 2 and exists (select 1 from IdeaTag it join Idea i on i.idea_id = it.idea_id where it.tag_id = t.tag_id and " + Visible + ") " +
                "order by t.label limit case when @rowCount > 0 then @rowCount end",
                new { rowCount, projectId, pmId = projectMemberId });

        /// <summary>
        /// ProjectMemberId serves both as bookmark owner and as the member whose visibility
        /// applies; the ids are turned into a DataSet.
        /// </summary>
        public static DataSet GetFilteredIdeas(EntityResourceSearch search) =>
            ServicesProject.IdsToDataSet(GetFilteredIdeas(search.TagList, search.Keywords, search.AuthorId, search.Status, search.Bookmarked,
                search.ProjectMemberId, search.RowCount, search.Highlighted, search.ExtendedPropertyKey, search.ExtendedPropertyValue, search.Language,
                search.ProjectId, search.ProjectMemberId, false));

        /// <summary>
        /// Only tags filter here; every other criterion is left empty or off.
        /// </summary>
        public static IEnumerable<int> GetFilteredIdeas(string tagList, int projectId, int projectMemberId) =>
            GetFilteredIdeas(tagList, string.Empty, 0, string.Empty, false, projectMemberId, 0, false, string.Empty, string.Empty, string.Empty, projectId, projectMemberId, false);

        /// <summary>Ideas the project member can see, filtered by tags, keyword (in the title, content or a comment), author, status, bookmark, highlight, extended property and language.</summary>
        public static IEnumerable<int> GetFilteredIdeas(string tagList, string keyword, int authorId, string status, bool bookmarked, int bookmarkPMemberId,
            int rowCount, bool highlighted, string extPropKey, string extPropValue, string lng, int projectId, int projectMemberId, bool shareProject) =>
            Db.Query<int>("select i.idea_id from Idea i where i.project_id = @projectId and " + Visible +
                " and (cardinality(@tags) = 0 or exists (select 1 from IdeaTag it where it.idea_id = i.idea_id and it.tag_id = any(@tags)) " +
                "or exists (select 1 from IdeaCategory ic where ic.idea_id = i.idea_id and ic.tag_id = any(@tags))) " +
                "and (@keyword = '' or i.title ilike '%' || @keyword || '%' or i.content ilike '%' || @keyword || '%' " +
                "or exists (select 1 from IdeaComment c where c.idea_id = i.idea_id and c.content ilike '%' || @keyword || '%')) " +
                "and (@authorId = 0 or i.author_id = @authorId) and (@status = '' or i.status::text = @status) " +
                "and (not @bookmarked or exists (select 1 from IdeaMark b where b.idea_id = i.idea_id and b.pm_id = @bookmarkPMemberId)) " +
                "and (not @highlighted or i.highlighted <> 0) " +
                "and (@key = '' or exists (select 1 from IdeaExtProp e where e.idea_id = i.idea_id and e.ep_key = @key and e.ep_value = @value)) " +
                "and (@lng = '' or i.language = @lng or i.language is null) order by i.cdate desc limit case when @rowCount > 0 then @rowCount end",
                new
                {
                    projectId = projectId > 0 ? projectId : Common.CurrentProjectId,
                    pmId = projectMemberId,
                    tags = ServicesProject.ParseIds(tagList),
                    keyword = keyword ?? "",
                    authorId,
                    status = status ?? "",
                    bookmarked,
                    bookmarkPMemberId,
                    highlighted,
                    key = extPropKey ?? "",
                    value = extPropValue ?? "",
                    lng = lng ?? "",
                    rowCount
                });

        /// <summary>
        /// projectId 0 lets the other overload take the member's project.
        /// </summary>
        public static List<EntityIdea> GetHighlighedIdeas(int rowCount, int projectMemberId) =>
            GetHighlighedIdeas(0, string.Empty, true, rowCount, projectMemberId);

        /// <summary>
        /// With lng "fr" and nullAllowed true, ideas in fr and ideas with no language match; with
        /// false, only fr; an empty lng matches every language.
        /// </summary>
        public static List<EntityIdea> GetHighlighedIdeas(int projectId, string lng, bool lngNullAllowed, int rowCount, int projectMemberId) =>
            Db.Query<EntityIdea>(ServicesProject.IdeaSelect + " where i.project_id = @projectId and i.highlighted <> 0 and " + Visible +
                " and (@lng = '' or i.language = @lng or (@nullAllowed and i.language is null)) order by i.cdate desc limit case when @rowCount > 0 then @rowCount end",
                new { projectId = projectId > 0 ? projectId : ProjectOf(projectMemberId), lng = lng ?? "", nullAllowed = lngNullAllowed, rowCount, pmId = projectMemberId });

        /// <summary>
        /// sort picks one of four fixed fragments, so the text of sort never enters the SQL; an
        /// unknown or null value gives newest first, and "bestrated" counts likes per idea.
        /// </summary>
        static string SortBy(string sort) =>
            sort == "mostviewed" ? "i.view_count desc, i.cdate desc"
            : sort == "bestrated" ? "(select count(*) from IdeaLike l where l.idea_id = i.idea_id) desc, i.cdate desc"
            : sort == "alpha" ? "i.title"
            : "i.cdate desc";

        public static List<EntityIdea> GetIdeasFromCat(int categoryId, string sort, int rowCount, int projectMemberId) =>
            GetIdeasFromCat(categoryId, string.Empty, true, sort, rowCount, projectMemberId);

        /// <summary>
        /// Ideas are chosen through IdeaCategory on categoryId, with the same language rule as
        /// GetHighlighedIdeas.
        /// </summary>
        public static List<EntityIdea> GetIdeasFromCat(int categoryId, string lng, bool lngNullAllowed, string sort, int rowCount, int projectMemberId) =>
            Db.Query<EntityIdea>(ServicesProject.IdeaSelect + " where exists (select 1 from IdeaCategory c where c.idea_id = i.idea_id and c.tag_id = @categoryId) and " + Visible +
                " and (@lng = '' or i.language = @lng or (@nullAllowed and i.language is null)) order by " + SortBy(sort) +
                " limit case when @rowCount > 0 then @rowCount end",
                new { categoryId, lng = lng ?? "", nullAllowed = lngNullAllowed, rowCount, pmId = projectMemberId });

        /// <summary>
        /// Full ideas are read and only their ids kept.
        /// </summary>
        public static IEnumerable<int> GetIdeasIdFromModality(int modalityKind, string sort, int rowCount, int projectMemberId) =>
            GetIdeasFromModality(modalityKind, sort, rowCount, projectMemberId).Select(x => x.IdeaId).ToList();

        /// <summary>
        /// The modality kind is matched through the Modality row of each IdeaModality version; any
        /// version of that kind qualifies.
        /// </summary>
        public static List<EntityIdea> GetIdeasFromModality(int modalityKind, string sort, int rowCount, int projectMemberId) =>
            Db.Query<EntityIdea>(ServicesProject.IdeaSelect + " where i.project_id = @projectId and exists (select 1 from IdeaModality im join Modality mo on mo.modality_id = im.modality_id " +
                "where im.idea_id = i.idea_id and mo.kind = @modalityKind) and " + Visible + " order by " + SortBy(sort) +
                " limit case when @rowCount > 0 then @rowCount end",
                new { projectId = ProjectOf(projectMemberId), modalityKind, rowCount, pmId = projectMemberId });

        /// <summary>
        /// The left join keeps events the member is not registered to, with a null status; a
        /// non-empty status keeps only registrations with it. community_enabled is true only when
        /// SYS_CommunityEnabled equals 'true' exactly.
        /// </summary>
        public static List<EntityIdeaEvent> GetIdeaEvents(int ideaId, string status, bool upcomingOnly, bool highlightedOnly, int projectMemberId) =>
            Db.Query<EntityIdeaEvent>("select x.idea_id, m.message_id as event_id, x.type, r.status, m.start_date, m.end_date, m.title, " +
                "coalesce((select ep_value from MessageExtProp e where e.message_id = m.message_id and e.ep_key = 'SYS_CommunityEnabled'), '') = 'true' as community_enabled " +
                "from IdeaEvent x join Message m on m.message_id = x.event_id " +
                "left join EventRegistration r on r.message_id = m.message_id and r.pm_id = @pmId " +
                "where x.idea_id = @ideaId and (@status = '' or r.status = @status) and (not @upcomingOnly or m.start_date >= now()) " +
                "and (not @highlightedOnly or m.is_highlighted <> 0) and " + MessageVisible + " order by m.start_date",
                new { ideaId, status = status ?? "", upcomingOnly, highlightedOnly, pmId = projectMemberId });

        /// <summary>
        /// Same as GetIdeaEvents but without the MessageVisible filter, and community_enabled is
        /// always false.
        /// </summary>
        public static List<EntityIdeaEvent> GetIdeaEventsWithoutDestinations(int ideaId, string status, bool upcomingOnly, bool highlightedOnly, int projectMemberId) =>
            Db.Query<EntityIdeaEvent>("select x.idea_id, m.message_id as event_id, x.type, r.status, m.start_date, m.end_date, m.title, false as community_enabled " +
                "from IdeaEvent x join Message m on m.message_id = x.event_id " +
                "left join EventRegistration r on r.message_id = m.message_id and r.pm_id = @pmId " +
                "where x.idea_id = @ideaId and (@status = '' or r.status = @status) and (not @upcomingOnly or m.start_date >= now()) " +
                "and (not @highlightedOnly or m.is_highlighted <> 0) order by m.start_date",
                new { ideaId, status = status ?? "", upcomingOnly, highlightedOnly, pmId = projectMemberId });

        /// <summary>
        /// Reads every registration column, including cancellation and sending fields that
        /// ServicesMessage's Registrations leaves out.
        /// </summary>
        const string RegistrationSelect =
            "select r.registration_id as event_registration_id, r.message_id, r.pm_id as project_member_id, r.section_id, r.assigner_id, r.status, r.is_absent, " +
            "r.attendance_comment, r.attendance_sent, r.convention_sent, r.convocation_sent, r.request_cancellation_caller_id, r.request_cancellation_comment, " +
            "r.request_cancellation_status, r.validate_cancellation_comment, r.cdate as \"_CreationDate\" from EventRegistration r";

        public static EntityEventRegistration GetEventRegistrationByEvent(int projectMemberId, int eventId) =>
            Db.First<EntityEventRegistration>(RegistrationSelect + " where r.pm_id = @projectMemberId and r.message_id = @eventId", new { projectMemberId, eventId });

        public static EntityEventRegistration GetEventRegistrationById(int id) =>
            Db.First<EntityEventRegistration>(RegistrationSelect + " where r.registration_id = @id", new { id });

        /// <summary>The event (session) message the member is registered to; Status and AssignerId are the registration's.</summary>
        static string RegisteredMessageSelect => "select " + ServicesMessage.Columns.Replace("m.status", "r.status") + ", r.assigner_id from Message m";

        /// <summary>
        /// RegisteredMessageSelect swaps "m.status" for "r.status" in Columns, so Status holds the
        /// registration status rather than the message's; one row per registration.
        /// </summary>
        public static EntityMessage GetEventReg(int projectMemberId, int eventId) =>
            Db.First<EntityMessage>(RegisteredMessageSelect +
                " join EventRegistration r on r.message_id = m.message_id where r.pm_id = @projectMemberId and m.message_id = @eventId",
                new { projectMemberId, eventId });

        public static List<EntityMessage> GetEventRegs(int projectMemberId) =>
            Db.Query<EntityMessage>(RegisteredMessageSelect + " join EventRegistration r on r.message_id = m.message_id where r.pm_id = @projectMemberId order by m.start_date",
                new { projectMemberId });

        public static List<EntityMessage> GetEventRegistration(int projectMemberId, int ideaId) =>
            Db.Query<EntityMessage>(RegisteredMessageSelect + " join EventRegistration r on r.message_id = m.message_id join IdeaEvent x on x.event_id = m.message_id " +
                "where r.pm_id = @projectMemberId and x.idea_id = @ideaId order by m.start_date", new { projectMemberId, ideaId });

        /// <summary>
        /// The insert selects its values only when no registration for this event and member
        /// exists, so a second request inserts nothing and returns false. New registrations start
        /// with an empty status.
        /// </summary>
        public static bool RequestEventRegistration(int eventId, int projectMemberId) =>
            Db.Execute("insert into EventRegistration (message_id, pm_id, status) select @eventId, @projectMemberId, '' " +
                "where not exists (select 1 from EventRegistration where message_id = @eventId and pm_id = @projectMemberId)",
                new { eventId, projectMemberId }) > 0;

        /// <summary>
        /// A null comment keeps the stored attendance comment; the status is always overwritten.
        /// </summary>
        public static void UpdateEventRegistration(int eventId, string status, string comment, int projectMemberId) =>
            Db.Execute("update EventRegistration set status = @status, attendance_comment = coalesce(@comment, attendance_comment) " +
                "where message_id = @eventId and pm_id = @projectMemberId", new { eventId, status, comment, projectMemberId });

        /// <summary>
        /// Returns the number of registrations deleted, 0 when none existed.
        /// </summary>
        public static int DeleteEventRegistration(int eventId, int projectMemberId) =>
            Db.Execute("delete from EventRegistration where message_id = @eventId and pm_id = @projectMemberId", new { eventId, projectMemberId });

        /// <summary>
        /// Articles are messages of type "A"; no status filter applies.
        /// </summary>
        public static List<EntityMessage> GetAllArticles(int rowCount, int projectMemberId) =>
            GetAllMessages(rowCount, "A", string.Empty, string.Empty, true, false, projectMemberId);

        public static List<EntityMessage> GetAllArticles(string lng, bool lngNullAllowed, bool highlightedOnly, int rowCount, int projectMemberId) =>
            GetAllMessages(rowCount, "A", string.Empty, lng, lngNullAllowed, highlightedOnly, projectMemberId);

        /// <summary>
        /// An empty filter and tag id 0 leave only the common conditions.
        /// </summary>
        public static List<EntityMessage> GetAllMessages(int rowCount, string type, string status, string lng, bool lngNullAllowed, bool highlightedOnly, int projectMemberId) =>
            QueryMessages("", 0, rowCount, type, status, lng, lngNullAllowed, highlightedOnly, projectMemberId);

        public static List<EntityMessage> GetAllMessagesFromTag(int tagId, int rowCount, string type, string status, string lng, bool lngNullAllowed,
            bool highlightedOnly, int projectMemberId, bool useCache) =>
            QueryMessages(" and exists (select 1 from MessageTag mt where mt.message_id = m.message_id and mt.tag_id = @tagId)", tagId, rowCount, type, status, lng,
                lngNullAllowed, highlightedOnly, projectMemberId);

        /// <summary>
        /// The category id travels as tagId and is matched against MessageCategory instead of
        /// MessageTag.
        /// </summary>
        public static List<EntityMessage> GetMessagesFromCat(int categoryId, int rowCount, string type, string status, string lng, bool lngNullAllowed,
            bool highlightedOnly, int projectMemberId) =>
            QueryMessages(" and exists (select 1 from MessageCategory mc where mc.message_id = m.message_id and mc.tag_id = @tagId)", categoryId, rowCount, type, status, lng,
                lngNullAllowed, highlightedOnly, projectMemberId);

        /// <summary>
        /// A positive projectMemberId selects that member's project, otherwise
        /// Common.CurrentProjectId; filter is appended verbatim after MessageVisible and must begin
        /// with " and ". Example: GetAllArticles(5, 10) gives the five newest type-"A" messages of
        /// member 10's project that he can see.
        /// </summary>
        static List<EntityMessage> QueryMessages(string filter, int tagId, int rowCount, string type, string status, string lng, bool lngNullAllowed,
            bool highlightedOnly, int projectMemberId) =>
            Db.Query<EntityMessage>(MessageSelect + " where m.project_id = @projectId and m.type = @type and (@status = '' or m.status = @status) " +
                "and (not @highlightedOnly or m.is_highlighted <> 0) and " +
                MessageVisible + filter + " order by m.cdate desc limit case when @rowCount > 0 then @rowCount end",
                new
                {
                    projectId = projectMemberId > 0 ? ProjectOf(projectMemberId) : Common.CurrentProjectId,
                    type,
                    status = status ?? "",
                    lng = lng ?? "",
                    nullAllowed = lngNullAllowed,
                    highlightedOnly,
                    pmId = projectMemberId,
                    tagId,
                    rowCount
                });
    }
}
