/*
 * Shows a dimmed, full-window overlay with a spinner and a message on top of the current activity.
 * The overlay is added straight to the window manager instead of the activity's layout. Show also
 * wires the OverlayMessage so callers can later change the text through UpdateMessage or remove
 * the overlay by raising Close. Both of those run on the UI thread.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Droid.Platform;
using Cirrious.CrossCore.Droid.Views;
using Cyroto.MvxPlugins.UI.Core;

namespace Cyroto.MvxPlugins.UI.Droid
{
    public class OverlayMessageBuilder : IOverlayMessageBuilder
    {
        public OverlayMessageBuilder()
        {
        }

        public OverlayMessage Create()
        {
            return new OverlayMessage();
        }

        public void Show(OverlayMessage overlayMessage)
        {
            var activity = Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity;

            // Without a top activity the overlay is never created, and UpdateMessage and Close
            // stay unwired.
            if (activity == null)
                return;

            var container = new OverlayMessageView(activity);
            container.Message = overlayMessage.Message;

            // The overlay is attached as a dialog of the application window and dims what lies
            // behind it to half brightness.
            var layParam = new WindowManagerLayoutParams(
               WindowManagerTypes.ApplicationAttachedDialog,
               WindowManagerFlags.DimBehind,
               Format.Translucent);
            layParam.DimAmount = 0.5f;
            // The window manager reference and the view are captured by the closures below, so
            // Close removes exactly this overlay from the window it was added to.
            var wm = activity.GetSystemService("window").JavaCast<IWindowManager>();

            activity.RunOnUiThread(() => wm.AddView(container, layParam));

            // UpdateMessage is assigned, replacing any earlier delegate, while Close uses +=, so a
            // reused OverlayMessage gathers one removal handler per Show.
            overlayMessage.UpdateMessage = (string message) => {
                activity.RunOnUiThread(() => {
                    container.Message = message;
                });
            };
            overlayMessage.Close += () => activity.RunOnUiThread(() =>
            {
                // An exception from RemoveView, for example when the view is already gone, is
                // logged instead of escaping the UI-thread callback.
                try
                {
                    wm.RemoveView(container);
                }
                catch (System.Exception e)
                {
                    Android.Util.Log.Error("OverlayMessageBuilder", "failed removing view: " + e.ToString());
                }
            });
        }
    }

    public class OverlayMessageView : RelativeLayout
    {
        internal TextView textView;

        public OverlayMessageView(Context context) : base(context)
        {
            // The view fills its window, so the dim and the centred content cover the whole
            // activity.
            this.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

            var viewContainer = new RelativeLayout(context);
            var viewContainerLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            viewContainer.SetGravity(GravityFlags.Center);
            viewContainer.LayoutParameters = viewContainerLayoutParams;

            var progressBar = new ProgressBar(context);
            var progressBarLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            progressBarLayoutParams.AddRule(LayoutRules.CenterInParent);
            progressBar.LayoutParameters = progressBarLayoutParams;
            // The id lets the text view's Below rule refer to the spinner. It only needs to be
            // unique within this container.
            progressBar.Id = 1;

            this.textView = new TextView(context);
            var textViewLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            textViewLayoutParams.AddRule(LayoutRules.CenterInParent);
            textViewLayoutParams.AddRule(LayoutRules.Below, progressBar.Id);
            this.textView.LayoutParameters = textViewLayoutParams;
            this.textView.SetTextColor(Color.White);

            viewContainer.AddView(this.textView);
            viewContainer.AddView(progressBar);
            this.AddView(viewContainer);
        }

        public string Message
        {
            get { return textView.Text; }
            set
            {
                this.textView.Text = value;
            }
        }
    }
}
