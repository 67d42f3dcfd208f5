/*
 * Keeps the per-request state of the business layer in the ASP.NET session: member, project,
 * membership, community project, culture, API access, consumer and guest mode. Ids are stored as
 * plain values, and the entities they point to are loaded on first read through ServicesMember,
 * ServicesProject, ServicesPMember and ServicesAPIAuth, then cached under their own keys. Setting
 * CurrentMemberId or CurrentProjectId drops the cached entities that depend on it, so the next
 * read reloads them. Every read and write goes through SessionValues, so outside a request reads
 * return defaults and writes are lost.
 */
using System;
using System.Globalization;
using System.Web;
using Entities;
using kernel.Enums;

namespace Services
{
    /// <summary>
    /// The request context of the business layer: current member, project, culture, consumer... kept in the ASP.NET session.
    /// </summary>
    public static partial class Common
    {
        // The session keys of Business.BusinessConst.Session.
        const string KeyMemberId = "MemberId";
        const string KeyMember = "Member";
        const string KeyProjectId = "ProjectId";
        const string KeyProject = "Project";
        const string KeyPMember = "PMember";
        const string KeyCulture = "Session_Culture";
        const string KeyConsumer = "Session_Consumer";
        const string KeyAPIAuth = "Session_ApiAuth";
        const string KeyGuestMode = "GuestMode";
        const string KeyCommunityProject = "Community_Project";
        const string KeyCommunityPMember = "Community_PMember";

        /// <summary>
        /// A new wrapper is built on each access, so it always sees the session of the current
        /// request instead of one held in a static field.
        /// </summary>
        static SessionValues Session => new SessionValues(HttpContext.Current?.Session);

        public static int CurrentMemberId
        {
            // A missing or non-int value reads as 0, which the getters below treat as no member.
            get { return Session.Get(KeyMemberId) is int id ? id : 0; }
            set
            {
                Session.Set(KeyMemberId, value);
                // Drops the cached member and membership so the next reads load them for the new
                // id.
                Session.Set(KeyMember, null);
                Session.Set(KeyPMember, null);
            }
        }

        public static EntityMember CurrentMember
        {
            get
            {
                if (CurrentMemberId <= 0)
                {
                    return null;
                }
                // The cached member is reused only while its id matches; for example, a cached
                // member 7 with CurrentMemberId 8 forces a reload.
                if (Session.Get(KeyMember) is EntityMember member && member.MemberId == CurrentMemberId)
                {
                    return member;
                }
                // A null result is cached too, but the type check above fails on null, so the next
                // read queries again.
                member = ServicesMember.Get(CurrentMemberId);
                Session.Set(KeyMember, member);
                return member;
            }
        }

        public static int CurrentProjectId
        {
            // A missing or non-int value reads as 0, which means no project.
            get { return Session.Get(KeyProjectId) is int id ? id : 0; }
            set
            {
                Session.Set(KeyProjectId, value);
                // The membership depends on the project, so it is always dropped.
                Session.Set(KeyPMember, null);
                // The cached project is kept only if it already has the new id: setting 5 while
                // project 5 is cached keeps it, while setting 6 clears it, and the next read loads
                // project 6.
                if (!(Session.Get(KeyProject) is EntityProject project) || project.ProjectId != value)
                {
                    Session.Set(KeyProject, null);
                }
            }
        }

        public static EntityProject CurrentProject
        {
            get
            {
                // Returns the cached project as is; its id is compared only when CurrentProjectId
                // is set.
                if (Session.Get(KeyProject) is EntityProject project)
                {
                    return project;
                }
                // With no project id, this returns null without querying.
                if (CurrentProjectId <= 0)
                {
                    return null;
                }
                project = ServicesProject.Get(CurrentProjectId);
                Session.Set(KeyProject, project);
                return project;
            }
            // Stores the project as given and leaves CurrentProjectId and the cached membership
            // unchanged.
            set { Session.Set(KeyProject, value); }
        }

        /// <summary>
        /// The membership of the current member in the current project (null when there is none).
        /// </summary>
        public static EntityPMember CurrentPMember
        {
            get
            {
                // Both ids are needed; either one at 0 or below means there is no membership.
                if (CurrentMemberId <= 0 || CurrentProjectId <= 0)
                {
                    return null;
                }
                // The cached membership is reused only if it belongs to the same member and the
                // same project.
                if (Session.Get(KeyPMember) is EntityPMember pMember && pMember.MemberId == CurrentMemberId && pMember.ProjectId == CurrentProjectId)
                {
                    return pMember;
                }
                // Two lookups: first the membership id from project and member, then the entity;
                // an id of 0 or below gives null, which is cached but reads back as a miss.
                int pMemberId = ServicesMember.GetProjectMemberId(CurrentProjectId, CurrentMemberId);
                pMember = pMemberId > 0 ? ServicesPMember.Get(pMemberId) : null;
                Session.Set(KeyPMember, pMember);
                return pMember;
            }
        }

        /// <summary>
        /// True when the current member's profile (PMROLE) is the administrator profile of Learn or Share.
        /// </summary>
        public static bool CurrentPMemberIsAdmin
        {
            get
            {
                var pMember = CurrentPMember;
                if (pMember == null)
                {
                    return false;
                }
                // Reads the PMROLE extended property of the membership on every call; it is not
                // kept in the session here.
                var profil = ServicesPMember.GetExtProp("PMROLE", pMember.PMemberId);
                // Any profile value other than these two gives false.
                return profil == ProjectMemberStatuses.Adm || profil == ProjectMemberStatuses.Ads;
            }
        }

        public static EntityProject CurrentCommunityProject
        {
            // Never loaded on demand, so it stays null until a caller sets it.
            get { return Session.Get(KeyCommunityProject) as EntityProject; }
            set
            {
                Session.Set(KeyCommunityProject, value);
                // Dropping the community membership makes the next read look it up for the new
                // project.
                Session.Set(KeyCommunityPMember, null);
            }
        }

        public static EntityPMember CurrentCommunityPMember
        {
            get
            {
                var project = CurrentCommunityProject;
                if (project == null || CurrentMemberId <= 0)
                {
                    return null;
                }
                // The same caching rule as CurrentPMember, but checked against the community
                // project instead of the current one.
                if (Session.Get(KeyCommunityPMember) is EntityPMember pMember && pMember.ProjectId == project.ProjectId && pMember.MemberId == CurrentMemberId)
                {
                    return pMember;
                }
                // Looks the membership up by the community project's own id, not by
                // CurrentProjectId.
                int pMemberId = ServicesMember.GetProjectMemberId(project.ProjectId, CurrentMemberId);
                pMember = pMemberId > 0 ? ServicesPMember.Get(pMemberId) : null;
                Session.Set(KeyCommunityPMember, pMember);
                return pMember;
            }
        }

        /// <summary>
        /// The culture of the session ("fr-FR" when none was chosen).
        /// </summary>
        public static string CurrentCulture
        {
            get
            {
                var culture = Session.Get(KeyCulture) as string;
                // A missing, empty or blank culture falls back to "fr-FR".
                return string.IsNullOrWhiteSpace(culture) ? "fr-FR" : culture;
            }
            set { Session.Set(KeyCulture, value); }
        }

        /// <summary>
        /// The country part of the current culture ("FR" for "fr-FR").
        /// </summary>
        public static string CurrentCultureCountryCode
        {
            get
            {
                var culture = CurrentCulture;
                // Everything after the first dash is kept: "fr-FR" gives "FR", "zh-Hant-TW" gives
                // "HANT-TW", and a culture without a dash such as "de" gives "DE".
                int dash = culture.IndexOf('-');
                return dash >= 0 ? culture.Substring(dash + 1).ToUpperInvariant() : culture.ToUpperInvariant();
            }
        }

        /// <summary>
        /// The API access of the session: the entity kept in the session, or the one of the access key kept there.
        /// </summary>
        public static EntityAPIAuth CurrentAPIAuth
        {
            get
            {
                // The session may hold either the entity itself or its access key as a string.
                var value = Session.Get(KeyAPIAuth);
                if (value is EntityAPIAuth auth)
                {
                    return auth;
                }
                if (!(value is string key) || string.IsNullOrWhiteSpace(key))
                {
                    return null;
                }
                // The key is swapped for the entity only when one is found, so an unknown key is
                // queried again on every read.
                auth = ServicesAPIAuth.Get(key);
                if (auth != null)
                {
                    Session.Set(KeyAPIAuth, auth);
                }
                return auth;
            }
        }

        public static EntityConsumer Consumer
        {
            get { return Session.Get(KeyConsumer) as EntityConsumer; }
            set { Session.Set(KeyConsumer, value); }
        }

        public static bool GuestModeEnabled
        {
            // Anything other than a stored true reads as false, including having no session.
            get { return Session.Get(KeyGuestMode) is bool enabled && enabled; }
            set { Session.Set(KeyGuestMode, value); }
        }

        public static bool GuestModeSessionEnabled()
        {
            // Same as reading GuestModeEnabled.
            return GuestModeEnabled;
        }

        public static void SetGuestModeSession()
        {
            // Turns guest mode on; set GuestModeEnabled to false to turn it off.
            GuestModeEnabled = true;
        }

        /// <summary>
        /// Both flags are false when there is no project; after the first load, the second read of
        /// CurrentProject comes from the session cache.
        /// </summary>
        public static bool IsShare => CurrentProject != null && CurrentProject.Kind == ProjectKind.Share;

        public static bool IsLearn => CurrentProject != null && CurrentProject.Kind == ProjectKind.Learn;

        /// <summary>
        /// Whether the current project member holds the permission (object, action) in the current project.
        /// </summary>
        public static bool HasPermission(string objectPermission, string action)
        {
            var pMember = CurrentPMember;
            if (pMember == null)
            {
                return false;
            }
            // Only a result of exactly 1 grants the permission; without a membership the answer is
            // false and no query is made.
            return ServicesPMember.GetPermission(objectPermission, action, pMember.PMemberId, false, CurrentProjectId) == 1;
        }

        /// <summary>
        /// The web folder of the images of the interface.
        /// </summary>
        public static string ImageFolder()
        {
            // AppDomainAppVirtualPath is "/" at the site root or "/app" under a virtual directory;
            // the slash is added only when missing, giving "/Content/images/" or
            // "/app/Content/images/", and a null path is treated as "/".
            return VirtualPathUtility.AppendTrailingSlash(HttpRuntime.AppDomainAppVirtualPath ?? "/") + "Content/images/";
        }

        /// <summary>
        /// The localized text of a key from the global resources in the current culture; the key itself when none is found.
        /// </summary>
        public static string GetLocString(string key, bool javascriptEncode = false)
        {
            string text = null;
            try
            {
                // A new CultureInfo is built on each call; any exception, such as one from an
                // unknown culture name or a missing resource, is caught and leads to the fallback
                // below.
                text = HttpContext.GetGlobalResourceObject("Resources", key, new CultureInfo(CurrentCulture)) as string;
            }
            catch (Exception)
            {
                text = null;
            }
            if (string.IsNullOrEmpty(text))
            {
                // A missing or empty entry shows its key instead of a blank string.
                text = key;
            }
            // Encoding applies to the fallback key as well, for text placed inside a JavaScript
            // string literal.
            return javascriptEncode ? HttpUtility.JavaScriptStringEncode(text) : text;
        }

        /// <summary>
        /// Reads and writes session values; without a session (batch, no request) reads give null and writes are dropped.
        /// </summary>
        struct SessionValues
        {
            readonly System.Web.SessionState.HttpSessionState session;

            public SessionValues(System.Web.SessionState.HttpSessionState session)
            {
                this.session = session;
            }

            /// <summary>
            /// With no session, every key reads as null.
            /// </summary>
            public object Get(string key) => session?[key];

            public void Set(string key, object value)
            {
                if (session != null)
                {
                    session[key] = value;
                }
            }
        }
    }
}
