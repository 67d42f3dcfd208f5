/*
 * Exposes each setting as a static property that rereads its appSettings entry on every access and
 * falls back to a built-in default when the key is missing. All reads go through one lazily opened
 * Configuration object, so the config file is mapped and opened once per process, on first use.
 * Typed helpers turn missing or unparsable numbers and booleans into their defaults. Storage
 * folder defaults are built from FILER_PATH at read time, so moving that one setting moves every
 * folder not set on its own. The only generated value is the JWT secret, made once per process
 * when no secret is configured.
 */
using System;
using System.Configuration;

namespace kernel
{
    /// <summary>
    /// The settings the code reads, from the running program's .config appSettings, with defaults that work on this machine.
    /// Not static: BusinessConfiguration derives from it. Storage folders live under FILER_PATH; e-mail settings are
    /// template file names under EMAIL_FOLDER.
    /// </summary>
    public partial class CfgVar
    {
        // Read from the config file itself: under Mono, ConfigurationManager.AppSettings fails once HttpContext.Current is set.
        static readonly Lazy<Configuration> config = new Lazy<Configuration>(() => ConfigurationManager.OpenMappedExeConfiguration(
            new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile }, ConfigurationUserLevel.None));

        /// <summary>
        /// Only a missing key yields null and falls through to the default; a key present with an
        /// empty value returns the empty string as is.
        /// </summary>
        static string Setting(string key, string defaultValue) => config.Value.AppSettings.Settings[key]?.Value ?? defaultValue;

        /// <summary>The .config's system.net/mailSettings/smtp section (delivery method, pickup folder, host).</summary>
        public static System.Net.Configuration.SmtpSection Smtp => (System.Net.Configuration.SmtpSection)config.Value.GetSection("system.net/mailSettings/smtp");

        /// <summary>
        /// The default targets a database on this machine, so any other server must be given
        /// through this key.
        /// </summary>
        public static string ConnectionString => Setting("ConnectionString", "Host=127.0.0.1;Port=5432;Database=business;Username=postgres;Password=postgres");

        /// <summary>
        /// A missing key passes null to TryParse, which fails, so absent and non-numeric values
        /// such as "abc" or "5.0" both give the default, while "-3" parses and is returned
        /// unchanged.
        /// </summary>
        static int SettingInt(string key, int defaultValue) => int.TryParse(Setting(key, null), out var v) ? v : defaultValue;

        /// <summary>
        /// bool.TryParse accepts only true or false, in any letter case, so "1" or "yes" falls back
        /// to the default.
        /// </summary>
        static bool SettingBool(string key, bool defaultValue) => bool.TryParse(Setting(key, null), out var v) ? v : defaultValue;

        /// <summary>
        /// With FILER_PATH set to "/data/filer/", MEDIA_STORAGE_PATH defaults to
        /// "/data/filer/media/"; FILER_PATH must therefore end with a separator, and an explicit
        /// folder value is used exactly as written, with no slash added.
        /// </summary>
        static string FilerFolder(string key, string subFolder) => Setting(key, FILER_PATH + subFolder + "/");

        // Environment, domain, consumer
        public static string ENVIRONMENT_NAME => Setting("ENVIRONMENT_NAME", "debug");
        /// <summary>
        /// URL defaults all point at this machine and end with a slash or a path segment as shown.
        /// </summary>
        public static string DOMAIN => Setting("DOMAIN", "http://127.0.0.1/");
        public static string IDEA_URL => Setting("IDEA_URL", "http://127.0.0.1/");
        public static string RESETPASSWORD_URL => Setting("RESETPASSWORD_URL", "http://127.0.0.1/resetpassword");
        public static string SCORM_CONNECTOR_URL => Setting("SCORM_CONNECTOR_URL", "http://127.0.0.1/scormconnector");
        public static string SIGN_SESSION_PATH => Setting("SIGN_SESSION_PATH", "http://127.0.0.1/signature/session/");
        public static string SIGN_DOCUMENT_PATH => Setting("SIGN_DOCUMENT_PATH", "http://127.0.0.1/signature/document/");
        public static string API_APPNAME => Setting("API_APPNAME", "business");
        /// <summary>
        /// Both ids default to 1 when absent or not a number.
        /// </summary>
        public static int ConsumerId => SettingInt("ConsumerId", 1);
        public static int SHARE_PROJECTID => SettingInt("SHARE_PROJECTID", 1);
        /// <summary>
        /// The default culture is one of the two defaults in USE_LNG_FILTERING_AVAILABLE_LNG.
        /// </summary>
        public static string DEFAULT_CULTURE => Setting("DEFAULT_CULTURE", "fr-FR");
        public static string BUSINESSCLIENT_DLL => Setting("BUSINESSCLIENT_DLL", "BusinessClient");
        /// <summary>
        /// This list separates entries with ";" while the language and extension lists use ",", and
        /// its default holds the IPv4 and IPv6 loopback addresses.
        /// </summary>
        public static string WHITELISTED_IPS => Setting("WHITELISTED_IPS", "127.0.0.1;::1");
        /// <summary>
        /// The empty default means an absent key reads as "" rather than null.
        /// </summary>
        public static string AUTHORIZED_EMAILS => Setting("AUTHORIZED_EMAILS", "");

        // Files and folders
        public static string FILER_PATH => Setting("FILER_PATH", "/tmp/business-filer/");
        /// <summary>
        /// Each of these folders is a subfolder of FILER_PATH unless its own key is set.
        /// </summary>
        public static string MEDIA_STORAGE_PATH => FilerFolder("MEDIA_STORAGE_PATH", "media");
        public static string AVATAR_STORAGE_PATH => FilerFolder("AVATAR_STORAGE_PATH", "avatar");
        public static string THUMBNAIL_STORAGE_PATH => FilerFolder("THUMBNAIL_STORAGE_PATH", "thumbnail");
        public static string SPOCMEDIA_STORAGE_PATH => FilerFolder("SPOCMEDIA_STORAGE_PATH", "spocmedia");
        public static string BACKUP_STORAGE_PATH => FilerFolder("BACKUP_STORAGE_PATH", "backup");
        public static string DATAFLOW_STORAGE_PATH => FilerFolder("DATAFLOW_STORAGE_PATH", "dataflow");
        public static string DOC_STORAGE_TEMPDIR => FilerFolder("DOC_STORAGE_TEMPDIR", "doctemp");
        /// <summary>
        /// The default is a bare program name, not a path under FILER_PATH.
        /// </summary>
        public static string WKHTMLTOPDF_PATH => Setting("WKHTMLTOPDF_PATH", "wkhtmltopdf");
        public static string LUCENE_INDEX_PATH => FilerFolder("LUCENE_INDEX_PATH", "lucene");
        public static string IFRAME_PACKAGE_PATH_WEB_CONF => FilerFolder("IFRAME_PACKAGE_PATH_WEB_CONF", "iframepackage");
        /// <summary>
        /// A file path rather than a folder, so it has no trailing slash.
        /// </summary>
        public static string LastLaunchPlannification => Setting("LastLaunchPlannification", FILER_PATH + "LastLaunchPlannification.txt");
        public static string SPOC_VALIDATION_NEXT_BTN => Setting("SPOC_VALIDATION_NEXT_BTN", FILER_PATH + "xml/SpocValidationNextBtn.xml");
        /// <summary>
        /// Built from the program's base folder, not FILER_PATH, with Path.Combine supplying the
        /// platform separator.
        /// </summary>
        public static string WindowsDefenderPath => Setting("WindowsDefenderPath", System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Antivirus", "MpCmdRun.sh"));
        /// <summary>
        /// Entries here carry no leading dot, unlike the next two lists, so a comparison must use
        /// the form of the list it reads.
        /// </summary>
        public static string ALLOWED_EXTENSIONS_DOCUMENTS => Setting("ALLOWED_EXTENSIONS_DOCUMENTS", "pdf,doc,docx,xls,xlsx,ppt,pptx,txt,csv,jpg,jpeg,png,gif,zip");
        public static string WhiteListExtensions => Setting("WhiteListExtensions", ".pdf,.doc,.docx,.xls,.xlsx,.ppt,.pptx,.txt,.csv,.jpg,.jpeg,.png,.gif,.mp4,.mp3,.zip");
        /// <summary>
        /// This is a separate and wider list than WhiteListExtensions, including web page, script,
        /// style and font types.
        /// </summary>
        public static string ScormWhiteListExtensions => Setting("ScormWhiteListExtensions", ".html,.htm,.js,.css,.json,.xml,.xsd,.dtd,.txt,.jpg,.jpeg,.png,.gif,.svg,.mp3,.mp4,.woff,.woff2,.ttf,.eot,.swf,.pdf");

        // Images
        public static int AVATAR_MAX_WIDTH => SettingInt("AVATAR_MAX_WIDTH", 200);
        /// <summary>
        /// Width and height limits come in pairs: 150 by 150, 800 by 600 and 1200 by 400 by
        /// default.
        /// </summary>
        public static int THUMBNAIL_MAX_WIDTH => SettingInt("THUMBNAIL_MAX_WIDTH", 150);
        public static int THUMBNAIL_MAX_HEIGHT => SettingInt("THUMBNAIL_MAX_HEIGHT", 150);
        public static int PREVIEW_MAX_WIDTH => SettingInt("PREVIEW_MAX_WIDTH", 800);
        public static int PREVIEW_MAX_HEIGHT => SettingInt("PREVIEW_MAX_HEIGHT", 600);
        public static int IDEA_MODULE_SECTION_ILLUSTRATION_WIDTH => SettingInt("IDEA_MODULE_SECTION_ILLUSTRATION_WIDTH", 1200);
        public static int IDEA_MODULE_SECTION_ILLUSTRATION_HEIGHT => SettingInt("IDEA_MODULE_SECTION_ILLUSTRATION_HEIGHT", 400);

        // Ideas, tags, languages (1 = on)
        public static int IDEA_ILLUSTRATION => SettingInt("IDEA_ILLUSTRATION", 1);
        public static int IDEA_MULTICATEGORY => SettingInt("IDEA_MULTICATEGORY", 1);
        /// <summary>
        /// These two are counts, not on/off flags.
        /// </summary>
        public static int IDEA_RELATEDIDEACOUNT => SettingInt("IDEA_RELATEDIDEACOUNT", 5);
        public static int IDEA_SHARE_ACTIVITY_NUMBER => SettingInt("IDEA_SHARE_ACTIVITY_NUMBER", 10);
        public static int IDEA_SYSTAG => SettingInt("IDEA_SYSTAG", 1);
        /// <summary>
        /// Off by default, unlike the flags around it.
        /// </summary>
        public static int IDEA_TAG_DELETEIFNONUSED => SettingInt("IDEA_TAG_DELETEIFNONUSED", 0);
        /// <summary>
        /// Tag and list codes are plain strings compared as configured.
        /// </summary>
        public static string SPECIAL_ISSUE_SYSTAG => Setting("SPECIAL_ISSUE_SYSTAG", "SPECIAL_ISSUE");
        public static string SPOC_SYS_TAG => Setting("SPOC_SYS_TAG", "SYS_SPOC");
        public static string COAUTHOR_LIST => Setting("COAUTHOR_LIST", "COAUTHOR");
        /// <summary>
        /// Language filtering is off by default; the culture list below is what
        /// CfgUtils.GetLanguages splits on commas.
        /// </summary>
        public static int USE_LNG_FILTERING => SettingInt("USE_LNG_FILTERING", 0);
        public static int USE_LNG_FILTERING_NULL_ALLOWED => SettingInt("USE_LNG_FILTERING_NULL_ALLOWED", 1);
        public static string USE_LNG_FILTERING_AVAILABLE_LNG => Setting("USE_LNG_FILTERING_AVAILABLE_LNG", "fr-FR,en-US");
        /// <summary>
        /// Level and hours are counts with defaults of 2 and 7.
        /// </summary>
        public static int FRONT_ORGANIZATION_PARENT_LVL => SettingInt("FRONT_ORGANIZATION_PARENT_LVL", 2);
        public static int EVENT_NUMBER_HOURS_PER_DAY => SettingInt("EVENT_NUMBER_HOURS_PER_DAY", 7);

        // Accounts and security
        public static int MAX_NUMBER_FAILEDCONNEXION => SettingInt("MAX_NUMBER_FAILEDCONNEXION", 5);
        /// <summary>
        /// By default the captcha threshold of 3 is reached before the limit of 5 failed
        /// connections.
        /// </summary>
        public static int CAPTCHA_NUMBER_FAILEDCONNEXION => SettingInt("CAPTCHA_NUMBER_FAILEDCONNEXION", 3);
        public static int DURATION_DISABLEDCONNEXION => SettingInt("DURATION_DISABLEDCONNEXION", 15);
        public static int COUNT_INACTIF_DAYS_TODISABLE_ACCOUNT => SettingInt("COUNT_INACTIF_DAYS_TODISABLE_ACCOUNT", 365);
        public static string JWT_APPLICATION_ISSUER => Setting("JWT_APPLICATION_ISSUER", "http://127.0.0.1/");
        /// <summary>Without a configured secret, a random one is made for the life of the process.</summary>
        public static string JWT_APPLICATION_SECRET => Setting("JWT_APPLICATION_SECRET", null) ?? processSecret;

        /// <summary>
        /// Set once when the class is initialized, so every read in one process returns the same
        /// value, but another process or a restart gets a different one.
        /// </summary>
        static readonly string processSecret = NewSecret();

        static string NewSecret()
        {
            // 32 random bytes from the cryptographic generator encode to a 44-character Base64
            // string.
            var bytes = new byte[32];
            using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return System.Convert.ToBase64String(bytes);
        }
        /// <summary>
        /// One day unless configured otherwise.
        /// </summary>
        public static int JWT_APPLICATION_TOKEN_EXPIRES_DAYS => SettingInt("JWT_APPLICATION_TOKEN_EXPIRES_DAYS", 1);

        // Mail
        public static string EMAIL_FOLDER => Setting("EMAIL_FOLDER", "xml/email/");
        /// <summary>
        /// Email.LoadFromXml resolves a relative path from the program's base folder, so with the
        /// default EMAIL_FOLDER these template files are looked up in an xml/email folder beside
        /// the program.
        /// </summary>
        public static string POSTMASTER_EMAIL => Setting("POSTMASTER_EMAIL", "postmaster@localhost");
        public static string POSTMASTER_NAME => Setting("POSTMASTER_NAME", "Postmaster");
        public static string ELMAH_EMAIL => Setting("ELMAH_EMAIL", "elmah@localhost");
        public static string ELMAH_EMAIL_NAME => Setting("ELMAH_EMAIL_NAME", "Elmah");
        /// <summary>
        /// Parsed with SettingBool, so only true or false in the config switches it; anything else
        /// leaves it off.
        /// </summary>
        public static bool MAIL_ELMAH_ENABLED => SettingBool("MAIL_ELMAH_ENABLED", false);
        public static string MAIL_ELMAH_TO => Setting("MAIL_ELMAH_TO", "admin@localhost");
        public static string MAIL_LOG_TO => Setting("MAIL_LOG_TO", "admin@localhost");
        public static string EMAIL_SCORM_IMPORT_FAILED_ADDRESS => Setting("EMAIL_SCORM_IMPORT_FAILED_ADDRESS", "admin@localhost");
        /// <summary>
        /// A numeric flag, on by default.
        /// </summary>
        public static int EVENT_EMAIL_NOTIFICATION_MEMBER => SettingInt("EVENT_EMAIL_NOTIFICATION_MEMBER", 1);
        public static string ACTIVATION_EMAIL => Setting("ACTIVATION_EMAIL", "ActivationEmail.xml");
        public static string POST_ACTIVATION_EMAIL => Setting("POST_ACTIVATION_EMAIL", "PostActivationEmail.xml");
        public static string CREATION_EMAIL => Setting("CREATION_EMAIL", "CreationEmail.xml");
        public static string CommentEmailNotificationXml => Setting("CommentEmailNotificationXml", "CommentEmailNotification.xml");
        public static string EMAIL_CO_AUTHOR_ADDED => Setting("EMAIL_CO_AUTHOR_ADDED", "CoAuthorAdded.xml");
        public static string EMAIL_INSTRUCTOR_ADDED => Setting("EMAIL_INSTRUCTOR_ADDED", "InstructorAdded.xml");
        public static string EMAIL_RECOMMENDATION => Setting("EMAIL_RECOMMENDATION", "Recommendation.xml");
        public static string EMAIL_REFERENT_BOOK => Setting("EMAIL_REFERENT_BOOK", "ReferentBook.xml");
        public static string EMAIL_RESETPASSWORD_REQUEST => Setting("EMAIL_RESETPASSWORD_REQUEST", "ResetPasswordRequest.xml");
        public static string EMAIL_SCORM_IMPORT_FAILED => Setting("EMAIL_SCORM_IMPORT_FAILED", "ScormImportFailed.xml");
        public static string EMAIL_SHARE_ACCOUNT_ENABLED => Setting("EMAIL_SHARE_ACCOUNT_ENABLED", "ShareAccountEnabled.xml");
        public static string EMAIL_SWITCH_AUTHOR => Setting("EMAIL_SWITCH_AUTHOR", "SwitchAuthor.xml");
        public static string EMAIL_ADMIN_REQUESTCANCELLATION_EVENTREGISTRATION => Setting("EMAIL_ADMIN_REQUESTCANCELLATION_EVENTREGISTRATION", "AdminRequestCancellationEventRegistration.xml");
        public static string EMAIL_CALLER_REQUESTCANCELLATION_EVENTREGISTRATION => Setting("EMAIL_CALLER_REQUESTCANCELLATION_EVENTREGISTRATION", "CallerRequestCancellationEventRegistration.xml");
        public static string EMAIL_CALLER_REFUSECANCELLATION_EVENTREGISTRATION => Setting("EMAIL_CALLER_REFUSECANCELLATION_EVENTREGISTRATION", "CallerRefuseCancellationEventRegistration.xml");
        public static string EMAIL_CALLER_VALIDATECANCELLATION_EVENTREGISTRATION => Setting("EMAIL_CALLER_VALIDATECANCELLATION_EVENTREGISTRATION", "CallerValidateCancellationEventRegistration.xml");
        public static string EVENT_EMAIL_NOTIFICATION_MEMBER_BODYFILE_REQUEST => Setting("EVENT_EMAIL_NOTIFICATION_MEMBER_BODYFILE_REQUEST", "EventRegistrationRequest.xml");
        public static string EVENT_EMAIL_NOTIFICATION_MEMBER_BODYFILE_VALIDATE => Setting("EVENT_EMAIL_NOTIFICATION_MEMBER_BODYFILE_VALIDATE", "EventRegistrationValidate.xml");
        public static string EVENT_EMAIL_NOTIFICATION_MEMBER_BODYFILE_REFUSED => Setting("EVENT_EMAIL_NOTIFICATION_MEMBER_BODYFILE_REFUSED", "EventRegistrationRefused.xml");
        public static string EVENT_EMAIL_NOTIFICATION_MEMBER_BODYFILE_CANCEL => Setting("EVENT_EMAIL_NOTIFICATION_MEMBER_BODYFILE_CANCEL", "EventRegistrationCancel.xml");

        // Outside services (base URLs on this machine)
        public static string LuccaUrl => Setting("LuccaUrl", "http://127.0.0.1:8081/");
        /// <summary>
        /// Empty by default, so an unconfigured key reads as "".
        /// </summary>
        public static string LuccaApiKey => Setting("LuccaApiKey", "");
        /// <summary>
        /// The defaults below point at local ports and contain bracketed placeholders; a
        /// placeholder's spelling, including letter case, is part of the configured text and varies
        /// between these entries.
        /// </summary>
        public static string SyfadisDynamicSearch => Setting("SyfadisDynamicSearch", "http://127.0.0.1:8082/search");
        public static string SyfadisTrainingView => Setting("SyfadisTrainingView", "http://127.0.0.1:8082/training/");
        public static string SyfadisDeepLinkSSO => Setting("SyfadisDeepLinkSSO", "http://127.0.0.1:8082/sso/[traineeId]/[trainingId]/[trainingSessionId]");
        public static string SyfadisDeepLinkEvaluationNotSSO => Setting("SyfadisDeepLinkEvaluationNotSSO", "http://127.0.0.1:8082/evaluation/[traineeId]/[trainingId]/[trainingSessionId]");
        public static string SyfadisDeepLinkRegistration => Setting("SyfadisDeepLinkRegistration", "http://127.0.0.1:8082/registration/[trainingId]");
        /// <summary>
        /// These templates also place their placeholders as path segments.
        /// </summary>
        public static string ORACLE_LAUNCH_RESOURCE => Setting("ORACLE_LAUNCH_RESOURCE", "http://127.0.0.1:8083/launch/[learningitemid]/[assignmentrecordid]/[activitylearningitemid]");
        public static string ORACLE_REQUEST_RESOURCE_TRAINING => Setting("ORACLE_REQUEST_RESOURCE_TRAINING", "http://127.0.0.1:8083/request/[learningitemid]");
        public static string ORACLE_RESOURCE_ASK_TEAM_FORMATION => Setting("ORACLE_RESOURCE_ASK_TEAM_FORMATION", "http://127.0.0.1:8083/team/[learningItemId]");
        public static string ORACLE_REGISTER_SESSION => Setting("ORACLE_REGISTER_SESSION", "http://127.0.0.1:8083/register/[learningItemId]");
        public static string ORACLE_UNSUBSCRIBE_SESSION => Setting("ORACLE_UNSUBSCRIBE_SESSION", "http://127.0.0.1:8083/unsubscribe/[learningItemId]/[assignmentrecordid]");
        public static string ORACLE_EVALUATE_TRAINING => Setting("ORACLE_EVALUATE_TRAINING", "http://127.0.0.1:8083/evaluate/[learningItemId]/[assignmentRecordId]");
    }
}
