/*
 * Builds the back-office dashboard view model by running statistics stored procedures and shaping
 * their results into counters, podiums and chart series. LoadViewModel calls each helper in turn.
 * Each helper formats an EXEC statement from BusinessCommon's current project, member and culture,
 * most pass it through QueryFilter to add role and organization/list parameters, and all run it
 * through Common. DataSet rows become VMChartReport series whose label and data lists are filled
 * in the same row order, so they line up by index. AddFilter runs last and decides from the
 * member's role and share mode whether the organization and group filter controls appear.
 * GetTopThemesForSearch and the top-user helpers are not used by LoadViewModel; they return tag
 * counts and mapped members.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Entities;
using kernel;
using Models.Areas.BackOffice;
using Services;
using Models.Areas.Shared;
using System.Linq;
using kernel.Enums;
using System.Web.Mvc;

namespace Business
{
    /// <summary>
    /// Stateless; every method reads the current project, member, culture and role from
    /// BusinessCommon's members, so results depend on what those hold at call time.
    /// </summary>
    public static class BusinessStatistics
    {
        /// <summary>
        /// Both filter strings are passed unchanged to every helper; a null or empty value means no
        /// organization or list restriction, because only non-empty strings add a parameter. A
        /// chart section whose data set fails IsDataSetValid leaves its VMDashboard property unset.
        /// </summary>
        public static Models.Areas.BackOffice.VMDashboard LoadViewModel(string organizationIds, string listIds)
        {
            // Top3TodayResources and Top3Resources differ only by the unit text "day" or "all"
            // sent to the procedure.
            VMDashboard vm = new VMDashboard()
            {
                CountActiveUser = GetNumberActiveUsers(organizationIds, listIds),
                CountTodayConn = GetNumberConnexionsToday(organizationIds, listIds),
                CountAvailableResource = GetNumberAvailableResources(organizationIds, listIds),
                Top3TodayResources = GetTopThreeResources("day", organizationIds, listIds),
                Top3Resources = GetTopThreeResources("all", organizationIds, listIds),
                CountConnectedUsers = GetCountConnectedUsers(organizationIds, listIds),
            };

            #region Connexions by months
            // The bool is the uniqueUser flag, so connexionsByMonthAll holds unique-user counts
            // and connexionsByMonthNotAll holds every connection; the series names below follow
            // the flag, not the variable names.
            DataSet connexionsByMonthAll = GetConnexionsPerMonth(true, organizationIds, listIds);
            DataSet connexionsByMonthNotAll = GetConnexionsPerMonth(false, organizationIds, listIds);
            // Either set being valid is enough to build the chart.
            if (mltctrl.Utils.IsDataSetValid(connexionsByMonthAll) || mltctrl.Utils.IsDataSetValid(connexionsByMonthNotAll))
            {
                VMChartReportData datasetAll = new VMChartReportData("tConnexions", "#f6dc36");
                VMChartReportData datasetNotAll = new VMChartReportData("tUniqueUsers", "#03c9a1");
                vm.ConnexionsByMonth = new VMChartReport("tConnexionsByMonths", "line", 170);

                // Labels come only from the unique-user rows: column 0 is a month number turned
                // into a translation key, e.g. 3 gives tMonth3, and column 1 is the count. The
                // second loop adds no labels, so its rows line up with these labels by position.
                foreach (var row in connexionsByMonthAll.Tables[0].AsEnumerable())
                {
                    vm.ConnexionsByMonth.Labels.Add(BusinessResourceManager.GetStaticTranslation(string.Format("tMonth{0}", row.Field<int>(0)), true));
                    datasetNotAll.Datas.Add(row.Field<int>(1).ToString());
                }

                foreach (var row in connexionsByMonthNotAll.Tables[0].AsEnumerable())
                {
                    datasetAll.Datas.Add(row.Field<int>(1).ToString());
                }

                // Unique users are added before total connections, which fixes the series order in
                // the chart.
                vm.ConnexionsByMonth.Graphics.Add(datasetNotAll);
                vm.ConnexionsByMonth.Graphics.Add(datasetAll);
            }
            #endregion

            #region Connexions this week
            // Same pairing as the monthly chart: true requests unique users, which feed the
            // tUniqueUsers series.
            DataSet connexionsThisWeekAll = GetConnexionsPerDay(true, organizationIds, listIds);
            DataSet connexionsThisWeekNotAll = GetConnexionsPerDay(false, organizationIds, listIds);
            if (mltctrl.Utils.IsDataSetValid(connexionsThisWeekNotAll) || mltctrl.Utils.IsDataSetValid(connexionsThisWeekAll))
            {
                VMChartReportData datasetAll = new VMChartReportData("tConnexions", "#f6dc36");
                VMChartReportData datasetNotAll = new VMChartReportData("tUniqueUsers", "#03c9a1");
                vm.ConnexionsThisWeek = new VMChartReport("tConnexionsThisWeek", "line", 170);

                foreach (var row in connexionsThisWeekAll.Tables[0].AsEnumerable())
                {
                    // Column 0 is a date here, shown with the current culture's short date
                    // pattern; a row (date, 12) adds one label and the value "12".
                    vm.ConnexionsThisWeek.Labels.Add(row.Field<DateTime>(0).ToShortDateString());
                    datasetNotAll.Datas.Add(row.Field<int>(1).ToString());
                }

                foreach (var row in connexionsThisWeekNotAll.Tables[0].AsEnumerable())
                {
                    datasetAll.Datas.Add(row.Field<int>(1).ToString());
                }

                vm.ConnexionsThisWeek.Graphics.Add(datasetNotAll);
                vm.ConnexionsThisWeek.Graphics.Add(datasetAll);
            }
            #endregion

            #region Viewed monthly resources
            // A single series of consulted resources per month, with month labels built the same
            // way as the connection chart.
            DataSet monthlyViewedResources = GetMonthlyViewedResources(organizationIds, listIds);
            if (mltctrl.Utils.IsDataSetValid(monthlyViewedResources))
            {
                VMChartReportData dataset = new VMChartReportData("tResourcesConsulted", "#e76732");
                vm.ViewByMonth = new VMChartReport("tConsultationPerMonth", "line", 170);

                foreach (var row in monthlyViewedResources.Tables[0].AsEnumerable())
                {
                    vm.ViewByMonth.Labels.Add(BusinessResourceManager.GetStaticTranslation(string.Format("tMonth{0}", row.Field<int>(0)), true));
                    dataset.Datas.Add(row.Field<int>(1).ToString());
                }

                vm.ViewByMonth.Graphics.Add(dataset);
            }
            #endregion

            #region Viewed daily resources (this week)
            // Daily variant of the consulted-resources chart; labels are short dates as in the
            // weekly connection chart.
            DataSet dailyViewedResources = GetDailyViewedResources(organizationIds, listIds);
            if (mltctrl.Utils.IsDataSetValid(dailyViewedResources))
            {
                VMChartReportData dataset = new VMChartReportData("tResourcesConsulted", "#e76732");
                vm.ViewThisWeek = new VMChartReport("tConsultationThisWeek", "line", 170);

                foreach (var row in dailyViewedResources.Tables[0].AsEnumerable())
                {
                    vm.ViewThisWeek.Labels.Add(row.Field<DateTime>(0).ToShortDateString());
                    dataset.Datas.Add(row.Field<int>(1).ToString());
                }

                vm.ViewThisWeek.Graphics.Add(dataset);
            }
            #endregion

            #region Top Five Themes (this week)
            // A null result, returned when the data set is invalid, leaves Top5Themes at its
            // default.
            var top5Themes = GetTopFiveThemes(organizationIds, listIds, "day");
            if (top5Themes != null)
            {
                vm.Top5Themes = top5Themes;
            }
            #endregion

            // Same null guard for the modality doughnut.
            var topFiveModality = GetTopFiveModalities(organizationIds, listIds, "day");
            if(topFiveModality != null)
            {
                vm.TopFiveModality = topFiveModality;
            }

            #region Communauty training consumption

            // Trainingconsumption for dashboard
            var trainingConsumption = TrainingConsumptionProjectMembers(organizationIds, listIds, "day");
            // TrainingConsumptionProjectMembers always returns a new model, so this guard always
            // passes; with no rows the model keeps its default values.
            if (trainingConsumption != null)
            {
                vm.TrainingConsumption = trainingConsumption;
            }
            #endregion
			
            // Filter controls are added after all statistics and do not depend on their results.
            AddFilter(vm);
            return vm;
        }

        static string QueryFilter(string organizationIds, string listIds, string query)
        {
            if (BusinessCommon.IsBackOfficeVisibilityRoleManager() || BusinessCommon.IsBackOfficeVisibilityRoleOrganizationInChargeOf() || BusinessCommon.IsBackOfficeVisibilityRoleSupervisor())
            {
                query += string.Format(", @Role = '{0}', @RoleProjectMemberId = {1}", BusinessCommon.GetCurrentBackOfficeVisibilityRoleName, BusinessCommon.CurrentPMember.PMemberId);
            }
            if (!string.IsNullOrEmpty(organizationIds))
                query += ", @OrganizationIds='" + SqlEscape(organizationIds) + "'";
            if (!string.IsNullOrEmpty(listIds))
                query += ", @ListIds='" + SqlEscape(listIds) + "'";
            return query;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a T-SQL quoted literal, e.g.
        /// O'Neil becomes O''Neil. A null value stays null through the null-conditional call.
        /// </summary>
        static string SqlEscape(string value)
        {
            return value?.Replace("'", "''");
        }

        #region GetNumberConnexionsToday
        /// <summary>
        /// A null scalar gives a null string, so TryParse fails and leaves result at 0; negative
        /// counts are also reported as 0.
        /// </summary>
        public static int GetNumberConnexionsToday(string organizationIds, string listIds)
        {
            string query = string.Format("exec PanoramaCountConnexionsToDay @ProjectId = {0}", BusinessCommon.CurrentProjectId);
            query = QueryFilter(organizationIds, listIds, query);
            int result;
            int.TryParse(Common.ExecuteScalar(query)?.ToString(), out result);

            return result <= 0 ? 0 : result;
        }

        #endregion
        #region GetConnexionsPerMonth
        public static DataSet GetConnexionsPerMonth(bool uniqueUser, string organizationIds, string listIds)
        {
            string query = string.Format("exec PanoramaGetConnexionsPerMonth @ProjectId = {0}, @UniqueUser ={1}", BusinessCommon.CurrentProjectId, uniqueUser);
            query = QueryFilter(organizationIds, listIds, query);
            return Common.ExecuteDataSet(query);
        }

        #endregion
        #region GetConnexionsPerDay
        /// <summary>
        /// Same shape as GetConnexionsPerMonth; LoadViewModel reads column 0 of its rows as a date
        /// rather than a month number.
        /// </summary>
        public static DataSet GetConnexionsPerDay(bool uniqueUser, string organizationIds, string listIds)
        {
            string query = string.Format("exec PanoramaGetConnexionsPerDay @ProjectId = {0}, @UniqueUser ={1}", BusinessCommon.CurrentProjectId, uniqueUser);
            query = QueryFilter(organizationIds, listIds, query);
            return Common.ExecuteDataSet(query);
        }
        #endregion
        #region GetCountConnectedUsers
        /// <summary>
        /// Same 0-on-failure and clamp-to-zero rule as GetNumberConnexionsToday.
        /// </summary>
        private static int GetCountConnectedUsers(string organizationIds, string listIds)
        {
            string query = string.Format("exec PanoramaCountConnectedUser @ProjectId = {0}", BusinessCommon.CurrentProjectId);
            query = QueryFilter(organizationIds, listIds, query);
            int result;
            int.TryParse(Common.ExecuteScalar(query)?.ToString(), out result);

            return result <= 0 ? 0 : result;
        }

        #endregion
        #region GetNumberActiveUsers
        /// <summary>
        /// Same parsing and clamping as the other counters.
        /// </summary>
        public static int GetNumberActiveUsers(string organizationIds, string listIds)
        {
            string query = string.Format("exec PanoramaActiveProjectMembers @ProjectId = {0}", BusinessCommon.CurrentProjectId);
            query = QueryFilter(organizationIds, listIds, query);
            int result;
            int.TryParse(Common.ExecuteScalar(query)?.ToString(), out result);

            return result <= 0 ? 0 : result;
        }
        #endregion

        #region GetNumberAvailableResources
        public static int GetNumberAvailableResources(string organizationIds, string listIds)
        {
            string query = string.Format("exec PanoramaCountAvailableResources @ProjectId = {0}, @ProjectMemberId ={1}, @Language='{2}', @UseLanguageFilterNullAllowed={3}", BusinessCommon.CurrentProjectId, BusinessCommon.CurrentPMember.PMemberId, BusinessCommon.CurrentCulture, CfgVar.USE_LNG_FILTERING_NULL_ALLOWED == 1);
            if (BusinessCommon.IsShare)
                query += ", @Published=1";
            if (!string.IsNullOrEmpty(organizationIds))
                query += ", @OrganizationIds='" + SqlEscape(organizationIds) + "'";
            if (!string.IsNullOrEmpty(listIds))
                query += ", @ListIds='" + SqlEscape(listIds) + "'";

            int result;
            int.TryParse(Common.ExecuteScalar(query)?.ToString(), out result);

            return result <= 0 ? 0 : result;
        }

        #endregion
        #region GetTopThreeResources
        /// <summary>
        /// Maps the title, Modality and launchCount columns, then sorts ascending so the lowest
        /// launch count comes first, e.g. counts 9, 4, 7 become 4, 7, 9. An invalid data set yields
        /// an empty list, never null.
        /// </summary>
        public static List<VMChartPodium> GetTopThreeResources(string unit, string organizationIds, string listIds)
        {
            string query = string.Format("exec PanoramaTopThreeResources @ProjectId = {0}, @Unit ='{1}', @ProjectMemberId ={2}, @Language='{3}', @UseLanguageFilterNullAllowed={4}", BusinessCommon.CurrentProjectId, SqlEscape(unit), BusinessCommon.CurrentPMember.PMemberId, BusinessCommon.CurrentCulture, CfgVar.USE_LNG_FILTERING_NULL_ALLOWED == 1);
            query = QueryFilter(organizationIds, listIds, query);
            DataSet ds = Common.ExecuteDataSet(query);
            List<VMChartPodium> result = new List<VMChartPodium>();
            if (mltctrl.Utils.IsDataSetValid(ds))
            {
                result.AddRange(ds.Tables[0].AsEnumerable().Select(r => new VMChartPodium()
                {
                    ResourceTitle = r.Field<string>("title"),
                    ModalityTitle = r.Field<string>("Modality"),
                    CountLaunched = r.Field<int>("launchCount")
                }));
                //Order by asc
                result = result.OrderBy(x => x.CountLaunched).ToList();
            }
            return result;
        }

        public static Models.Areas.BackOffice.TrainingConsumptionProjectMembers TrainingConsumptionProjectMembers(string organizationIds, string listIds, string unit = "day")
        {
            Models.Areas.BackOffice.TrainingConsumptionProjectMembers vm = new Models.Areas.BackOffice.TrainingConsumptionProjectMembers();
            string query = string.Format("exec dbo.PanoramaTrainingConsumption @ProjectId ={0},@WeekendEnabled={1}, @ProjectMemberId ={2}, @Language='{3}', @UseLanguageFilterNullAllowed={4} ,@Unit='{5}'", BusinessCommon.CurrentProjectId, FeaturesManager.Events.IsWeekendEnabled, BusinessCommon.CurrentPMember.PMemberId, BusinessCommon.CurrentCulture, CfgVar.USE_LNG_FILTERING_NULL_ALLOWED == 1, SqlEscape(unit));
            query = QueryFilter(organizationIds, listIds, query);
            DataSet ds = Common.ExecuteDataSet(query);
            if (mltctrl.Utils.IsDataSetValid(ds) && ds.Tables[0].Rows.Count > 0)
            {
                var row = ds.Tables[0].Rows[0];
                vm.TotalTrainingConsumption = row.Field<int>("TotalTrainingConsumption");
                vm.CountResourceDoneLastMonth = row.Field<int>("CountLastUnitDone");
                vm.CountResourceInProcessLastMonth = row.Field<int>("CountLastUnitInProcess");
                vm.IncreaseDone = row.Field<decimal>("IncreaseDone");
                vm.IncreaseInProcess = row.Field<decimal>("IncreaseInProcess");
            }
            return vm;
        }

        #endregion
        #region GetMonthlyViewedResources
        /// <summary>
        /// Returns the raw data set; LoadViewModel reads column 0 as a month number and column 1 as
        /// a count.
        /// </summary>
        public static DataSet GetMonthlyViewedResources(string organizationIds, string listIds)
        {
            string query = string.Format("exec PanoramaMonthlyViewedResources @ProjectId = {0}, @ProjectMemberId ={1}, @Language='{2}', @UseLanguageFilterNullAllowed={3}", BusinessCommon.CurrentProjectId, BusinessCommon.CurrentPMember.PMemberId, BusinessCommon.CurrentCulture, CfgVar.USE_LNG_FILTERING_NULL_ALLOWED == 1);
            query = QueryFilter(organizationIds, listIds, query);
            return Common.ExecuteDataSet(query);
        }

        #endregion
        #region GetDailyViewedResources
        /// <summary>
        /// Returns the raw data set; LoadViewModel reads column 0 as a date and column 1 as a
        /// count.
        /// </summary>
        public static DataSet GetDailyViewedResources(string organizationIds, string listIds)
        {
            string query = string.Format("exec PanoramaDailyViewedResources @ProjectId = {0}, @ProjectMemberId ={1}, @Language='{2}', @UseLanguageFilterNullAllowed={3}", BusinessCommon.CurrentProjectId, BusinessCommon.CurrentPMember.PMemberId, BusinessCommon.CurrentCulture, CfgVar.USE_LNG_FILTERING_NULL_ALLOWED == 1);
            query = QueryFilter(organizationIds, listIds, query);
            return Common.ExecuteDataSet(query);
        }

        #endregion
        #region GetTopFiveThemes
        /// <summary>
        /// Turns view counts into whole percentages of their sum: counts 3 and 1 (total 4) become
        /// "75" and "25". Math.Round defaults to banker's rounding, so 2.5 becomes 2, and the
        /// rounded shares need not add up to 100, e.g. three equal counts give 33 each. Returns
        /// null when the data set is invalid.
        /// </summary>
        public static VMChartReport GetTopFiveThemes(string organizationIds, string listIds, string unit = "day")
        {
            string query = string.Format("EXEC dbo.PanoramaTopFiveThemes  @ProjectId ={0}, @ProjectMemberId ={1}, @Language='{2}', @UseLanguageFilterNullAllowed={3}, @Unit='{4}'", BusinessCommon.CurrentProjectId, BusinessCommon.CurrentPMember.PMemberId, BusinessCommon.CurrentCulture, CfgVar.USE_LNG_FILTERING_NULL_ALLOWED == 1, SqlEscape(unit));
            query = QueryFilter(organizationIds, listIds, query);
            DataSet ds = Common.ExecuteDataSet(query);
            if (mltctrl.Utils.IsDataSetValid(ds))
            {
                VMChartReportData dataset = new VMChartReportData("tTheme", "#e76732");
                VMChartReport vm = new VMChartReport("tThemeOfTheMonth", "doughnut", 350);

                // The total is computed before the loop so every slice is divided by the same sum.
                int total = ds.Tables[0].AsEnumerable().Sum(row => row.Field<int>("ViewCount"));
                foreach (var row in ds.Tables[0].AsEnumerable())
                {
                    vm.Labels.Add(row.Field<string>("Label"));
                    decimal value = (decimal)row.Field<int>("ViewCount") * 100 / total;
                    dataset.Datas.Add(Math.Round(value, 0).ToString());
                }

                // Slice colours are this fixed list whatever number of rows is returned.
                dataset.BackgroundColors = new List<string> { "#f6dc36", "#e76732", "#03c9a1", "#36a2eb", "#8548ff" };

                vm.Graphics.Add(dataset);
                vm.ShowDataLabel = true;
                return vm;
            }
            return null;
        }

        /// <summary>
        /// Collects tag ids the current member has viewed. If there are fewer than rowCount and
        /// completeWithNotViewed is set, it tops the list up from the query over all tags, skipping
        /// ids already present. Example: rowCount 5 with 2 viewed tags adds the first 3 new ids
        /// from the second query. Each tag is then paired with its resource count for the current
        /// member and culture.
        /// </summary>
        public static Dictionary<EntityTag, int> GetTopThemesForSearch(int projectId, int projectMemberId, int rowCount, bool completeWithNotViewed)
        {
            #region Top Five Themes (this week)
            List<int> topTags = new List<int>();

            DataSet ds = Common.ExecuteDataSet(string.Format("EXEC dbo.GetTopThemes  @ProjectId ={0}, @ProjectMemberId ={1}, @OnlyViewedByPmId= 1", BusinessCommon.CurrentProjectId, BusinessCommon.CurrentPMember.PMemberId));
            if (mltctrl.Utils.IsDataSetValid(ds))
            {
                topTags = ds.Tables[0].AsEnumerable().Select(x => x.Field<int>("tag_id")).ToList();
            }

            // The single & evaluates both operands; completeWithNotViewed being false stops the
            // top-up even when the list is short.
            if (topTags.Count < rowCount & completeWithNotViewed)
            {
                var allTags = Common.ExecuteDataSet(string.Format("EXEC dbo.GetTopThemes  @ProjectId ={0}, @ProjectMemberId ={1}, @OnlyViewedByPmId= 0", BusinessCommon.CurrentProjectId, BusinessCommon.CurrentPMember.PMemberId));
                if (mltctrl.Utils.IsDataSetValid(allTags))
                {
                    IEnumerable<int> newTags = allTags.Tables[0].AsEnumerable().Select(x => x.Field<int>("tag_id"));
                    // Except also drops repeated ids within the second result and keeps first-seen
                    // order, so Take picks the highest-ranked unseen tags in the query's order.
                    newTags = newTags.Except(topTags).ToList();
                    topTags.AddRange(newTags.Take(rowCount - topTags.Count));
                }
            }
            #endregion
            Dictionary<EntityTag, int> returnValue = new Dictionary<EntityTag, int>();
            // The first list is not trimmed, so more than rowCount tags come back when the viewed
            // query alone returns more.
            foreach (var tag in topTags)
            {
                var rc = BusinessResource.CountResourceByTagId(tag, BusinessCommon.CurrentPMember.PMemberId, BusinessCommon.CurrentCulture);
                returnValue.Add(BusinessTag.Get(tag), rc);
            }

            return returnValue;
        }

        /// <summary>
        /// Uses the same percentage calculation and rounding as GetTopFiveThemes. It also builds
        /// one tooltip per slice from the label, the percentage and the translated description of
        /// the row's Type cast to SystemTagType, giving text of the form "label : 40
        /// (translation)". Returns null when the data set is invalid.
        /// </summary>
        public static VMChartReport GetTopFiveModalities(string organizationIds, string listIds, string unit = "day")
        {
            string query = string.Format("EXEC dbo.PanoramaTopFiveModalities @ProjectId ={0}, @ProjectMemberId ={1}, @Language='{2}', @UseLanguageFilterNullAllowed={3}, @Unit='{4}'", BusinessCommon.CurrentProjectId, BusinessCommon.CurrentPMember.PMemberId, BusinessCommon.CurrentCulture, CfgVar.USE_LNG_FILTERING_NULL_ALLOWED == 1, SqlEscape(unit));
            query = QueryFilter(organizationIds, listIds, query);
            DataSet ds = Common.ExecuteDataSet(query);
            if (mltctrl.Utils.IsDataSetValid(ds))
            {
                VMChartReportData dataset = new VMChartReportData("tModality", "#e76732");
                VMChartReport vm = new VMChartReport("tModalitiesOfTheMonth", "doughnut", 350);

                int total = ds.Tables[0].AsEnumerable().Sum(row => row.Field<int>("ViewCount"));
                foreach (var row in ds.Tables[0].AsEnumerable())
                {
                    string label = row.Field<string>("Label");
                    int viewCount = row.Field<int>("ViewCount");

                    vm.Labels.Add(label);
                    string percentageViews = Math.Round((decimal)viewCount * 100 / total, 0).ToString();
                    dataset.Datas.Add(percentageViews);

                    // Type must be an int column whose values map to SystemTagType members for
                    // GetDescription to find a description.
                    int type = row.Field<int>("Type");
                    dataset.TooltipAddionalInfo.Add(label + " : " + percentageViews + " (" + BusinessResourceManager.GetStaticTranslation(mltctrl.Utils.GetDescription((SystemTagType)type).ToString(), false) + ")");
                }

                dataset.BackgroundColors = new List<string> { "#f6dc36", "#e76732", "#03c9a1", "#36a2eb", "#8548ff" };

                vm.Graphics.Add(dataset);
                vm.ShowDataLabel = true;
                vm.TooltipAdditionalData = true;
                return vm;
            }
            return null;
        }
        #endregion

        public static List<EntityPMember> TopThreeCurrentYearUsers(string topThreeUserSqlTemplate)
        {
            DataSet ds = BusinessCommon.ExecuteDataSet(topThreeUserSqlTemplate.Replace("@UNIT", "year"));
            return ServicesPMember.MapDelegates(new Mapper<EntityPMember>().MapList(ds));
        }

        public static List<EntityPMember> TopThreeCurrentMonthUsers(string topThreeUserSqlTemplate)
        {
            DataSet ds = BusinessCommon.ExecuteDataSet(topThreeUserSqlTemplate.Replace("@UNIT", "month"));
            return ServicesPMember.MapDelegates(new Mapper<EntityPMember>().MapList(ds));
        }

        #region Private method

        /// <summary>
        /// For the organization filter it loads the whole tree and narrows it to the organizations,
        /// with their children, that the member is in charge of or supervises when that role
        /// applies. The control is shown only when more than one organization remains, and it is
        /// created with an empty Organizations list; l only decides whether it appears. The group
        /// filter offers every project list.
        /// </summary>
        private static void AddFilter(VMDashboard vm)
        {
            if (CanFilterOrganization())
            {
                IEnumerable<EntityOrganization> l = BusinessOrganization.GetOrganisationTree(BusinessCommon.CurrentProjectId, 0, BusinessCommon.CurrentCulture);
                // If both role checks pass, the two Where calls intersect the sets.
                if(BusinessCommon.IsBackOfficeVisibilityRoleOrganizationInChargeOf())
                {
                    IEnumerable<int> organizationsIds = BusinessOrganization.GetAllOrganizationsForProjectMembersWithChildrens(BusinessCommon.CurrentPMember.PMemberId, OrganizationMemberRole.ChargeDorganistation);
                    l = l.Where(x => organizationsIds.Contains(x.OrganizationId));
                }
                if(BusinessCommon.IsBackOfficeVisibilityRoleSupervisor())
                {
                    IEnumerable<int> organizationsIds = BusinessOrganization.GetAllOrganizationsForProjectMembersWithChildrens(BusinessCommon.CurrentPMember.PMemberId, OrganizationMemberRole.Supervizor);
                    l = l.Where(x => organizationsIds.Contains(x.OrganizationId));
                }
                
                // Count() enumerates the deferred Where chain here, calling Contains on the id
                // sets for each tree entry.
                if (l.Count() > 1)
                {
                    vm.Organizations = new VMOrganizationTree()
                    {
                        Organizations = new List<EntityOrganization>(),
                        ProjectId = BusinessCommon.CurrentProjectId,
                        OnChange = "PanoramaOrganizationChange()",
                        AdditionalClass = "PanoramaOrganizationFilter",
                        SelectText = BusinessResourceManager.GetStaticTranslation("tAllOrganizations", false)

                    };
                }
            }

            if (CanFilterDestination())
            {
                IEnumerable<EntityList> l = BusinessList.GetAll(BusinessCommon.CurrentProjectId, false);
                // Keys are ListId values as text, displayed by Title.
                vm.Lists = new VMListBox(l.ToDictionary(x => x.ListId.ToString(), x => x.Title), "tGroups", new List<string>(), true, false, false)
                {
                    OnChange = "PanoramaListChange()",
                    AdditionalClass = "PanoramaListsFilter"
                };
            }
        }

        /// <summary>
        /// Offered only outside share mode and only when no back-office visibility role name is
        /// set. In that case the ETIPI right, admin status, or a PMROLE extended property of ADM or
        /// CMN allows it. Any visibility role name gives false.
        /// </summary>
        private static bool CanFilterDestination()
        {
            if (BusinessCommon.IsShare)
                return false;
            if (String.IsNullOrEmpty(BusinessCommon.GetCurrentBackOfficeVisibilityRoleName))
            {
                if (BusinessCommon.HasETIPIRight() || BusinessCommon.CurrentPMemberIsAdmin)
                    return true;
                string pmrole = BusinessProjectMember.GetExtProp(BusinessCommon.CurrentPMember.PMemberId, "PMROLE");
                if (!string.IsNullOrWhiteSpace(pmrole) && (pmrole.Equals("ADM") || pmrole.Equals("CMN")))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Same rules as CanFilterDestination, except that when a visibility role name is set, the
        /// organization-in-charge and supervisor roles also allow it, which matches the narrowing
        /// done in AddFilter.
        /// </summary>
        private static bool CanFilterOrganization()
        {
            if (BusinessCommon.IsShare)
                return false;
            if (String.IsNullOrEmpty(BusinessCommon.GetCurrentBackOfficeVisibilityRoleName))
            {
                if (BusinessCommon.HasETIPIRight() || BusinessCommon.CurrentPMemberIsAdmin)
                    return true;
                string pmrole = BusinessProjectMember.GetExtProp(BusinessCommon.CurrentPMember.PMemberId, "PMROLE");
                if (!string.IsNullOrWhiteSpace(pmrole) && (pmrole.Equals("ADM") || pmrole.Equals("CMN")))
                    return true;
            }
            else
            {
                if(BusinessCommon.IsBackOfficeVisibilityRoleOrganizationInChargeOf() || BusinessCommon.IsBackOfficeVisibilityRoleSupervisor())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Formats a change as a bracketed percentage with a trailing asterisk. With a dot-decimal
        /// culture, 12.5 gives "(+12.5%*)" and -3 gives "(-3%*)", since the minus sign comes from
        /// the number itself. 0 gives "(0%*)" because only positive values get a plus.
        /// </summary>
        private static string IncreaseText(decimal increase)
        {
            string result = "(";
            
            if (increase > 0)
                result += "+";
            else 
                result += "";
            result += $"{increase}%*)";

            return result;
        }
        #endregion
    }
}
