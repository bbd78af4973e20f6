/*
 * Gathers the app's fixed configuration into nested abstract classes that act only as namespaces.
 * The groups cover localization file locations, client API keys, HTTP endpoint paths, the MQTT
 * broker and its certificate chain, initial-sync file names, and settings-store keys with their
 * default values. Nothing here is instantiated or computed, and callers read values as
 * Constants.Group.NAME. Most members are const, so every assembly that uses them gets a copy of
 * the value at compile time and sees a change only after it is rebuilt. The TimeSpan members are
 * static readonly because TimeSpan cannot be const.
 */
using System;

namespace Ixnovik.Core.Shared
{
    /// <summary>
    /// Abstract only to block instantiation; no member here is an instance member, so the class and
    /// its nested classes work purely as named groups.
    /// </summary>
    public abstract class Constants
    {
        /// <summary>
        /// Email address for app support, may be used for contact input on error displays.
        /// </summary>
        public const string SupportEmailAddress = "suporte@mobile-support.example";

        #region Localized resources&files constants

        public abstract class Localization
        {
            public const string APP_NAMESPACE = "Ixnovik";
            /// <summary>
            /// A relative folder path joined with '/', while RESOURCE_FILENAME below has no
            /// extension; none of these three values is a full path.
            /// </summary>
            public const string RESOURCES_FOLDER = "IxnovikResources/Text";
            public const string RESOURCE_FILENAME = "strings";
        }

        #endregion

        #region Clients APIs Keys
        public abstract class AppCenter
        {
            /// <summary>
            /// Android and iOS each get their own field so the two values can differ independently.
            /// </summary>
            public const string SECRET_ANDROID = "YOUR_APPCENTER_ANDROID_SECRET";
            public const string SECRET_IOS = "YOUR_APPCENTER_IOS_SECRET";
        }

        public abstract class Segment
        {
            public const string WRITE_KEY = "YOUR_SEGMENT_WRITE_KEY";
            public const string DEPLOYMENT_NAME = "FL-TECH-PROD";
        }
        #endregion

        #region HTTP server endpoints definition

        public abstract class HTTP
        {
            /// <summary>
            /// Carries the scheme and no trailing '/', while API_PATH_VERSION and each endpoint
            /// path below both start and end with '/'. The way these pieces are joined therefore
            /// decides whether separators come out doubled.
            /// </summary>
            public const string REMOTE_DOMAIN = @"https://tech.server.example";
            public const string API_PATH_VERSION = @"/api/v1/";

            /// <summary>
            /// Endpoint paths are relative, and each begins and ends with '/'; a new endpoint
            /// written the same way stays consistent with this set.
            /// </summary>
            public const string MOBILE_REGISTRATION = @"/mobile/registration/";
            public const string MOBILE_LOGIN = @"/mobile/login/";
            public const string MOBILE_BUNDLE_REQUEST = @"/mobile/download/bundle/";
            public const string MOBILE_JOURNAL_REQUEST = @"/mobile/download/journal/";
            public const string MOBILE_SYNC_STATUS = @"/mobile/sync/status/";
        }

        #endregion

        #region MQTT definition and certificate chain

        public abstract class MQTT
        {
            /// <summary>
            /// A bare host name with no scheme, unlike HTTP.REMOTE_DOMAIN; 8883 is the registered
            /// port for MQTT over TLS.
            /// </summary>
            public const string BROKER = @"tech-sync.server.example";
            public const int PORT = 8883;

            /// <summary>
            /// Three DER-encoded (binary X.509) certificates under the same Certificates/Prod
            /// folder, named as the domain-validation issuer, an intermediate and a root. If one is
            /// replaced, the three must still chain to one another.
            /// </summary>
            public const string DV_CERTIFICATE_PATH = @"Certificates/Prod/COMODORSADomainValidationSecureServerCA.der";
            public const string INT_CERTIFICATE_PATH = @"Certificates/Prod/COMODORSAAddTrustCA.der";
            public const string ROOT_CERTIFICATE_PATH = @"Certificates/Prod/AddTrustExternalCARoot.der";

            /// <summary>
            /// Bare names with no path separators, so where they end up depends on the directory
            /// they are combined with.
            /// </summary>
            public const string FilePersistanceDirectory = @"mqttpersist";
            public const string FileLostMessages = @"lost_messages";
            public const string FileLostBufferedMessages = @"buffered_messages_backup";
        }
        #endregion

        #region Database versioning

        public abstract class Database
        {
            /// <summary>
            /// The integer itself; SettingsKeys.DATABASE_VERSION is a separate settings key name
            /// and does not hold or change this value.
            /// </summary>
            public const int VERSION = 9;
        }
        #endregion

        #region Local files for Initial Sync

        public abstract class InitialSync
        {
            public const string BUNDLE_FILE_NAME = "sync.bundle.gz";
            /// <summary>
            /// The bundle name minus its GZip ".gz" suffix: "sync.bundle.gz" becomes "sync.bundle".
            /// </summary>
            public const string DECOMPRESSED_BUNDLE_FILE_NAME = "sync.bundle";
            public const string JOURNAL_FILE_NAME = "sync.journal";
        }
        #endregion

        #region Settings keys

        /// <summary>
        /// The string value is the key, not the field name. Renaming a field is harmless, but
        /// changing a value makes reads use a different key that no longer finds anything stored
        /// under the old one.
        /// </summary>
        public abstract class SettingsKeys
        {
            // security
            public const string PINCODE = "pincode";

            // user information
            public const string ACCOUNT_ID = "account_id";
            public const string APIKEY = "apikey";
            /// <summary>
            /// Same text as Resources.Strings.EMAIL, but the two serve different lookups and are
            /// not interchangeable.
            /// </summary>
            public const string EMAIL = "email";
            public const string USER_ID = "user_id";
            public const string FIRST_NAME = "first_name";
            public const string LAST_NAME = "last_name";
            public const string USERNAME = "username";
            /// <summary>
            /// "version" is a separate key from APP_VERSION ("ixnovik_app_version") below. The two
            /// must not be mixed up.
            /// </summary>
            public const string VERSION = "version";
            public const string GIMME_BREAK = "gimme_break";

            // device info 
            public const string DEVICE_ID = "device_id";
            public const string MOBILE_ID = "mobile_id";
            public const string DEVICE_INFO = "device_info";
            public const string DEVICE_INFO_UPDATED = "device_info_updated";
            public const string DEVICE_INFO_LAST_SYNC = "device_info_last_sync";

            // sync flags
            public const string FIRST_SYNC = "first_sync";
            public const string INITIAL_SYNC_COMPLETE = "initial_sync_complete";
            public const string BUNDLE_SYNC_COMPLETE = "bundle_sync_complete";
            public const string DATABASE_RESET_REQUIRED = "database_reset_required";

            // session flags
            public const string SESSION_IS_CLEAN = "session_is_clean";
            public const string CONNECTION_STATUS = "connection_status";

            // feed display flags
            public const string FEED_MINE_ONLY = "feed_mine_only";

            // testing flags
            public const string APP_VERSION = "ixnovik_app_version";
            /// <summary>
            /// Holds only a key name, unlike Constants.Database.VERSION, which is the integer 9
            /// itself.
            /// </summary>
            public const string DATABASE_VERSION = "database_version";

            // new version comunication
            public const string NEW_VERSION_NUMBER = "new_version_number";
            public const string NEW_VERSION_TITLE = "new_version_title";
            public const string NEW_VERSION_MESSAGE = "new_version_message";
            public const string NEW_VERSION_URL = "new_version_url";

            // geolocation settings
            public const string USING_IXNOVIK_SETTINGS = "using_ixnovik_settings";
            public const string SETTINGS_RECEIVED_FROM_SERVER = "settings_received_from_server";

            // display help
            public const string SHOW_END_APPOINTMENT_MESSAGE = "show_end_appointment_message";
            public const string NEXT_KEEPALIVE_PURGE_TIME = "next_keepalive_purge_time";
        }

        #endregion

        #region Default GeoLocation constants
        /// <summary>
        /// Each setting is a _KEY string paired with an int _DEFAULT_VALUE, and no unit is given.
        /// The auto-stop default of 2000 is twenty times the auto-start default of 100, and the
        /// other three defaults are all 100.
        /// </summary>
        public abstract class Geolocation
        {
            public const string APPOINTMENT_AUTO_START_DISTANCE_KEY = "appointment_auto_start_distance";
            public const int APPOINTMENT_AUTO_START_DISTANCE_DEFAULT_VALUE = 100;
            public const string APPOINTMENT_AUTO_STOP_DISTANCE_KEY = "appointment_auto_stop_distance";
            public const int APPOINTMENT_AUTO_STOP_DISTANCE_DEFAULT_VALUE = 2000;
            public const string ENTER_OFFICE_DISTANCE_KEY = "enter_office_distance";
            public const int ENTER_OFFICE_DISTANCE_DEFAULT_VALUE = 100;
            public const string QUIT_OFFICE_DISTANCE_KEY = "quit_office_distance";
            public const int QUIT_OFFICE_DISTANCE_DEFAULT_VALUE = 100;
        }

        public abstract class KeepAlive
        {
            /// <summary>
            /// A TimeSpan of 10 days, so static readonly rather than const.
            /// </summary>
            public static readonly TimeSpan MaxAge = TimeSpan.FromDays(10);

            /// <summary>
            /// The three period defaults run short 5 &lt; default 15 &lt; long 120, as bare ints
            /// with no unit attached.
            /// </summary>
            public const String DEFAULT_PERIOD_KEY = "keepalive_default_period";
            public const int DEFAULT_PERIOD_DEFAULT_VALUE = 15;
            public const String SHORT_PERIOD_KEY = "keepalive_short_period";
            public const int SHORT_PERIOD_DEFAULT_VALUE = 5;
            public const String LONG_PERIOD_KEY = "keepalive_long_period";
            public const int LONG_PERIOD_DEFAULT_VALUE = 120;
        }
        #endregion

        #region List view constants
        public abstract class Views
        {
            public const int LIST_LIMIT_DISPLAY = 1000;
        }
        #endregion

        #region Service constants
        /// <summary>
        /// KeepAlivePeriod is a 15-minute TimeSpan and is separate from
        /// KeepAlive.DEFAULT_PERIOD_DEFAULT_VALUE despite the equal number. Changing one does not
        /// change the other, and as static readonly it needs no rebuild of callers.
        /// </summary>
        public abstract class Services
        {
            /// <summary>
            /// Period for keepalive messages.
            /// </summary>
            public static readonly TimeSpan KeepAlivePeriod = TimeSpan.FromMinutes(15);
        }
        #endregion
    }
}
