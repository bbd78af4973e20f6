/*
 * Lets the user pick a break length, start a break or end the current one, and shows the time
 * remaining. The constructor loads the current break or a new record and derives Interval from its
 * times. The picker sets Interval. ToggleBreak validates it, stamps the times, saves and publishes
 * the record, records an analytics event and closes the view.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Cirrious.MvvmCross.ViewModels;
using System.Linq.Expressions;
using System.Windows.Input;
using Ixnovik.Core.Shared;
using Cyroto.MvxPlugins.UI.Core;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Validations;
using Cirrious.CrossCore;

namespace Ixnovik.Core
{
  public class UserBreakInfoViewModel : BaseViewModel, IFormValidate
  {
    private FormValidation validation;
    private UserBreakInfo info;
    private TimeSpan interval;
    /// <summary>
    /// Keys are boxed TimeSpans, so ContainsKey compares by value. The third key is the time until
    /// midnight when the view model is built; built at 22:15 it is 1:45.
    /// </summary>
    private Dictionary<object, string> options = new Dictionary<object, string> 
    { 
      { TimeSpan.FromMinutes(30), Localization.LocalizeText("thirty_minutes") },
      { TimeSpan.FromHours(1), Localization.LocalizeText("one_hour") },
      { DateTime.Now.Date + TimeSpan.FromDays(1) - DateTime.Now, Localization.LocalizeText("just_tomorrow") }
    };

    public Dictionary<string, ValidationItem> Errors { get; set; }

    public TimeSpan Interval 
    {
      get 
      { 
        return interval; 
      }
      private set
      {
        interval = value;
        RaisePropertyChanged (() => IntervalText);
      }
    }

    public string IntervalText
    {
      get
      {
        // An interval with no matching key, such as one loaded from a break saved with the
        // tomorrow option at another time of day, shows the label of the last enumerated key.
        if (interval != default(TimeSpan))
        {
          if (!options.ContainsKey (interval))
          {
            object last = options.Keys.Last ();
            return options [last];
          }
          return options [interval];
        }
        return string.Empty;
      }
    }

    public bool IsWorking
    {
      get
      {
        return !IxnovikInfo.IsOnBreak ();
      }
    }

    public string Explanation
    {
      get
      {
        return info.Explanation;
      }
      set
      {
        info.Explanation = value;
        RaisePropertyChanged (() => Explanation);
      }
    }

    public string TimeLeft
    {
      get
      {
        if (interval == default(TimeSpan))
        {
          return string.Empty;
        }
        // Uses the Hours component, not the total: 1:20 left shows the hours text with 1, and 0:45
        // shows the minutes text with 45.
        TimeSpan remainBreak = info.EndTime - DateTime.Now;
        string label = string.Empty;
        if (remainBreak.Hours > 0)
        {
          label = Localization.LocalizeText ("time_left_hours");
          label = string.Format (label, remainBreak.Hours);
        }
        else
        {
          label = Localization.LocalizeText ("time_left_minutes");
          label = string.Format (label, remainBreak.Minutes);
        }
        return label;
      }
    }

    public string ButtonLabel
    {
      get
      {
        if (IsWorking)
        {
          return Localization.LocalizeText ("break_start");
        }
        return Localization.LocalizeText ("break_end");
      }
    }

    public ICommand ShowBreakOptions
    {
      get
      {
        return new MvxCommand (DoShowBreakOptions);
      }
    }

    public ICommand ToggleBreak
    {
      get
      {
        return new MvxCommand (DoToggleBreak);
      }
    }

    public UserBreakInfoViewModel()
    {
      info = UserBreakInfo.CurrentBreak (GetUser) ?? new UserBreakInfo ();
      // LocalId 0 marks an unsaved record, so interval stays zero and IntervalText and TimeLeft
      // are empty.
      if (info.LocalId != 0)
      {
        interval = info.EndTime - info.StartTime;
      }
      SetupValidation ();
    }

    private void SetupValidation()
    {
      validation = new FormValidation (this);
      validation.AddValidation(new TimeSpanValidation( () => Interval ));
    }

    private void DoShowBreakOptions()
    {
      // The length can only be picked while not on a break.
      if (!IsWorking)
        return;
      
      IListItemPickerBuilder listDialogBuilder = UIUtils.Resolve<IListItemPickerBuilder>();
      ListItemPicker listDialog = listDialogBuilder.Create();
      listDialog.Title = Localization.LocalizeText("gimme_break_title");
      listDialog.DismissText = Localization.LocalizeText("close");
      listDialog.Items = options;

      listDialog.OnItemSelected += (obj) =>
      {
        // Goes through the setter so IntervalText is refreshed.
        Interval = (TimeSpan)obj;
      };

      listDialogBuilder.Show(listDialog);
    }

    private void DoToggleBreak()
    {
      if (IsWorking)
      {
        // A failed validation returns without closing, so the user can still pick a length.
        if (!validation.Validate ())
          return;
        
        DoStartBreak ();
      }
      else
      {
        DoCancelBreak ();
      }
      base.Close (this);
    }

    private void SaveAndEnqueue()
    {
      info.Account = IxnovikInfo.GetAccount ();
      info.User = GetUser;
      // The record is saved before publishing and tracking, so PublishNow has it to send.
      info.Save (true);

      SyncService.PublishNow ();
      TrackEvent ();
    }

    private void DoStartBreak()
    {
      info.StartTime = DateTime.Now;
      // EndTime is the moment of starting plus the chosen interval.
      info.EndTime = info.StartTime + interval;
      SaveAndEnqueue ();
    }

    private void DoCancelBreak()
    {
      info.Interrupted = true;
      SaveAndEnqueue ();
    }

    private void TrackEvent()
    {
      if (!info.Interrupted)
      {
        Segment.Model.Properties properties = new Segment.Model.Properties ();
        // The logged duration is EndTime minus StartTime, which equals the chosen interval.
        properties.Add ("Duração", info.EndTime - info.StartTime);
        SegmentHelper.TrackEvent ("Pausa Iniciada", properties);
      }
      else
      {
        SegmentHelper.TrackEvent ("Pausa Interrompida");
      }
    }
  }
}
