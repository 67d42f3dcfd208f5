/*
 * Static helpers for the web layer. They forward request-scoped state (current member, project,
 * culture, guest mode, permissions) from Services.Common, format durations, dates and table cells
 * as text or HTML, decide rights from a built-in email list and list membership, and vet uploaded
 * files with extension allow-lists and an external antivirus run. Many members read
 * HttpContext.Current, its Session or the current member, so they expect to run inside a live web
 * request. The only value cached in the class is the assembly version. The back-office visibility
 * role is kept in the session under one key, which the Set methods write and the Is methods
 * compare as an enum name. A file upload can be checked with IsInWhiteList or IsInScormWhiteList,
 * then ScanFileIsClean, and the scan result turned into a translated message by
 * GetLiterallErrorFromScanResult.
 */
using Entities;
using kernel;
using kernel.Enums;
using log4net;
using mltctrl;
using Services;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Web;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.Owin.Security;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Security.Claims;
using System.Text.RegularExpressions;

namespace Business
{
	public static class BusinessCommon
	{
		/// <summary>
		/// Cache for the assembly version string; null means not yet read.
		/// </summary>
		private static string VersionNumber = null;
		/// <summary>
		/// Lock object that guards the first read of VersionNumber.
		/// </summary>
		private static readonly object padlock = new object();

		public static string Version
		{
			get
			{
				// Double-checked lock: after the first read no lock is taken, and the second null
				// test inside the lock stops two threads that raced past the first test from both
				// reading the assembly.
				if (VersionNumber == null)
				{
					lock (padlock)
					{
						if (VersionNumber == null)
						{
							// Read from the executing assembly, so the value changes only when
							// this assembly is rebuilt with a new version.
							VersionNumber = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
						}
					}
				}

				return VersionNumber;
			}
		}

		/// <summary>
		/// Construit une réponse Ajax
		/// </summary>
		public static string BuildAjaxResponse(bool success, string text)
		{
			// The JSON string returned here is what Ajax handlers send back to the client.
			var response = new AjaxJsonResponse(success, text);
			return JsonConvert.SerializeObject(response);
		}

		/// <summary>
		/// Construit une réponse Ajax
		/// </summary>
		public static string BuildAjaxResponse(bool success)
		{
			var response = new AjaxJsonResponse(success);
			return JsonConvert.SerializeObject(response);
		}

		/// <summary>
		/// These properties hold no state of their own; each read goes straight to Services.Common,
		/// so values follow whatever request is current.
		/// </summary>
		public static EntityMember CurrentMember => Services.Common.CurrentMember;

		public static int CurrentMemberId => Services.Common.CurrentMemberId;

		public static EntityPMember CurrentPMember => Services.Common.CurrentPMember;

		public static bool CurrentPMemberIsAdmin => Services.Common.CurrentPMemberIsAdmin;

		public static EntityProject CurrentProject => Services.Common.CurrentProject;

		public static int CurrentProjectId => Services.Common.CurrentProjectId;

		public static EntityPMember CurrentCommunityPMember => Services.Common.CurrentCommunityPMember;

		public static EntityProject CurrentCommunityProject => Services.Common.CurrentCommunityProject;

		public static string CurrentCulture => Services.Common.CurrentCulture;

		public static string CurrentCultureCountryCode => Services.Common.CurrentCultureCountryCode;

		public static EntityAPIAuth CurrentAPIAuth => Services.Common.CurrentAPIAuth;

		public static EntityConsumer Consumer => Services.Common.Consumer;

		public static bool GuestModeEnabled => Services.Common.GuestModeEnabled;

        public static bool IsShare => Services.Common.IsShare;

        public static bool IsLearn => Services.Common.IsLearn;

        public static bool GuestModeSessionEnabled
        {
			get
			{
				// True if Services.Common already flags a guest session, or if nobody is signed
				// in, the guest-mode feature is on and the current project allows guest access; an
				// anonymous visitor to a project without guest access gets false.
				return Services.Common.GuestModeSessionEnabled() || (CurrentPMember == null && FeaturesManager.GuestMode.Enabled && Services.Common.CurrentProject != null && Services.Common.CurrentProject.HasGuestAccess);
			}
		}
		public static void SetGuestModeSession()
		{
			Services.Common.SetGuestModeSession();
		}

        public static bool HasPermission(string _object, string _action)
		{
			return Services.Common.HasPermission(_object, _action);
		}

		public static bool IsJiveUser(int? projectMemberId = null)
		{
			// With no id given, the current project member is used, so the call then needs a
			// signed-in project member.
			if (!projectMemberId.HasValue)
			{
				projectMemberId = Services.Common.CurrentPMember.PMemberId;
			}
			bool isJiveUser;
			// A missing or unparseable extended property leaves the out value false, so anything
			// other than a boolean string counts as not a Jive user.
			bool.TryParse(ServicesPMember.GetExtProp("SYS_IsJiveUser", projectMemberId.Value), out isJiveUser);

			return isJiveUser;
		}

		public static bool IsLdapUser(int? projectMemberId = null)
		{
			if (!projectMemberId.HasValue)
			{
				projectMemberId = Services.Common.CurrentPMember.PMemberId;
			}
			bool isLdapUser;
			// Same rule as IsJiveUser: anything that does not parse as a boolean gives false.
			bool.TryParse(ServicesPMember.GetExtProp("SYS_IsLdapUser", projectMemberId.Value), out isLdapUser);

			return isLdapUser;
		}

		public static string GetQueryStringValueFromRawUrl(string queryStringKey)
		{
			// The absolute URI is rebuilt from the raw URL with "&amp;" turned into "&", so a
			// query such as "?a=1&amp;b=2" still yields "2" for key "b".
			var uri = new Uri(HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.Url.Authority + HttpContext.Current.Request.RawUrl.Replace("&amp;", "&"));

			// Returns null when the key is absent.
			return  HttpUtility.ParseQueryString(uri.Query).Get(queryStringKey);
		}

        /// <summary>
        /// Retourne les langues disponibles pour un profil
        /// </summary>
        public static Dictionary<string, string> GetLanguagesFromConfig()
		{
			Dictionary<string, string> languages = new Dictionary<string, string>();
			// The configured value is a comma-separated list of culture codes; each entry is used
			// as written and repeated codes are kept once.
			foreach (var language in CfgVar.USE_LNG_FILTERING_AVAILABLE_LNG.Split(','))
			{
				if (!languages.ContainsKey(language))
				{
					// Key is the culture code and value is that code's static translation, for
					// example a display name for the language.
					languages.Add(language, BusinessResourceManager.GetStaticTranslation(language, false));
				}
			}

			return languages;
		}

		/// <summary>
		/// Retourne les langues disponibles pour l'outil de traduction
		/// </summary>
		public static Dictionary<string, string> GetTranslationsLanguagesFromConfig(bool valueTranslated = true)
		{
			Dictionary<string, string> languages = new Dictionary<string, string>();
			foreach (System.Xml.XmlNode lang in CfgUtils.GetLanguages())
			{
				// Culture codes come from the culture attribute of each configured language node;
				// a duplicate culture keeps its first entry.
				if (!languages.ContainsKey(lang.Attributes["culture"].Value))
				{
					// With valueTranslated false, the value is the culture code itself.
					languages.Add(lang.Attributes["culture"].Value, valueTranslated ? BusinessResourceManager.GetStaticTranslation(lang.Attributes["culture"].Value, false) : lang.Attributes["culture"].Value);
				}
			}

			return languages;
		}

		public static bool TranslationsLanguagesFromConfigExist(string culture)
		{
			// Builds the whole translated dictionary just to test for the key, so each call also
			// runs a translation lookup per language.
			return GetTranslationsLanguagesFromConfig().Any(x => x.Key == culture);
		}

		public static bool IsScormConnector()
		{
			// Case-insensitive substring test of the full request URL against the configured
			// connector URL; with no current request, Request or Url the null-conditional chain
			// gives null, so the method returns false.
			if (HttpContext.Current?.Request?.Url?.ToString().ToLower().ToString().Contains(CfgVar.SCORM_CONNECTOR_URL.ToLower()) == true)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// The platform staff's right: the current member is a super admin.
		/// </summary>
		public static bool HasETIPIRight() => BusinessMember.IsSuperAdmin(CurrentPMember.PMemberId);

		public static dynamic GetValueFromRequest(HttpRequestBase request, string key, Type type)
		{
			// Reads the raw form without ASP.NET request validation, so markup in the posted value
			// is not rejected here.
			var requestKeyValues = request.Unvalidated.Form.GetValues(key);
			if (requestKeyValues != null && requestKeyValues.Any())
			{
				// Only the first posted value is converted; the List<string> branch returns all of
				// them.
				var value = requestKeyValues.First();
				if (type != null)
				{
					if (type == typeof(int))
					{
						int valueInt;
						// A value that is not an integer yields 0, not null.
						int.TryParse(value, out valueInt);

						return valueInt;
					}
					if (type == typeof(bool))
					{
						bool valueBool;
						// A value that is not "true" or "false" yields false.
						bool.TryParse(value, out valueBool);

						return valueBool;
					}
					if (type == typeof(DateTime))
					{
						if (!string.IsNullOrEmpty(value))
						{
							// Convert.ToDateTime throws FormatException on text that is not a
							// date, while an empty value returns null.
							return Convert.ToDateTime(value);
						}
						return null;
					}
					if (type == typeof(string))
					{
						return value;
					}
					if (type == typeof(List<string>))
					{
						return requestKeyValues.ToList();
					}
				}
			}

			// Reached when the key is absent, the type is null, or the type is not one of int,
			// bool, DateTime, string and List<string>.
			return null;
		}

		public static DateTime GetDateFromSecond(string second)
		{
			int secondInt;
			int.TryParse(second, out secondInt);
			// Treats the seconds as an offset from DateTime.MinValue: "90" gives MinValue plus 90
			// seconds, and unparseable text gives MinValue itself.
			return new DateTime(TimeSpan.FromSeconds(secondInt).Ticks);
		}

		public static string GetBootstrapDatableCurrentCulture()
		{
			// Returns the datatable language name; only fr-FR maps to "French" and every other
			// culture falls back to "English".
			if (CurrentCulture == "fr-FR")
			{
				return "French";
			}
			else
			{
				return "English";
			}
		}

		public static DataSet ExecuteDataSet(string sqlQuery)
		{
			return Services.Common.ExecuteDataSet(sqlQuery);
		}

		/// <summary>
		/// Retourne la durée d'une ressource
		/// </summary>
		public static string GetResourceDuration(int resourceId)
		{
			// The stored duration is a number of hours, which GetLiteralFromHour turns into text.
			var duration = ServicesIdea.GetExtProp("SYS_Duration", resourceId);

			if (!String.IsNullOrEmpty(duration))
			{
				duration = GetLiteralFromHour(duration);
			}

			// A null or empty property is returned unchanged.
			return duration;
		}

		/// <summary>
		/// Retourne une durée au format litteral (1h30m)
		/// </summary>
		public static string GetLiteralFromSecond(int second, bool removeDoubleDot = true)
		{
			TimeSpan t = TimeSpan.FromSeconds(second);
			string durationLiteral = string.Empty;

			// Days are folded into hours, so 90000 seconds (1 day 1 hour) gives "25h" rather than
			// a day count.
			var totalHours = t.Hours + (t.Days * 24);
			if (totalHours > 0)
			{
				durationLiteral += string.Format("{0}h", totalHours);
			}

			if (t.Minutes > 0)
			{
				// Minutes and seconds are zero-padded, so 3725 seconds gives "1h02m05s"; zero
				// seconds gives an empty string.
				durationLiteral += string.Format("{0:D2}m", t.Minutes);
			}

			if (t.Seconds > 0)
			{
				durationLiteral += string.Format("{0:D2}s", t.Seconds);
			}

			if (removeDoubleDot)
			{
				// The formats above never emit ":", so the replace only matters if the formats
				// change.
				return durationLiteral?.Replace(":", "");
			}

			return durationLiteral;
		}

		/// <summary>
		/// Retourne une durée au format litteral (1j30m)
		/// </summary>
		public static string GetLiteralFromHour(string hours, bool displayTextAsDefault = true)
		{
			var isFrenchCulture = CurrentCulture == "fr-FR";
			var cInfo = CultureInfo.CreateSpecificCulture("en-US");
			double valueDouble;
			// Commas are read as decimal points, so "1,5" parses as 1.5; AllowDecimalPoint accepts
			// no sign or thousands separator, so "-1" or "1,000.5" fails and leaves 0.
			double.TryParse(hours.Replace(",", "."), NumberStyles.AllowDecimalPoint, cInfo, out valueDouble);
			int seconds;
			// Hours become whole seconds: 1.5 gives 5400, which the steps below turn into
			// "01h30m".
			int.TryParse(Math.Round((valueDouble * 3600)).ToString(), out seconds);
			TimeSpan t = TimeSpan.FromSeconds(seconds);
			string durationLiteral = string.Empty;

			if (t.Days > 0)
			{
				// Days use "j" under fr-FR and "d" otherwise, so "26" hours gives "01d02h" in
				// English and "01j02h" in French.
				durationLiteral += string.Format("{0:D2}" + (isFrenchCulture ? "j" : "d"), t.Days);
			}

			if (t.Hours > 0)
			{
				durationLiteral += string.Format("{0:D2}h", t.Hours);
			}

			if (t.Minutes > 0)
			{
				durationLiteral += string.Format("{0:D2}m", t.Minutes);
			}

			if (t.Seconds > 0)
			{
				durationLiteral += string.Format("{0:D2}s", t.Seconds);
			}

			// When nothing was produced (zero, or input that did not parse), the original text is
			// returned as is, so "abc" comes back as "abc" unless displayTextAsDefault is false.
			if (string.IsNullOrWhiteSpace(durationLiteral) && displayTextAsDefault)
			{
				return hours;
			}

			return durationLiteral;
		}

		/// <summary>
		/// Construit l'url login avec l'état
		/// </summary>
		public static string BuildLoginUrl(string message)
		{
			// The message is appended as given, without URL encoding.
			return "/login?error=" + message;
		}

		/// <summary>
		/// Check si l'utilisateur a le droit éditeur
		/// </summary>
		public static bool HasJALTARELRight()
		{
			// The current member's email is lowercased before the lookup, so the list entries must
			// be lowercase to match.
			if (UserConnected()
				&& !string.IsNullOrWhiteSpace(Services.Common.CurrentMember.Email)
				&& JALTARELEmail().Contains(Services.Common.CurrentMember.Email.ToLower())
				)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Liste des e-mails ayant le droit éditeur
		/// </summary>
		public static List<string> JALTARELEmail()
		{
			// A new list is built on every call.
			return new List<string>()
			{
				"staff1@vendor.example",
				"staff2@vendor.example",
				"staff3@vendor.example",
				"staff4@vendor.example",
				"staff5@vendor.example",
				"root@nomail.com",
				"staff6@vendor.example",
			};
		}

		public static string SaveVideo(int entityId, int projectId, string srcVideo, string prefixVideoName)
		{
			// Files go to a per-project folder under the media storage path, which is created
			// first if needed.
			var pathDestVideo = CfgVar.MEDIA_STORAGE_PATH + "tipi_" + projectId + "\\";
			Utils.CreateFolder(pathDestVideo);

			// The extension is everything after the last dot of the source path.
			var ext = srcVideo.Substring(srcVideo.LastIndexOf(".") + 1);
			// Name is the entity id followed by an MD5 of the source path combined with
			// Utils.GetSalt(8), plus the source extension.
			var filename = entityId + Utils.GetMD5(srcVideo + Utils.GetSalt(8)) + "." + ext;

			//remove previous file
			var previousFile = pathDestVideo + prefixVideoName + "_VIDEO" + filename;
			// Any existing file at the destination is deleted first, because File.Copy without
			// overwrite throws when the target exists.
			if (File.Exists(previousFile))
			{
				File.Delete(previousFile);
			}

			//copy new file
			File.Copy(srcVideo, previousFile);
			// The returned web path mirrors the destination name under /media, with a backslash
			// between the project folder and the file name as built here.
			return "/media/tipi_" + projectId + "\\" + prefixVideoName + "_VIDEO" + filename;
		}

		public static string GetDurationFromSecond(string seconds)
		{
			double actionDoubleDuration;
			double.TryParse(seconds.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out actionDoubleDuration);
			int actionIntDuration;
			// Whole-number text is used directly; anything else falls back to the rounded double,
			// so "90.6" becomes 91 seconds, and Math.Round rounds halves to even, so "90.5"
			// becomes 90.
			if (!int.TryParse(seconds, out actionIntDuration))
			{
				actionIntDuration = (int)Math.Round(actionDoubleDuration);
			}
			TimeSpan t = TimeSpan.FromSeconds(actionIntDuration);
			string durationLiteral = string.Empty;

			var totalHours = t.Hours + (t.Days * 24);

			// Days are folded into hours; "45" gives "45 s" and "3660" gives "01 h 01 min " with a
			// trailing space left by the minutes format.
			if (totalHours > 0)
			{
				durationLiteral += string.Format("{0:D2} h", totalHours);
			}

			if (t.Minutes > 0)
			{
				durationLiteral += (!string.IsNullOrEmpty(durationLiteral) ? " " : "") + string.Format("{0:D2} min ", t.Minutes);
			}

			if (t.Seconds > 0)
			{
				durationLiteral += (!string.IsNullOrEmpty(durationLiteral) ? " " : "") + string.Format("{0:D2} s", t.Seconds);
			}

			return durationLiteral;
		}

		/// <summary>
		/// Format a datetime in datatable for bootstrap sorting
		/// </summary>
		public static string FormatBootstrapDatatableDate(DateTime? date, bool displayHours)
		{
			// Null and default(DateTime) both fall through to the placeholder below.
			if (date != null && date != default(DateTime))
			{
				if (displayHours)
				{
					// The hidden year-first text puts the sort key ahead of the visible value, so
					// a text sort on the cell orders by date whatever the display culture.
					return "<span class=\"hidden\">" + date.Value.ToString("yyyy/MM/dd HH:mm") + "</span>" + date.Value.ToString();
				}
				else
				{
					return "<span class=\"hidden\">" + date.Value.ToString("yyyy/MM/dd") + "</span>" + date.Value.ToShortDateString();
				}
			}

			// The hidden placeholder begins with "0", so in an ascending sort empty cells come
			// ahead of dated ones for ordinary years.
			return "<span class=\"hidden\">01/01/0001</span>" + BusinessResourceManager.GetStaticTranslation("tNoData", false);
		}

		/// <summary>
		/// Format list with badges
		/// </summary>
		public static string FormatBootstrapDatatableBadgeList(IEnumerable<string> content, string type)
		{
			var tag = new StringBuilder();
			foreach (var item in content)
			{
				// Both the label type and the item are HTML-encoded, so item text cannot inject
				// markup; an empty sequence gives an empty string.
				tag.Append("<span class=\"label label-" + HttpUtility.HtmlAttributeEncode(type) + "\">" + HttpUtility.HtmlEncode(item) + "</span>");
				tag.Append("<br/>");
			}

			return tag.ToString();
		}

		/// <summary>
		/// Format an image in datatable
		/// </summary>
		public static string FormatBootstrapDatatableImage(string Data)
		{
			// The source is attribute-encoded so quotes in Data cannot close the src attribute.
			return "<img style=\"width:30px\" src=\"" + HttpUtility.HtmlAttributeEncode(Data) + "\">";
		}

		/// <summary>
		/// Format a string with a limit of charachters
		/// </summary>
		/// <param name="text"></param>
		/// <param name="caractersLimit"></param>
		public static string FormatBootstrapDatatableString(string text, int? caractersLimit = null)
		{
			// Truncation applies only when a limit above 10 is given and the text is longer: with
			// limit 12, "abcdefghijklmnop" becomes "abcdefghi..." (12 characters); limits of 10 or
			// less are ignored.
			if (!String.IsNullOrWhiteSpace(text) && caractersLimit.HasValue && caractersLimit > 10 && text?.Length > caractersLimit)
			{
				return (text?.Substring(0, ((int)caractersLimit - 3)) + "...");
			}
			else
			{
				if (string.IsNullOrWhiteSpace(text))
				{
					// Blank text becomes the translated no-data string.
					return BusinessResourceManager.GetStaticTranslation("tNoData", true);
				}

				return text;
			}
		}

		public static bool IsAnExternalObject(string extId)
		{
			// Blank ids and ids starting with the JALTAREL_ prefix count as internal; any other id
			// is treated as external.
			if (string.IsNullOrWhiteSpace(extId) || extId.StartsWith("JALTAREL_"))
			{
				return false;
			}
			return true;
		}

		public static string ConvertStringToFileName(string _string)
		{
			// After diacritics are removed, spaces, commas and apostrophes become underscores, so
			// "a b,c'd" becomes "a_b_c_d"; other characters pass through.
			return Utils.removeDiacritics(_string).
				Replace(" ", "_").
				Replace(",", "_").
				Replace("'", "_");
		}

		//add version number to good display css change
		public static string UrlBuilder(string url)
		{
			// Appends the assembly version as a query parameter so browsers fetch the resource
			// again after a new version; the url should not already carry a query string.
			return url + "?v=" + Version;
		}

		#region Handling Duties
		public static void SetClearBackOfficeVisibilityRole()
		{
			// Clearing the key makes every IsBackOfficeVisibilityRole check below return false.
			HttpContext.Current.Session["CurrentBackOfficeVisibilityRole"] = null;
		}

		public static void SetCurrentBackOfficeVisibilityRole(ProjectMemberRole role)
		{
			// Stored as the enum name, which the checks below compare as strings.
			HttpContext.Current.Session["CurrentBackOfficeVisibilityRole"] = role.ToString();
		}

		/// <summary>
		/// Null when there is no current request or no role has been set.
		/// </summary>
		public static string GetCurrentBackOfficeVisibilityRoleName => HttpContext.Current?.Session["CurrentBackOfficeVisibilityRole"]?.ToString();

		public static bool IsBackOfficeVisibilityRoleManager()
		{
			return HttpContext.Current.Session["CurrentBackOfficeVisibilityRole"]?.ToString() == ProjectMemberRole.Manager.ToString();
		}

		public static bool IsBackOfficeVisibilityRoleInstructor()
		{
			return HttpContext.Current.Session["CurrentBackOfficeVisibilityRole"]?.ToString() == ProjectMemberRole.Instructor.ToString();
		}

		public static bool IsBackOfficeVisibilityRoleReferent()
		{
			return HttpContext.Current.Session["CurrentBackOfficeVisibilityRole"]?.ToString() == ProjectMemberRole.Referent.ToString();
		}

		public static bool IsBackOfficeVisibilityRoleOrganizationInChargeOf()
		{
			return HttpContext.Current.Session["CurrentBackOfficeVisibilityRole"]?.ToString() == ProjectMemberRole.OrganizationInChargeOf.ToString();
		}

		public static bool IsBackOfficeVisibilityRoleSupervisor()
		{
			return HttpContext.Current.Session["CurrentBackOfficeVisibilityRole"]?.ToString() == ProjectMemberRole.Supervisor.ToString();
		}
		#endregion

		public static bool IsInWhiteList(string fileName)
		{
			// With the allow-list feature off, every file name is accepted, including blank ones.
			if (!FeaturesManager.Security.IsWhiteListExtensionFileEnabled)
			{
				return true;
			}

			if (!string.IsNullOrWhiteSpace(fileName))
			{
				// Path.GetExtension includes the dot, so configured entries must be written like
				// ".pdf"; the match ignores case and surrounding spaces.
				var extension = Path.GetExtension(fileName).ToLower();

				// A name with no extension gives "" and matches only if the configured list has an
				// empty entry, such as from a trailing comma.
				if (CfgVar.WhiteListExtensions.Split(',').Select(x => x?.Trim().ToLower()).Contains(extension))
				{
					return true;
				}
			}

			return false;
		}

		public static bool IsInScormWhiteList(string fileName)
		{
			// Same rules as IsInWhiteList, but with the SCORM feature flag and the SCORM extension
			// list.
			if (!FeaturesManager.Security.IsScormWhiteListExtensionFileEnabled)
			{
				return true;
			}

			if (!string.IsNullOrWhiteSpace(fileName))
			{
				var extension = Path.GetExtension(fileName).ToLower();

				if (CfgVar.ScormWhiteListExtensions.Split(',').Select(x => x?.Trim().ToLower()).Contains(extension))
				{
					return true;
				}
			}

			return false;
		}

		public static ScanResult ScanFileIsClean(string path)
		{
			var process = new Process();

			// With the antivirus feature off, no scan runs and the result is Ok.
			if (FeaturesManager.Security.IsWindowsDefenderFileEnabled)
			{
				FileInfo file = new FileInfo(path);
				var antivirusFullPath = CfgVar.WindowsDefenderPath;
				// If the scanner executable is missing, the scanned file is deleted before
				// returning, so the upload is not kept unscanned.
				if (!File.Exists(antivirusFullPath))
				{
					File.Delete(file.FullName);
					return ScanResult.AntivirusNotFound;
				}
				ProcessStartInfo start = new ProcessStartInfo(antivirusFullPath)
				{
					Arguments = "-Scan -ScanType 3 -File \"" + file.FullName + "\" -DisableRemediation",
					CreateNoWindow = true,
					ErrorDialog = false,
					WindowStyle = ProcessWindowStyle.Hidden,
					UseShellExecute = false
				};

				process.StartInfo = start;
				process.Start();
				// Blocks the request thread until the scan ends.
				process.WaitForExit();

				// Exit code 2 deletes the file; other codes leave it in place.
				if (process.ExitCode == 2)
				{
					File.Delete(file.FullName);
				}

				// The raw exit code is cast to ScanResult, so a code without a named member still
				// comes back as a number.
				return (ScanResult)process.ExitCode;
			}

			return ScanResult.Ok;
		}

		public static string GetLiterallErrorFromScanResult(ScanResult scanResult)
		{
			// Ok maps to an empty string, so callers can treat a non-empty result as a failure
			// message.
			if (scanResult == ScanResult.Ok)
			{
				return string.Empty;
			}
			
			if (scanResult == ScanResult.AntivirusFileNotFound)
			{
				return BusinessResourceManager.GetStaticTranslation("tFileNotFound", false);
			}
			
			if (scanResult == ScanResult.AntivirusConsiderAsVirus)
			{
				return BusinessResourceManager.GetStaticTranslation("tFileIsConsideredAsVirus", false);
			}

			// Exit value -1 is compared as a number and maps to the AntivirusNotFound translation
			// key.
			if ((int)scanResult == -1)
			{
				return BusinessResourceManager.GetStaticTranslation("AntivirusNotFound", false);
			}

			// Every other result, including unnamed exit codes, gets the generic scan-error
			// message.
			return BusinessResourceManager.GetStaticTranslation("tErrorScanningFileViruses", false); 
		}

		public static TimeSpan GetElapsedTime(Action method)
		{
			var watch = new Stopwatch();
			watch.Start();
			// If method throws, the exception propagates and no time is returned.
			method();
			watch.Stop();
			return watch.Elapsed;
		}

		public static kernel.Enums.Environment GetEnvironment()
		{
            // The configured name is matched without regard to case.
            switch (CfgVar.ENVIRONMENT_NAME.ToLower())
            {
                case "debug":
                    {
                        return kernel.Enums.Environment.Debug;
                    }
                case "int":
                    {
                        return kernel.Enums.Environment.Integration;
                    }
                case "sta":
                    {
                        return kernel.Enums.Environment.Staging;
                    }
                case "preprod":
                    {
                        return kernel.Enums.Environment.PreProduction;
                    }
                case "prod":
                    {
                        return kernel.Enums.Environment.Production;
                    }
            }

            // Any name not listed above, such as a typo, gives Undefined, which counts as neither
            // development nor production.
            return kernel.Enums.Environment.Undefined;
		}

		public static bool IsDevelopmentEnvironment()
		{
			var environement = GetEnvironment();
			// Only Debug and Integration count as development; Staging and PreProduction count as
			// neither.
			return environement == kernel.Enums.Environment.Debug || environement == kernel.Enums.Environment.Integration;
		}

		public static bool IsProductionEnvironment()
		{
			return GetEnvironment() == kernel.Enums.Environment.Production;
		}

		public static bool IsAdvancedCustomerAdmin(int projectMemberId)
		{
			// The id is checked against the current project's admin list, but the JALTAREL check
			// uses the signed-in member, so that member passes for any id.
			return GetAdvancedCustomerAdmin().Any(x => x.PMemberId == projectMemberId) || HasJALTARELRight();
		}


		public static bool IsAdvancedCustomerAdmin(int projectMemberId, int memberId)
		{
			var hasAdvancedCustomerAdmin = GetAdvancedCustomerAdmin().Any(x => x.PMemberId == projectMemberId) || HasJALTARELRight();

			// In Share mode, a member not already admitted gets a second chance through the list
			// of the first individual project, matched by member id rather than project-member id.
			if (IsShare && memberId > 0 && !hasAdvancedCustomerAdmin)
            {
				var innerProject = BusinessProject.GetAll().FirstOrDefault(x => x.Kind == ProjectKind.ProjectIndividual);
				if (innerProject != null)
				{
					var advancedCustomerAdmin = BusinessList.GetByExtId(innerProject.ProjectId, "JALTAREL_AdvancedCustomerAdmins");
					if (advancedCustomerAdmin != null)
					{
						hasAdvancedCustomerAdmin = BusinessList.GetProjectMembers(advancedCustomerAdmin.ListId).Any(x => x.MemberId == memberId); ;
					}
				}
			}

			return hasAdvancedCustomerAdmin;
		}

		private static IEnumerable<EntityPMember> GetAdvancedCustomerAdmin()
		{
			// Looks up the list in the current project and creates it on first use with the
			// current project member as creator, so calls need a current project and project
			// member.
			var list = BusinessList.GetOrCreateList(CurrentProjectId, "JALTAREL_AdvancedCustomerAdmins", true, CurrentPMember.PMemberId, "AdvancedCustomerAdmins");
			if (list == null)
			{
				return Enumerable.Empty<EntityPMember>();
			}
			return BusinessList.GetProjectMembers(list.ListId);
		}

		public static bool HasJaltarelRight(int projectMemberId)
		{
			var pmember = BusinessProjectMember.Get(projectMemberId);

			if (pmember != null)
			{
				// Emails are compared exactly as stored, unlike HasJALTARELRight, which lowercases
				// first; both the project member's email and the linked member's email are tried.
				return (JALTARELEmail().Contains(pmember.Email) || JALTARELEmail().Contains(pmember.Member?.Email));
			}

			return false;
		}

		public static string ExecuteNonQuery(string query)
		{
			// The query text is passed on unchanged, as it is for ExecuteDataSet and
			// ExecuteScalar.
			return Services.Common.ExecuteNonQuery(query);
		}

		public static Object ExecuteScalar(string query)
		{
			return Services.Common.ExecuteScalar(query);
		}

		public static IEnumerable<string> GetBlacklistedIps(DateTime creationDateDate)
		{
			return ServicesBlackList.GetBlacklistedIps(creationDateDate);
		}

		public static void BlackListIp(string ip)
		{
			ServicesBlackList.Insert(ip);
		}

		public static void SetOwinAuthentication(string email, string password)
		{
			try
			{
				var manager = new UserManager<IdentityUser>(new UserStore<IdentityUser>());
				// An existing identity account for the email is signed in with a non-persistent
				// cookie; the password is not checked on this branch.
				var emailUser = manager.FindByEmail(email);

				if (emailUser != null)
				{
					var authenticationManager = HttpContext.Current.GetOwinContext().Authentication;
					var userIdentity = manager.CreateIdentity(emailUser, DefaultAuthenticationTypes.ApplicationCookie);
					authenticationManager.SignIn(new AuthenticationProperties() { IsPersistent = false }, userIdentity);
				}
				else
				{
					#region Create User
					var newUserEmail = email;
					var r = new Regex("[^a-zA-Z0-9 @ .]");
					// The new user name keeps only ASCII letters, digits, spaces, "@" and "."; the
					// email field keeps the original address.
					newUserEmail = r.Replace(newUserEmail, "");

					var user = new IdentityUser
					{
						UserName = newUserEmail,
						Email = email,
						EmailConfirmed = true
					};

					emailUser = user;

					// If creation fails, for example because the password fails the manager's
					// rules, nobody is signed in and no error is raised.
					var result = manager.Create(emailUser, password);

					if (result.Succeeded)
					{
						var authenticationManager = HttpContext.Current.GetOwinContext().Authentication;
						var userIdentity = manager.CreateIdentity(emailUser, DefaultAuthenticationTypes.ApplicationCookie);
						// The default AuthenticationProperties used for a new account leave
						// IsPersistent unset.
						authenticationManager.SignIn(new AuthenticationProperties(), userIdentity);
					}
					#endregion
				}

				//lucca
				if (FeaturesManager.ThirdPartyServices.IsLuccaEnabled)
				{
					// Each third-party sync has its own try/catch, so a failure there is only
					// logged and does not undo the sign-in.
					try
					{
						BusinessLucca.UpdateProjectMember(CurrentPMember.PMemberId, CurrentProject);
					}
					catch (Exception ex)
					{
						BusinessElmah.Log(ex);
					}
				}

				//efficy
				if (FeaturesManager.ThirdPartyServices.IsEfficyEnabled)
				{
					try
					{
						// Addresses containing "@nomail.com" are skipped for this sync.
						if (!email.Contains("@nomail.com"))
						{
							BusinessProjectMember.UpdateEfficyMember(CurrentMemberId);
						}
					}
					catch (Exception ex)
					{
						BusinessElmah.Log(ex);
					}
				}

			}
			catch (Exception e)
			{
				// Every failure in the method is logged and swallowed, so callers cannot tell from
				// the result whether sign-in happened.
				BusinessElmah.Log(e);
			}
		}

		public static string GetCurrentOrganisationLogo(int ProjectMemberId)
		{
			// Starts from the member's most recently created organisation; a member with none gets
			// an empty string.
			var org = BusinessProjectMember.Get(ProjectMemberId).Organizations.OrderByDescending(o => o.CreationDate).FirstOrDefault();

			if (org == null) { return string.Empty; }

			// Climbs parent organisations until one has an illustration or a top-level
			// organisation is reached, so a child inherits the nearest ancestor's logo.
			while (org.ParentOrganisationId > 0 && string.IsNullOrEmpty(org.Illustration))
				org = BusinessOrganization.Get(org.ParentOrganisationId);

			return BusinessOrganization.GetIllustration("PR_", org.ProjectId, org);
		}

		public static string GetCurrentOrganisationColor(int ProjectMemberId,string ColorExtPropName)
		{
			var org = BusinessProjectMember.Get(ProjectMemberId).Organizations.OrderByDescending(o => o.CreationDate).FirstOrDefault();

			if (org == null) { return string.Empty; }

			// Same upward walk as the logo, stopping at the first organisation with a non-empty
			// value for the given property; the result can still be empty at the top.
			while (org.ParentOrganisationId > 0 && string.IsNullOrEmpty(BusinessOrganization.GetExtProp(ColorExtPropName, org.OrganizationId)))
				org = BusinessOrganization.Get(org.ParentOrganisationId);

			return  BusinessOrganization.GetExtProp(ColorExtPropName, org.OrganizationId);
		}

		public static bool UserConnected()
		{
			// Signed in means a session exists, the current member has a positive id and a current
			// project is set.
			return HttpContext.Current.Session != null 
				&& Services.Common.CurrentMember != null 
				&& Services.Common.CurrentMember?.MemberId > 0 
				&& Services.Common.CurrentProject != null;
		}

		public static void SetCookie(HttpRequestBase request, HttpResponseBase response, string cookieKey, string cookieValue)
		{
			var cookie = request.Cookies[cookieKey];
			if ((cookie != null))
			{
				// Changes to request.Cookies are not sent to the browser; the response cookie
				// added below with the same name is what replaces the stored one.
				cookie.Expires = DateTime.Now.AddDays(-1);
				request.Cookies.Remove(cookieKey);
			}
			HttpCookie langCookie = new HttpCookie(cookieKey);
			// The new cookie is readable from script, is also sent over plain HTTP, and lasts one
			// year.
			langCookie.HttpOnly = false;
			langCookie.Secure = false;
			langCookie.Value = cookieValue;
			langCookie.Expires = DateTime.Now.AddYears(1);
			response.Cookies.Add(langCookie);
		}

		public static void ResetCookie(HttpRequestBase request, HttpResponseBase response, string cookieKey)
		{
			// A deletion is sent only when the browser actually sent the cookie; the expired date
			// in the past makes the browser drop it.
			if (request.Cookies[cookieKey] != null)
			{
				HttpCookie myCookie = new HttpCookie(cookieKey);
				myCookie.Expires = DateTime.Now.AddDays(-1d);
				myCookie.Value = null;
				response.Cookies.Add(myCookie);
			}
		}

	}
}
