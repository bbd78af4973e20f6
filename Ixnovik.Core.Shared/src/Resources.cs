/*
 * Defines the lookup keys for the app's localized texts, grouped in the nested Resources.Strings
 * class by the screen or feature named in each comment. Only keys live here, never translated
 * text. Callers use the string value, such as "sign_out", as the key, so the value must match the
 * entry name exactly, and the field name is only a handle in code. Most values are the field name
 * in lower case, but several differ in order or spelling. A few members are static fields rather
 * than constants, noted where they occur.
 */
namespace Ixnovik.Core.Shared
{
    /// <summary>
    /// Abstract and holding only the nested Strings class, so it adds one grouping level: keys are
    /// written Resources.Strings.NAME.
    /// </summary>
    public abstract class Resources
    {
        public abstract class Strings
        {
            // locale names
            public static string RESET_REQUIRED_ALERT = "reset_required_alert";
            /// <summary>
            /// Like RESET_REQUIRED_ALERT above, this is a static field, not a const. Its value is
            /// read from this class at run time instead of being copied into callers, and it cannot
            /// appear where C# needs a constant, such as a switch case label or an attribute
            /// argument.
            /// </summary>
            public static string INITIAL_SYNC_INCOMPLETE_ALERT = "initial_sync_incomplete_alert";
            public const string CULTURE_INFO_NAME = "culture_info_name";

            // generic wording
            public const string NOTHING_REGISTERED = "nothing_registered";
            public const string WELCOME_MESSAGE = "welcome_message";
            public const string EXPLANATION = "explanation";
            public const string LOGIN = "login";
            public const string REGISTER = "register";
            /// <summary>
            /// "welcome" and "welcome_message" are two distinct keys, so each can carry different
            /// text.
            /// </summary>
            public const string WELCOME = "welcome";
            public const string YOUR_PIN = "your_pin";
            public const string SYNC_TITLE = "sync_title";

            /// <summary>
            /// Each step and outcome of a login attempt has its own key: sending, authorized,
            /// invalid, general error and connection error. A new outcome needs a new key here and
            /// a matching text entry.
            /// </summary>
            public const string SENDING_CREDENTIALS = "sending_credentials";
            public const string LOGIN_AUTHORIZED = "login_authorized";
            public const string LOGIN_INVALID = "login_invalid";
            public const string LOGIN_ERROR = "login_error";
            public const string LOGIN_CONNECTION_ERROR = "login_connection_error";
            public const string SHOW_PIN_ADVANCE_MESSAGE = "show_pin_advance_message";
            public const string SHOW_PIN_EXPLANATION = "show_pin_explanation";

            /// <summary>
            /// Download and loading messages keep "database_download" and
            /// "database_download_starting" apart, so a starting state and a general heading can
            /// show different wording.
            /// </summary>
            public const string DATABASE_DOWNLOAD = "database_download";
            public const string DATABASE_DOWNLOAD_STARTING = "database_download_starting";
            public const string LOADING_DATA = "loading_data";

            /// <summary>
            /// Named after the same bundle and journal stages whose file names are kept in
            /// Constants.InitialSync. LOADING_BUNDLE and LOADING_BUNDLE_COUNT are distinct keys.
            /// </summary>
            public const string DOWNLOADING_BUNDLE = "downloading_bundle";
            public const string LOADING_BUNDLE = "loading_bundle";
            public const string LOADING_BUNDLE_COUNT = "loading_bundle_count";
            public const string FIXING_DUAL_PRIMARY_KEYS = "fixing_dual_primary_keys";
            public const string LOADING_JOURNAL = "loading_journal";

            /// <summary>
            /// Progress and error wording around the MQTT session and connectivity.
            /// </summary>
            public const string CLEANING_MQTT_SESSION = "cleaning_mqtt_session";
            public const string CONNECTING_MQTT_CLIENT = "connecting_mqtt_client";
            public const string CHECK_INTERNET = "check_internet";
            public const string SYNC_ERROR_MESSAGE = "sync_error_message";

            public const string OK = "ok";
            public const string BACK = "back";
            public const string ERROR = "error";
            /// <summary>
            /// START, TO_START and STARTING are three separate keys rather than one word in
            /// different forms, so each can be translated on its own.
            /// </summary>
            public const string START = "start";
            public const string TO_START = "to_start";
            public const string STARTING = "starting";
            public const string UNSCHEDULE = "unschedule";
            /// <summary>
            /// The confirmation message is keyed apart from UNSCHEDULE, so a label and its prompt
            /// can be worded independently.
            /// </summary>
            public const string UNSCHEDULE_CONFIRMATION_MESSAGE = "unschedule_confirmation_message";
            public const string EDIT = "edit";
            public const string CANCEL = "cancel";
            public const string PROCEED = "proceed";
            public const string NONE = "none";
            public const string YES = "yes";
            public const string NO = "no";
            public const string DONE = "done";
            public const string ACCEPT = "accept";
            public const string SAVING = "saving";
            public const string TODAY = "today";
            public const string TOMORROW = "tomorrow";
            public const string SHOW_IN_MAP = "show_in_map";
            public const string PHONE = "phone";
            /// <summary>
            /// Same text as Constants.SettingsKeys.EMAIL; sharing a value across the two classes
            /// causes no clash because they feed different lookups.
            /// </summary>
            public const string EMAIL = "email";
            public const string DESCRIPTION = "description";
            public const string VAT_IDENTIFICATION = "vat_identification";
            public const string WEBSITE = "website";
            public const string NAME = "name";
            public const string JOB = "job";
            public const string ADD_ADDRESS = "add_address";
            public const string ADD_PHONE = "add_phone";
            public const string ADD_EMAIL = "add_email";
            public const string ADD_PROPOSAL = "add_proposal";
            public const string INVITE_SALESMAN = "invite_salesman";
            /// <summary>
            /// The value "limit_list_message" differs from the field name in word order and
            /// spelling. Only the value is used as the key, so this field must keep that exact
            /// text.
            /// </summary>
            public const string LIST_LIMIT_MESSSAGE = "limit_list_message";
            public const string TRACE_ROUTE = "trace_route";
            public const string SHOW_MORE_DETAILS = "show_more_details";

            /// <summary>
            /// The PIN keys cover entry, a wrong PIN, a reminder label, and a recovery flow split
            /// into title, message, confirm and refuse keys.
            /// </summary>
            public const string TYPE_YOUR_PIN = "type_your_pin";
            public const string PIN_INCORRECT = "pin_incorrect";
            public const string PIN_REMEMBER_LABEL = "pin_remember_label";
            public const string PIN_RECOVER_TITLE = "pin_recover_title";
            public const string PIN_RECOVER_MESSAGE = "pin_recover_message";
            public const string PIN_RECOVER_CONFIRMATION = "pin_recover_confirmation";
            public const string PIN_RECOVER_REFUSE = "pin_recover_refuse";

            // main menu
            public const string SCHEDULING_BAR_ITEM = "schedulings_bar_item";
            /// <summary>
            /// SCHEDULING_BAR_ITEM above maps to "schedulings_bar_item", plural unlike its field
            /// name. Each bar-item value in this group ends in "_bar_item".
            /// </summary>
            public const string APPOINTMENTS_BAR_ITEM = "appointments_bar_item";
            public const string SUGGESTIONS_BAR_ITEM = "suggestions_bar_item";
            public const string ACTIVITIES_BAR_ITEM = "activities_bar_item";
            public const string MY_ACTIVITIES_BAR_ITEM = "my_activities_bar_item";
            public const string COMPANIES_BAR_ITEM = "companies_bar_item";
            public const string MAP_BAR_ITEM = "map_bar_item";
            public const string MY_PROGRESS_BAR_ITEM = "my_progress_bar_item";
            public const string SETTINGS_BAR_ITEM = "settings_bar_item";

            // appointment menus
            public const string REFUSE = "refuse";
            public const string SUGGESTED_IN = "suggested_in";
            public const string VIEW_COMPANY = "view_company";
            public const string ACCEPT_SUGGESTION_INSTRUCTIONS = "accept_suggestion_instructions";
            public const string VISIT_COMPANY = "visit_company";
            public const string APPOINTMENTS = "appointments";
            public const string SUGGESTIONS = "suggestions";
            public const string CANCEL_BREAK = "cancel_break";
            public const string CLOSE = "close";
            /// <summary>
            /// The break length choices are separate keys for thirty minutes, one hour and the rest
            /// of the day until tomorrow, and remaining time is split into hours and minutes keys.
            /// </summary>
            public const string THIRTY_MINUTES = "thirty_minutes";
            public const string ONE_HOUR = "one_hour";
            public const string JUST_TOMORROW = "just_tomorrow";
            public const string TIME_LEFT_HOURS = "time_left_hours";
            public const string TIME_LEFT_MINUTES = "time_left_minutes";

            /// <summary>
            /// Break wording is split into a title, an explanation, start and end labels, and an
            /// interval label.
            /// </summary>
            public const string GIMME_BREAK_TITLE = "gimme_break_title";
            public const string BREAK_EXPLANATION = "break_explanation";
            public const string BREAK_START = "break_start";
            public const string BREAK_END = "break_end";
            public const string BREAK_INTERVAL = "break_interval";

            /// <summary>
            /// Separate keys cover appointments with and without a contact, and asynchronous start
            /// and cancel notices, so each case has its own text.
            /// </summary>
            public const string APPOINTMENT_WITH_CONTACT = "appointment_with_contact";
            public const string APPOINTMENT_WITHOUT_CONTACT = "appointment_without_contact";
            public const string APPOINTMENT_STARTED = "appointment_started";
            public const string APPOINTMENT_ASYNC_STARTED = "appointment_async_started";
            public const string APPOINTMENT_ASYNC_CANCELED = "appointment_async_canceled";
            public const string APPOINTMENT_OPEN_PROPOSALS = "appointment_open_proposals";
            public const string APPOINTMENT_NO_PROPOSALS = "appointment_no_proposals";
            public const string SCHEDULING_INFO = "scheduling_info";
            public const string THIS_APPOINTMENT_IS_LATE = "this_appointment_is_late";
            public const string APPOINTMENT_CREATED_FROM_SUGGESTION = "appointment_created_from_suggestion";
            public const string SCHEDULE = "schedule";
            public const string LOCATION_UNAVAILABLE = "location_unavailable";
            public const string APPOINTMENT_CONFIRMATION_EMAIL_MESSAGE = "appointment_confirmation_email_message";
            public const string APPOINTMENT_IN_PROGRESS_MESSAGE = "appointment_in_progress_message";
            public const string APPOINTMENT_FINISHED_MESSAGE = "appointment_finished_message";
            public const string NO_RELATED_OPPORTUNITY = "no_related_opportunity";
            public const string APPOINTMENT_HELP = "appointment_help";
            /// <summary>
            /// Ending a meeting uses three keys: a title, an explanation and the button label.
            /// </summary>
            public const string END_MEETING = "end_meeting";
            public const string END_MEETING_EXPLANATION = "end_meeting_explanation";
            public const string END_MEETING_BUTTON_TEXT = "end_meeting_button_text";
            public const string FINISHING_APPOINTMENT = "finishing_appointment";
            /// <summary>
            /// SEND_VISIT_REPORT and SENDING_VISIT_REPORT pair an action label with its in-progress
            /// text.
            /// </summary>
            public const string SEND_VISIT_REPORT = "send_visit_report";
            public const string SENDING_VISIT_REPORT = "sending_visit_report";

            public const string NOTE = "note";
            public const string RATING = "rating";
            public const string CLIENT_ACTIVE = "client_active";
            public const string OBJECTIVE = "objective";
            /// <summary>
            /// Several labels come in singular and plural pairs, such as COMPANY/COMPANIES and
            /// ADDRESS/ADDRESSES, each with its own key.
            /// </summary>
            public const string DURATION = "duration";
            public const string COMPANY = "company";
            public const string COMPANIES = "companies";
            public const string ADDRESS = "address";
            public const string ADDRESSES = "addresses";
            public const string CONTACT = "contact";
            public const string START_TIME = "start_time";
            public const string DURATION_IN_MINUTES = "duration_in_minutes";
            public const string SELECT_COMPANY = "select_company";
            /// <summary>
            /// "Not selected" and "not registered" are distinct keys for both contacts and
            /// addresses, so an empty choice reads differently from an empty record.
            /// </summary>
            public const string NO_CONTACT_SELECTED = "no_contact_selected";
            public const string NO_CONTACT_REGISTERED = "no_contact_registered";
            public const string NO_ADDRESS_SELECTED = "no_address_selected";
            public const string NO_ADDRESS_REGISTERED = "no_address_registered";
            public const string SELECT_ITEM = "select_item";
            public const string BRIEFING = "briefing";
            public const string EMPTY_BRIEFING = "empty_briefing";
            public const string CUSTOM_FORM = "custom_form";

            // company related strings
            public const string COMPANY_LIST_LIMIT = "company_limit_list";
            /// <summary>
            /// COMPANY_LIST_LIMIT above maps to "company_limit_list", with its words in a different
            /// order from the field name.
            /// </summary>
            public const string OPPORTUNITIES = "opportunities";
            public const string CONTACTS = "contacts";
            public const string ACTIVITIES_COMPANY = "activities_company";
            public const string TAGS = "tags";
            public const string NEW_COMPANY = "new_company";
            public const string ITS_HERE = "its_here";
            /// <summary>
            /// One key for each address part: street, number, complement, city, state and zip code.
            /// </summary>
            public const string STREET_NAME = "street_name";
            public const string NUMBER = "number";
            public const string COMPLEMENT = "complement";
            public const string CITY = "city";
            public const string STATE = "state";
            public const string ZIP_CODE = "zip_code";
            public const string REMOVE_ADDRESS = "remove_address";
            public const string NEW_CONTACT_FOR = "new_contact_for";

            // proposals
            public const string PROPOSALS = "proposals";
            public const string CUSTOMER = "customer";
            public const string OFFICE = "office";
            public const string REFERENCE = "reference";
            public const string EXPIRES_ON = "expires_on";
            public const string VALUE = "value";
            public const string SALESMAN = "salesman";
            public const string SALESMEN = "salesmen";
            public const string INVITED_SALESMEN = "invited_salesmen";
            /// <summary>
            /// X_DAYS sits among the proposal field labels as its own key.
            /// </summary>
            public const string X_DAYS = "x_days";
            public const string CREATED_AT = "created_at";
            public const string CREATED_BY = "created_by";

            // proposal appraisal
            public const string PROPOSAL_OPEN_ON = "proposal_open_on";
            /// <summary>
            /// The "_on" keys (open, accepted, canceled, denied, expired, modified) are separate
            /// from the plain status keys PROPOSAL_ACCEPTED, PROPOSAL_CANCELED and PROPOSAL_DENIED.
            /// Open, expired and modified have only an "_on" key.
            /// </summary>
            public const string PROPOSAL_ACCEPTED_ON = "proposal_accepted_on";
            public const string PROPOSAL_CANCELED_ON = "proposal_canceled_on";
            public const string PROPOSAL_DENIED_ON = "proposal_denied_on";
            public const string PROPOSAL_EXPIRED_ON = "proposal_expired_on";
            public const string PROPOSAL_MODIFIED_ON = "proposal_modified_on";
            public const string PROPOSAL_STATUS = "proposal_status";
            public const string CHANGE_PROPOSAL_STATUS = "change_proposal_status";
            public const string APPRAISE_PROPOSAL = "appraise_proposal";
            public const string PROPOSAL_APPRAISAL = "proposal_appraisal";
            public const string PROPOSAL_ACCEPTED = "proposal_accepted";
            public const string PROPOSAL_CANCELED = "proposal_canceled";
            public const string PROPOSAL_DENIED = "proposal_denied";

            // my progress
            public const string FEED_RETRIEVING_PROBLEM = "feed_retrieving_problem";
            /// <summary>
            /// The value "feed_only_mine" differs from the settings key
            /// Constants.SettingsKeys.FEED_MINE_ONLY ("feed_mine_only"), and the two are not
            /// interchangeable.
            /// </summary>
            public const string FEED_ONLY_MINE = "feed_only_mine";
            /// <summary>
            /// The goal deadline has four variants (closed, days, tomorrow, today), and the
            /// completion streak has a general and a once-only variant, each keyed separately.
            /// </summary>
            public const string GOAL_DEADLINE_CLOSED_MESSAGE = "goal_deadline_closed_message";
            public const string GOAL_DEADLINE_DAYS_MESSAGE = "goal_deadline_days_message";
            public const string GOAL_DEADLINE_TOMORROW_MESSAGE = "goal_deadline_tomorrow_message";
            public const string GOAL_DEADLINE_TODAY_MESSAGE = "goal_deadline_today_message";
            public const string GOAL_COMPLETION_STREAK_MESSAGE = "goal_completion_streak_message";
            public const string GOAL_COMPLETION_STREAK_ONCE_MESSAGE = "goal_completion_streak_once_message";

            // achievements display
            public const string USER_STATS_VISITS_COUNT = "user_stats_visits_count";
            /// <summary>
            /// One key per user statistic, plus the champion label.
            /// </summary>
            public const string USER_STATS_VISIT_TIME = "user_stats_visit_time";
            public const string USER_STATS_ACCEPTED_PROPOSALS = "user_stats_accepted_proposals";
            public const string USER_STATS_CREATED_COMPANIES = "user_stats_created_companies";
            public const string USER_STATS_CHAMPION = "user_stats_champion";

            // settings tab
            public const string CONNECTION_SERVER = "connection_server";
            public const string SIGN_OUT = "sign_out";
            public const string SIGNING_OUT = "signing_out";
            public const string RELOAD_DATA = "reload_data";
            /// <summary>
            /// The three connection state labels each have their own key.
            /// </summary>
            public const string CONNECTED = "connected";
            public const string CONNECTING = "connecting";
            public const string DISCONNECTED = "disconnected";
            /// <summary>
            /// The value "synchronizing_data" is longer than the field name; the pending-data
            /// variant below is a separate key.
            /// </summary>
            public const string SYNCHRONIZING = "synchronizing_data";
            public const string SYNCHRONIZING_PENDING_DATA = "synchronizing_pending_data";
            public const string SIGN_OUT_ALERT = "sign_out_alert";
            public const string RELOAD_DATA_ALERT = "reload_data_alert";
            /// <summary>
            /// Same text as Constants.SettingsKeys.VERSION; the two serve different lookups.
            /// </summary>
            public const string VERSION = "version";
            public const string GET_SUPPORT = "get_support";

            // diagnostics
            public const string SENDING_DIAGNOSTICS = "sending_diagnostics";
            /// <summary>
            /// Diagnostics wording is split into action, confirmation alert, in-progress, success,
            /// failure and explanation keys.
            /// </summary>
            public const string SEND_DIAGNOSTICS = "send_diagnostics";
            public const string SEND_DIAGNOSTICS_ALERT = "send_diagnostics_alert";
            public const string SEND_DIAGNOSTICS_SUCCESS = "send_diagnostics_success"; 
            public const string SEND_DIAGNOSTICS_FAILURE = "send_diagnostics_failure";
            public const string DIAGNOSTICS_EXPLANATION = "diagnostics_explanation";

            // geolocation code translations
            public const string POSITION_NOT_FOUND = "position_not_found";
            public const string POSITION_ERROR = "position_error";
            public const string LOCATING_POSITION = "locating_position"; 
            public const string DONT_SHOW_MESSAGE_AGAIN = "dont_show_message_again";
            /// <summary>
            /// The iOS wording has its own key beside the general one, so the two platforms can
            /// show different text.
            /// </summary>
            public const string DONT_SHOW_MESSAGE_AGAIN_IOS = "dont_show_message_again_ios";
            public const string LOCATION_SERVICE_UNAVAILABLE = "location_service_unavailable";
            public const string LOCATION_SERVICE_DISABLED = "location_service_disabled";
            public const string VERIFY_DEVICE_SETTINGS = "verify_device_settings";

            // validation messages
            public const string VALIDATE_LOGIN = "validate_login";
            /// <summary>
            /// Each validation value begins with "validate_", and the last two are generic
            /// required-field and invalid-email messages.
            /// </summary>
            public const string VALIDATE_OBJECTIVE = "validate_objective";
            public const string VALIDATE_START_TIME = "validate_start_time";
            public const string VALIDATE_START_TIME_SUGGESTION = "validate_start_time_suggestion";
            public const string VALIDATE_COMPANY = "validate_company";
            public const string VALIDATE_ADDRESS = "validate_address";
            public const string VALIDATE_ADDRESS_OR_CONTACT = "validate_address_or_contact";
            public const string VALIDATE_NAME = "validate_name";
            public const string VALIDATE_ADDRESS_NAME = "validate_address_name";
            public const string VALIDATE_ADDRESS_STREET_NAME = "validate_address_street_name";
            public const string VALIDATE_ADDRESS_NUMBER = "validate_address_number";
            public const string VALIDATE_ADDRESS_CITY = "validate_address_city";
            public const string VALIDATE_ADDRESS_STATE = "validate_address_state";
            public const string VALIDATE_PROPOSAL_REFERENCE = "validate_proposal_reference";
            public const string VALIDATE_PROPOSAL_VALUE = "validate_proposal_value";
            public const string VALIDATE_VAT = "validate_vat";
            public const string VALIDATE_ZIPCODE = "validate_zipcode";
            public const string VALIDATE_REQUIRED = "validate_required";
            public const string VALIDATE_INVALID_EMAIL = "validate_invalid_email";

            // notifications
            public const string NOTIFICATION_APPOINTMENT_LATE = "notification_appointment_late";
            /// <summary>
            /// Each notification has a body key and a _TITLE key, except the achievement
            /// notification below, which has only a title key.
            /// </summary>
            public const string NOTIFICATION_APPOINTMENT_LATE_TITLE = "notification_appointment_late_title";
            public const string NOTIFICATION_APPOINTMENT_NEW = "notification_appointment_new";
            public const string NOTIFICATION_APPOINTMENT_NEW_TITLE = "notification_appointment_new_title";
            public const string NOTIFICATION_APPOINTMENT_STARTED = "notification_appointment_started";
            public const string NOTIFICATION_APPOINTMENT_STARTED_TITLE = "notification_appointment_started_title";
            public const string NOTIFICATION_APPOINTMENT_ENDED = "notification_appointment_ended";
            public const string NOTIFICATION_APPOINTMENT_ENDED_TITLE = "notification_appointment_ended_title";
            /// <summary>
            /// A static field rather than const, unlike its neighbours, so it is read at run time
            /// and cannot be used where a constant expression is required.
            /// </summary>
            public static string NOTIFICATION_ACHIEVEMENT_UNLOCKED_TITLE = "notification_achievement_unlocked_title";
            public const string NOTIFICATION_INVITED_TO_OPPORTUNITY_TITLE = "notification_invited_to_opportunity_title";
            public const string NOTIFICATION_INVITED_TO_OPPORTUNITY = "notification_invited_to_opportunity";
            public const string NOTIFICATION_JOINED_OPPORTUNITY_TITLE = "notification_joined_opportunity_title";
            public const string NOTIFICATION_JOINED_OPPORTUNITY = "notification_joined_opportunity";

            // lists message
            public const string EMPTY_LIST_MESSSAGE = "empty_list_message";
            /// <summary>
            /// EMPTY_LIST_MESSSAGE above maps to "empty_list_message", spelled differently from its
            /// field name. The keys below give each list its own empty-state text, with a separate
            /// variant for suggestions on a day that is not a working day.
            /// </summary>
            public const string EMPTY_LIST_COMPANIES = "empty_list_companies";
            public const string EMPTY_LIST_OPPORTUNITIES = "empty_list_opportunities";
            public const string EMPTY_LIST_APPOINTMENTS = "empty_list_appointments";
            public const string EMPTY_LIST_SUGGESTIONS = "empty_list_suggestions";
            public const string EMPTY_LIST_SUGGESTIONS_NOT_WORKING_DAY = "empty_list_suggestions_not_working_day";
            public const string EMPTY_LIST_CONTACTS = "empty_list_contacts";
            public const string EMPTY_LIST_ADDRESSES = "empty_list_addresses";

            // new version comunication
            public const string UNINSTALL_OLDER_VERSION = "uninstall_older_version";

            // formatters
            public const string LONG_DATE_FORMAT = "long_date_format";

            // model names
            public const string MODEL_ACCOUNT = "model_account";
            /// <summary>
            /// Each value is "model_" followed by the type name in lower case with its words run
            /// together, as in "model_accountworkingday".
            /// </summary>
            public const string MODEL_ACCOUNTWORKINGDAY = "model_accountworkingday";
            public const string MODEL_USER = "model_user";
            public const string MODEL_USERPROFILE = "model_userprofile";
            public const string MODEL_COMPANY = "model_company";
            public const string MODEL_ADDRESS = "model_address";
            public const string MODEL_LOCATION = "model_location";
            public const string MODEL_OPPORTUNITY = "model_opportunity";
            public const string MODEL_PROPOSAL = "model_proposal";
            public const string MODEL_PROPOSALAPPRAISAL = "model_proposalappraisal";
            public const string MODEL_APPOINTMENT = "model_appointment";
            public const string MODEL_SCHEDULING = "model_scheduling";
            public const string MODEL_VISIT = "model_visit";
            public const string MODEL_CONTACT = "model_contact";
            public const string MODEL_EMAIL = "model_email";
            public const string MODEL_PHONE = "model_phone";
            public const string MODEL_OPPORTUNITYINVITE = "model_opportunityinvite";
            public const string MODEL_SUGGESTION = "model_suggestion";
            public const string MODEL_TAG = "model_tag";
            public const string MODEL_TAGATTRIBUTION = "model_tagattribution";
            public const string MODEL_EXTRAINFOMETADATA = "model_extrainfometadata";
            public const string MODEL_PROPOSALEXTRAINFO = "model_proposalextrainfo";
        }
    }
}
