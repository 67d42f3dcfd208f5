/*
 * Static helpers for project tags: lookups by id, external id, label or category tree, deletion
 * limited to the owning project, an external-id clash check, and creation. Create looks for an
 * existing tag (by label for keywords, then by external id) and otherwise inserts one through
 * Save. It then stores the caller's entity under the found or new id.
 */
using Entities;
using kernel;
using Services;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Business
{
    public static class BusinessTag
    {
        public static EntityTag Get(int tagId) => Services.ServicesTag.Get(tagId);

        public static EntityTag GetByExtId(int projectId, string externalId, string culture = "") => Services.ServicesTag.GetByExtId(projectId, externalId, culture);

        public static List<EntityTag> GetCategoryTree(string lng, int categoryId = 0, int projectId = 0) => ServicesProject.GetCategoryTree(lng, categoryId, projectId);

        public static IEnumerable<EntityTag> GetCategoryTree(int categoryId = 0, int projectId = 0) => Services.ServicesProject.GetCategoryTree(categoryId, projectId, 0, "", "");

        public static IEnumerable<EntityTag> GetChildrens(int themeId) => ServicesTag.GetChildrens(themeId);

        public static bool Delete(int projectId, int tagId)
        {
            // Deletion happens only for a positive id whose tag belongs to the given project.
            // Anything else returns false without touching the store.
            if (tagId > 0)
            {
                var tag = new kernel.Tag(tagId);
                if (tag.ProjectId == projectId)
                {
                    return tag.Drop();
                }
            }

            return false;
        }

        public static bool Exist(int tagId, string externalId)
        {
            // True only when a different tag in the current project already uses this external id.
            // The tag's own id is excluded, so re-saving a tag does not clash with itself.
            var currentTag = ServicesTag.GetByExtId(BusinessCommon.CurrentProjectId, externalId);

            if (currentTag is not null && currentTag.TagId != tagId && currentTag.ProjectId == BusinessCommon.CurrentProjectId)
            {
                return true;
            }

            return false;
        }

        public static EntityTag Create(EntityTag tag, int projectId = 0, bool isKeyword = false)
        {
            if (projectId == default)
            {
                projectId = Services.Common.CurrentProjectId;
            }

            EntityTag dbtag = null;
            // Lookup order is a label match (keywords only), then the external id, then an insert
            // by label. Each step runs only if the previous ones found nothing.
            if (isKeyword)
            {
                dbtag = ServicesTag.GetByLabel(tag.Label, projectId);
            }

            if (dbtag is null && !string.IsNullOrEmpty(tag.ExtId))
            {
                dbtag = ServicesTag.GetByExtId(projectId, tag.ExtId);
            }

            if (dbtag is null && !string.IsNullOrWhiteSpace(tag.Label))
            {
                // Inserts the label as a new tag and reloads it by the id that Save returns.
                dbtag = ServicesTag.Get(Save(projectId, tag.Label).Value);
            }

            // A tag that was neither found nor inserted (for example a blank label with an unknown
            // external id) is returned with TagId 0 and is not saved. Otherwise the caller's
            // values are written over the stored tag under that id.
            tag.TagId = dbtag?.TagId ?? 0;
            if (tag.TagId > 0)
            {
                ServicesTag.Save(tag);
            }

            return tag;
        }

        public static int? Save(int projectId, string tag)
        {
            if (!string.IsNullOrWhiteSpace(tag))
            {
                try
                {
                    // The label is trimmed and title-cased with en-US rules, so "machine learning"
                    // becomes "Machine Learning". The new id is read from the first cell of the
                    // first result row.
                    TextInfo ti = CultureInfo.GetCultureInfo("en-US").TextInfo;
                    int tagId;
                    int.TryParse(new kernel.Project(projectId).AddTag(ti.ToTitleCase(tag.Trim()), false).Tables[0].Rows[0][0].ToString(), out tagId);
                    return tagId;
                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed, so null is returned both for blank input
                    // and for a failed insert.
                    BusinessElmah.Log(ex);
                }
            }

            return null;
        }

        public static EntityTag GetByLabel(string label, int projectId) => ServicesTag.GetByLabel(label, projectId);
    }
}
