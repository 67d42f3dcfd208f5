/*
 * Gives static data access for projects and what hangs off them: membership, role permissions,
 * extended-property definitions, experience points, lists, tags and category trees, organisations,
 * and idea, event and article queries. Most methods run a single SQL statement through Db and read
 * rows into entity classes. Shared column lists, ProjectSelect and TagSelect plus those taken from
 * ServicesIdea, ServicesMessage and ServicesPMember, keep result shapes alike. Many methods pass
 * the project id through Pid, while some read Common.CurrentProjectId directly. Optional filters
 * are written as "(@x = default or condition)", so passing the default value switches that filter
 * off.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Entities;
using kernel;
using kernel.Enums;

namespace Services
{
    /// <summary>
    /// Data access of projects: members, tags and categories, lists, ideas and articles seen from a project.
    /// </summary>
    public static class ServicesProject
    {
        /// <summary>
        /// Get, GetAll and GetByDomain read projects with this column list; GetProjectsAccess
        /// writes its own shorter one.
        /// </summary>
        internal const string ProjectSelect =
            "select project_id, title, kind, domain, url, lucene_index_path, parent_project_id, culture, has_agreement, has_guest_access from Project";

        internal const string TagSelect =
            "select t.tag_id, t.project_id, t.parent_tag_id as parent_category_id, t.label, t.type, t.ext_id, " +
            "t.undeletable <> 0 as undeletable, t.type >= 2 as is_system, " +
            "coalesce(tt.value, t.label) as translated_label from Tag t " +
            "left join ObjectLng tt on tt.kind = 'Tag' and tt.field = 'label' and tt.object_id = t.tag_id and tt.lng = @lng";

        /// <summary>
        /// The where clauses appended to IdeaSelect and ArticleSelect rely on the aliases i and m
        /// set here.
        /// </summary>
        internal const string IdeaSelect =
            "select " + ServicesIdea.Columns + " from Idea i";

        internal const string ArticleSelect =
            "select " + ServicesMessage.Columns + " from Message m";

        /// <summary>
        /// Any projectId of 0 or below means the current project: Pid(0) gives
        /// Common.CurrentProjectId, while Pid(12) gives 12.
        /// </summary>
        static int Pid(int projectId) => projectId > 0 ? projectId : Common.CurrentProjectId;

        /// <summary>Ids of a comma-separated list, as a DataSet whose table "result" has the column idea_id.</summary>
        internal static DataSet IdsToDataSet(IEnumerable<int> ids)
        {
            // Builds a one-column table named result with column idea_id, one row per id in the
            // order given, wrapped in a DataSet.
            var table = new DataTable("result");
            table.Columns.Add("idea_id", typeof(int));
            foreach (var id in ids)
                table.Rows.Add(id);
            var ds = new DataSet();
            ds.Tables.Add(table);
            return ds;
        }

        /// <summary>
        /// Splits on commas and semicolons, trims each part and keeps only positive integers. For
        /// example "3, x;7,,-2" gives [3, 7], and null gives an empty array. Queries pass the array
        /// to any() or cardinality().
        /// </summary>
        internal static int[] ParseIds(string list) =>
            (list ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => int.TryParse(x.Trim(), out var v) ? v : 0).Where(x => x > 0).ToArray();

        public static int Create(int authorId, string title, ProjectKind kind, string domain, int parentProjectId)
        {
            // An empty domain and a parent of 0 or below are stored as null rather than as an
            // empty string or zero.
            var projectId = Db.Scalar<int>(
                "insert into Project (title, kind, domain, parent_project_id) values (@title, @kind, @domain, @parent) returning project_id",
                new { title, kind = (int)kind, domain = string.IsNullOrEmpty(domain) ? null : domain, parent = parentProjectId > 0 ? parentProjectId : (int?)null });
            // With an author, the creator joins through AddMember and is then flagged as owner. An
            // authorId of 0 leaves the project without members.
            if (authorId > 0)
            {
                var pmId = AddMember(authorId, projectId);
                Db.Execute("update ProjectMember set isowner = 1 where pm_id = @pmId", new { pmId });
            }
            return projectId;
        }

        public static EntityProject Get(int projectId) =>
            Db.First<EntityProject>(ProjectSelect + " where project_id = @projectId", new { projectId });

        public static List<EntityProject> GetAll() => Db.Query<EntityProject>(ProjectSelect + " order by project_id");

        /// <summary>
        /// The domain match ignores case. If several projects share a domain, ordering by
        /// project_id puts the lowest id first.
        /// </summary>
        public static EntityProject GetByDomain(string domain) =>
            Db.First<EntityProject>(ProjectSelect + " where lower(domain) = lower(@domain) order by project_id", new { domain });

        /// <summary>
        /// kind, culture and parent_project_id are not changed by this update.
        /// </summary>
        public static void Update(EntityProject project) =>
            Db.Execute("update Project set title = @Title, domain = @Domain, url = @Url, lucene_index_path = @LuceneIndexPath, " +
                "has_agreement = @HasAgreement, has_guest_access = @HasGuestAccess where project_id = @ProjectId",
                new { project.Title, project.Domain, project.Url, project.LuceneIndexPath, project.HasAgreement, project.HasGuestAccess, project.ProjectId });

        /// <summary>
        /// Only memberships that are not disabled give access, and only projects of the requested
        /// kind are listed.
        /// </summary>
        public static List<EntityProject> GetProjectsAccess(int memberId, ProjectKind kind) =>
            Db.Query<EntityProject>(
                "select p.project_id, p.title, p.kind, p.domain, p.url, p.lucene_index_path from Project p " +
                "join ProjectMember pm on pm.project_id = p.project_id " +
                "where pm.member_id = @memberId and pm.disabled = 0 and p.kind = @kind order by p.project_id",
                new { memberId, kind = (int)kind });

        /// <summary>Adds the member to the project (or finds the existing membership) and returns the project member id.</summary>
        public static int AddMember(int memberId, int projectId, string culture = "")
        {
            // An existing membership is returned unchanged, including its culture and disabled
            // state. Only a new row uses the culture argument, which is stored as null when empty.
            var existing = Db.Scalar<int?>("select pm_id from ProjectMember where member_id = @memberId and project_id = @projectId",
                new { memberId, projectId });
            if (existing.HasValue)
                return existing.Value;
            return Db.Scalar<int>(
                "insert into ProjectMember (project_id, member_id, culture) values (@projectId, @memberId, @culture) returning pm_id",
                new { projectId, memberId, culture = string.IsNullOrEmpty(culture) ? null : culture });
        }

        /// <summary>
        /// A state of true enables the member (disabled = 0) and false disables it. Because of the
        /// project_id condition, a pm_id from another project updates nothing.
        /// </summary>
        public static void ProjectUpdateMemberState(int projectMemberId, int projectId, bool state) =>
            Db.Execute("update ProjectMember set disabled = @disabled where pm_id = @projectMemberId and project_id = @projectId",
                new { disabled = state ? 0 : 1, projectMemberId, projectId });

        /// <summary>
        /// Lists enabled members only, by last then first name. GetAllProjectMembers below also
        /// includes disabled members, in pm_id order.
        /// </summary>
        public static List<EntityPMember> GetMembers(int projectId) =>
            Db.Query<EntityPMember>(ServicesPMember.PMSelect + " where pm.project_id = @projectId and pm.disabled = 0 order by m.lname, m.fname",
                new { projectId });

        public static List<EntityPMember> GetAllProjectMembers(int projectId) =>
            Db.Query<EntityPMember>(ServicesPMember.PMSelect + " where pm.project_id = @projectId order by pm.pm_id", new { projectId });

        /// <summary>
        /// A member counts here when its PMROLE extended property holds one of the two listed
        /// values; disabled members are not excluded.
        /// </summary>
        public static List<EntityPMember> GetAllAdminProjectMembers(int projectId) =>
            Db.Query<EntityPMember>(ServicesPMember.PMSelect +
                " where pm.project_id = @projectId and exists (select 1 from ProjectMemberExtProp e where e.pm_id = pm.pm_id and e.ep_key = 'PMROLE' and e.ep_value in ('ADM', 'ADS'))",
                new { projectId });

        /// <summary>
        /// An empty or null term lists every enabled member. Otherwise the term is matched
        /// case-insensitively anywhere in email, first or last name, and any % or _ in it acts as
        /// an ilike wildcard.
        /// </summary>
        public static List<EntityPMember> GetAdminList(int projectId, string term) =>
            Db.Query<EntityPMember>(ServicesPMember.PMSelect +
                " where pm.project_id = @projectId and pm.disabled = 0 and (@term = '' or m.email ilike '%' || @term || '%' or m.fname ilike '%' || @term || '%' or m.lname ilike '%' || @term || '%') order by m.lname, m.fname",
                new { projectId, term = term ?? "" });

        /// <summary>
        /// A member counts as online when its lastconn falls within the last 15 minutes by the
        /// database clock.
        /// </summary>
        public static List<EntityPMember> GetOnlineMembers(int projectId) =>
            Db.Query<EntityPMember>(ServicesPMember.PMSelect +
                " where pm.project_id = @projectId and pm.disabled = 0 and m.lastconn > now() - interval '15 minutes'",
                new { projectId });

        /// <summary>
        /// The email comparison ignores case and is limited to the current project.
        /// </summary>
        public static EntityPMember GetPMemberFromEmail(string email) =>
            Db.First<EntityPMember>(ServicesPMember.PMSelect + " where lower(m.email) = lower(@email) and pm.project_id = @projectId",
                new { email, projectId = Common.CurrentProjectId });

        /// <summary>
        /// An organizationId of 0 means no organisation filter. Otherwise the member must belong to
        /// one of the organisations returned by dbo.GetOrgChildren for that id.
        /// </summary>
        public static List<int> GetMembersIds(int projectId, int organizationId) =>
            Db.Query<int>(
                "select pm.pm_id from ProjectMember pm where pm.project_id = @projectId and pm.disabled = 0 " +
                "and (@organizationId = 0 or exists (select 1 from PMemberOrganisation po where po.pm_id = pm.pm_id and po.org_id in (select org_id from dbo.GetOrgChildren(@organizationId))))",
                new { projectId, organizationId });

        /// <summary>Project members whose name, email or given extended property matches the keyword, within the organisation and API consumer when given.</summary>
        public static List<int> GetProjectMembersIds(string extPropKey, string keyword, int? organizationId = null, int projectId = 0, int consumerId = 0) =>
            Db.Query<int>(
                "select pm.pm_id from ProjectMember pm join Member m on m.member_id = pm.member_id " +
                "where pm.project_id = @projectId and pm.disabled = 0 " +
                "and (@keyword = '' or m.email ilike '%' || @keyword || '%' or (coalesce(m.fname, '') || ' ' || coalesce(m.lname, '')) ilike '%' || @keyword || '%' " +
                "or (coalesce(m.lname, '') || ' ' || coalesce(m.fname, '')) ilike '%' || @keyword || '%' " +
                "or (@key <> '' and exists (select 1 from ProjectMemberExtProp e where e.pm_id = pm.pm_id and e.ep_key = @key and e.ep_value ilike '%' || @keyword || '%'))) " +
                "and (@org = 0 or exists (select 1 from PMemberOrganisation po where po.pm_id = pm.pm_id and po.org_id in (select org_id from dbo.GetOrgChildren(@org)))) " +
                "and (@consumerId = 0 or exists (select 1 from ApiConsumerMember c where c.consumer_id = @consumerId and c.member_id = pm.member_id)) " +
                "order by m.lname, m.fname",
                new { projectId = Pid(projectId), keyword = keyword ?? "", key = extPropKey ?? "", org = organizationId ?? 0, consumerId });

        /// <summary>
        /// Each call inserts a new Notification row; repeated calls for the same member and object
        /// are not merged.
        /// </summary>
        public static void Notify(int projectMemberId, int objectId, string kind) =>
            Db.Execute("insert into Notification (pm_id, object_id, kind) values (@projectMemberId, @objectId, @kind)",
                new { projectMemberId, objectId, kind });

        /// <summary>
        /// Removes every permission of the role in the current project, so calling it before
        /// SetRolePermission replaces the role's set instead of adding to it.
        /// </summary>
        public static void EraseRolePermission(string role) =>
            Db.Execute("delete from RolePermission where role = @role and project_id = @projectId", new { role, projectId = Common.CurrentProjectId });

        /// <summary>
        /// The insert runs only when the exact project, role, object and action row is absent, so
        /// repeating a call still leaves a single row.
        /// </summary>
        public static void SetRolePermission(string role, string objectPermission, string actionPermission) =>
            Db.Execute(
                "insert into RolePermission (project_id, role, object, action) select @projectId, @role, @objectPermission, @actionPermission " +
                "where not exists (select 1 from RolePermission where project_id = @projectId and role = @role and object = @objectPermission and action = @actionPermission)",
                new { projectId = Common.CurrentProjectId, role, objectPermission, actionPermission });

        /// <summary>
        /// The creation date is set by the database. The Kind enum is stored as its int value, and
        /// the id of the new definition is returned.
        /// </summary>
        public static int AddExtPropDef(ExtPropDef extPropDef) =>
            Db.Scalar<int>(
                "insert into ExtPropDef (project_id, ep_key, type, label, is_idea_public, kind, cdate) values (@ProjectId, @Key, @Type, @Label, @IsIdeaPublic, @Kind, now()) returning extpropdef_id",
                new { extPropDef.ProjectId, extPropDef.Key, extPropDef.Type, extPropDef.Label, extPropDef.IsIdeaPublic, Kind = (int)extPropDef.Kind });

        /// <summary>Definitions of the project's extended properties, labels translated in the current culture.</summary>
        public static List<EntityExtPropDef> GetExtPropDef(int projectId) =>
            Db.Query<EntityExtPropDef>(
                "select d.extpropdef_id as ext_prop_def_id, d.project_id, d.family_id, d.ext_id, d.ep_key as key, d.type, d.label, " +
                "coalesce(t.value, d.label) as translated_label, d.is_idea_public, d.forced_in_learn, d.kind, d.sort_order, d.display_in_report, d.editable, d.mandatory, " +
                "d.is_search_filter, d.is_search_filter_guest from ExtPropDef d " +
                "left join ObjectLng t on t.kind = 'ExtPropDef' and t.field = 'label' and t.object_id = d.extpropdef_id and t.lng = @lng " +
                "where d.project_id = @projectId order by d.sort_order, d.extpropdef_id",
                new { projectId = Pid(projectId), lng = Common.CurrentCulture ?? "" });

        /// <summary>
        /// Rows are not filtered by project. Each label is replaced by its lng translation when
        /// ObjectLng has one; otherwise the stored label is kept.
        /// </summary>
        public static List<EntityExperiencePoint> GetExperiencePointList(string lng) =>
            Db.Query<EntityExperiencePoint>(
                "select e.experience_point_id, e.verb, e.object_type, coalesce(t.value, e.label) as label, e.description, e.points, e.tag_id, e.consumer_id, e.ext_id " +
                "from ExperiencePoint e left join ObjectLng t on t.kind = 'ExperiencePoint' and t.field = 'label' and t.object_id = e.experience_point_id and t.lng = @lng " +
                "order by e.experience_point_id",
                new { lng = lng ?? "" });

        /// <summary>
        /// Rows are scoped by project, member and consumer together and listed newest first; labels
        /// here are not translated.
        /// </summary>
        public static List<EntityExperiencePoint> GetMemberExperiencePointList(int projectId, int memberId, int consumerId) =>
            Db.Query<EntityExperiencePoint>(
                "select e.experience_point_id, e.label, e.points, mep.cdate as creation_date from MemberExperiencePoint mep " +
                "join ExperiencePoint e on e.experience_point_id = mep.experience_point_id " +
                "where mep.project_id = @projectId and mep.member_id = @memberId and mep.consumer_id = @consumerId order by mep.cdate desc",
                new { projectId, memberId, consumerId });

        /// <summary>
        /// is_system is compared as a boolean, so a system value of true returns only system lists
        /// and false returns only the others.
        /// </summary>
        public static List<EntityList> GetLists(bool system, int projectId) =>
            Db.Query<EntityList>(
                "select list_id, project_id, author_id, title, description, ext_id, is_dynamic <> 0 as is_dynamic, is_system <> 0 as is_system, sql_request " +
                "from List where project_id = @projectId and (is_system <> 0) = @system order by title",
                new { system, projectId = Pid(projectId) });

        /// <summary>
        /// isTheme picks type 1, the type the category queries use, or type 0. A parentTagId of 0
        /// drops the parent filter.
        /// </summary>
        public static List<EntityTag> GetTags(bool isTheme, int parentTagId, string culture, int projectId, bool isHiddenToFO) =>
            Db.Query<EntityTag>(TagSelect +
                " where t.project_id = @projectId and t.type = @type and (@parentTagId = 0 or t.parent_tag_id = @parentTagId) " +
                "order by coalesce(tt.value, t.label)",
                new { lng = culture ?? "", projectId = Pid(projectId), type = isTheme ? 1 : 0, parentTagId });

        /// <summary>
        /// Matches type 0 tags whose translated label starts with the term, ignoring case, and
        /// returns at most 20.
        /// </summary>
        public static List<EntityTag> ProposeTags(string term, string culture, int projectId) =>
            Db.Query<EntityTag>(TagSelect +
                " where t.project_id = @projectId and t.type = 0 and coalesce(tt.value, t.label) ilike @term || '%' order by coalesce(tt.value, t.label) limit 20",
                new { lng = culture ?? "", projectId = Pid(projectId), term = term ?? "" });

        /// <summary>Keywords starting with the term that are used on ideas carrying one of the given tags.</summary>
        public static List<EntityTag> ProposeRelatedTags(string term, string tagList) =>
            Db.Query<EntityTag>(TagSelect +
                " where t.type = 0 and t.label ilike @term || '%' and t.tag_id in (select it2.tag_id from IdeaTag it1 join IdeaTag it2 on it2.idea_id = it1.idea_id " +
                "where it1.tag_id = any(@tags) and it2.tag_id <> all(@tags)) order by t.label limit 20",
                new { lng = "", term = term ?? "", tags = ParseIds(tagList) });

        /// <summary>
        /// Keeps type 0 tags used by at least one published idea. When extProp is set, that idea
        /// must also carry extProp with exactly extPropValue.
        /// </summary>
        public static List<EntityTag> LoadTags(string culture, int projectId, bool guestMode = false, string extProp = "", string extPropValue = "") =>
            Db.Query<EntityTag>(TagSelect +
                " where t.project_id = @projectId and t.type = 0 and exists (select 1 from IdeaTag it join Idea i on i.idea_id = it.idea_id " +
                "where it.tag_id = t.tag_id and i.published <> 0 " +
                "and (@extProp = '' or exists (select 1 from IdeaExtProp e where e.idea_id = i.idea_id and e.ep_key = @extProp and e.ep_value = @extPropValue))) " +
                "order by coalesce(tt.value, t.label)",
                new { lng = culture ?? "", projectId = Pid(projectId), extProp = extProp ?? "", extPropValue = extPropValue ?? "" });

        /// <summary>
        /// System tags are those of type 2 and above, the same rule TagSelect uses for is_system.
        /// Ordering uses the untranslated label even though the translated one is returned.
        /// </summary>
        public static List<EntitySysTag> GetSystemTags(int projectId, string lng = "") =>
            Db.Query<EntitySysTag>(
                "select t.tag_id, t.tag_id as sys_tag_id, t.project_id, t.ext_id, coalesce(tt.value, t.label) as label, t.type, t.type >= 2 as is_system " +
                "from Tag t left join ObjectLng tt on tt.kind = 'Tag' and tt.field = 'label' and tt.object_id = t.tag_id and tt.lng = @lng where t.project_id = @projectId and t.type >= 2 order by t.label",
                new { projectId = Pid(projectId), lng = lng ?? "" });

        /// <summary>
        /// Always reads the current project. A rowCount of 0 or below yields limit null, which
        /// PostgreSQL treats as no limit, while 5 keeps the first five by label.
        /// </summary>
        public static List<EntitySysTag> GetUsedSystemTags(string objectType, int rowCount, bool guestMode, string extProp = "", string extPropValue = "") =>
            Db.Query<EntitySysTag>(
                "select t.tag_id, t.tag_id as sys_tag_id, t.project_id, t.ext_id, t.label, t.type, true as is_system from Tag t " +
                "where t.project_id = @projectId and t.type >= 2 and exists (select 1 from IdeaTag it join Idea i on i.idea_id = it.idea_id where it.tag_id = t.tag_id " +
                "and i.published <> 0 and (@extProp = '' or exists (select 1 from IdeaExtProp e where e.idea_id = i.idea_id and e.ep_key = @extProp and e.ep_value = @extPropValue))) " +
                "order by t.label limit case when @rowCount > 0 then @rowCount end",
                new { projectId = Common.CurrentProjectId, rowCount, extProp = extProp ?? "", extPropValue = extPropValue ?? "" });

        /// <summary>
        /// The recursive query starts from root categories when categoryId is 0, or from the direct
        /// children of categoryId otherwise. It then adds descendants, one more depth per level.
        /// Rows are ordered by depth then label, so every first-level category comes before any
        /// second-level one. With onlyUsedCat nonzero, a category is kept only when a published
        /// idea sits in it directly, so a used child can appear without its parent.
        /// </summary>
        public static List<EntityTag> GetCategoryTree(int categoryId, int projectId, int onlyUsedCat = 0, string extProp = "", string extPropValue = "") =>
            Db.Query<EntityTag>(
                "with recursive tree as (select t.*, 0 as depth from Tag t where t.project_id = @projectId and t.type = 1 " +
                "and ((@categoryId = 0 and t.parent_tag_id is null) or t.parent_tag_id = @categoryId) " +
                "union all select c.*, tree.depth + 1 from Tag c join tree on c.parent_tag_id = tree.tag_id where c.type = 1) " +
                "select tree.tag_id, tree.project_id, tree.parent_tag_id as parent_category_id, tree.label, tree.type, tree.ext_id, tree.undeletable <> 0 as undeletable, " +
                "false as is_system, tree.label as translated_label from tree " +
                "where (@onlyUsed = 0 or exists (select 1 from IdeaCategory it join Idea i on i.idea_id = it.idea_id where it.tag_id = tree.tag_id and i.published <> 0 " +
                "and (@extProp = '' or exists (select 1 from IdeaExtProp e where e.idea_id = i.idea_id and e.ep_key = @extProp and e.ep_value = @extPropValue)))) " +
                "order by tree.depth, tree.label",
                new { categoryId, projectId = Pid(projectId), onlyUsed = onlyUsedCat, extProp = extProp ?? "", extPropValue = extPropValue ?? "" });

        /// <summary>
        /// translated_label from the query is only the raw label. This overload replaces it for
        /// each tag through ServicesTag.GetTranslatedLabel, keeping Label when that returns null,
        /// at one lookup per tag.
        /// </summary>
        public static List<EntityTag> GetCategoryTree(string lng, int categoryId = 0, int projectId = 0)
        {
            var tree = GetCategoryTree(categoryId, projectId);
            foreach (var tag in tree)
                tag.TranslatedLabel = ServicesTag.GetTranslatedLabel(tag.TagId, lng) ?? tag.Label;
            return tree;
        }

        /// <summary>
        /// Returns top-level categories only. onlyUsed keeps those holding a published idea
        /// directly, not through a child.
        /// </summary>
        public static List<EntityTag> GetRootCategoryTree(int projectId, bool onlyUsed, string culture) =>
            Db.Query<EntityTag>(TagSelect +
                " where t.project_id = @projectId and t.type = 1 and t.parent_tag_id is null " +
                "and (not @onlyUsed or exists (select 1 from IdeaCategory it join Idea i on i.idea_id = it.idea_id where it.tag_id = t.tag_id and i.published <> 0)) " +
                "order by coalesce(tt.value, t.label)",
                new { lng = culture ?? "", projectId = Pid(projectId), onlyUsed });

        /// <summary>
        /// Returns every competency of the project, not only roots, each with its parent_id. A
        /// translation in lng replaces the label when one exists.
        /// </summary>
        public static List<EntityCompetency> GetRootCompetenciesTree(int projectId, string lng) =>
            Db.Query<EntityCompetency>(
                "select c.competencies_id, c.project_id, coalesce(t.label, c.label) as label, c.parent_id from Competencies c " +
                "left join CompetenciesTranslation t on t.competencies_id = c.competencies_id and t.lng = @lng " +
                "where c.project_id = @projectId order by coalesce(t.label, c.label)",
                new { projectId = Pid(projectId), lng = lng ?? "" });

        /// <summary>
        /// Subject and body fall back to the template's own text when no translation exists for
        /// lng. usedOnly keeps only templates referenced by some EMP_Action row.
        /// </summary>
        public static List<EntityEmpTemplate> GetRootTemplateTree(bool usedOnly, string lng, int projectId) =>
            Db.Query<EntityEmpTemplate>(
                "select t.template_id, t.ext_id, t.label, t.description, coalesce(tr.subject, t.subject) as subject, coalesce(tr.body, t.body) as body from EMP_Template t " +
                "left join EMP_TemplateTranslation tr on tr.template_id = t.template_id and tr.lng = @lng where t.project_id = @projectId " +
                "and (not @usedOnly or exists (select 1 from EMP_Action a where a.template_id = t.template_id)) order by t.label",
                new { projectId = Pid(projectId), usedOnly, lng = lng ?? "" });

        /// <summary>
        /// An empty lng is passed along with the project id for the ServicesPMember.OrgSelect
        /// column list.
        /// </summary>
        public static List<EntityOrganization> GetOrganisations(int projectId) =>
            Db.Query<EntityOrganization>(ServicesPMember.OrgSelect + " where o.project_id = @projectId order by o.label",
                new { projectId = Pid(projectId), lng = "" });

        /// <summary>
        /// An organizationId of 0 lists the whole project. Ordering parent_org with nulls first
        /// puts top-level organisations before the others.
        /// </summary>
        public static List<EntityOrganization> GetOrganisationTree(int projectId, int organizationId, string culture) =>
            Db.Query<EntityOrganization>(ServicesPMember.OrgSelect +
                " where o.project_id = @projectId and (@organizationId = 0 or o.org_id in (select org_id from dbo.GetOrgChildren(@organizationId))) order by o.parent_org nulls first, o.label",
                new { projectId = Pid(projectId), organizationId, lng = culture ?? "" });

        /// <summary>
        /// distinct gives one row per member who authored any idea in the project, published or
        /// not.
        /// </summary>
        public static List<EntityAuthors> GetAuthors(int projectId) =>
            Db.Query<EntityAuthors>(
                "select distinct pm.pm_id as project_member_id, m.member_id, m.fname as first_name, m.lname as last_name, " +
                "trim(coalesce(m.fname, '') || ' ' || coalesce(m.lname, '')) as full_name from Idea i " +
                "join ProjectMember pm on pm.pm_id = i.author_id join Member m on m.member_id = pm.member_id where i.project_id = @projectId",
                new { projectId = Pid(projectId) });

        /// <summary>
        /// Returns three label/value rows, where the members count includes enabled members only.
        /// projectId is used as given, without the Pid fallback.
        /// </summary>
        public static List<EntityProjectStatus> ProjectStatus(int projectId) =>
            Db.Query<EntityProjectStatus>(
                "select 'members' as label, count(*)::int as value from ProjectMember where project_id = @projectId and disabled = 0 " +
                "union all select 'ideas', count(*)::int from Idea where project_id = @projectId " +
                "union all select 'tags', count(*)::int from Tag where project_id = @projectId",
                new { projectId });

        /// <summary>
        /// Counts comments over all ideas of the project, published or not; GetNumberLikes below
        /// does the same for likes.
        /// </summary>
        public static int GetNumberComment(int projectId) =>
            Db.Scalar<int>("select count(*)::int from IdeaComment c join Idea i on i.idea_id = c.idea_id where i.project_id = @projectId", new { projectId });

        public static int GetNumberLikes(int projectId) =>
            Db.Scalar<int>("select count(*)::int from IdeaLike l join Idea i on i.idea_id = l.idea_id where i.project_id = @projectId", new { projectId });

        /// <summary>
        /// The SQL text is passed unchanged to Common.ExecuteDataSet.
        /// </summary>
        public static DataSet ExecuteSqlRequestForDS(string sql) => Common.ExecuteDataSet(sql);

        /// <summary>
        /// distinct keeps an idea once even when it has several matching IdeaModality rows.
        /// </summary>
        public static List<int> GetIdeasFromModality(int projectId, int modalityId) =>
            Db.Query<int>("select distinct i.idea_id from Idea i join IdeaModality im on im.idea_id = i.idea_id where i.project_id = @projectId and im.modality_id = @modalityId",
                new { projectId, modalityId });

        /// <summary>
        /// modalityType is compared with Modality.kind, so ideas holding any modality of that kind
        /// are returned.
        /// </summary>
        public static List<int> GetIdeasFromModalityType(int projectId, int modalityType) =>
            Db.Query<int>("select distinct i.idea_id from Idea i join IdeaModality im on im.idea_id = i.idea_id join Modality mo on mo.modality_id = im.modality_id " +
                "where i.project_id = @projectId and mo.kind = @modalityType",
                new { projectId, modalityType });

        /// <summary>Published ideas open to visitors (no destination), filtered as the search asks; table "result", column idea_id.</summary>
        public static DataSet GetFilteredIdeas(EntityResourceSearch search)
        {
            // An empty TagList switches the tag filter off. Otherwise an idea with any one of the
            // tags matches, so "4;9" keeps ideas tagged 4 or 9. An empty key switches the
            // extended-property filter off; when a key is set, the value must match exactly. A set
            // language also admits ideas with no language. Ideas with any IdeaList row are left
            // out.
            var ids = Db.Query<int>(
                "select i.idea_id from Idea i where i.project_id = @projectId and i.published <> 0 " +
                "and not exists (select 1 from IdeaList d where d.idea_id = i.idea_id) " +
                "and (cardinality(@tags) = 0 or exists (select 1 from IdeaTag it where it.idea_id = i.idea_id and it.tag_id = any(@tags))) " +
                "and (@key = '' or exists (select 1 from IdeaExtProp e where e.idea_id = i.idea_id and e.ep_key = @key and e.ep_value = @value)) " +
                "and (@lng = '' or i.language = @lng or i.language is null) order by i.cdate desc",
                new
                {
                    projectId = Pid(search.ProjectId),
                    tags = ParseIds(search.TagList),
                    key = search.ExtendedPropertyKey ?? "",
                    value = search.ExtendedPropertyValue ?? "",
                    lng = search.Language ?? ""
                });
            // The newest-first order of the query is kept in the DataSet rows.
            return IdsToDataSet(ids);
        }

        /// <summary>
        /// lngNullAllowed decides whether ideas with no language pass when a language is set. A
        /// rowCount of 0 or below returns all rows.
        /// </summary>
        public static List<EntityIdea> GetHighlighedIdeas(int projectId, string lng, bool lngNullAllowed, int rowCount) =>
            Db.Query<EntityIdea>(IdeaSelect +
                " where i.project_id = @projectId and i.published <> 0 and i.highlighted <> 0 and not exists (select 1 from IdeaList d where d.idea_id = i.idea_id) " +
                "and (@lng = '' or i.language = @lng or (@nullAllowed and i.language is null)) order by i.cdate desc limit case when @rowCount > 0 then @rowCount end",
                new { projectId = Pid(projectId), lng = lng ?? "", nullAllowed = lngNullAllowed, rowCount });

        /// <summary>
        /// Only the sort value mostviewed changes the order, putting view_count first with creation
        /// date as tie-break. Any other value leaves that case null for every row, so ideas come
        /// out newest first.
        /// </summary>
        public static List<EntityIdea> GetIdeasFromCat(int projectId, int categoryId, string lng, bool lngNullAllowed, string sort, int rowCount) =>
            Db.Query<EntityIdea>(IdeaSelect +
                " where i.project_id = @projectId and i.published <> 0 and not exists (select 1 from IdeaList d where d.idea_id = i.idea_id) " +
                "and exists (select 1 from IdeaCategory it where it.idea_id = i.idea_id and it.tag_id = @categoryId) " +
                "and (@lng = '' or i.language = @lng or (@nullAllowed and i.language is null)) " +
                "order by case when @sort = 'mostviewed' then i.view_count end desc, i.cdate desc limit case when @rowCount > 0 then @rowCount end",
                new { projectId = Pid(projectId), categoryId, lng = lng ?? "", nullAllowed = lngNullAllowed, sort = sort ?? "", rowCount });

        /// <summary>Reorders the given idea ids: bestrated, highlighted (only highlighted ones), mostviewed, alphabetical or mostrecent.</summary>
        public static IEnumerable<int> SortFoundIdeas(string ideaList, string sort, int projectId) =>
            Db.Query<int>(
                "select i.idea_id from Idea i where i.idea_id = any(@ids) and i.project_id = @projectId " +
                "and (@sort <> 'highlighted' or i.highlighted <> 0) order by " +
                "case when @sort = 'bestrated' then (select count(*) from IdeaLike l where l.idea_id = i.idea_id) end desc nulls last, " +
                "case when @sort = 'mostviewed' then i.view_count end desc nulls last, " +
                "case when @sort in ('alpha', 'alphabetical') then i.title end, i.cdate desc",
                new { ids = ParseIds(ideaList), sort = (sort ?? "").ToLower(), projectId = Pid(projectId) });

        /// <summary>
        /// A resourceId of 0 lists events of all parents. upcomingOnly compares start_date with the
        /// database clock, and an empty catList switches the tag filter off. Results run by start
        /// date.
        /// </summary>
        public static List<EntityMessage> GetIdeaEvents(int projectId, int resourceId, bool upcomingOnly, bool highlightedOnly, string catList) =>
            Db.Query<EntityMessage>(
                "select m.message_id, m.project_id, m.parent_id, m.title, m.status, m.start_date, m.end_date, m.cdate as creation_date from Message m " +
                "where m.project_id = @projectId and (@resourceId = 0 or m.parent_id = @resourceId) " +
                "and (not @upcomingOnly or m.start_date >= now()) and (not @highlightedOnly or m.is_highlighted <> 0) " +
                "and (cardinality(@cats) = 0 or exists (select 1 from MessageTag mt where mt.message_id = m.message_id and mt.tag_id = any(@cats))) order by m.start_date",
                new { projectId = Pid(projectId), resourceId, upcomingOnly, highlightedOnly, cats = ParseIds(catList) });

        /// <summary>
        /// Articles are messages of type 'A' in the current project, listed newest first. A
        /// rowCount of 0 or below returns all of them.
        /// </summary>
        public static List<EntityMessage> GetArticles(string lng, bool lngNullAllowed, int rowCount, bool highlightedOnly) =>
            Db.Query<EntityMessage>(ArticleSelect +
                " where m.project_id = @projectId and m.type = 'A' and (not @highlightedOnly or m.is_highlighted <> 0) " +
                "order by m.cdate desc limit case when @rowCount > 0 then @rowCount end",
                new { projectId = Common.CurrentProjectId, lng = lng ?? "", nullAllowed = lngNullAllowed, rowCount, highlightedOnly });

        /// <summary>
        /// Works like GetArticles but filters by one tag through MessageTag and takes the project
        /// through Pid.
        /// </summary>
        public static List<EntityMessage> GetArticlesFromTag(int projectId, int tagId, string lng, bool lngNullAllowed, int rowCount, bool highlightedOnly) =>
            Db.Query<EntityMessage>(ArticleSelect +
                " where m.project_id = @projectId and m.type = 'A' and exists (select 1 from MessageTag mt where mt.message_id = m.message_id and mt.tag_id = @tagId) " +
                "and (not @highlightedOnly or m.is_highlighted <> 0) " +
                "order by m.cdate desc limit case when @rowCount > 0 then @rowCount end",
                new { projectId = Pid(projectId), tagId, lng = lng ?? "", nullAllowed = lngNullAllowed, rowCount, highlightedOnly });

        /// <summary>
        /// Article categories come from MessageCategory, not MessageTag. This query always reads
        /// the current project and has no row limit.
        /// </summary>
        public static List<EntityMessage> GetArticlesFromCat(int categoryId, string lng, bool lngNullAllowed, bool highlightedOnly) =>
            Db.Query<EntityMessage>(ArticleSelect +
                " where m.project_id = @projectId and m.type = 'A' and exists (select 1 from MessageCategory mc where mc.message_id = m.message_id and mc.tag_id = @categoryId) " +
                "and (not @highlightedOnly or m.is_highlighted <> 0) order by m.cdate desc", new { projectId = Common.CurrentProjectId, categoryId, highlightedOnly });
    }
}
