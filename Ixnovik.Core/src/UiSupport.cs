/*
 * Two UI helpers. Extension methods raise an event only when it has subscribers. LongRunningTask
 * shows a localized overlay, runs an action on a thread-pool thread, and closes the overlay when
 * the action ends, whether it finished or threw. Execute is async void, so callers cannot await it
 * or see the failure. The action's exception is logged in DoInBackground and swallowed in Execute.
 * The overlay message key defaults to "saving".
 */
using System;
using System.Threading.Tasks;
using Cirrious.CrossCore;
using Ixnovik.Core.Shared;
using Cyroto.MvxPlugins.UI.Core;

namespace Ixnovik.Core
{
    public static class EventHandlerExtensions
    {
        public static void Raise<T>(this EventHandler<T> handler, object sender, T args)
        {
            // The null-conditional reads the handler once, so an event without subscribers is a
            // no-op.
            handler?.Invoke(sender, args);
        }

        public static void Raise(this EventHandler handler, object sender, EventArgs args)
        {
            handler?.Invoke(sender, args);
        }
    }

    public class LongRunningTask
    {
        private Action backgroundTask;
        private string resourceString;

        /// <summary>
        /// Set by OnPreExecute. OnPostExecute closes it only when it was set, so an override that
        /// never creates one still works.
        /// </summary>
        private OverlayMessage messageOverlay;

        public LongRunningTask(Action action)
        {
            this.backgroundTask = action;
            this.resourceString = "saving";
        }

        public LongRunningTask(Action action, string resourceString)
        {
            this.backgroundTask = action;
            this.resourceString = resourceString;
        }

        protected virtual void OnPreExecute()
        {
            IOverlayMessageBuilder builder = Mvx.Resolve<IOverlayMessageBuilder>();
            messageOverlay = builder.Create();
            messageOverlay.Message = Localization.LocalizeText(resourceString);
            builder.Show(messageOverlay);
        }

        private void DoInBackground()
        {
            try
            {
                this.backgroundTask();
            }
            catch (Exception e)
            {
                Mvx.Error("LongRunningTask.DoInBackground : " + e.ToString());
                // Rethrowing after logging means the await in Execute throws; Execute handles it
                // and still runs OnPostExecute so the overlay is closed.
                throw e;
            }
        }

        public async void Execute()
        {
            OnPreExecute();
            try
            {
                // The action runs on the thread pool. After the await, execution returns to the
                // caller's captured context, if there is one, so the overlay is closed there.
                await Task.Run(() =>
                {
                    DoInBackground();
                });
            }
            catch (Exception)
            {
                // Already logged in DoInBackground.
            }
            finally
            {
                OnPostExecute();
            }
        }

        protected virtual void OnPostExecute()
        {
            if (messageOverlay != null)
            {
                messageOverlay.Close();
            }
        }
    }
}
