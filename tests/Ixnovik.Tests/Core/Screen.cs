using System;
using System.Collections.Concurrent;
using System.Reflection;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using Cyroto.MvxPlugins.UI.Core;
using Ixnovik.Core;
using Mirevo.MvxPlugins.Application;
using Xunit;

namespace Ixnovik.Tests.Core
{
    /// <summary>
    /// The phone's side of core's screens, for jobs that a person works through: every view model
    /// shown or closed, dialog and list, date or time picker asked for is kept in order for the test
    /// to answer as the person would (overlays close at once). The device (location off), the
    /// location request (no fix), notifications and the background sync do nothing; the installed
    /// app has CoreHost's version.
    /// </summary>
    public class Screen : IMvxViewDispatcher, IAlertDialogBuilder, IListItemPickerBuilder, IDatePickerBuilder, ITimePickerBuilder, IOverlayMessageBuilder
    {
        readonly BlockingCollection<object> shown = new BlockingCollection<object>();

        public class Nothing : DispatchProxy
        {
            protected override object Invoke(MethodInfo method, object[] args) =>
                method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
        }

        /// <summary>The installed app: CoreHost's version; each time the app is asked to end is kept; the rest (notifications, links) does nothing.</summary>
        public class Installed : CoreHost.AppVersion
        {
            public readonly BlockingCollection<string> Finished = new BlockingCollection<string>();
            protected override object Invoke(MethodInfo method, object[] args)
            {
                if (method.Name == nameof(IApplication.Finish))
                    Finished.Add(method.Name);
                return method.Name.Contains("Version") ? base.Invoke(method, args) : null;
            }
        }

        public static Screen Start()
        {
            CoreHost.Start();
            var screen = new Screen();
            Mvx.RegisterSingleton<IMvxViewDispatcher>(screen);
            Mvx.RegisterSingleton<IAlertDialogBuilder>(screen);
            Mvx.RegisterSingleton<IListItemPickerBuilder>(screen);
            Mvx.RegisterSingleton<IDatePickerBuilder>(screen);
            Mvx.RegisterSingleton<ITimePickerBuilder>(screen);
            Mvx.RegisterSingleton<IOverlayMessageBuilder>(screen);
            Mvx.RegisterSingleton<IDevice>(DispatchProxy.Create<IDevice, Nothing>());
            Mvx.RegisterSingleton<ILocationRequest>(DispatchProxy.Create<ILocationRequest, Nothing>());
            Mvx.RegisterSingleton<IApplication>(DispatchProxy.Create<IApplication, Installed>());
            Mvx.RegisterSingleton<IBackgroundService>(DispatchProxy.Create<IBackgroundService, Nothing>());
            return screen;
        }

        /// <summary>What was shown next (a view model's close comes as its close hint), waiting for a job running in the background.</summary>
        public T Next<T>()
        {
            Assert.True(shown.TryTake(out var item, TimeSpan.FromSeconds(10)), "nothing shown, waiting for a " + typeof(T).Name);
            return Assert.IsType<T>(item);
        }

        /// <summary>What was shown and not taken yet.</summary>
        public object[] Rest => shown.ToArray();

        public bool ShowViewModel(MvxViewModelRequest request) { shown.Add(request); return true; }
        public bool ChangePresentation(MvxPresentationHint hint) { shown.Add(hint); return true; }
        public bool RequestMainThreadAction(Action action) { action(); return true; }

        AlertDialog IAlertDialogBuilder.Create() => new AlertDialog();
        public void Show(AlertDialog alertDialog) => shown.Add(alertDialog);
        ListItemPicker IListItemPickerBuilder.Create() => new ListItemPicker();
        public void Show(ListItemPicker listItemPicker) => shown.Add(listItemPicker);
        DatePicker IDatePickerBuilder.Create() => new DatePicker();
        public void Show(DatePicker datePicker) => shown.Add(datePicker);
        TimePicker ITimePickerBuilder.Create() => new TimePicker();
        public void Show(TimePicker timePicker) => shown.Add(timePicker);
        OverlayMessage IOverlayMessageBuilder.Create() => new OverlayMessage { Close = () => { } };
        public void Show(OverlayMessage overlayMessage) { }
    }
}
