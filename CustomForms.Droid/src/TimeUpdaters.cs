using System;
using Android.OS;

namespace CustomForms.Droid
{
    public partial class AudioControls
    {
        /// <summary>
        /// Shows the time recorded against the limit, e.g. "00:12 / 01:00", once a period until the
        /// limit or until the handler is dropped.
        /// </summary>
        partial class RecordTimeUpdater
        {
            public void Run()
            {
                var elapsed = DateTime.Now - startTime;
                if (elapsed > MaxDuration)
                {
                    elapsed = MaxDuration;
                }
                Label.Text = $"{elapsed:mm\\:ss} / {MaxDuration:mm\\:ss}";

                if (Handler != null && elapsed < MaxDuration)
                {
                    Handler.PostDelayed(this, (long)Period.TotalMilliseconds);
                }
            }
        }

        /// <summary>
        /// Shows the player's position against the clip's length once a period while it plays.
        /// </summary>
        partial class PlaybackTimeUpdater
        {
            public void Run()
            {
                if (Player == null)
                {
                    return;
                }
                Label.Text = $"{TimeSpan.FromMilliseconds(Player.CurrentPosition):mm\\:ss} / {TimeSpan.FromMilliseconds(Player.Duration):mm\\:ss}";

                if (Handler != null && Player.IsPlaying)
                {
                    Handler.PostDelayed(this, (long)Period.TotalMilliseconds);
                }
            }
        }
    }

    public partial class VideoControls
    {
        /// <summary>
        /// Shows the time recorded against the limit once a period until the limit or until the
        /// handler is dropped.
        /// </summary>
        partial class RecordTimeUpdater
        {
            public void Run()
            {
                var elapsed = DateTime.Now - startTime;
                if (elapsed > MaxDuration)
                {
                    elapsed = MaxDuration;
                }
                Label.Text = string.Format("{0:mm\\:ss} / {1:mm\\:ss}", elapsed, MaxDuration);

                if (Handler != null && elapsed < MaxDuration)
                {
                    Handler.PostDelayed(this, (long)Period.TotalMilliseconds);
                }
            }
        }

        /// <summary>
        /// Shows the video's position against its length once a period while it plays.
        /// </summary>
        partial class PlaybackTimeUpdater
        {
            public void Run()
            {
                if (Player == null)
                {
                    return;
                }
                Label.Text = string.Format("{0:mm\\:ss} / {1:mm\\:ss}", TimeSpan.FromMilliseconds(Player.CurrentPosition), TimeSpan.FromMilliseconds(Player.Duration));

                if (Handler != null && Player.IsPlaying)
                {
                    Handler.PostDelayed(this, (long)Period.TotalMilliseconds);
                }
            }
        }
    }
}
