/*
 * Supplies the tab bar with badge counts of the current user's appointments and suggestions, the
 * device's location-service state and the tab to show first. Counts are queried from the database
 * on every get, and UpdateCounters raises change notifications so bound views read them again.
 */
using System;


using Cirrious.MvvmCross.ViewModels;

using System.Linq.Expressions;

using Mirevo.MvxPlugins.Application;
using Cirrious.CrossCore;
using Ixnovik.Core.DataModel;

namespace Ixnovik.Core
{
  public class TabBarViewModel : BaseViewModel
  {
    protected IDevice Device { get; set; }

    public int AppointmentsCount
    {
      get
      {
        // Opens and disposes a connection per read and counts the rows the list query returns for
        // the user.
        using( IxnovikDatabase connection = IxnovikDatabase.GetConnection() )
          return connection.Query<AppointmentCellViewModel>( Appointment.AppointmentsListViewQuery, GetUser.LocalId ).Count;
      }
    }

    public int SuggestionsCount
    {
      get
      {
        // Today's date is passed to the suggestion query with the user id.
        using( IxnovikDatabase connection = IxnovikDatabase.GetConnection() )
          return connection.Query<SuggestionCellViewModel>( Suggestion.ListViewQuery, GetUser.LocalId, DateTime.Now.Date ).Count;
      }
    }

    public bool LocationEnabled
    {
      get
      {
        return Device.LocationEnabled;
      }
    }

    public string DisplayTab { get; set; }

    public TabBarViewModel()
    {
      Device = Mvx.Resolve<IDevice>();
      // Location changes reach views through UpdateLocationEnabled, which re-raises
      // LocationEnabled; the handler stays attached for the view model's lifetime.
      Device.LocationServiceChanged += UpdateLocationEnabled;
    }

    public void Init(string displayTab = null)
    {
      DisplayTab = displayTab;
    }

    private void UpdateLocationEnabled(object sender, bool enabled)
    {
      RaisePropertyChanged( () => LocationEnabled );
    }

    public void UpdateCounters()
    {
      RaisePropertyChanged( () => SuggestionsCount );
      RaisePropertyChanged( () => AppointmentsCount );
    }
  }
}
