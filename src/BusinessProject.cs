/*
 * Gathers the project-level operations of the web application: creating and reading projects,
 * signing a member into a project's session, listing projects and members, building the
 * back-office admin bar, saving project settings, reading activity logs and exporting a DataTable
 * to an Excel file. Most methods pass their arguments straight to ServicesProject or another
 * Services/Business type and return its result unchanged. Signing in stores the current project,
 * member, consumer and culture in the ASP.NET session through Common, and later calls such as
 * BuildAdminMenu and Save read that state back through Common and BusinessCommon. BuildAdminMenu
 * returns an empty VMAdminBar unless the current member has back-office access.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Entities;
using kernel;
using Models.Areas.BackOffice;
using Models.Areas.BackOffice.EditorFor;
using Services;
using Socle.Contract.AppConfigurationBlock;
using kernel.Enums;
using System.Linq;
using System.Data;
using ClosedXML.Excel;

namespace Business
{
    /// <summary>
    /// Static, so it holds no fields of its own; the session state it depends on lives in Common,
    /// BusinessCommon and HttpContext.Current.Session.
    /// </summary>
    public static class BusinessProject
    {
        /// <summary>
        /// Creates a project through the service and then reads it back, so the caller gets the
        /// entity as stored rather than one built from the arguments.
        /// </summary>
        public static EntityProject Create(int authorId, string title, ProjectKind kind, int parentProjectId)
        {
            // The service call takes an extra string argument between kind and parentProjectId;
            // this method passes String.Empty there, so callers cannot set it.
            var projectId = ServicesProject.Create(authorId, title, kind, String.Empty, parentProjectId);
            return Get(projectId);
        }

        public static EntityProject Get(int projectId)
        {
            return ServicesProject.Get(projectId);
        }

        /// <summary>
        /// Signs the given project member into the current HTTP session and returns the string
        /// "true" on success or a short message when projectMember is null; callers get a text
        /// result rather than a bool or an exception.
        /// </summary>
        public static string InitializeSessions(EntityPMember projectMember)
        {
            if (projectMember != null)
            {
                // Consumer and culture are read before Session.Clear below and written back
                // afterwards, so switching projects keeps the same consumer and the culture of the
                // previously signed-in member; with no previous member the culture becomes null.
                var consumer = BusinessCommon.Consumer;
                var culture = Common.CurrentPMember?.Culture;
                // Clearing first removes every value left by a previous project or member, so only
                // the values set in the following lines survive into the new session.
                HttpContext.Current.Session.Clear();
                Common.CurrentProject = Get(projectMember.ProjectId);
                Common.CurrentMemberId = projectMember.MemberId;
                Common.GuestModeEnabled = false;
                Common.Consumer = consumer;
                // CurrentProjectId is taken from the project just loaded rather than from
                // projectMember.ProjectId, so both session values come from the same stored
                // entity.
                Common.CurrentProjectId = Common.CurrentProject.ProjectId;
                Common.CurrentCulture = culture;
                // Runs after the new project and member ids are in the session, so anything it
                // reloads is read against the new context rather than the cleared one.
                Features.Instance.Reset();
                // Updating the last connection time and writing the log line are best effort: any
                // exception is sent to BusinessElmah and the sign-in continues.
                try
                {
                    ServicesMember.UpdateLastConnection(Common.CurrentMemberId);
                    if (Common.Consumer != null)
                    {
                        SQLUtils.WriteLogLine(Common.Consumer.ConsumerId, Common.CurrentMemberId, "LOG IN", -1);
                    }
                }
                catch (Exception exc)
                {
                    BusinessElmah.Log(exc);
                }

                // Builds the OWIN sign-in from the member's email and stored password, read
                // through a Member loaded by id.
                var member = new Member(projectMember.MemberId);
                var pwd = member.GetPassword(member.Email);
                // When no stored password comes back, the member id followed by a new GUID is used
                // instead, for example member 15 gives "15" plus a 36-character GUID, so
                // SetOwinAuthentication never receives an empty password.
                if (string.IsNullOrEmpty(pwd))
                {
                    pwd = member.MemberId + Guid.NewGuid().ToString();
                }
                BusinessCommon.SetOwinAuthentication(member.Email, pwd);
                // The cookie value is a new GUID on every sign-in and it expires one day after the
                // server's local time.
                var cookie = new HttpCookie("JALTARELCache", Guid.NewGuid().ToString()) { Expires = DateTime.Now.AddDays(1) };
                HttpContext.Current.Request.Cookies.Add(cookie);

                return "true";
                
            }
            return "target project member doesn't exist";
        }

        /// <summary>
        /// Signs in from an authentication key: looks the key up, checks the member, project and
        /// consumer ids in the first row, then delegates to the member-based overload. Returns
        /// "true" on success or a message naming the first check that failed.
        /// </summary>
        public static string InitializeSessions(string key, int forcedProjectId = 0, string forcedCulture = "")
        {
            // Null, empty and whitespace-only keys are rejected before any database lookup.
            if (string.IsNullOrWhiteSpace(key))
                return "empty key";

            // The key is upper-cased before lookup, so keys differing only in letter case resolve
            // to the same row.
            var dsMemberProject = SQLUtils.GetAuthInfo(key.ToUpper());
            // Only the first row of the first table is read; any other rows are ignored.
            if (mltctrl.Utils.IsDataSetValid(dsMemberProject))
            {
                // A value that does not parse leaves the id at 0, which the checks below treat the
                // same as a missing id.
                int.TryParse(dsMemberProject.Tables[0].Rows[0]["member_id"].ToString(), out var memberId);
                int.TryParse(dsMemberProject.Tables[0].Rows[0]["project_id"].ToString(), out var projectId);
                int.TryParse(dsMemberProject.Tables[0].Rows[0]["consumer_id"].ToString(), out var consumerId);

                if (memberId <= 0)
                {
                    return "empty member_id";
                }

                // A missing project id is accepted only when forcedProjectId is non-zero. For
                // example, project_id 0 with forcedProjectId 12 passes and signs in to project 12,
                // while project_id 0 with forcedProjectId 0 returns "emptyapiProjectId".
                if (projectId <= 0 && forcedProjectId == 0)
                {
                    return "emptyapiProjectId";
                }

                if (consumerId <= 0)
                {
                    return "empty consumer_id";
                }

                // A positive project id from the key row takes precedence over forcedProjectId;
                // the forced value is used only when the row gives none.
                var pMember = BusinessProjectMember.Get(projectId > 0 ? projectId : forcedProjectId, memberId);
                if (pMember != null)
                {
                    // The inner call's result is not checked: pMember is non-null here, so it
                    // takes its sign-in path.
                    InitializeSessions(pMember);
                    // Must come after the inner call, because that call sets CurrentCulture from
                    // the previous member; this line replaces it with forcedCulture, or with the
                    // newly signed-in member's own culture when forcedCulture is blank.
                    Common.CurrentCulture = !string.IsNullOrWhiteSpace(forcedCulture)
                        ? forcedCulture
                        : Common.CurrentPMember.Culture;
                }
                else
                {
                    // Returned when BusinessProjectMember.Get finds no member for that project and
                    // member id pair.
                    return "project member doesn't exist or disabled";
                }
                return "true";
            }
            return "key not found";
        }

        public static List<EntityPMember> GetMembers(int projectId)
        {
            return ServicesProject.GetMembers(projectId);
        }

        public static int AddMember(int memberId, int projectId)
        {
            return ServicesProject.AddMember(memberId, projectId);
        }

        public static List<EntityExtPropDef> GetExtPropDef(int projectId)
        {
            return ServicesProject.GetExtPropDef(projectId);
        }

        /// <summary>
        /// Loads a Project by domain through its own GetByDomain and returns whatever ProjectId the
        /// object holds afterwards; the lookup does not go through ServicesProject.
        /// </summary>
        public static int GetProjectIdByDomain(string domain)
        {
            var project = new Project();
            project.GetByDomain(domain);
            return project.ProjectId;
        }
        public static IEnumerable<int> SortFoundIdeas(string ideaList, string sort, int projectId)
        {
            return ServicesProject.SortFoundIdeas(ideaList, sort, projectId);
        }

        /// <summary>
        /// Lists the projects of the given kind that the member currently in session can access.
        /// </summary>
        public static List<EntityProject> GetProjectsAccess(ProjectKind kind)
        {
            var projects = ServicesProject.GetProjectsAccess(Common.CurrentMemberId, kind);
            // Each project gets a JavaScript call as its AuthenticationUrl, for example project 7
            // gets "Project.Connect(7);", so a client can switch project with it.
            projects.ForEach(x => x.AuthenticationUrl = "Project.Connect(" + x.ProjectId + ");");
            return projects;
        }

        /// <summary>
        /// Returns the platforms to offer for switching: none on a mobile browser, every accessible
        /// Share project on a Share site, and at most one Learn project on a Learn site.
        /// </summary>
        public static List<EntityProject> GetPlatformsAccess()
        {
            var platforms = new List<EntityProject>();
            if (HttpContext.Current != null && HttpContext.Current.Request != null)
            {
                var request = HttpContext.Current.Request;
                // The mobile check only runs when an HTTP context and request exist; outside a
                // request the method goes on to the kind checks.
                if (request.Browser.IsMobileDevice)
                {
                    return new List<EntityProject>();
                }
            }
            // When neither IsShare nor IsLearn is true, the list stays empty and an empty list is
            // returned.
            if (BusinessCommon.IsShare)
            {
                platforms = GetProjectsAccess(ProjectKind.Share);
            }
            else if (BusinessCommon.IsLearn)
            {
                // Only the Learn project with the lowest ProjectId is kept, for example ids 9, 4
                // and 6 give project 4. With no accessible Learn project FirstOrDefault adds null,
                // which the filter below removes.
                platforms.Add(GetProjectsAccess(ProjectKind.Learn).OrderBy(x => x.ProjectId).FirstOrDefault());
            }
            // Removes the null that can come from FirstOrDefault above, so callers never receive
            // null entries.
            return platforms.Where(x => x != null).ToList();
        }

        public static IEnumerable<EntityProject> GetAll()
        {
            return ServicesProject.GetAll();
        }
        /// <summary>
        /// Builds the back-office admin bar for the member in session. Each section collects
        /// VMAdminBarItem entries whose visibility depends on the site mode (IsShare, IsLearn),
        /// feature switches in FeaturesManager, permission code pairs and project member roles,
        /// then hands the list to menu.AddLink with a label key and an icon class.
        /// </summary>
        public static VMAdminBar BuildAdminMenu()
        {
            var menu = new VMAdminBar();

            // Members without back-office access get an empty VMAdminBar and none of the checks
            // below run.
            if (!BusinessPermission.HasAccessToBackoffice())
            {
                return menu;
            }

            //------------------------------------------------
            //-------------------KPI DASHBOARDS---------------
            //------------------------------------------------

            var dashboardsSubMenus = new List<VMAdminBarItem>();
            // Share sites and members with the Panorama-plus access get the same dashboard link,
            // under different label keys; the else means a member never gets both.
            if (BusinessCommon.IsShare)
            {
                dashboardsSubMenus.Add(new VMAdminBarItem
                {

                    Name = "tPanorama",
                    Link = "LoadBackOfficeMVCComponent('/BackOffice/Dashboard/_Index', $('#backofficeMVCContainer'))",
                    IsJavascriptUrl = true,
                    IsMvc = true,
                    RedirectOutsideSlider = false
                });
            }
            else if (BusinessPermission.HasAccesToPanoramaPlus())
            {
                dashboardsSubMenus.Add(new VMAdminBarItem
                {

                    Name = "tKpiPlatform",
                    Link = "LoadBackOfficeMVCComponent('/BackOffice/Dashboard/_Index', $('#backofficeMVCContainer'))",
                    IsJavascriptUrl = true,
                    IsMvc = true,
                    RedirectOutsideSlider = false
                });
            }
            // The three role checks are independent, so a member holding several dashboard roles
            // gets one entry for each.
            if (BusinessProjectMember.HasRole(BusinessCommon.CurrentPMember.PMemberId, ProjectMemberRole.BackOfficeDashboardUSER))
            {
                dashboardsSubMenus.Add(new VMAdminBarItem
                {
                    Name = "tKpiMyOrganizations",
                    Link = "LoadBackOfficeMVCComponent('/BackOffice/OrganizationInChargeOf/_Panorama', $('#backofficeMVCContainer'))",
                    IsJavascriptUrl = true,
                    IsMvc = true,
                    RedirectOutsideSlider = false
                });
            }
            if (BusinessProjectMember.HasRole(BusinessCommon.CurrentPMember.PMemberId, ProjectMemberRole.BackOfficeDashboardMANAGER))
            {
                dashboardsSubMenus.Add(new VMAdminBarItem
                {

                    Name = "tKpiMyTeam",
                    Link = "LoadBackOfficeMVCComponent('/BackOffice/Managers/_Panorama', $('#backofficeMVCContainer'))",
                    IsJavascriptUrl = true,
                    IsMvc = true,
                    RedirectOutsideSlider = false
                });

            }
            // Uses the same label key as the organization-user entry above but points to the
            // Supervisor dashboard, so a member with both roles sees two entries with the same
            // label.
            if (BusinessProjectMember.HasRole(BusinessCommon.CurrentPMember.PMemberId, ProjectMemberRole.BackOfficeDashboardSupervisor))
            {
                dashboardsSubMenus.Add(new VMAdminBarItem
                {

                    Name = "tKpiMyOrganizations",
                    Link = "LoadBackOfficeMVCComponent('/BackOffice/Supervisor/_Panorama', $('#backofficeMVCContainer'))",
                    IsJavascriptUrl = true,
                    IsMvc = true,
                    RedirectOutsideSlider = false
                });
            }

            // Each AddLink call passes null as its second argument and the collected list as its
            // children; this call runs even when the list is empty.
            menu.AddLink("tMyDashboards", null, dashboardsSubMenus, "fas fa-columns");

            //------------------------------------------------
            //-------------------KPI DASHBOARDS---------------
            //------------------------------------------------

            //------------------------------------------------
            //-------------------ANALYTICS--------------------
            //------------------------------------------------

            var analyticsSubMenus = new List<VMAdminBarItem>();
            // Items in this method use IsJavascriptUrl with a Link that calls
            // LoadBackOfficeMVCComponent, which loads the named MVC partial into the
            // backofficeMVCContainer element.
            if (BusinessPermission.HasPermission("RPA", "MNG"))
            {
                analyticsSubMenus.Add(new VMAdminBarItem
                {
                    Name = "tCustomReport",
                    Link = "LoadBackOfficeMVCComponent('/BackOffice/Reports/_CustomIndex', $('#backofficeMVCContainer'))",
                    IsMvc = true,
                    IsJavascriptUrl = true
                });
            }
            menu.AddLink("tAnalytics", null, analyticsSubMenus, "fas fa-chart-bar");

            //------------------------------------------------
            //-------------------ANALYTICS--------------------
            //------------------------------------------------

            //------------------------------------------------
            //--------------------ANIMATION-------------------
            //------------------------------------------------

            if (!Common.IsShare)
            {
                // The whole animation section, including its AddLink call, is skipped on Share
                // sites.
                var animationSubMenus = new List<VMAdminBarItem>();

                if (FeaturesManager.Articles.IsEnabled && BusinessPermission.HasPermission("ART", "MNG"))
                {
                    animationSubMenus.Add(new VMAdminBarItem
                    {
                        Name = "tArticles",
                        Link =
                            "LoadBackOfficeMVCComponent('/BackOffice/Articles/_Index', $('#backofficeMVCContainer'))",
                        IsMvc = true,
                        IsJavascriptUrl = true
                    });
                }
                if (FeaturesManager.Book.IsBookEnabled)
                {
                    // The book entry needs the book feature, then either the BOK/MNG permission or
                    // the BookUser role, so a book user without that permission still sees it.
                    if (BusinessPermission.HasPermission("BOK", "MNG") ||
                        BusinessProjectMember.HasRole(BusinessCommon.CurrentPMember.PMemberId, ProjectMemberRole.BookUser))
                    {
                        animationSubMenus.Add(new VMAdminBarItem
                        {
                            Name = "tBookManagement",
                            Link = "LoadBackOfficeMVCComponent('/BackOffice/book/_Index', $('#backofficeMVCContainer'))",
                            IsMvc = true,
                            IsJavascriptUrl = true
                        });
                    }
                }
                // Badges and experience points each need their permission, their feature switch
                // and a non-Share site, all three at once.
                if (BusinessPermission.HasPermission("BAD", "MNG") && FeaturesManager.Badges.IsBadgeEnabled && !BusinessCommon.IsShare)
                {
                    animationSubMenus.Add(new VMAdminBarItem
                    {

                        Name = "tBadges",
                        Link = "LoadBackOfficeMVCComponent('/BackOffice/badges/_Index', $('#backofficeMVCContainer'))",
                        IsMvc = true,
                        IsJavascriptUrl = true
                    });
                }
                if (BusinessPermission.HasPermission("EXP", "MNG") && FeaturesManager.IsExperienceEnabled && !BusinessCommon.IsShare)
                {
                    animationSubMenus.Add(new VMAdminBarItem
                    {

                        Name = "tPointsExperience",
                        Link =
                            "LoadBackOfficeMVCComponent('/BackOffice/experiencePoints/_Index', $('#backofficeMVCContainer'))",
                        IsMvc = true,
                        IsJavascriptUrl = true
                    });
                }

                if (FeaturesManager.IsNewsLetterEnabled && BusinessPermission.HasPermission("NWL", "MNG"))
                {
                    animationSubMenus.Add(new VMAdminBarItem
                    {
                        Name = "tNewsletters",
                        Link = "LoadBackOfficeMVCComponent('/BackOffice/NewsLetters/_Index', $('#backofficeMVCContainer'))",
                        IsMvc = true,
                        IsJavascriptUrl = true
                    });
                }
                if (FeaturesManager.Evaluation.IsEnabled && BusinessPermission.HasPermission("EVA", "MNG"))
                {
                    animationSubMenus.Add(new VMAdminBarItem
                    {

                        Name = "tEvaluation",
                        Link = "LoadBackOfficeMVCComponent('/BackOffice/evaluation/_Index', $('#backofficeMVCContainer'))",
                        IsMvc = true,
                        IsJavascriptUrl = true
                    });
                }

                menu.AddLink("tAnimation", null, animationSubMenus, "fas fa-smile");
            }

            //------------------------------------------------
            //--------------------ANIMATION-------------------
            //------------------------------------------------

            //------------------------------------------------
            //-------------------------USERS------------------
            //------------------------------------------------

            var UsersSubMenus = new List<VMAdminBarItem>();
            if (BusinessPermission.HasPermission("MBR", "MNG"))
            {
                UsersSubMenus.Add(new VMAdminBarItem
                {
                    Name = "tCollaborators",
                    Link =
                        "LoadBackOfficeMVCComponent('/BackOffice/ProjectMembers/_Index', $('#backofficeMVCContainer'))",
                    IsMvc = true,
                    IsJavascriptUrl = true
                });
            }
            // One permission and feature check adds two entries at once: static groups and dynamic
            // groups.
            if (BusinessPermission.HasPermission("MBG", "MNG") && !BusinessCommon.IsShare && FeaturesManager.Destination.IsEnabled)
            {
                UsersSubMenus.Add(new VMAdminBarItem
                {
                    Name = "tGroups",
                    Link = "LoadBackOfficeMVCComponent('/BackOffice/Destination/_Index', $('#backofficeMVCContainer'))",
                    IsMvc = true,
                    IsJavascriptUrl = true
                });
                UsersSubMenus.Add(new VMAdminBarItem
                {
                    Name = "tDynamicGroup",
                    Link = "LoadBackOfficeMVCComponent('/BackOffice/DynamicalDestination/_Index', $('#backofficeMVCContainer'))",
                    IsMvc = true,
                    IsJavascriptUrl = true
                });
            }
            if (BusinessPermission.HasPermission("ORG", "MNG") && FeaturesManager.Organization.IsEnabled)
            {
                UsersSubMenus.Add(new VMAdminBarItem
                {
                    Name = "tOrganizations",
                    Link = "LoadBackOfficeMVCComponent('/BackOffice/Organizations/_Index', $('#backofficeMVCContainer'))",
                    IsMvc = true,
                    IsJavascriptUrl = true
                });
            }
            if (BusinessPermission.HasPermission("PRP", "MNG"))
            {
                UsersSubMenus.Add(new VMAdminBarItem
                {
                    Name = "tProfilsAndPermissions",
                    Link = "LoadBackOfficeMVCComponent('/BackOffice/Profils/_Index', $('#backofficeMVCContainer'))",
                    IsMvc = true,
                    IsJavascriptUrl = true
                });
            }

            // Uses the same MBR/MNG permission as the collaborators entry, with the extra
            // condition that the site is not in Share mode.
            if (BusinessPermission.HasPermission("MBR", "MNG") && !BusinessCommon.IsShare)
            {
                UsersSubMenus.Add(new VMAdminBarItem
                {
                    Name = "tRoles",
                    Link = "LoadBackOfficeMVCComponent('/BackOffice/Roles/_Index', $('#backofficeMVCContainer'))",
                    IsMvc = true,
                    IsJavascriptUrl = true
                });
            }

            menu.AddLink("tUsers", null, UsersSubMenus, "fas fa-user-friends");

            //------------------------------------------------
            //------------------------USERS---------------------
            //------------------------------------------------

            //------------------------------------------------
            //---------------------ADMIN CONTENTS-------------
            //------------------------------------------------


            var adminContentsSubMenus = new List<VMAdminBarItem>();
            // The MNG permission opens the full themes screen. Without it, the referent themes
            // screen is shown instead, but only to a BookUser who is referent of at least one
            // resource whose SYS_IsThematic property is "true". At most one themes entry is ever
            // added.
            if (FeaturesManager.Themes.IsEnabled && BusinessPermission.HasPermission("THM", "MNG"))
            {
                adminContentsSubMenus.Add(new VMAdminBarItem
                {
                    Name = "tThemes",
                    Link = "LoadBackOfficeMVCComponent('/BackOffice/themes/_Index', $('#backofficeMVCContainer'))",
                    IsMvc = true,
                    IsJavascriptUrl = true
                });
            }
            else if (FeaturesManager.Themes.IsEnabled && BusinessProjectMember.HasRole(BusinessCommon.CurrentPMember.PMemberId, ProjectMemberRole.BookUser)
                && BusinessResourceReferents.GetAllResourcesByReferentId(BusinessCommon.CurrentPMember.PMemberId, false, "SYS_IsThematic", "true").Any())
            {
                adminContentsSubMenus.Add(new VMAdminBarItem
                {
                    Name = "tThemes",
                    Link = "LoadBackOfficeMVCComponent('/BackOffice/referents/_themes', $('#backofficeMVCContainer'))",
                    IsMvc = true,
                    IsJavascriptUrl = true
                });

            }
            // The system tags entry also needs the IDEA_SYSTAG configuration value to equal 1; any
            // other value hides it.
            if (BusinessPermission.HasPermission("MOD", "MNG") && CfgVar.IDEA_SYSTAG == 1)
            {
                adminContentsSubMenus.Add(new VMAdminBarItem
                {
                    Name = "tSysTags",
                    Link = "LoadBackOfficeMVCComponent('/BackOffice/modalities/_Index', $('#backofficeMVCContainer'))",
                    IsMvc = true,
                    IsJavascriptUrl = true
                });
            }
            if (BusinessPermission.HasPermission("EDP", "MNG"))
            {
                adminContentsSubMenus.Add(new VMAdminBarItem
                {
                    Name = "tExtPropDef",
                    Link = "LoadBackOfficeMVCComponent('/BackOffice/dynamicalExternalProperties/_Index', $('#backofficeMVCContainer'))",
                    IsMvc = true,
                    IsJavascriptUrl = true
                });
            }

            if (BusinessPermission.HasPermission("TAG", "MNG") && FeaturesManager.Keywords.IsEnabled)
            {
                adminContentsSubMenus.Add(new VMAdminBarItem
                {
                    Name = "tTags",
                    Link = "LoadBackOfficeMVCComponent('/BackOffice/keywords/_Index', $('#backofficeMVCContainer'))",
                    IsMvc = true,
                    IsJavascriptUrl = true
                });
            }
            if (BusinessPermission.HasPermission("CMP", "MNG") && !Common.IsShare && FeaturesManager.Competency.IsEnabled)
            {
                adminContentsSubMenus.Add(new VMAdminBarItem
                {
                    Name = "tCompetencies",
                    Link = "LoadBackOfficeMVCComponent('/BackOffice/Competencies/_Index', $('#backofficeMVCContainer'))",
                    IsMvc = true,
                    IsJavascriptUrl = true
                });
            }
            if (FeaturesManager.AnimationPlan.IsEnabled && BusinessPermission.HasPermission("EMP", "MNG"))
            {
                adminContentsSubMenus.Add(new VMAdminBarItem
                {
                    Name = "tAnimationPlans",
                    Link = "LoadBackOfficeMVCComponent('/BackOffice/AnimationPlan/_Index', $('#backofficeMVCContainer'))",
                    IsMvc = true,
                    IsJavascriptUrl = true
                });
            }
            // Under the PRT/MNG permission, places and emails depend on their own feature
            // switches, while the parameters entry is added with no further check.
            if (BusinessPermission.HasPermission("PRT", "MNG"))
            {
                if (FeaturesManager.Admin.ManageSessionsLocationsenabled)
                {
                    adminContentsSubMenus.Add(new VMAdminBarItem
                    {
                        Name = "tSessionsPlaces",
                        Link = "LoadBackOfficeMVCComponent('/BackOffice/Place/_Index', $('#backofficeMVCContainer'))",
                        IsMvc = true,
                        IsJavascriptUrl = true
                    });
                }
                // The parameters link built after this block embeds the current project id, for
                // example project 42 gives '/BackOffice/Project/_Edit/42'.
                if (FeaturesManager.Emails.General.InitializeBackOfficeEmails)
                {
                    adminContentsSubMenus.Add(new VMAdminBarItem
                    {
                        Name = "tEmails",
                        Link = "LoadBackOfficeMVCComponent('/BackOffice/Emails/_Index', $('#backofficeMVCContainer'))",
                        IsMvc = true,
                        IsJavascriptUrl = true
                    });
                }
                //parameters
                adminContentsSubMenus.Add(new VMAdminBarItem
                {
                    Name = "tParameters",
                    Link = "LoadBackOfficeMVCComponent('/BackOffice/Project/_Edit/" + BusinessCommon.CurrentProjectId + "' , $('#backofficeMVCContainer'))",
                    IsMvc = true,
                    IsJavascriptUrl = true
                });
            }

            menu.AddLink("tScenarisation", null, adminContentsSubMenus, "fas fa-cubes");

            //------------------------------------------------
            //---------------------ADMIN CONTENTS-------------
            //------------------------------------------------

            //------------------------------------------------
            //----------------------TRAINING------------------
            //------------------------------------------------
            if (FeaturesManager.CommercialOffer.TMS.Enabled || FeaturesManager.CommercialOffer.TMS.DigitalEnabled)
            {
                // The training section needs either TMS switch and a non-Share site; its AddLink
                // call is inside both checks, so otherwise the section is not added.
                if (!BusinessCommon.IsShare)
                {
                    var trainingSubMenus = new List<VMAdminBarItem>();

                    var createTrainingSubMenus = new List<VMAdminBarItem>();
                    // Face-to-face sessions and learning path promotions need the full TMS switch
                    // and the EVT/NEW permission; the digital resource entry below only needs
                    // IDE/MNG, so a site with only the digital switch can still show it.
                    if (FeaturesManager.CommercialOffer.TMS.Enabled && BusinessCommon.HasPermission("EVT", "NEW"))
                    {
                        createTrainingSubMenus.Add(new VMAdminBarItem
                        {
                            Name = "tFaceToFaceSession",
                            Link = "LoadBackOfficeMVCComponent('/BackOffice/Sessions/_Index', $('#backofficeMVCContainer'))",
                            IsMvc = true,
                            IsJavascriptUrl = true
                        });

                        createTrainingSubMenus.Add(new VMAdminBarItem
                        {
                            Name = "tLearningPathPromotion",
                            Link = "LoadBackOfficeMVCComponent('/BackOffice/LearningPath/_Index', $('#backofficeMVCContainer'))",
                            IsMvc = true,
                            IsJavascriptUrl = true
                        });
                    }

                    if (BusinessCommon.HasPermission("IDE", "MNG"))
                    {
                        createTrainingSubMenus.Add(new VMAdminBarItem
                        {
                            Name = "tDigitalResource",
                            Link = "LoadBackOfficeMVCComponent('/BackOffice/Resource/_DigitalResources', $('#backofficeMVCContainer'))",
                            IsMvc = true,
                            IsJavascriptUrl = true
                        });
                    }
                    // A submenu group is added only when it has children, so an empty group label
                    // never appears; the outer training list itself can still end up empty.
                    if (createTrainingSubMenus.Any())
                    {
                        trainingSubMenus.Add(new VMAdminBarItem
                        {
                            Name = "tCreateAdministrateFormation",
                            Childrens = createTrainingSubMenus,
                            IsMvc = true,
                            IsJavascriptUrl = true
                        });
                    }

                    // Same pattern as the creation group: request follow-up needs full TMS and
                    // EVT/ADM, the training history needs only IDE/ASG.
                    var historySubMenus = new List<VMAdminBarItem>();

                    if (FeaturesManager.CommercialOffer.TMS.Enabled && BusinessCommon.HasPermission("EVT", "ADM"))
                    {
                        historySubMenus.Add(new VMAdminBarItem
                        {
                            Name = "tFollowRequests",
                            Link = "LoadBackOfficeMVCComponent('/BackOffice/Sessions/_RegistrationsHistory', $('#backofficeMVCContainer'))",
                            IsMvc = true,
                            IsJavascriptUrl = true
                        });
                    }
                    if (BusinessCommon.HasPermission("IDE", "ASG"))
                    {
                        historySubMenus.Add(new VMAdminBarItem
                        {
                            Name = "tFormationsHistorical",
                            Link = "LoadBackOfficeMVCComponent('/BackOffice/ResourceTraining/_Index', $('#backofficeMVCContainer'))",
                            IsMvc = true,
                            IsJavascriptUrl = true
                        });
                    }

                    if (historySubMenus.Any())
                    {
                        trainingSubMenus.Add(new VMAdminBarItem
                        {
                            Name = "tHistoricalAndFollow",
                            Childrens = historySubMenus,
                            IsMvc = true,
                            IsJavascriptUrl = true
                        });
                    }

                    menu.AddLink("tFormation", null, trainingSubMenus, "fas fa-graduation-cap");
                }
            }

            //------------------------------------------------
            //----------------------TRAINING------------------
            //------------------------------------------------

            //------------------------------------------------
            //----------------------OTHER RESOURCES-----------
            //------------------------------------------------

            if (!Common.IsLearn && !Common.IsShare)
            {
                // Other resources appear only when the site is neither Learn nor Share.
                var otherResSubMenus = new List<VMAdminBarItem>();
                // The IDE/NEW permission adds browsing and adding ideas, and SCORM import unless
                // the current project's Kind is Share.
                if (BusinessPermission.HasPermission("IDE", "NEW") && !Common.IsShare)
                {

                    otherResSubMenus.Add(new VMAdminBarItem
                    {
                        Name = "tBrowseIdeas",
                        Link = "/spoc/spoc_browse.aspx",
                        RedirectOutsideSlider = true
                    });
                    otherResSubMenus.Add(new VMAdminBarItem
                    {
                        Name = "tAddIdea",
                        Link = "javascript: SliderWindow.Open('/Backoffice/Resource/Edit')"
                    });
                    // Reads the kind from Common.CurrentProject, the project stored in session at
                    // sign-in, rather than from the site mode flags.
                    if (Common.CurrentProject.Kind != ProjectKind.Share)
                    {
                        otherResSubMenus.Add(new VMAdminBarItem
                        {
                            Name = "tImportScorm",
                            Link = "/medias/scorm.aspx"
                        });
                    }
                }

                // Adds a second entry pointing at the same browse page as tBrowseIdeas, under the
                // tMenuSpoc label.
                if (FeaturesManager.LearningPath.IsEnabled)
                {
                    otherResSubMenus.Add(new VMAdminBarItem
                    {
                        Name = "tMenuSpoc",
                        Link = "/spoc/spoc_browse.aspx",
                        IsMvc = false,
                        RedirectOutsideSlider = true
                    });
                }

                menu.AddLink("tOtherResources", null, otherResSubMenus, "fab fa-leanpub");
            }

            //------------------------------------------------
            //----------------------OTHER RESOURCES-----------
            //------------------------------------------------

            //------------------------------------------------
            //---------------------MANAGE TEAM----------------
            //------------------------------------------------
            var manageTeamSubMenus = new List<VMAdminBarItem>();
            // Everything in this section depends on the Manager role; without it the list stays
            // empty and AddLink still receives it.
            if (BusinessProjectMember.HasRole(BusinessCommon.CurrentPMember.PMemberId, ProjectMemberRole.Manager))
            {
                manageTeamSubMenus.Add(new VMAdminBarItem
                {
                    Name = "tMyTeam",
                    Link = "LoadBackOfficeMVCComponent('/BackOffice/Managers/_Team', $('#backofficeMVCContainer'))",
                    IsMvc = true,
                    IsJavascriptUrl = true
                });
                // Inside the request group, face-to-face sessions and promotions need the full TMS
                // switch, while the digital resource entry is added whenever either TMS switch is
                // on. For example, with only the digital switch on, the request group holds one
                // entry.
                if (FeaturesManager.CommercialOffer.TMS.Enabled || FeaturesManager.CommercialOffer.TMS.DigitalEnabled)
                {
                    var requestFormationsSubMenus = new List<VMAdminBarItem>();
                    if (FeaturesManager.CommercialOffer.TMS.Enabled)
                    {
                        requestFormationsSubMenus.Add(new VMAdminBarItem
                        {
                            Name = "tFaceToFaceSession",
                            Link = "LoadBackOfficeMVCComponent('/BackOffice/Managers/_Sessions', $('#backofficeMVCContainer'))",
                            IsMvc = true,
                            IsJavascriptUrl = true
                        });

                        requestFormationsSubMenus.Add(new VMAdminBarItem
                        {
                            Name = "tLearningPathPromotion",
                            Link = "LoadBackOfficeMVCComponent('/BackOffice/Managers/_Promotions', $('#backofficeMVCContainer'))",
                            IsMvc = true,
                            IsJavascriptUrl = true
                        });
                    }

                    // Added without a feature check of its own, because the enclosing condition
                    // already requires one of the two TMS switches.
                    requestFormationsSubMenus.Add(new VMAdminBarItem
                    {
                        Name = "tDigitalResource",
                        Link = "LoadBackOfficeMVCComponent('/BackOffice/Managers/_DigitalResources', $('#backofficeMVCContainer'))",
                        IsMvc = true,
                        IsJavascriptUrl = true
                    });
                    manageTeamSubMenus.Add(new VMAdminBarItem
                    {
                        Name = "tRequestFormation",
                        Childrens = requestFormationsSubMenus,
                        IsMvc = true,
                        IsJavascriptUrl = true
                    });

                    var historySubMenus = new List<VMAdminBarItem>();
                    if (FeaturesManager.CommercialOffer.TMS.Enabled)
                    {
                        historySubMenus.Add(new VMAdminBarItem
                        {
                            Name = "tMyRequestFollow",
                            Link = "LoadBackOfficeMVCComponent('/BackOffice/Managers/_RegistrationsHistory', $('#backofficeMVCContainer'))",
                            IsMvc = true,
                            IsJavascriptUrl = true
                        });
                    }
                    historySubMenus.Add(new VMAdminBarItem
                    {
                        Name = "tFormationsHistorical",
                        Link = "LoadBackOfficeMVCComponent('/BackOffice/Managers/_FormationHistory', $('#backofficeMVCContainer'))",
                        IsMvc = true,
                        IsJavascriptUrl = true
                    });

                    manageTeamSubMenus.Add(new VMAdminBarItem
                    {
                        Name = "tHistoricalAndFollow",
                        Childrens = historySubMenus,
                        IsMvc = true,
                        IsJavascriptUrl = true
                    });
                }
                // Managers get the custom reports entry whether or not any TMS switch is on.
                manageTeamSubMenus.Add(new VMAdminBarItem
                {
                    Name = "tMyCustomReport",
                    Link = "LoadBackOfficeMVCComponent('/BackOffice/Managers/_Reports', $('#backofficeMVCContainer'))",
                    IsMvc = true,
                    IsJavascriptUrl = true
                });
            }
            // The manager, organization and supervisor sections below share one layout and differ
            // only in the role checked, the controller path in each link and a few label keys.
            menu.AddLink("tManageMyTeam", null, manageTeamSubMenus, "fas fa-users");

            //------------------------------------------------
            //----------------------MANAGE TEAM---------------
            //------------------------------------------------

            //------------------------------------------------
            //---------------------MANAGE ORGANIZATIONS-------
            //------------------------------------------------
            var manageOrganizationsSubMenus = new List<VMAdminBarItem>();
            // Mirrors the manager section for members holding the BackOfficeOrganisationUSER role,
            // with every link pointing at the OrganizationInChargeOf or organizations controllers.
            if (BusinessProjectMember.HasRole(BusinessCommon.CurrentPMember.PMemberId, ProjectMemberRole.BackOfficeOrganisationUSER))
            {
                manageOrganizationsSubMenus.Add(new VMAdminBarItem
                {
                    Name = "tMyOrganizations",
                    Link = "LoadBackOfficeMVCComponent('/BackOffice/organizations/_IndexInChargeOf', $('#backofficeMVCContainer'))",
                    IsMvc = true,
                    IsJavascriptUrl = true
                });
                manageOrganizationsSubMenus.Add(new VMAdminBarItem
                {
                    Name = "tTheCollaborators",
                    Link = "LoadBackOfficeMVCComponent('/BackOffice/OrganizationInChargeOf/_Collaborators', $('#backofficeMVCContainer'))",
                    IsMvc = true,
                    IsJavascriptUrl = true
                });
                // Same TMS rules as the manager section: full TMS adds sessions, promotions and
                // request follow-up, and either switch adds digital resources and training
                // history.
                if (FeaturesManager.CommercialOffer.TMS.Enabled || FeaturesManager.CommercialOffer.TMS.DigitalEnabled)
                {
                    var requestFormationSubMenus = new List<VMAdminBarItem>();
                    if (FeaturesManager.CommercialOffer.TMS.Enabled)
                    {
                        requestFormationSubMenus.Add(new VMAdminBarItem
                        {
                            Name = "tFaceToFaceSession",
                            Link = "LoadBackOfficeMVCComponent('/BackOffice/OrganizationInChargeOf/_Sessions', $('#backofficeMVCContainer'))",
                            IsMvc = true,
                            IsJavascriptUrl = true
                        });

                        requestFormationSubMenus.Add(new VMAdminBarItem
                        {
                            Name = "tLearningPathPromotion",
                            Link = "LoadBackOfficeMVCComponent('/BackOffice/OrganizationInChargeOf/_Promotions', $('#backofficeMVCContainer'))",
                            IsMvc = true,
                            IsJavascriptUrl = true
                        });
                    }
                    requestFormationSubMenus.Add(new VMAdminBarItem
                    {
                        Name = "tDigitalResource",
                        Link = "LoadBackOfficeMVCComponent('/BackOffice/OrganizationInChargeOf/_DigitalResources', $('#backofficeMVCContainer'))",
                        IsMvc = true,
                        IsJavascriptUrl = true
                    });
                    manageOrganizationsSubMenus.Add(new VMAdminBarItem
                    {
                        Name = "tRequestFormation",
                        Childrens = requestFormationSubMenus,
                        IsMvc = true,
                        IsJavascriptUrl = true
                    });
                    var historicalFormationSubMenus = new List<VMAdminBarItem>();
                    if (FeaturesManager.CommercialOffer.TMS.Enabled)
                    {
                        historicalFormationSubMenus.Add(new VMAdminBarItem
                        {
                            Name = "tMyRequestFollow",
                            Link = "LoadBackOfficeMVCComponent('/BackOffice/OrganizationInChargeOf/_RegistrationsHistory', $('#backofficeMVCContainer'))",
                            IsMvc = true,
                            IsJavascriptUrl = true
                        });
                    }
                    historicalFormationSubMenus.Add(new VMAdminBarItem
                    {
                        Name = "tFormationsHistorical",
                        Link = "LoadBackOfficeMVCComponent('/BackOffice/OrganizationInChargeOf/_FormationHistory', $('#backofficeMVCContainer'))",
                        IsMvc = true,
                        IsJavascriptUrl = true
                    });


                    manageOrganizationsSubMenus.Add(new VMAdminBarItem
                    {
                        Name = "tHistoricalAndFollow",
                        Childrens = historicalFormationSubMenus,
                        IsMvc = true,
                        IsJavascriptUrl = true
                    });
                }
                manageOrganizationsSubMenus.Add(new VMAdminBarItem
                {
                    Name = "tMyCustomReport",
                    Link = "LoadBackOfficeMVCComponent('/BackOffice/OrganizationInChargeOf/_Reports', $('#backofficeMVCContainer'))",
                    IsMvc = true,
                    IsJavascriptUrl = true
                });
            }
            menu.AddLink("tManageMyOrganizations", null, manageOrganizationsSubMenus, "fas fa-user-tie");

            //------------------------------------------------
            //---------------------MANAGE ORGANIZATIONS-------
            //------------------------------------------------

            //------------------------------------------------
            //---------------------SUPERVISE ORGANIZATIONS-------
            //------------------------------------------------
            var superviseOrganizationsSubMenus = new List<VMAdminBarItem>();
            // Mirrors the organization section for the Supervisor role, with links under the
            // Supervisor controller.
            if (BusinessProjectMember.HasRole(BusinessCommon.CurrentPMember.PMemberId, ProjectMemberRole.Supervisor))
            {
                superviseOrganizationsSubMenus.Add(new VMAdminBarItem
                {
                    Name = "tMyOrganizations",
                    Link = "LoadBackOfficeMVCComponent('/BackOffice/organizations/_IndexSupervisor', $('#backofficeMVCContainer'))",
                    IsMvc = true,
                    IsJavascriptUrl = true
                });
                superviseOrganizationsSubMenus.Add(new VMAdminBarItem
                {
                    Name = "tTheCollaborators",
                    Link = "LoadBackOfficeMVCComponent('/BackOffice/Supervisor/_Collaborators', $('#backofficeMVCContainer'))",
                    IsMvc = true,
                    IsJavascriptUrl = true
                });
                if (FeaturesManager.CommercialOffer.TMS.Enabled || FeaturesManager.CommercialOffer.TMS.DigitalEnabled)
                {
                    var requestFormationSubMenus = new List<VMAdminBarItem>();
                    if (FeaturesManager.CommercialOffer.TMS.Enabled)
                    {
                        requestFormationSubMenus.Add(new VMAdminBarItem
                        {
                            Name = "tFaceToFaceSession",
                            Link = "LoadBackOfficeMVCComponent('/BackOffice/Supervisor/_Sessions', $('#backofficeMVCContainer'))",
                            IsMvc = true,
                            IsJavascriptUrl = true
                        });

                        requestFormationSubMenus.Add(new VMAdminBarItem
                        {
                            Name = "tLearningPathPromotion",
                            Link = "LoadBackOfficeMVCComponent('/BackOffice/Supervisor/_Promotions', $('#backofficeMVCContainer'))",
                            IsMvc = true,
                            IsJavascriptUrl = true
                        });
                    }

                    requestFormationSubMenus.Add(new VMAdminBarItem
                    {
                        Name = "tDigitalResource",
                        Link = "LoadBackOfficeMVCComponent('/BackOffice/Supervisor/_DigitalResources', $('#backofficeMVCContainer'))",
                        IsMvc = true,
                        IsJavascriptUrl = true
                    });
                    // The supervisor's training group uses the tSeeTrainings label instead of
                    // tRequestFormation.
                    superviseOrganizationsSubMenus.Add(new VMAdminBarItem
                    {
                        Name = "tSeeTrainings",
                        Childrens = requestFormationSubMenus,
                        IsMvc = true,
                        IsJavascriptUrl = true
                    });

                    // Here the follow-up entry uses the tFollowRequests label, where the manager
                    // and organization sections use tMyRequestFollow.
                    var historicalAndtFollow = new List<VMAdminBarItem>();
                    if (FeaturesManager.CommercialOffer.TMS.Enabled)
                    {
                        historicalAndtFollow.Add(new VMAdminBarItem
                        {
                            Name = "tFollowRequests",
                            Link = "LoadBackOfficeMVCComponent('/BackOffice/Supervisor/_RegistrationsHistory', $('#backofficeMVCContainer'))",
                            IsMvc = true,
                            IsJavascriptUrl = true
                        });
                    }
                    historicalAndtFollow.Add(new VMAdminBarItem
                    {
                        Name = "tFormationsHistorical",
                        Link = "LoadBackOfficeMVCComponent('/BackOffice/Supervisor/_FormationHistory', $('#backofficeMVCContainer'))",
                        IsMvc = true,
                        IsJavascriptUrl = true
                    });

                    superviseOrganizationsSubMenus.Add(new VMAdminBarItem
                    {
                        Name = "tHistoricalAndFollow",
                        Childrens = historicalAndtFollow,
                        IsMvc = true,
                        IsJavascriptUrl = true
                    });
                }
                superviseOrganizationsSubMenus.Add(new VMAdminBarItem
                {
                    Name = "tMyCustomReport",
                    Link = "LoadBackOfficeMVCComponent('/BackOffice/Supervisor/_Reports', $('#backofficeMVCContainer'))",
                    IsMvc = true,
                    IsJavascriptUrl = true
                });
            }
            menu.AddLink("tSeeMyOrganizations", null, superviseOrganizationsSubMenus, "fas fa-user-tie");

            //------------------------------------------------
            //---------------------SUPERVISE ORGANIZATIONS-------
            //------------------------------------------------

            if (FeaturesManager.CommercialOffer.TMS.Enabled)
            {
                // This section exists only with the full TMS switch; its AddLink call is inside
                // that check, so it is not added otherwise.
                var animateTrainingSubMenu = new List<VMAdminBarItem>();
                // Instructors get one group holding both sessions and promotions; other members
                // get an empty list for this section.
                if (BusinessProjectMember.HasRole(BusinessCommon.CurrentPMember.PMemberId, ProjectMemberRole.Instructor))
                {
                    var manageTrainingActivitySubMenus = new List<VMAdminBarItem>
                    {
                        new VMAdminBarItem
                        {
                            Name = "tFaceToFaceSession",
                            Link =
                                "LoadBackOfficeMVCComponent('/BackOffice/Instructors/_Sessions', $('#backofficeMVCContainer'))",
                            IsMvc = true,
                            IsJavascriptUrl = true
                        },
                        new VMAdminBarItem
                        {
                            Name = "tLearningPathPromotion",
                            Link =
                                "LoadBackOfficeMVCComponent('/BackOffice/Instructors/_Promotions', $('#backofficeMVCContainer'))",
                            IsMvc = true,
                            IsJavascriptUrl = true
                        }
                    };
                    animateTrainingSubMenu.Add(new VMAdminBarItem
                    {
                        Name = "tManageTrainingActivity",
                        Childrens = manageTrainingActivitySubMenus,
                        IsMvc = true,
                        IsJavascriptUrl = true
                    });
                }

                menu.AddLink("tAnimateMyTraining", null, animateTrainingSubMenu, "fas fa-user-graduate");
            }
            //------------------------------------------------
            //----------------3rd PARTY SERVICES--------------
            //------------------------------------------------

            var thirdPartySubMeuns = new List<VMAdminBarItem>();
            // WBT synchronisation needs a non-Learn site, the WBT feature and the two-argument
            // advanced customer admin check, which also takes the member id.
            if (!BusinessCommon.IsLearn && FeaturesManager.ThirdPartyServices.IsWBTEnabled && BusinessCommon.IsAdvancedCustomerAdmin(BusinessCommon.CurrentPMember.PMemberId, BusinessCommon.CurrentMemberId))
            {
                // These two entries are plain page links: IsMvc and IsJavascriptUrl are left unset
                // and Link is a direct .aspx path.
                thirdPartySubMeuns.Add(new VMAdminBarItem
                {
                    Name = "tWBTPortal_Sync_Courses",
                    Link = "/wbtportal/sync_courses.aspx"
                });
                thirdPartySubMeuns.Add(new VMAdminBarItem
                {
                    Name = "tWBTPortal_Sync_Classes",
                    Link = "/wbtportal/sync_classes.aspx"
                });
            }

            menu.AddLink("tAdministrationThirdPartyServices", null, thirdPartySubMeuns, "fas fa-project-diagram");
            //------------------------------------------------
            //----------------3rd PART SERVICES---------------
            //------------------------------------------------

            //------------------------------------------------
            //----------------ADVANCED CUSTOMER ADMIN---------
            //------------------------------------------------

            if (BusinessCommon.IsAdvancedCustomerAdmin(BusinessCommon.CurrentPMember.PMemberId))
            {
                // Unlike most sections, this one calls AddLink only when the one-argument advanced
                // customer admin check passes; tTools is its first entry in every case.
                var advancedCustomerAdminSubMenus = new List<VMAdminBarItem>
                {
                    new VMAdminBarItem
                    {
                        Name = "tTools",
                        Link = "LoadBackOfficeMVCComponent('/BackOffice/AdvancedCustomerAdmin/_Tools', $('#backofficeMVCContainer'))",
                        IsMvc = true,
                        IsJavascriptUrl = true
                    }
                };

                if (FeaturesManager.Admin.UpdateAssignationEnabled)
                {
                    advancedCustomerAdminSubMenus.Add(new VMAdminBarItem
                    {
                        Name = "tUpdateResourceTraining",
                        Link = "LoadBackOfficeMVCComponent('/BackOffice/ResourceTraining/_UpdateResourceTrainingState', $('#backofficeMVCContainer'))",
                        IsMvc = true,
                        IsJavascriptUrl = true
                    });
                }

                // The update assignation entry is added only when UpdateAssignationEnabled is on,
                // after tTools.
                menu.AddLink("tAdminCustomer", null, advancedCustomerAdminSubMenus, "fas fa-user-cog");
            }

            //------------------------------------------------
            //----------------ADVANCED CUSTOMER ADMIN---------
            //------------------------------------------------


            //------------------------------------------------
            //------------JALTAREL ADMIN ZONE--------------------
            //------------------------------------------------

            var jaltarelAdmin = new List<VMAdminBarItem>();
            // Checks that a project member is in session before testing the JALTAREL right; with
            // either missing the list stays empty.
            if (Common.CurrentPMember != null && BusinessCommon.HasJALTARELRight())
            {

                jaltarelAdmin.Add(new VMAdminBarItem
                {
                    Name = "tTools",
                    Link = "LoadBackOfficeMVCComponent('/BackOffice/JALTARELTools/_Index', $('#backofficeMVCContainer'))",
                    IsMvc = true,
                    IsJavascriptUrl = true
                });
                jaltarelAdmin.Add(new VMAdminBarItem
                {
                    Name = "tFeatures",
                    Link = "LoadBackOfficeMVCComponent('/BackOffice/Feature/_Index', $('#backofficeMVCContainer'))",
                    IsMvc = true,
                    IsJavascriptUrl = true
                });
                jaltarelAdmin.Add(new VMAdminBarItem
                {
                    Name = "tUpdateScorm",
                    Link = "LoadBackOfficeMVCComponent('/BackOffice/ScormCourse/_UpdateScormState', $('#backofficeMVCContainer'))",
                    IsMvc = true,
                    IsJavascriptUrl = true
                });
                jaltarelAdmin.Add(new VMAdminBarItem
                {
                    Name = "tChecker",
                    Link = "LoadBackOfficeMVCComponent('/BackOffice/JALTARELTools/_Checker', $('#backofficeMVCContainer'))",
                    IsMvc = true,
                    IsJavascriptUrl = true
                });
                jaltarelAdmin.Add(new VMAdminBarItem
                {
                    Name = "tCacheMemory",
                    Link = "LoadBackOfficeMVCComponent('/BackOffice/JALTARELTools/_CacheMemory', $('#backofficeMVCContainer'))",
                    IsMvc = true,
                    IsJavascriptUrl = true
                });
                // The five tool entries are added for every member passing the check above; Share
                // sites then get templates and studio media, and other sites get simple pages.
                if (BusinessCommon.IsShare)
                {
                    jaltarelAdmin.Add(new VMAdminBarItem
                    {
                        Name = "tTemplates",
                        Link = "LoadBackOfficeMVCComponent('/BackOffice/StudioTemplates/_Index', $('#backofficeMVCContainer'))",
                        IsMvc = true,
                        IsJavascriptUrl = true
                    });

                    jaltarelAdmin.Add(new VMAdminBarItem
                    {
                        Name = "tStudioMedias",
                        Link = "LoadBackOfficeMVCComponent('/BackOffice/StudioMedias/_Index', $('#backofficeMVCContainer'))",
                        IsMvc = true,
                        IsJavascriptUrl = true
                    });
                }
                else
                {
                    jaltarelAdmin.Add(new VMAdminBarItem
                    {
                        Name = "tSimplePage",
                        Link = "LoadBackOfficeMVCComponent('/BackOffice/SimplePages/_Index', $('#backofficeMVCContainer'))",
                        IsMvc = true,
                        IsJavascriptUrl = true
                    });
                }
            }
            menu.AddLink("tAdminJaltarel", null, jaltarelAdmin, "fas fa-user-cog");

            //------------------------------------------------
            //------------JALTAREL ADMIN ZONE--------------------
            //------------------------------------------------

            //------------------------------------------------
            //------------DEV ADMIN ZONE----------------------
            //------------------------------------------------


            var developmentSubMenus = new List<VMAdminBarItem>();
            // All four conditions are needed: a member in session, the JALTAREL right, a
            // development environment and a Share site.
            if (Common.CurrentPMember != null && 
                BusinessCommon.HasJALTARELRight() && 
                BusinessCommon.IsDevelopmentEnvironment() &&
                BusinessCommon.IsShare)
            {
                // The media kind enum is cast to its integer value and written into the query
                // string of the link.
                developmentSubMenus.Add(new VMAdminBarItem
                {
                    Name = "tPackageScorm",
                    Link = $"LoadBackOfficeMVCComponent('/BackOffice/Medias/_Index?mediaKind={(int)MediaKind.Scorm}', $('#backofficeMVCContainer'))",
                    IsMvc = true,
                    IsJavascriptUrl = true
                });

                developmentSubMenus.Add(new VMAdminBarItem
                {
                    Name = "tPackageIframe",
                    Link = $"LoadBackOfficeMVCComponent('/BackOffice/Medias/_Index?mediaKind={(int)MediaKind.Iframe}', $('#backofficeMVCContainer'))",
                    IsMvc = true,
                    IsJavascriptUrl = true
                });
            }

            // After this call the menu holds every section added above, in the order the sections
            // appear in this method.
            menu.AddLink("tDevelopmentJALTAREL", null, developmentSubMenus, "fas fa-file-code");

            //------------------------------------------------
            //------------DEV ADMIN ZONE----------------------
            //------------------------------------------------

            return menu;
        }

        /// <summary>
        /// Unlike GetProjectIdByDomain, this lookup goes through ServicesProject and returns the
        /// whole entity.
        /// </summary>
        public static EntityProject GetByDomain(string domain)
        {
            return ServicesProject.GetByDomain(domain);
        }

        public static int GetNumberComment(int projectId)
        {
            return ServicesProject.GetNumberComment(projectId);
        }

        public static int GetNumberLikes(int projectId)
        {
            return ServicesProject.GetNumberLikes(projectId);
        }

        /// <summary>
        /// Returns online users
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns></returns>
        public static List<EntityPMember> GetOnlineMembers(int projectId)
        {
            // Each online entry from the service is replaced by a full member loaded by its
            // PMemberId, so the result keeps the service's order and count but costs one lookup
            // per online member.
            var result = new List<EntityPMember>();
            ServicesProject.GetOnlineMembers(projectId).ForEach(x => result.Add(BusinessProjectMember.Get(x.PMemberId)));

            return result;
        }
        /// <summary>
        /// return all members of the project
        /// </summary>
        /// <param name="projectId">identifiant project</param>
        /// <returns></returns>
        public static List<EntityPMember> GetAllProjectMembers(int projectId)
        {
            // Passed straight to the service; how this differs from GetMembers and
            // GetOnlineMembers is decided there.
            return ServicesProject.GetAllProjectMembers(projectId);
        }

        /// <summary>
        /// Saves the project settings from the editor into the project currently in session and
        /// into three configuration entries. A null editor saves nothing and returns null.
        /// </summary>
        public static EntityProject Save(EditorForProject editor, HttpRequestBase request)
        {
            if (editor != null)
            {
                // The project to update is loaded by the session's CurrentProjectId, not taken
                // from editor.Project.
                var project = ServicesProject.Get(BusinessCommon.CurrentProjectId);
                // A missing Label sets the title to null rather than keeping the old title.
                project.Title = editor.Label?.Value;
                // HasAgreement is read without a null check, unlike GuestAccess below, so the
                // editor must supply it.
                project.HasAgreement = editor.HasAgreement.Value;
                // When GuestAccess is null the project keeps its stored guest access value.
                if (editor.GuestAccess != null)
                {
                    project.HasGuestAccess = editor.GuestAccess.Value;
                }
                ServicesProject.Update(project);

                // The three configuration entries are written after the project update, keyed by
                // the project id; a missing editor field saves a null value for that key.
                BusinessConfiguration.Save(new AppConfigurationDTO(project.ProjectId, "DefaultKeywords", editor.DefaultKeywords?.Value));
                BusinessConfiguration.Save(new AppConfigurationDTO(project.ProjectId, "DefaultDescription", editor.DefaultDescription?.Value));
                BusinessConfiguration.Save(new AppConfigurationDTO(project.ProjectId, "Copyright", editor.Copyright?.Value));
            }
            // Returns the editor's own Project object, not the entity that was just updated.
            return editor?.Project;
        }

        /// <summary>
        /// Returns recent activity entries. On a Share site every argument is ignored and the Share
        /// dashboard log is returned; otherwise the query is picked from whether tagId is 0 and
        /// whether verbList is empty.
        /// </summary>
        public static IEnumerable<EntityTraceLog> GetProjectMembersActivities(int projectId, string verbList, int nbActivities, int tagId = 0)
        {
            var activities = Enumerable.Empty<EntityTraceLog>();
            if (BusinessCommon.IsShare)
            {
                activities = TraceLogManager.GetShareDashboardTraceLog();
            }
            else
            {
                // Four cases for the object type "idea": for example tagId 0 with an empty
                // verbList calls TraceLog.Get, while tagId 5 with verbList set calls
                // GetByTagAndVerbs with both filters. An empty verbList means no verb filter, not
                // no results.
                if (tagId == 0)
                {
                    if (string.IsNullOrEmpty(verbList))
                        activities = TraceLog.Get(projectId, "idea", nbActivities);
                    else
                        activities = TraceLog.GetByVerbs(projectId, "idea", verbList, nbActivities);
                }
                else
                {
                    if (string.IsNullOrEmpty(verbList))
                        activities = TraceLog.GetByTag(projectId, "idea", tagId, nbActivities);
                    else
                        activities = TraceLog.GetByTagAndVerbs(projectId, "idea", tagId, verbList, nbActivities);
                }
            }
            return activities;
        }

        public static void RebuildLuceneIndex(EntityProject project)
        {
            // Rebuilds the search index of one project into the path stored on the project entity.
            ServicesLuceneIndexer.IndexProject(project.ProjectId, project.LuceneIndexPath);
        }

        public static void RebuildLuceneIndexs()
        {
            // Each project from GetAll is reloaded through Get before indexing, so the index path
            // comes from the single-project read. Projects are processed one after another, and an
            // exception from one stops the projects after it.
            ServicesProject.GetAll().ForEach(x => RebuildLuceneIndex(Get(x.ProjectId)));
        }

        public static IEnumerable<EntityTag> GetCategoryTree(int categoryId = 0, int projectId = 0, int OnlyUsedCat = 0, string extProp = "", string extPropValue = "")
        {
            return ServicesProject.GetCategoryTree(categoryId, projectId, OnlyUsedCat, extProp, extPropValue);
        }

        public static List<EntityAuthors> GetAuthors(int projectId)
        {
            return ServicesProject.GetAuthors(projectId);
        }

        public static IEnumerable<EntityTag> LoadTags(string culture, int projectId, bool guestMode = false, string extProp = "", string extPropValue = "")
        {
            return ServicesProject.LoadTags(culture, projectId, guestMode, extProp, extPropValue);
        }

        public static IEnumerable<EntityProjectStatus> ProjectStatus(int projectId)
        {
            return ServicesProject.ProjectStatus(projectId);
        }

        public static IEnumerable<EntityProject> GetPortals()
        {
            // Portals are Share projects with a non-blank Domain. The filter is deferred and runs
            // when the caller enumerates the result, on the list already returned by GetAll.
            var projects = ServicesProject.GetAll().Where(x => !String.IsNullOrWhiteSpace(x.Domain) && x.Kind == ProjectKind.Share);
            return projects;
        }

        public static EntityProject GetHub()
        {
            // Takes the first Learn project with a non-blank Domain in the order GetAll returns
            // them, or null when there is none.
            var projects = ServicesProject.GetAll().Where(x => !String.IsNullOrWhiteSpace(x.Domain) && x.Kind == ProjectKind.Learn).FirstOrDefault();
            return projects;
        }

        public static List<EntityMessage> GetEvents(int projectId, int resourceId, bool upcomingOnly, bool highlightedOnly, string catList)
        {
            // Forwards to GetIdeaEvents with the arguments in the same order.
            return ServicesProject.GetIdeaEvents(projectId, resourceId, upcomingOnly, highlightedOnly, catList);
        }

        public static DataSet ExecuteSqlRequestForDS(string sql)
        {
            // The SQL text is passed to the service as given; this method adds nothing to it.
            return ServicesProject.ExecuteSqlRequestForDS(sql);
        }

        /// <summary>
        /// Writes the DataTable to an Excel workbook at fileReport with a coloured header and
        /// striped rows. Returns true when the file is saved and false after logging any exception;
        /// the workbook is disposed either way.
        /// </summary>
        public static bool DataTableToExcelReport(DataTable dt, string fileReport)
        {
            using (var workbook = new XLWorkbook())
            {
                try
                {
                    // A null table becomes a one-column "No data" table with one empty row, so the
                    // file still has a sheet with a header and one row.
                    if (dt == null)
                    {
                        dt = new DataTable("No data");
                        dt.Clear();
                        dt.Columns.Add("No data");
                        var row = dt.NewRow();
                        row[0] = "";
                        dt.Rows.Add(row);
                    }
                    else
                    {
                        // Long values are cut to their first 32000 characters in place, so the
                        // caller's DataTable is changed too; this keeps each cell under Excel's
                        // limit of 32,767 characters per cell.
                        foreach (DataRow row in dt.Rows)
                        {
                            var currentCol = 0;
                            foreach (var item in row.ItemArray)
                            {
                                // currentCol follows the position in ItemArray so the assignment
                                // writes back to the same column that was checked.
                                if ((item != null) && (item.ToString().Length > 32000))
                                {
                                    row[currentCol] = row[currentCol]?.ToString().Substring(0, 32000);
                                }
                                currentCol++;
                            }
                        }
                    }
                    // Adding the DataTable puts column names in row 1 and data from row 2 on,
                    // which is why row 1 is styled as the header below.
                    var worksheet = workbook.Worksheets.Add(dt);
                    // The column and row counts are read once and then bound the styling loop;
                    // only the cells from column 1 to numberCol in each row are coloured.
                    var numberCol = worksheet.Columns().Count();
                    var numberRow = worksheet.Rows().Count();

                    // Starting at true gives row 1 the header colour. Row 2 then gets WhiteSmoke,
                    // row 3 the light pink, row 4 WhiteSmoke, and so on, alternating from there.
                    bool alternateRow = true;
                    // Column widths and row heights are fitted to the content before the fill
                    // colours are applied; colouring does not change the sizes.
                    worksheet.Columns().AdjustToContents();
                    worksheet.Rows().AdjustToContents();

                    for (var currentLine = 1; currentLine <= numberRow; currentLine++)
                    {
                        if (alternateRow)
                        {
                            //RBG 253 - 52 - 120  #FD3478
                            worksheet.Row(currentLine).Cells(1, numberCol).Style.Fill.BackgroundColor = currentLine > 1
                                ? XLColor.FromArgb(255, 229, 238)
                                : XLColor.FromArgb(253, 52, 120);
                            alternateRow = false;
                        }
                        else
                        {
                            worksheet.Row(currentLine).Cells(1, numberCol).Style.Fill.BackgroundColor = XLColor.WhiteSmoke;
                            alternateRow = true;
                        }
                    }

                    // Saving is the last step inside the try, so any failure while building or
                    // writing the file returns false.
                    workbook.SaveAs(fileReport);
                    return true;
                }
                catch (Exception e)
                {
                    // The exception is logged, not rethrown, so callers learn of a failure only
                    // through the false result.
                    BusinessElmah.Log(e);
                    return false;
                }
            }
        }

        /// <summary>
        /// Updates a member's state in a project and reports success as a bool.
        /// </summary>
        public static bool ProjectUpdateMemberState(int ProjectMemberId, int ProjectId, bool State)
        {
            // Any exception from the service is swallowed and turned into false without being
            // logged, unlike DataTableToExcelReport.
            try
            {
                ServicesProject.ProjectUpdateMemberState(ProjectMemberId, ProjectId, State);
                return true;
            }
            catch(Exception)
            {
                return false;
            }
        }
    }
}
