using Business;
using Entities;
using log4net;
using Models.Areas.BackOffice.EditorFor;
using Models.Areas.Presentation;
using Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;

namespace Business
{
    /// <summary>
    /// Class BusinessBadge.
    /// </summary>
    public static class BusinessBadge
    {
		/// <summary>
		/// The log
		/// </summary>
		private static readonly log4net.ILog _log = LogManager.GetLogger(typeof(BusinessBadge));

		/// <summary>
		/// This method checks if an badge with the same id already exist
		/// Returns TRUE if the an badge already exist
		/// </summary>
		/// <param name="badgeId">The badge id.</param>
		/// <param name="externalId">The external id.</param>
		/// <returns><c>true</c> if the specified badge identifier exist; otherwise, <c>false</c>.</returns>
		public static bool Exist(int badgeId, string externalId)
        {
            // A match on the badge being edited is not a duplicate; the lookup is not limited to a
            // project.
            EntityBadge BadgeExist = GetByExtId(externalId);
            if (BadgeExist != null && BadgeExist.BadgeId != badgeId)
            {
                return true;
            }
            return false;
        }

		/// <summary>
		/// Deletes the specified identifier.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <returns><c>true</c> if succeeds, <c>false</c> otherwise.</returns>
		public static bool Delete(int id)
        {
            // The badge is read before deletion so its label can still be traced afterwards.
            EntityBadge badge = Get(id);
            bool delete = ServicesBadge.Delete(id);
            if (delete)
            {
                new TraceLogManager(TraceLogActionType.deleted, TraceLogObjectType.badge, badge.BadgeId, new { badge.Label });
            }
            return delete;
        }

		/// <summary>
		/// Gets the gauge meter.
		/// </summary>
		/// <param name="memberBadge">The member badge.</param>
		/// <param name="entityBadge">The entity badge.</param>
		/// <returns>VMGaugeMeter.</returns>
		public static VMGaugeMeter GetGaugeMeter(EntityMemberBadge memberBadge, EntityBadge entityBadge)
        {
            string badgePlaceHolder = "/images/badge/default.png";
            // Images are served from the consumer's thumbnails folder with the "T1_" prefix; a
            // blank ImageSrc falls back to the default placeholder.
            string illustration = ("/thumbnails/consumer_" + entityBadge.ConsumerId.ToString() + "/T1_" + entityBadge.ImageSrc);
            string iconStyle = "background-image: url(" + (string.IsNullOrWhiteSpace(entityBadge.ImageSrc) ? badgePlaceHolder : illustration) + ");";
            EntityBadgeScale badgeScale = ServicesBadgeScale.Get(memberBadge.BadgeScaleId);
            // Every gauge figure is the scale's minimum, so the gauge always reads full, e.g. a
            // silver scale shows 25/25.
            return new VMGaugeMeter() { Illustration = iconStyle, DataText = badgeScale.Scale_Value_Min.ToString(), DataUsed = badgeScale.Scale_Value_Min.ToString(), DataAppend = "/" + badgeScale.Scale_Value_Min.ToString(), DataColor = badgeScale.CssClass?.ToString(), DataTotal = badgeScale.Scale_Value_Min.ToString() };
        }

		/// <summary>
		/// Gets all by project member.
		/// </summary>
		/// <param name="projectMember">The project member.</param>
		/// <param name="lng">The MLG.</param>
		/// <returns>a list of badges with withMemberEarnedBadge boolean set to true</returns>
		public static List<EntityBadge> GetAllByProjectMember(EntityPMember projectMember, string lng)
        {
            // A member can hold several rows for one badge, one per level; each badge is listed
            // only once, tagged with the project member id.
            var list = new List<EntityBadge>();
            if (projectMember != null)
            {
                var memberBadges = ServicesPMember.GetBadges(projectMember.MemberId);
                foreach (var memberBadge in memberBadges)
                {
                    if (list.Where(x => x.BadgeId == memberBadge.BadgeId).Any() == false)
                    {
                        var b = Business.BusinessBadge.Get(memberBadge.BadgeId, lng);
                        b.ProjectMemberId = projectMember.PMemberId;
                        list.Add(b);
                    }
                }
            }

            return list;
        }

		/// <summary>
		/// Gets all.
		/// </summary>
		/// <param name="lng">The text language.</param>
		/// <returns>a list of badge</returns>
		public static IEnumerable<EntityBadge> GetAll(string lng)
        {
            return ServicesBadge.GetAll(lng);
        }

		/// <summary>
		/// Return one badge
		/// </summary>
		/// <param name="badgeId">The badge id.</param>
		/// <param name="lng">The MLG.</param>
		/// <returns>EntityBadge.</returns>
		public static EntityBadge Get(int badgeId, string lng = "")
        {
            return ServicesBadge.Get(badgeId, lng);
        }

		/// <summary>
		/// Return one badge by externalId
		/// </summary>
		/// <param name="extId">external Id to check</param>
		/// <returns>EntityBadge.</returns>
		public static EntityBadge GetByExtId(string extId)
        {
            return ServicesBadge.GetByExtId(extId?.Trim());

        }

		/// <summary>
		/// Adds the translation.
		/// </summary>
		/// <param name="lng">The MLG.</param>
		/// <param name="translation">The translation.</param>
		/// <param name="badgeId">The badge id.</param>
		/// <returns>System.Boolean.</returns>
		public static bool AddTranslation(string lng, string translation, int badgeId)
        {
            return ServicesBadge.AddTranslation(lng, translation, badgeId);

        }

		/// <summary>
		/// Adds the description translation.
		/// </summary>
		/// <param name="lng">The MLG.</param>
		/// <param name="translation">The translation.</param>
		/// <param name="badgeId">The badge id.</param>
		/// <returns>System.Boolean.</returns>
		public static bool AddDescriptionTranslation(string lng, string translation, int badgeId)
        {
            return ServicesBadge.AddDescrTranslation(lng, translation, badgeId);
        }
		/// <summary>
		/// Gets the translated label.
		/// </summary>
		/// <param name="badgeId">The badge id.</param>
		/// <param name="lng">The MLG.</param>
		/// <returns>System.String.</returns>
		public static string GetTranslatedLabel(int badgeId, string lng)
        {
            return ServicesBadge.GetTranslatedLabel(lng, badgeId);
        }
		/// <summary>
		/// Gets the translated description.
		/// </summary>
		/// <param name="badgeId">The badge id.</param>
		/// <param name="lng">The MLG.</param>
		/// <returns>System.String.</returns>
		public static string GetTranslatedDescription(int badgeId, string lng)
        {
            return ServicesBadge.GetTranslatedDescr(lng, badgeId);
        }


		/// <summary>
		/// This method update an badge
		/// Return a EntityMember
		/// </summary>
		/// <param name="editor">The editor.</param>
		/// <param name="request">The request.</param>
		/// <returns>EntityBadge.</returns>
		public static EntityBadge Save(EditorForBadge editor, HttpRequestBase request)
        {
            if (editor != null)
            {
                string objectType = string.Empty;
                // The posted object may be either a key or a value of AssociateObjects; a key maps
                // to its value, a value is kept as is, and anything else gives an empty type.
                if (editor.AssociateObject?.Value != null && BusinessConstants.AssociateObjects.ContainsKey(editor.AssociateObject?.Value?.Trim()))
                {
                    objectType = BusinessConstants.AssociateObjects[editor.AssociateObject?.Value?.Trim()];
                }
                else if (BusinessConstants.AssociateObjects.ContainsValue(editor.AssociateObject?.Value?.Trim()))
                {
                    objectType = BusinessConstants.AssociateObjects.Where(x => x.Value == editor.AssociateObject?.Value?.Trim()).FirstOrDefault().Value;
                }

                string verb = string.Empty;
                // Same key-or-value rule for the action verb.
                if (BusinessConstants.AssociateActions.ContainsKey(editor.AssociateAction?.Value?.Trim()))
                {
                    verb = BusinessConstants.AssociateActions[editor.AssociateAction?.Value?.Trim()];
                }
                else if (BusinessConstants.AssociateActions.ContainsValue(editor.AssociateAction?.Value?.Trim()))
                {
                    verb = BusinessConstants.AssociateActions.Where(x => x.Value == editor.AssociateAction?.Value?.Trim()).FirstOrDefault().Value;
                }

                //create or edit
                bool isNew = editor.Badge == null || editor.Badge.BadgeId == 0;
                if (isNew)
                {
                    // The badge is created with the raw posted action text, while Verb is set
                    // below to the resolved value.
                    editor.Badge = ServicesBadge.Create(editor.AssociateAction?.Value?.Trim() ?? string.Empty, editor.Label?.Value?.Trim(), objectType);
                }
                else
                {
                    editor.Badge = BusinessBadge.Get(editor.Badge.BadgeId, "");
                }
                editor.Badge.Label = editor.Label?.Value?.Trim();
                editor.Badge.Description = editor.Description?.Value?.Trim() ?? string.Empty;
                editor.Badge.Verb = verb;
                editor.Badge.Object_Type = objectType;

                int tagId = 0;
                // A missing or non-numeric tag id is stored as 0.
                int.TryParse(editor.TagId?.Value, out tagId);
                editor.Badge.TagId = tagId;

                if (!string.IsNullOrWhiteSpace(editor.ExternalId?.Value?.Trim()))
                {
                    editor.Badge.ExtId = editor.ExternalId?.Value?.Trim();
                }

                editor.Badge.ConsumerId = BusinessCommon.Consumer.ConsumerId;
                ServicesBadge.Update(editor.Badge);

                try
                {
                    // Only freshly uploaded images are copied into badge storage; paths already
                    // under media or thumbnail folders, or containing "http", are left alone.
                    if (editor.Illustration != null && !string.IsNullOrWhiteSpace(editor.Illustration.Path)
                        && !editor.Illustration.Path.Contains("/thumbnails/") && !editor.Illustration.Path.Contains("/spoc_media/")
                        && !editor.Illustration.Path.Contains("/spoc/") && !editor.Illustration.Path.ToLower().Contains("http"))
                    {
                        var tmp = editor.Illustration.Path.Split('/', '\\');
                        // Only the file name is kept; the file is looked up in the badge media
                        // folder under that name.
                        var img = tmp[tmp.Length - 1];

                        editor.Badge.Illustration = ServicesBadge.SaveIllustration(kernel.CfgVar.MEDIA_STORAGE_PATH + ((int)MediaService.MediaSettingsType.Badge).ToString() + @"\" + img, editor.Badge.BadgeId, Services.Common.Consumer.ConsumerId);
                    }
                }
                catch (Exception ex)
                {
                    // A failed illustration save is only logged, so the badge is still saved
                    // without the new image.
                    _log.Error(ex.InnerException);
                }

                BusinessTranslations.Save(request, new Func<string, string, object>((lng, value) => { return Services.ServicesBadge.AddTranslation(lng, value, editor.Badge.BadgeId); })
                    , new Func<string, string, object>((lng, value) => { return Services.ServicesBadge.AddDescrTranslation(lng, value, editor.Badge.BadgeId); }));


                // One scale object is reused for each missing level; Create is called after each
                // set of values, so every level gets its own values.
                EntityBadgeScale bms = new EntityBadgeScale { BadgeId = editor.Badge.BadgeId };
                var bmq = Services.ServicesBadge.BadgeScaleGetList(editor.Badge.BadgeId);
                // Levels are matched by their minimum, so a badge always has bronze 5-25, silver
                // 25-50 and gold from 50; existing levels are not changed.
                if (!bmq.Where(x => x.Scale_Value_Min == 5).Any())
                {
                    bms.Scale_Value_Min = 5;
                    bms.Scale_Value_Max = 25;
                    bms.CssClass = "#AE6842";
                    bms.Scale_Label = "tBronze";
                    Services.ServicesBadgeScale.Create(bms);
                }
                if (!bmq.Where(x => x.Scale_Value_Min == 25).Any())
                {
                    bms.Scale_Value_Min = 25;
                    bms.Scale_Value_Max = 50;
                    bms.CssClass = "#AFC8D3";
                    bms.Scale_Label = "tSilver";
                    Services.ServicesBadgeScale.Create(bms);
                }
                if (!bmq.Where(x => x.Scale_Value_Min == 50).Any())
                {
                    bms.Scale_Value_Min = 50;
                    bms.Scale_Value_Max = 1000000;
                    bms.CssClass = "#FFD700";
                    bms.Scale_Label = "tGold";
                    Services.ServicesBadgeScale.Create(bms);
                }

                new TraceLogManager(isNew ? TraceLogActionType.created : TraceLogActionType.updated, TraceLogObjectType.badge, editor.Badge.BadgeId, new { editor.Badge.Label });
            }

            return editor.Badge;
        }
		/// <summary>
		/// Popups the viewed.
		/// </summary>
		/// <param name="memberBadgeId">The member badge identifier.</param>
		/// <param name="projectMemberId">The project member identifier.</param>
		public static void PopupViewed(int memberBadgeId, int projectMemberId)
        {
            // NewBadge holds a comma-separated list of member badge ids still waiting for their
            // popup; this one is removed from it.
            string extProp = Services.ServicesPMember.GetExtProp("NewBadge", projectMemberId);
            if (!string.IsNullOrWhiteSpace(extProp))
            {
                // int.Parse throws if the stored list holds a non-numeric entry.
                List<int> newBadgesToDisplay = new List<int>(extProp.Split(',').ToList().Select(int.Parse));
                newBadgesToDisplay.RemoveAll(item => item == memberBadgeId);
                Services.ServicesPMember.SetExtProp("NewBadge", string.Join<int>(",", (IEnumerable<int>)newBadgesToDisplay), projectMemberId);
            }
        }

		/// <summary>
		/// Checks the popup to display.
		/// </summary>
		/// <param name="projectMemberId">The project member identifier.</param>
		/// <returns>EntityMemberBadge.</returns>
		public static EntityMemberBadge CheckPopupToDisplay(int projectMemberId)
        {
            EntityMemberBadge memberBadge = null;
            string extProp = Services.ServicesPMember.GetExtProp("NewBadge", projectMemberId);
            if (!string.IsNullOrEmpty(extProp))
            {
                // The oldest entry is shown first; the list only shrinks when PopupViewed is
                // called.
                List<int> newBadgesToDisplay = new List<int>(extProp.Split(',').ToList().Select(int.Parse));

                if (newBadgesToDisplay.Any())
                {
                    memberBadge = ServicesMemberBadge.Get(newBadgesToDisplay.First());
                }
            }

            return memberBadge;
        }
    }
}
