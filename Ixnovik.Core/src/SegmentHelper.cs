/*
 * Sends analytics to Segment: it identifies the user and the account, and tracks named events and
 * screens. Events and screens use one id, the deployment name joined with the user's GlobalId. The
 * group id is built the same way from the account. Identify should run before tracking so that
 * events attach to a known profile. Keep-alive events add device and time details before going
 * through TrackEvent.
 */
using System;
using Cirrious.CrossCore;
using Mirevo.MvxPlugins.Application;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using Segment;
using Segment.Exception;
using Segment.Model;

namespace Ixnovik.Core
{
	public static class SegmentHelper
	{
        #region app events
        /// <summary>
        /// These strings are sent as Segment event names exactly as written, so renaming one starts
        /// a new event series in reports.
        /// </summary>
        public const string KEEPALIVE = "KeepAlive";
        public const string LOGIN = "Login";
        public const string LOGOUT = "Logout";
        public const string INITIAL_SYNC_STARTED = "Iniciou o Sync Inicial";
        public const string INITIAL_SYNC_FINISHED = "Finalizou o Sync Inicial";
        public const string RELOAD_DATA_STARTED = "Iniciou Recarga de Dados";
        public const string RELOAD_DATA_FINISHED = "Finalizou Recarga de Dados";
        #endregion

        #region ixnovik events
        public const string APPOINTMENT_CREATED = "Compromisso Criado";
        public const string APPOINTMENT_STARTED = "Compromisso Iniciado";
        public const string APPOINTMENT_RESCHEDULED = "Compromisso Reagendado";
        public const string APPOINTMENT_CANCELED = "Compromisso Cancelado";
        public const string APPOINTMENT_FINISHED = "Compromisso Encerrado";
        public const string APPOINTMENT_REPORT_SENT = "Relatório Enviado";
        public const string SUGGESTION_ACCEPTED = "Aceitou Sugestão";
        public const string SUGGESTION_REFUSED = "Recusou Sugestão";
        public const string COMPANY_CREATED = "Empresa Criada";
        public const string COMPANY_EDITED = "Empresa Editada";
        public const string USER_BREAK_STARTED = "Pausa Iniciada";
        public const string USER_BREAK_INTERRUPTED = "Pausa Interrompida";
        public const string DIAGNOSTICS_STARTED = "Envio de Diagnóstico Iniciado";
        public const string DIAGNOSTICS_FINISHED = "Envio de Diagnóstico Finalizado";
        #endregion

        #region main views
        /// <summary>
        /// Top-level screen names. MAP_VIEW, PROGRESS_MY and SETTINGS_VIEW below hold the same
        /// values as MAP, PROGRESS and SETTINGS.
        /// </summary>
        public const string AGENDA = "Agenda";
        public const string ACTIVITIES = "Atividades";
        public const string COMPANIES = "Empresas";
        public const string MAP = "Mapa";
        public const string PROGRESS = "Meu Progresso";
        public const string SETTINGS = "Configurações";
        #endregion

        #region sub views
        public const string AGENDA_APPOINTMENTS = "Compromissos";
        public const string AGENDA_SUGGESTIONS = "Sugestões";
        public const string AGENDA_BRIEFING = "Briefing";
        public const string AGENDA_CUSTOM_FORM = "Custom Form";
        
        public const string ACTIVITIES_GENERAL = "Geral";
        public const string ACTIVITIES_PERSONAL = "Pessoais";
        public const string ACTIVITIES_COMPANY = "Empresa";
        
        public const string COMPANIES_LIST = "Listagem";
        public const string COMPANIES_DETAILS = "Detalhes";
        public const string COMPANIES_CONTACTS = "Contatos";
        
        public const string MAP_VIEW = "Mapa";
        public const string MAP_FILTER = "Filtro";
        
        public const string PROGRESS_MY = "Meu Progresso";
        
        public const string SETTINGS_VIEW = "Configurações";
        #endregion

        /// <summary>
        /// Gets the Segment User ID
        /// </summary>
        /// <returns>The segment ID.</returns>
        internal static string GetSegmentId()
        {
            // With deployment "acme" and user GlobalId 42, the id is "acme:42". On any failure the
            // error goes to App Center and an empty id is returned.
            try
            {
                User user = IxnovikInfo.GetUser();
                return String.Format("{0}:{1}", IxnovikInfo.DeploymentName, user.GlobalId);
            }
            catch (Exception e)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the Segment Groupd ID
        /// </summary>
        /// <returns>The group ID.</returns>
        internal static string GetGroupId()
        {
            // The group id uses the same "deployment:GlobalId" format, taken from the account.
            try
            {
                Account account = IxnovikInfo.GetAccount();
                return String.Format("{0}:{1}", IxnovikInfo.DeploymentName, account.GlobalId);
            }
            catch (Exception e)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                return string.Empty;
            }
        }

        /// <summary>
        /// Neither call awaits anything, so both run synchronously: the user traits are sent first,
        /// then the account group.
        /// </summary>
        public static async void Identify()
		{
            IdentifyUser();
            IdentifyAccount();
        }
        internal static async void IdentifyUser()
        {
            // This call is outside any try block, so a failure to load the user leaves the method
            // without sending traits.
            User user = IxnovikInfo.GetUser();
            string segmentId = GetSegmentId();

            // identify the user properties
            var device = Mvx.Resolve<IDevice>();
            var app = Mvx.Resolve<IApplication>();
            var traits = new Traits();
            traits.Add("email", user.Email);
            traits.Add("name", user.FullName);
            traits.Add("manager", user.IsManager);
			traits.Add("device", device.Platform);
			traits.Add("device OS Version", device.OsVersion);
			traits.Add("app version", app.VersionName);
			traits.Add("app build", app.VersionCode);
            traits.Add("deployment name", IxnovikInfo.DeploymentName);

            // The traits are attached to the same id that TrackEvent and TrackScreen use later.
            Analytics.Client.Identify(segmentId, traits);
        }
        internal static async void IdentifyAccount()
        {
            Account account = IxnovikInfo.GetAccount();
            string segmentId = GetSegmentId();
            string groupId = GetGroupId();
            
            // Associate this user with your account's company, and label that company's properties
            var traits = new Segment.Model.Traits();
            traits.Add("name", account.AccountName);
            // Group links the user id to the account's group id and sends the account name as a
            // group trait.
            Analytics.Client.Group(segmentId, groupId, traits);
        }

        public static async void TrackEvent(string eventName, Properties props = null)
        {
            try
            {
                string segmentId = GetSegmentId();
                // props may be null, in which case the event is sent with no properties.
                Analytics.Client.Track(segmentId, eventName, props);
            }
            catch (Exception e)
            {
                // Only the message of the original exception is carried into the reported
                // APIException.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(new APIException("Unexpected Error", e.Message));
            }
        }

        public static async void TrackScreen(string name, string category, Properties props = null)
        {
            try
            {
                string segmentId = GetSegmentId();
                // The final null passes no extra options to the Segment client.
                Analytics.Client.Screen(segmentId, name, category, props, null);
            }
            catch (Exception e)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(new APIException("Unexpected Error", e.Message));
            }
        }
        
        public static async void TrackKeepAlive(KeepAliveInfo keepAlive)
        {
            var device = Mvx.Resolve<IDevice>();
            var props = new Properties();
            props.Add("Bateria", keepAlive.BatteryLevel);
            props.Add("Dispositivo", IxnovikInfo.DeviceId);
            props.Add("GPS", device.LocationEnabled);
            props.Add("Localizacao", keepAlive.HasLocation);
            // The local time and zone are sent so that reports can line the event up with the
            // device clock.
            props.Add("Hora Local", DateTime.Now);
            // StandardName is the zone's standard-time name, even while daylight saving is in
            // effect.
            props.Add("Fuso", TimeZone.CurrentTimeZone.StandardName);
            
            // The keep-alive goes through TrackEvent, so a failure is reported to App Center
            // instead of being thrown.
            TrackEvent(KEEPALIVE, props);
        }
    }
}
