/*
 * Backs a settings screen: it shows a localized MQTT connection status, opens yes/no dialogs for
 * reloading data, sending diagnostics and signing out, and exposes a few settings and a custom
 * form picker. Between OnShow and OnHide it subscribes to connection status messages, asks for the
 * current status and runs an IdleSyncWatcher. Each status message is stored in
 * previousConnStatusMessage and turned into MqttServiceConnectionStatus. While synchronizing, each
 * message pokes the watcher, whose Idle event after a quiet period switches the text back to
 * connected. Queue counts come from a background HTTP request and drop as messages are reported
 * sent or received.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Mirevo.MvxPlugins.Application;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using Cirrious.MvvmCross.Localization;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Ixnovik.Core.Shared;
using Cyroto.MvxPlugins.UI.Core;
using Ixnovik.Core.DataModel;
using System.Linq.Expressions;
using Cyroto.MvxPlugins.Net.Core;
using Newtonsoft.Json.Linq;

using Ixnovik.Core.Background.Messages;
using Ixnovik.Core.Background;
using Cirrious.CrossCore.Core;

namespace Ixnovik.Core
{
  public class SettingsViewModel : BaseViewModel
  {
    /// <summary>
    /// Raised by ReloadDataConfirmed when the user picks yes in the ConfirmReloadData dialog; the
    /// raiser checks for no subscribers.
    /// </summary>
    public event Action OnReloadDataConfirmed;

    /// <summary>
    /// Shown as Rcv/Snd in the synchronizing text; set by FetchSyncStatus and lowered by one per
    /// reported message, so they can go below zero, which is why the display clamps them with
    /// Math.Max.
    /// </summary>
    private long IncomingMessagesCount { get; set; }
    private long OutgoingMessagesCount { get; set; }

    private IMvxMessenger   Messenger;
    private MvxSubscriptionToken ConnectionStatusSubscriptionToken;

    private bool _signingOut = false;

    private MvxCommand _emailSupport;
    /// <summary>
    /// One watcher per view model, started in OnShow and stopped in OnHide, so it can be started
    /// again after a Stop.
    /// </summary>
    private IdleSyncWatcher idleSyncWatcher   = new IdleSyncWatcher();

    /// <summary>
    /// Last status handled; DoReconnect and OnSyncIdle decide from it, and it stays null until the
    /// first status message arrives.
    /// </summary>
    private MqttConnectionStatusMessage previousConnStatusMessage;

    public SettingsViewModel()
    {
      Messenger = Mvx.Resolve<IMvxMessenger>();
      MqttServiceConnectionStatus = Localization.LocalizeText("connecting");
    }

    public string AppVersion
    {
      get
      {
        return IxnovikInfo.Version;
      }
    }

    public bool SigningOut
    {
      get 
      { 
        return _signingOut; 
      }
      set 
      { 
        _signingOut = value;
        RaisePropertyChanged( () => SigningOut );
      }
    }

    public ICommand EmailSupport
    {
      get
      {
        // Built once and reused, unlike the other commands here, which create a new MvxCommand on
        // every get.
        _emailSupport = _emailSupport ?? new MvxCommand(DoEmailSupport);
        return _emailSupport;
      }
    }

    private void DoEmailSupport()
    {
      Mvx.Resolve<IApplication>().SendMail("suporte@vendor.example");
    }

    public ICommand ReloadData
    {
      get
      {
        return new MvxCommand(DoReloadData);
      }
    }

    private void DoReloadData()
    {
      IAlertDialogBuilder alertDialogBuilder = Mvx.Resolve<IAlertDialogBuilder>();
      AlertDialog alertDialog = alertDialogBuilder.Create();
      alertDialog.Message = Localization.LocalizeText("reload_data_alert");
      alertDialog.NeutralButton = new AlertAction(Localization.LocalizeText("no"), () => { });
      alertDialog.PositiveButton = new AlertAction(Localization.LocalizeText("yes"), () =>
        {
          // LoadDataViewModel receives ReloadData = true as its navigation parameter.
          ShowViewModel<LoadDataViewModel>(new { ReloadData = true });
        });
      alertDialogBuilder.Show(alertDialog);
    }

    private void HandleConnectionStatusMessage(MvxMessage m)
    {
      var msg = m as MqttConnectionStatusMessage;
      if( msg != null )
      {
        // Each reported receive or send lowers the fetched count; an outgoing count of 3 reads 2
        // after one sent message.
        if( msg.MessageReceived )
          IncomingMessagesCount -= 1;
        if( msg.MessageSent )
          OutgoingMessagesCount -= 1;
      }
      SetConnectionStatusMessage(msg);
    }

    public override void OnShow()
    {
      base.OnShow();
      // Subscribing before publishing the request means any status published in reply reaches
      // HandleConnectionStatusMessage.
      ConnectionStatusSubscriptionToken = Messenger.Subscribe<MqttConnectionStatusMessage>(HandleConnectionStatusMessage);

      Messenger.Publish(new MqttConnectionStatusRequestMessage(this));

      idleSyncWatcher.Idle  += OnSyncIdle;
      idleSyncWatcher.Start();

      // Acts on whatever status has arrived so far; with none yet it asks the background service
      // to connect.
      DoReconnect();
      FetchSyncStatus();
    }
      
    public override void OnHide()
    {
      base.OnHide();

      // Disposing the token unsubscribes; nulling it keeps a second OnHide from disposing it
      // again.
      if( ConnectionStatusSubscriptionToken != null )
      {
        ConnectionStatusSubscriptionToken.Dispose();
        ConnectionStatusSubscriptionToken = null;
      }

      idleSyncWatcher.Idle  -= OnSyncIdle;
      // Blocks until the watcher's loop has exited.
      idleSyncWatcher.Stop();
    }

    private void FetchSyncStatus()
    {
      // Runs on a worker because RequestSyncStatus blocks on HTTP for up to 10 seconds; no
      // property change is raised, so new counts show only at the next SetConnectionStatusMessage.
      Task.Run( () =>
        {
          try
          {
            Mvx.Trace("SettingsViewModel.FetchSyncStatus [DEBUG] Fetching sync status");

            JObject json = RequestSyncStatus();

            // A missing or non-numeric client_queue_len makes the cast throw; the catch logs it
            // and both counts keep their old values.
            IncomingMessagesCount = (long)json["client_queue_len"];
            OutgoingMessagesCount = PublishingMessagesQueue.Count;
          }
          catch (Exception e)
          {
            Mvx.Trace("SettingsViewModel.FetchSyncStatus [ERROR] Unhandled Exception: " + e);
          }
        });
    }

    private JObject RequestSyncStatus()
    {
      IHttpWebRequest httpRequest = Mvx.Resolve<IHttpWebRequest>();
      httpRequest.ProtocolVersion     = HttpProtocolVersion.Http11; // HTTP 1.1
      httpRequest.RequestTimeout      = TimeSpan.FromSeconds(10.0);
      // The device id and API key headers authenticate the status call.
      httpRequest.AddHeader("ixnovik-auth-device", IxnovikInfo.DeviceId);
      httpRequest.AddHeader("ixnovik-auth-key",    IxnovikInfo.ApiKey);
      httpRequest.Method              = "GET";
      httpRequest.Accept              = "application/json";
      httpRequest.SetAddress("https://tech.vendor.example/mobile/sync/status/");

      string response = httpRequest.GetStringResponse();

      Mvx.Trace("SettingsViewModel.RequestSyncStatus [DEBUG] server response: {0}", response ?? "(EMPTY)");

      // A null or non-JSON body makes Parse throw, which FetchSyncStatus catches and logs.
      return JObject.Parse(response);
    }

    public void ConfirmReloadData()
    {
      IAlertDialogBuilder alertDialogBuilder = Mvx.Resolve<IAlertDialogBuilder>();
      AlertDialog alertDialog = alertDialogBuilder.Create();
      alertDialog.Message = Localization.LocalizeText("reload_data_alert");
      alertDialog.NeutralButton = new AlertAction(Localization.LocalizeText("no"));
      alertDialog.PositiveButton = new AlertAction(Localization.LocalizeText("yes"), ReloadDataConfirmed);

      alertDialogBuilder.Show(alertDialog);
    }

    private void ReloadDataConfirmed()
    {
      if( OnReloadDataConfirmed != null )
        OnReloadDataConfirmed();
    }

    #region Connection Status

    public string MqttServiceConnectionStatus { get; set; }

    void SetConnectionStatusMessage(MqttConnectionStatusMessage message)
    {
      // Stored first so OnSyncIdle and DoReconnect see the latest status.
      previousConnStatusMessage = message;

      switch (message.Status)
      {
      case MqttConnectionStatus.Connected:
        // An idle connection shows plain connected; a busy one shows the synchronizing text, with
        // counts appended when either is positive. For example, Outgoing 3 and Incoming -1 give
        // the synchronizing text plus " (Snd:3 Rcv:0)".
        if (message.IsIdle)
        {
          MqttServiceConnectionStatus = Localization.LocalizeText("connected");
        }
        else
        {
          MqttServiceConnectionStatus = Localization.LocalizeText("synchronizing_data");
          if (IncomingMessagesCount > 0 || OutgoingMessagesCount > 0)
            MqttServiceConnectionStatus += string.Format(" (Snd:{0} Rcv:{1})", Math.Max(0, OutgoingMessagesCount), Math.Max(0, IncomingMessagesCount));

          // Restarts the watcher's quiet-period wait; if no further busy message comes within
          // MqttService.SyncActivityTimeout, OnSyncIdle runs.
          idleSyncWatcher.Synchronizing();
        }
        break;
      case MqttConnectionStatus.Connecting:
        MqttServiceConnectionStatus = Localization.LocalizeText("connecting");
        // Reset only clears the started flag; a wait already running can still time out and raise
        // Idle, which OnSyncIdle ignores unless the last status is connected and busy.
        idleSyncWatcher.Reset();
        break;
      case MqttConnectionStatus.Disconnected:
        MqttServiceConnectionStatus = Localization.LocalizeText("disconnected");
        idleSyncWatcher.Reset();
        break;

      default:
        MqttServiceConnectionStatus = "";
        idleSyncWatcher.Reset();
        break;
      }
      RaisePropertyChanged( () => MqttServiceConnectionStatus );
    }

    void OnSyncIdle(object sender, EventArgs e)
    {
      // Runs on the watcher's task thread and only replaces the synchronizing text; a status set
      // by a newer message of another kind is left alone.
      if( previousConnStatusMessage != null && 
          previousConnStatusMessage.Status == MqttConnectionStatus.Connected && 
          !previousConnStatusMessage.IsIdle )
      {
        MqttServiceConnectionStatus = Localization.LocalizeText("connected");
        RaisePropertyChanged( () => MqttServiceConnectionStatus );
      }
    }

    #endregion

    public ICommand Reconnect
    {
      get
      {
        return new MvxCommand(DoReconnect);
      }
    }

    public void DoReconnect()
    {
      if( previousConnStatusMessage != null )
      {
        // Disconnected or no status yet leads to a connect; Connected pushes pending messages
        // instead; Connecting and other states do nothing.
        if (previousConnStatusMessage.Status == MqttConnectionStatus.Disconnected )
        {
          Mvx.GetSingleton<IBackgroundService>().ConnectNow();
        }
        else if( previousConnStatusMessage.Status == MqttConnectionStatus.Connected )
        {
          SyncService.PublishNow();
        }
      }
      else
      {
        Mvx.GetSingleton<IBackgroundService>().ConnectNow();
      }
      
    }

    public ICommand SendDiagnostics
    {
      get
      {
        return new MvxCommand(DoSendDiagnostics);
      }
    }
      
    public void DoSendDiagnostics()
    {
      IAlertDialogBuilder alertDialogBuilder = Mvx.Resolve<IAlertDialogBuilder>();
      AlertDialog alertDialog = alertDialogBuilder.Create();
      alertDialog.Message = Localization.LocalizeText("send_diagnostics_alert");
      alertDialog.NeutralButton = new AlertAction(Localization.LocalizeText("no"));
      alertDialog.PositiveButton = new Cyroto.MvxPlugins.UI.Core.AlertAction(Localization.LocalizeText("yes"), () => {
        ShowViewModel<DiagnosticsViewModel>();
      });

      alertDialogBuilder.Show(alertDialog);
    }


    public void ConfirmSignOut()
    {
      IAlertDialogBuilder alertDialogBuilder = Mvx.Resolve<IAlertDialogBuilder>();
      AlertDialog alertDialog = alertDialogBuilder.Create();
      alertDialog.Message = Localization.LocalizeText("sign_out_alert");
      alertDialog.NeutralButton = new AlertAction(Localization.LocalizeText("no"));
      alertDialog.PositiveButton = new AlertAction(Localization.LocalizeText("yes"), PerformSignOut);

      alertDialogBuilder.Show(alertDialog);
    }

    public ICommand SignOut
    {
      get
      {
        return new MvxCommand(DoSignOut);
      }
    }
    private void DoSignOut()
    {
      IAlertDialogBuilder alertDialogBuilder = Mvx.Resolve<IAlertDialogBuilder>();
      AlertDialog alertDialog = alertDialogBuilder.Create();
      alertDialog.Message = Localization.LocalizeText("sign_out_alert");
      alertDialog.NeutralButton = new AlertAction(Localization.LocalizeText("cancel"), () => { });
      alertDialog.PositiveButton = new AlertAction(Localization.LocalizeText("proceed"), PerformSignOut);

      alertDialogBuilder.Show(alertDialog);
    }

    private void PerformSignOut()
    {
      // SigningOut raises a property change, so bound views can reflect the pending sign-out until
      // the worker clears it.
      SigningOut = true;

      // Stop background service
      Mvx.GetSingleton<IBackgroundService>().UnregisterAndStop();
      Mvx.GetSingleton<IBackgroundService>().StopSyncWhenIdle();


      // Show status to user
      IOverlayMessageBuilder overlayMessageBuilder = Mvx.Resolve<IOverlayMessageBuilder>();
      OverlayMessage overlayMessage = overlayMessageBuilder.Create();
      overlayMessage.Message = Localization.LocalizeText("signing_out");
      overlayMessageBuilder.Show(overlayMessage);

      // Cleanup runs synchronously on a worker while the overlay stays up, keeping the UI thread
      // free.
      Task.Run(() =>
        {
          SegmentHelper.TrackEvent("Logout");

          // The session is marked not clean and cleaned to completion before application data is
          // cleared.
          MqttSessionCleanService.SetNotClean();
          MqttSessionCleanService.RunSynchronous();
          IxnovikInfo.ClearApplicationData();

          IApplication application = Mvx.Resolve<IApplication>();
          IMvxViewDispatcher dispatcher = Mvx.Resolve<IMvxViewDispatcher>();

          SigningOut = false;
          // Finishing the application is a UI action, so it is marshalled to the main thread.
          dispatcher.RequestMainThreadAction(() =>
            {
              application.Finish();
            });
        });
    }

    public bool ShowDebugControls
    {
      get
      {
        return false;
      }
    }

    public int MessageLoss
    {
      get
      {
        // Read from stored settings, defaulting to 0 when unset.
        return IxnovikInfo.GetSetting<int>("mqtt_message_loss_percentage", 0);
      }
      set
      {
        IxnovikInfo.SetSetting("mqtt_message_loss_percentage", value);
        base.RaisePropertyChanged( () => MessageLoss );
      }
    }

    public bool HasCustomForm
    {
      get
      {
        return CustomFormHelper.HasForm();
      }
    }

    public ICommand ShowCustomForm
    {
      get
      {
        return new MvxCommand(DoShowCustomForm);
      }
    }

    private void DoShowCustomForm()
    {
      IListItemPickerBuilder listDialogBuilder = UIUtils.Resolve<IListItemPickerBuilder>();
      ListItemPicker listDialog = listDialogBuilder.Create();
      listDialog.DismissText = Localization.LocalizeText("close");
      // Keys are the CustomForm objects and values their names; the picker hands back the key,
      // which is cast back to CustomForm.
      listDialog.Items = CustomForm.All()
          .ToDictionary(form => (object)form, form => form.Name);
      listDialog.OnItemSelected += (obj) => {
        CustomFormHelper.ShowCustomForm(obj as CustomForm);
      };

      listDialogBuilder.Show(listDialog);
    }

    /// <summary>
    /// Raises Idle once no Synchronizing call has arrived for MqttService.SyncActivityTimeout after
    /// syncing began.
    /// </summary>
    private class IdleSyncWatcher
    {
      private readonly object controlLock = new object();
      /// <summary>
      /// syncStarted stays set from a Synchronizing call until a timeout or Reset; synchronizing
      /// auto-resets, so each Synchronizing call is consumed by one wait.
      /// </summary>
      private readonly ManualResetEvent syncStarted         = new ManualResetEvent(false);
      private readonly AutoResetEvent synchronizing         = new AutoResetEvent(false);

      private Task task = null;
      private bool keepRunning = false;

      public event EventHandler Idle;

      internal void Start()
      {
        lock(controlLock)
        {
          // Only one loop task runs; Start on a running watcher does nothing. Resetting both
          // events drops leftover signals, such as those set by Stop.
          if( task == null )
          {
            keepRunning = true;

            syncStarted.Reset();
            synchronizing.Reset();
            task = Task.Factory.StartNew(Run);
          }
        }
      }

      private void Run()
      {
        try
        {
          while( keepRunning )
          {
            // Blocks while no sync is in progress.
            syncStarted.WaitOne();

            // A signal inside the timeout restarts the wait; a timeout clears syncStarted, so Idle
            // fires once per quiet period rather than repeatedly.
            if( !synchronizing.WaitOne(MqttService.SyncActivityTimeout) )
            {
              syncStarted.Reset();
              OnIdle();
            }
          }
        }
        catch( Exception e )
        {
          // An exception ends the loop while task stays non-null, so Start does nothing until Stop
          // clears it.
          Mvx.Error("IdleSyncWatcher: Unexpected error - " + e);
        }
      }

      internal void Synchronizing()
      {
        lock(controlLock)
        {
          syncStarted.Set();
          synchronizing.Set();
        }
      }

      internal void Reset()
      {
        lock(controlLock)
        {
          syncStarted.Reset();
        }
      }

      private void OnIdle()
      {
        if( Idle != null )
          Idle(this, EventArgs.Empty);
      }

      internal void Stop()
      {
        lock(controlLock)
        {
          // Setting both events wakes the loop wherever it waits; the synchronizing wait then
          // succeeds, so no Idle is raised, and the loop sees keepRunning false and exits.
          keepRunning = false;
          syncStarted.Set();
          synchronizing.Set();

          if( task != null )
          {
            // Run never takes controlLock, so the loop can finish while this holds it.
            task.Wait();
            task = null;
          }
        }
      }
    }
  }
}
