/*
 * Gathers app-wide state behind one static class: typed reads and writes of the key-value settings
 * store (resolved from the Mvx container on every call), creation and removal of every local
 * table, the signed-in user and account, keepalive timing, version checks and the update prompt,
 * crash-report identity, and a CNPJ check-digit test. The "user_id" setting drives the user
 * methods: each reads it first and reloads the cached CurrentUser from the database only when the
 * cache is missing, has zero ids or belongs to another id. ClearApplicationData empties settings
 * before dropping tables, so later user lookups see id 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixnovik.Core.DataModel;
using Mirevo.MvxPlugins.Settings.Interfaces;
using Cirrious.CrossCore;
using System.IO;
using Mirevo.MvxPlugins.Application;
using Cyroto.MvxPlugins.UI.Core;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter;
using Ixnovik.Core.Shared.Exceptions;
using System.Reflection;

namespace Ixnovik.Core.Shared
{
    public static class IxnovikInfo
    {
        /// <summary>
        /// Cache shared by GetUser, GetUserExOnError and ReloadCurrentUser; it is reused only while
        /// its GlobalId matches the "user_id" setting, which each getter rechecks first.
        /// </summary>
        private static User CurrentUser = null;
        public static string DeploymentName => Constants.Segment.DEPLOYMENT_NAME;
        /// <summary>
        /// Resolves the setting from the internal store
        /// </summary> 
        public static T GetSetting<T>(string key)
        {            
            // Missing keys yield default(T), so 0 for int, false for bool and null for string.
            return Mvx.Resolve<ISettings>().GetValue<T>(key, default(T));
        }
        public static T GetSetting<T>(string key, T fallback)
        {
            return Mvx.Resolve<ISettings>().GetValue(key, fallback);
        }
        public static void SetSetting<T>(string key, T value)
        {
            Mvx.Resolve<ISettings>().AddOrUpdateValue(key, value);
        }
        public static bool ContainsSetting(string key)
        {
            return Mvx.Resolve<ISettings>().Contains(key);
        }
        /// <summary>
        /// Delete settings and sqlite database
        /// </summary>
        public static void ClearApplicationData()
        {
            // CurrentUser is not reset here, but the user getters read the now-empty "user_id"
            // first and return null or throw before touching the cache.
            ClearAllSettings();
            DeleteDatabase();
        }
        public static void RecreateDatabase()
        {
            // Dropping before creating leaves every listed table recreated and empty.
            DeleteDatabase();
            CreateDatabase();
        }
        /// <summary>
        /// Should only be used when changing databases and developing
        /// Not to be used while changing model
        /// </summary>
        public static void DeleteDatabase()
        {
            using (var db = IxnovikDatabase.GetConnection())
            {
                //Should be in a specific order
                db.DropTable<PublishingMessagesQueue>();
                db.DropTable<Account>();
                db.DropTable<User>();
                db.DropTable<AccountWorkingDay>();
                db.DropTable<Address>();
                db.DropTable<Location>();
                db.DropTable<Appointment>();
                db.DropTable<Company>();
                db.DropTable<CompanyPermission>();
                db.DropTable<Contact>();
                db.DropTable<Email>();
                db.DropTable<ExtraInfoMetadata>();
                db.DropTable<KeepAliveInfo>();
                db.DropTable<Note>();
                db.DropTable<Opportunity>();
                db.DropTable<OpportunityInvite>();
                db.DropTable<OpportunityRevoke>();
                db.DropTable<Phone>();
                db.DropTable<PhoneCall>();
                db.DropTable<Proposal>();
                db.DropTable<ProposalAppraisal>();
                db.DropTable<ProposalExtraInfo>();
                db.DropTable<Scheduling>();
                db.DropTable<SendEmail>();
                db.DropTable<Suggestion>();
                db.DropTable<Tag>();
                db.DropTable<TagAttribution>();
                db.DropTable<UserInOfficeEvent>();
                db.DropTable<UserBreakInfo>();
                db.DropTable<Visit>();
                db.DropTable<CustomForm>();
                db.DropTable<CustomFormData>();
                db.DropTable<CustomFormDataMedia>();
                db.DropTable<AppointmentFormData>();
                db.DropTable<Achievement>();
                db.DropTable<UnlockedAchievement>();
                db.DropTable<Goal>();
                db.DropTable<GoalAttributionStats>();
                db.DropTable<UserStats>();
                db.DropTable<StatsChampions>();
                db.DropTable<AppointmentConfirmationEmail>();
                db.DropTable<ArbitraryMessage>();
            }
        }
        /// <summary>
        /// Lists the same model types in the same order as DeleteDatabase; a new model type needs
        /// an entry in both lists to be both created and dropped.
        /// </summary>
        public static void CreateDatabase()
        {
            using (var db = IxnovikDatabase.GetConnection())
            {
                db.CreateTable<PublishingMessagesQueue>();
                db.CreateTable<Account>();
                db.CreateTable<User>();
                db.CreateTable<AccountWorkingDay>();
                db.CreateTable<Address>();
                db.CreateTable<Location>();
                db.CreateTable<Appointment>();
                db.CreateTable<Company>();
                db.CreateTable<CompanyPermission>();
                db.CreateTable<Contact>();
                db.CreateTable<Email>();
                db.CreateTable<ExtraInfoMetadata>();
                db.CreateTable<KeepAliveInfo>();
                db.CreateTable<Note>();
                db.CreateTable<Opportunity>();
                db.CreateTable<OpportunityInvite>();
                db.CreateTable<OpportunityRevoke>();
                db.CreateTable<Phone>();
                db.CreateTable<PhoneCall>();
                db.CreateTable<Proposal>();
                db.CreateTable<ProposalAppraisal>();
                db.CreateTable<ProposalExtraInfo>();
                db.CreateTable<Scheduling>();
                db.CreateTable<SendEmail>();
                db.CreateTable<Suggestion>();
                db.CreateTable<Tag>();
                db.CreateTable<TagAttribution>();
                db.CreateTable<UserInOfficeEvent>();
                db.CreateTable<UserBreakInfo>();
                db.CreateTable<Visit>();
                db.CreateTable<CustomForm>();
                db.CreateTable<CustomFormData>();
                db.CreateTable<CustomFormDataMedia>();
                db.CreateTable<AppointmentFormData>();
                db.CreateTable<Achievement>();
                db.CreateTable<UnlockedAchievement>();
                db.CreateTable<Goal>();
                db.CreateTable<GoalAttributionStats>();
                db.CreateTable<UserStats>();
                db.CreateTable<StatsChampions>();
                db.CreateTable<AppointmentConfirmationEmail>();
                db.CreateTable<ArbitraryMessage>();
            }
        }
        /// <summary>
        /// Create missing tables in SQLITE
        /// </summary>
        public static void MigrateDatabase()
        {
            // Runs the same CreateTable calls as CreateDatabase, but nothing is dropped first.
            CreateDatabase();
        }
        public static void ClearAllSettings()
        {
            Mvx.Resolve<ISettings>().ClearAllValues();
        }
        public static int GetUserGlobalId()
        {
            // The id is stored as a string; null or empty maps to 0, which every caller here
            // treats as no signed-in user, while a non-numeric value makes int.Parse throw
            // FormatException.
            var userIdStr = GetSetting<string>("user_id");
            if (string.IsNullOrEmpty(userIdStr))
            {                
                return 0;
            }
            return int.Parse(userIdStr);
        }

        public static User GetUser()
        {
            var id = GetUserGlobalId();
            if (id == 0)
            {
                Crashes.TrackError(new Exception("UserId in settings is zero"));
                return null;
            }
            // Cache reuse requires both ids non-zero and a GlobalId equal to the settings id; e.g.
            // after switching users the settings hold 42 while the cache holds 17, so the row for
            // 42 is loaded.
            if (CurrentUser == null || CurrentUser.LocalId == 0 || CurrentUser.GlobalId == 0 || CurrentUser.GlobalId != id)
            {
                CurrentUser = Db.GetByGlobalId<User>(id);
                // An unusable row is reported but still cached and returned, so callers may
                // receive null or a user with zero ids.
                if (CurrentUser == null || CurrentUser.LocalId == 0 || CurrentUser.GlobalId == 0)
                {
                    Crashes.TrackError(new Exception("User fetched from db is unexpected"), new Dictionary<string, string>
                    {
                        { "LocalId", CurrentUser?.LocalId.ToString() },
                        { "GlobalId", CurrentUser?.GlobalId.ToString() },
                        { "SettingsId", id.ToString() }
                    });
                }
            }

            return CurrentUser;
        }
        /// <summary>
        /// There should be an user
        /// if not throw exception to be tracked in insights
        /// </summary>
        /// <exception cref="UserNotFoundException"></exception>
        public static User GetUserExOnError()
        {
            var id = GetUserGlobalId();
            if (id == 0)
            {
                throw new UserNotFoundException("Could not retrieve USER_ID from settings");
            }
            if (CurrentUser == null || CurrentUser.LocalId == 0 || CurrentUser.GlobalId == 0 || CurrentUser.GlobalId != id)
            {
                var user = Db.GetByGlobalId<User>(id);
                // Stricter than GetUser: a missing row, ids below 1 or a GlobalId differing from
                // the settings id throws UserNotFoundException and leaves the cache untouched, so
                // a bad read never replaces the cached user.
                if (user == null || user.LocalId < 1 || user.GlobalId < 1 || user.GlobalId != id)
                {
                    throw new UserNotFoundException("User not found on database.", id);
                }
                CurrentUser = user;
            }
            return CurrentUser;
        }
        public static void ReloadCurrentUser()
        {
            var id = GetUserGlobalId();
            if (id == 0)
            {
                Crashes.TrackError(new Exception("UserId in settings is zero"));
                CurrentUser = null;
                return;
            }
            // Loads without the cache checks, so callers use this to pick up database changes to
            // the same user; the result may be null.
            CurrentUser = Db.GetByGlobalId<User>(id);
        }
        public static bool UserIsManager()
        {
            // A missing user counts as not a manager.
            var user = GetUser();
            if (user == null)
            {
                return false;
            }
            return user.IsManager;
        }
        public static string CurrentAccountId
        {
            get
            {
                // Read with a null fallback, so an unset account yields null.
                return Mvx.Resolve<ISettings>().GetValue<string>("account_id", null);
            }
        }
        public static Account GetAccount()
        {
            if (string.IsNullOrEmpty(CurrentAccountId))
            {
                return null;
            }

            // Convert.ToInt32 throws if the stored id is not numeric.
            var accountId = Convert.ToInt32(CurrentAccountId);

            using (IxnovikDatabase connection = IxnovikDatabase.GetConnection())
            {
                // The column list is built from each public property of Account so RequirePin can
                // be wrapped: a NULL stored value is read as 1. If Account had only GlobalId, Name
                // and RequirePin, the result would be "SELECT GlobalId,Name,Coalesce(RequirePin,
                // 1) RequirePin FROM Account Where GlobalId = ?".
                string sql = "SELECT ";

                foreach (PropertyInfo propertyInfo in typeof(Account).GetProperties())
                {
                    if (propertyInfo.Name=="RequirePin")
                    {
                        sql += "Coalesce(RequirePin, 1) RequirePin,";
                        continue;
                    }

                    sql += propertyInfo.Name + ",";
                }


                // Trim Last Comma
                sql = sql.Substring(0, sql.Length - 1);

                sql += $" FROM {typeof(Account).Name} Where GlobalId = ?";
                // The account id is bound to the single ? placeholder; FirstOrDefault yields null
                // when no row matches.
                return connection.Query<Account>(sql, accountId).FirstOrDefault();
            }
        }
        public static string ApiUserName
        {
            get
            {
                if (ContainsSetting("username"))
                {
					return GetSetting<string>("username");
                }
                return null;
            }
            set
            {
                SetSetting("username", value);
            }
        }
        public static string ApiKey
        {
            get
            {
                if (ContainsSetting("apikey"))
                {
					return GetSetting<string>("apikey");
                }
                return null;
            }
            set
            {
                SetSetting("apikey", value);
            }
        }


        public static string DeviceId
        {
            get
            {
                if (ContainsSetting("device_id"))
                {
					return GetSetting<string>("device_id");
                }
                // Unlike ApiUserName and ApiKey, an unset device id throws instead of returning
                // null, so callers must store the device id first.
                throw new InvalidOperationException("Device not registered yet");
            }
            set
            {
                SetSetting("device_id", value);
            }
        }

        public static bool DeviceInfoUpdated
        {
            get
            {   
                // An absent key reads as true.
                return GetSetting<bool>("device_info_updated", true);
            }
            set
            {
                SetSetting("device_info_updated", value);
            }
        }
        public static DateTime DeviceInfoLastSync
        {
            get
            {
                // --- retrocompatibilidade ---
                if (!ContainsSetting("device_info_last_sync"))
                {
                    // A missing timestamp is set to now and stored, so the first read returns
                    // roughly the current time and later reads return that same stored instant.
                    SetSetting("device_info_last_sync", DateTime.Now.ToBinary());
                }
                try
                {
                    return DateTime.FromBinary(GetSetting<long>("device_info_last_sync"));
                }
                catch (InvalidCastException)
                {
                    // When the stored value cannot be read as a long, it is read as a double and
                    // Convert.ToInt64 rounds it to an integer before FromBinary decodes it.
                    return DateTime.FromBinary(Convert.ToInt64(GetSetting<double>("device_info_last_sync")));
                }
                // --- fim retrocompatibilidade --
                
            }
            set
            {
                // ToBinary keeps the DateTimeKind along with the ticks, so FromBinary restores
                // both.
                SetSetting("device_info_last_sync", value.ToBinary());
            }
        }
        public static int AppointmentAutoStartDistance
        {
            get
            {
                // Unset distances read as 0.
                return GetSetting<int>("appointment_auto_start_distance");
            }
            set
            {
                SetSetting("appointment_auto_start_distance", value);
            }
        }
        public static int AppointmentAutoStopDistance
        {
            get
            {
				return GetSetting<int>("appointment_auto_stop_distance");
            }
            set
            {
				SetSetting("appointment_auto_stop_distance", value);
            }
        }
        public static TimeSpan GetGimmeBreakInterval()
        {
            // "gimme_break" holds a date-time string; empty or missing yields a zero interval.
            if (string.IsNullOrEmpty(GetSetting<string>("gimme_break")))
            {
                return new TimeSpan();
            }
            // Gives the time left until that moment, negative once it has passed: a stored 10:30
            // read at 10:00 gives 30 minutes, read at 10:45 gives minus 15 minutes; an unparsable
            // string makes Convert.ToDateTime throw FormatException.
            return Convert.ToDateTime(GetSetting<string>("gimme_break")) - DateTime.Now;
        }

        public static bool IsOnBreak()
        {
            // GetUser may return null, which is passed on to CurrentBreak as is.
            return UserBreakInfo.CurrentBreak(GetUser()) != null;
        }

        public static TimeSpan GetKeepAlivePeriod()
        {
            // Picks a stored minute setting by situation: no account gives the default period, no
            // working day today gives the long period, start and end hour both 0 give the default
            // period, working hours or an ongoing appointment give the short period when the
            // account estimates distance and the default otherwise, and any other time gives the
            // long period.
            var currentAccount = GetAccount();
            if (currentAccount == null)
            {
                return GetKeepAlivePeriod("keepalive_default_period", Constants.KeepAlive.DEFAULT_PERIOD_DEFAULT_VALUE);
            }

            var todayWorkingDay = AccountWorkingDay.GetForToday();
            if (todayWorkingDay == null)
            {
                return GetKeepAlivePeriod("keepalive_long_period", Constants.KeepAlive.LONG_PERIOD_DEFAULT_VALUE);
            }

            if (todayWorkingDay.StartHour == 0 && todayWorkingDay.EndHour == 0)
            {
                return GetKeepAlivePeriod("keepalive_default_period", Constants.KeepAlive.DEFAULT_PERIOD_DEFAULT_VALUE);
            }

            if (todayWorkingDay.IsInWorkingHour(DateTime.Now) || Appointment.GetCurrentAppointment(GetUser()) != null)
                if (currentAccount.EstimateDistance)
                    return GetKeepAlivePeriod("keepalive_short_period", Constants.KeepAlive.SHORT_PERIOD_DEFAULT_VALUE);
                else
                    return GetKeepAlivePeriod("keepalive_default_period", Constants.KeepAlive.DEFAULT_PERIOD_DEFAULT_VALUE);
            
            var longPeriod = GetKeepAlivePeriod("keepalive_long_period", Constants.KeepAlive.LONG_PERIOD_DEFAULT_VALUE);
            // Before working hours, if waking after the long period would land inside them, the
            // wait is cut to end at today's start; e.g. with a 60-minute long period, start at
            // 08:00 and now 07:30, 08:30 is within hours, so 30 minutes is returned.
            if (todayWorkingDay.IsBeforeWorkingHour(DateTime.Now) && todayWorkingDay.IsInWorkingHour(DateTime.Now + longPeriod))
            {
                return todayWorkingDay.GetTodayStartDateTime() - DateTime.Now;
            }
            return longPeriod;
        }
        private static TimeSpan GetKeepAlivePeriod(string settingsKey, int defaultValue)
        {
			int keepAliveMinutes = GetSetting<int>(settingsKey, defaultValue);
            // Missing keys fall back to the default, and stored values below 1, such as 0 or -5,
            // are replaced by it too.
            if (keepAliveMinutes < 1)
            {
                keepAliveMinutes = defaultValue;
            }
            return TimeSpan.FromMinutes(keepAliveMinutes);
        }
        public static string Version
        {
            get
            {
                IApplication ThisApp = Mvx.Resolve<IApplication>();
                // Formats as "<VersionName> (build <VersionCode>)".
                return $"{ThisApp.VersionName} (build {ThisApp.VersionCode})";
            }
        }
        public static bool IsLatestVersion(int versionCode)
        {
            IApplication ThisApp = Mvx.Resolve<IApplication>();
            // True when the installed build code is equal to or above the given one, so an equal
            // code counts as current.
            return ThisApp.VersionCode >= versionCode;
        }
        public static void ForceUpdateApplication(string message, string title, string url)
        {
            IApplication app = Mvx.Resolve<IApplication>();
            IAlertDialogBuilder dialog = Mvx.Resolve<IAlertDialogBuilder>();
            AlertDialog forceUpgradeDialog = dialog.Create();
            forceUpgradeDialog.Title = title;
            forceUpgradeDialog.Message = message;
            // The single action set here opens the given URL and then finishes the app, so
            // acknowledging the prompt ends the session.
            forceUpgradeDialog.NeutralButton = new AlertAction("Ok", () => {
                app.OpenWebSite(url);
                app.Finish();
            });
            dialog.Show(forceUpgradeDialog);
        }
        public static bool InitialSyncComplete
        {
            get
            {
                // Unset reads as false.
                return GetSetting<bool>("initial_sync_complete");
            }
            set
            {
                SetSetting("initial_sync_complete", value);
            }
        }

        public static async void IdentifyInsights(User user = null)
        {
            try
            {
                // With no user given, the strict lookup is used, so a missing user throws into the
                // catch below; the crash-reporting user id becomes the user's email.
                user = user ?? GetUserExOnError();
                SendConfigInsights();
                AppCenter.SetUserId(user?.Email);
            }
            catch (Exception exception)
            {
                // Failures are reported with an "ErrorIdentify" tag instead of reaching the
                // caller.
                Crashes.TrackError(exception, new Dictionary<string, string>()
                {
                    { "ErrorIdentify", "Insights could not identify user" }
                });
            }
        }

        public static async void SendConfigInsights()
        {
            try
            {
                // Only resolves ISettings; a resolution failure is reported under "ErrorSettings".
                Mvx.Resolve<ISettings>();
            }
            catch (Exception exceptionSoft)
            {
                Crashes.TrackError(exceptionSoft, new Dictionary<string, string>()
                {
                    { "ErrorSettings", "Insights could not send settings" }
                });
            }
        }

        /// <summary>
        /// Checks the two mod-11 check digits of a CNPJ; a null argument throws at Trim.
        /// </summary>
        public static bool ValidateCNPJ(string cnpj)
        {
            ///Troca multiplicação das chaves pela multiplicação com numero fixo
            var multiplicadorGrupo1 = new int[12] { 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
            var multiplicadorGrupo2 = new int[13] { 6, 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };

            cnpj = cnpj.Trim();
            cnpj = cnpj.Replace(".", "").Replace("-", "").Replace("/", "");
            // Dots, dashes and slashes are stripped first, so a formatted number is reduced to its
            // digits, and exactly 14 ASCII digits are then required.
            if (cnpj.Length != 14 || !cnpj.All(c => c >= '0' && c <= '9'))
                return false;

            var tempCnpj = cnpj.Substring(0, 12);
            int soma = 0;

            for (int i = 0; i < 12; i++)
                soma += int.Parse(tempCnpj[i].ToString()) * multiplicadorGrupo1[i];

            // Remainders 0 and 1 give digit 0, others give 11 minus the remainder; e.g. a sum of
            // 100 leaves remainder 1 and digit 0, a sum of 101 leaves 2 and digit 9.
            int resto = (soma % 11);
            if (resto < 2)
                resto = 0;
            else
                resto = 11 - resto;

            var digito = resto.ToString();
            // The first computed digit is appended so the second sum covers 13 digits with the
            // second weight row.
            tempCnpj = tempCnpj + digito;
            soma = 0;
            for (int i = 0; i < 13; i++)
                soma += int.Parse(tempCnpj[i].ToString()) * multiplicadorGrupo2[i];

            resto = (soma % 11);
            if (resto < 2)
                resto = 0;
            else
                resto = 11 - resto;

            // digito becomes a two-character string, first digit then second, matched against the
            // last two characters of the cleaned input.
            digito = digito + resto;

            return cnpj.EndsWith(digito);
        }

    }
}
