/*
 * Records a mono AAC clip, plays it back and keeps it as Base64 text, inside a vertical layout
 * with a label, a timer and three buttons. Attaching to the window wires the button handlers and
 * builds the player and timer runnables. When Base64 data was given, attaching also writes it to a
 * temp file and prepares the player; detaching undoes all of this and deletes the file. Record,
 * play and stop switch between three modes that enable only the buttons valid in each. Every
 * non-empty recording is encoded into Base64Data, raises AudioRecorded and is loaded into the same
 * player.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using CustomForms.Droid.Extensions;
using CustomForms.Droid.Helpers;
using Java.IO;

namespace CustomForms.Droid
{
    public partial class AudioControls : LinearLayout, MediaPlayer.IOnPreparedListener, MediaRecorder.IOnInfoListener
    {
        /// <summary>
        /// Raised after a stop leaves a non-empty file, once Base64Data already holds the new clip.
        /// </summary>
        public event EventHandler AudioRecorded;
        
        #region Properties
        /// <summary>
        /// Set from the constructor argument or after each recording; a null or empty argument
        /// leaves it null.
        /// </summary>
        public string Base64Data { get; private set; }
        public AudioSource RequestedAudioSource { get; set; }
        /// <summary>
        /// Passed to AudioHelper.GetPreset in kHz form (8, 16, 24, 32 or 48); any other value falls
        /// back to 24 kHz.
        /// </summary>
        public int SampleRate { get; set; }
        /// <summary>
        /// A percentage, clamped to 1..100 by GetPreset, that scales the bit rate.
        /// </summary>
        public int Quality { get; set; }
        /// <summary>
        /// Given to the recorder in milliseconds and to the record timer; reaching it stops
        /// recording through OnInfo.
        /// </summary>
        public TimeSpan MaxDuration { get; set; }
        /// <summary>
        /// Set in the Base64 constructor; when true, a source request other than Mic records from
        /// the unprocessed source.
        /// </summary>
        private bool UnprocessedAudioAvailable { get; set; }
        #endregion
        
        #region Views
        ThemedTextView TimerLabel;
        ImageButton RecordButton;
        ImageButton PlayButton;
        ImageButton StopButton;
        #endregion

        #region Data
        MediaRecorder recorder;
        MediaPlayer player;
        /// <summary>
        /// Its file descriptor feeds the player, so it stays open while the player uses it and is
        /// replaced whenever the player is reloaded.
        /// </summary>
        FileInputStream playerInputStream;
        RecordTimeUpdater recordTimeUpdater;
        PlaybackTimeUpdater playTimeUpdater;
        /// <summary>
        /// Carries both timer runnables on the constructing thread's looper; their callbacks are
        /// removed before the runnables are dropped.
        /// </summary>
        Handler handler = new Handler();
        bool IsRecording { get; set; }
        bool IsPlaying { get; set; }
        /// <summary>
        /// Temp file in the external cache holding the current clip; whether it exists decides if
        /// Play is enabled.
        /// </summary>
        Java.IO.File MediaFile { get; set; }
        #endregion

        /// <summary>
        /// Defaults: quality 50, a one-minute limit and the microphone source.
        /// </summary>
        public AudioControls(Context context, string label) : base(context)
        {
            SampleRate = Core.Fields.AudioField.DefaultSampleRate;
            Quality = 50;
            MaxDuration = TimeSpan.FromSeconds(60);
            RequestedAudioSource = AudioSource.Mic;
            
            Orientation = Orientation.Vertical;
            
            var labelView = new ThemedTextView(context);
            labelView.Text = label;
            AddView(labelView);
            
            TimerLabel = new ThemedTextView(context);
            TimerLabel.Text = "00:00";
            TimerLabel.Gravity = GravityFlags.Center;
            AddView(TimerLabel);

            // 16 dp vertical and 32 dp horizontal button padding, converted to pixels for the
            // current screen.
            var padding = BitmapHelpers.DpToPx(16);
            var padding2 = BitmapHelpers.DpToPx(32);
            
            RecordButton = new ImageButton(context);
            RecordButton.SetImageResource(Resource.Drawable.ic_record_selector_24dp);
            RecordButton.SetScaleType(ImageView.ScaleType.FitCenter);
            RecordButton.SetPadding(padding2, padding, padding2, padding);
            
            PlayButton = new ImageButton(context);
            PlayButton.SetImageResource(Resource.Drawable.ic_play_selector_24dp);
            PlayButton.SetScaleType(ImageView.ScaleType.FitCenter);
            PlayButton.SetPadding(padding2, padding, padding2, padding);
            
            StopButton = new ImageButton(context);
            StopButton.SetImageResource(Resource.Drawable.ic_stop_selector_24dp);
            StopButton.SetScaleType(ImageView.ScaleType.FitCenter);
            StopButton.SetPadding(padding2, padding, padding2, padding);
            
            var layout = new LinearLayout(context);
            layout.Orientation = Orientation.Horizontal;
            layout.SetGravity(GravityFlags.CenterHorizontal);
            
            layout.AddView(RecordButton);
            layout.AddView(StopButton);
            layout.AddView(PlayButton);
            
            AddView(layout);
        }
        
        public AudioControls(Context context, string label, string base64Content) : this(context, label)
        {
            // Null or empty content keeps Base64Data null, so no temp file is written on attach.
            if (!String.IsNullOrEmpty(base64Content))
            {
                Base64Data = base64Content;
            }
            
            var audioManager = (AudioManager) Context.GetSystemService(Context.AudioService);
            
            // Check if RAW audio source is supported
            UnprocessedAudioAvailable = audioManager.GetProperty(AudioManager.PropertySupportAudioSourceUnprocessed) == "true";
        }
        
        #region Mode changing
        /// <summary>
        /// The three mode methods keep IsRecording and IsPlaying exclusive, and enable Stop only
        /// while one of them is true.
        /// </summary>
        private void SetRecordingMode()
        {
            IsRecording = true;
            IsPlaying = false;
            
            PlayButton.Enabled = false;
            RecordButton.Enabled = false;
            StopButton.Enabled = true;
        }
        
        private void SetPlayMode()
        {
            IsRecording = false;
            IsPlaying = true;
            
            PlayButton.Enabled = false;
            RecordButton.Enabled = false;
            StopButton.Enabled = true;
        }
        
        private void SetIdleMode()
        {
            IsRecording = false;
            IsPlaying = false;
            
            // Play stays disabled until a clip file exists, either from decoded data or from a
            // finished recording.
            PlayButton.Enabled = MediaFile != null;
            RecordButton.Enabled = true;
            StopButton.Enabled = false;
        }
        #endregion

        /// <summary>
        /// The player, the runnables and the click handlers are set up here and torn down in
        /// OnDetachedFromWindow, so attaching again builds them anew.
        /// </summary>
        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();

            RecordButton.Click += RecordButton_Click;
            PlayButton.Click += PlayButton_Click;
            StopButton.Click += StopButton_Click;

            // Both runnables write to the same timer label; the modes keep recording and playback
            // from running together.
            recordTimeUpdater = new RecordTimeUpdater() { Label = TimerLabel, Handler = handler };
            playTimeUpdater = new PlaybackTimeUpdater() { Label = TimerLabel, Handler = handler };
            player = new MediaPlayer();
            player.SetOnPreparedListener(this);
            player.Completion += Player_Completion;
            playTimeUpdater.Player = player;

            if (!string.IsNullOrEmpty(Base64Data))
            {
                // The .mp4 suffix matches the MPEG-4 container used when recording.
                MediaFile = Java.IO.File.CreateTempFile("galmetra_cfmedia", ".mp4", Context.ExternalCacheDir);
                
                // Decode base64 to bytes, write bytes to file
                var decoded = Convert.FromBase64String(Base64Data);
                System.IO.File.WriteAllBytes(MediaFile.Path, decoded);
                
                // Prepare android player for playback
                playerInputStream = new FileInputStream(MediaFile);
                // The player reads through the stream's descriptor, so playerInputStream must stay
                // open until the player is reset or disposed.
                player.SetDataSource(playerInputStream.FD);
                // A synchronous prepare; OnPrepared then writes position and duration to the timer
                // label.
                player.Prepare();
            }
            
            // Runs after loading, so Play is enabled when a clip file was written.
            SetIdleMode();
        }
        
        /// <summary>
        /// Teardown order: click handlers come off first so no tap arrives mid-teardown. Then the
        /// player is disposed and its stream closed, the playback runnable is unposted and cleared,
        /// and the temp file is deleted.
        /// </summary>
        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();

            RecordButton.Click -= RecordButton_Click;
            PlayButton.Click -= PlayButton_Click;
            StopButton.Click -= StopButton_Click;

            // StopRecording reloads the player, so it has to run before Dispose.
            if (IsRecording)
            {
                StopRecording();
            }

            // Stopping first resets the label and mode before the player is disposed.
            if (player.IsPlaying)
            {
                StopPlayer();
            }

            player.Completion -= Player_Completion;
            player.Dispose();
            
            if (playerInputStream != null)
            {
                playerInputStream.Dispose();
            }

            // Unposted before Dispose clears the runnable's handler and player references.
            handler.RemoveCallbacks(playTimeUpdater);
            playTimeUpdater.Dispose();

            if (MediaFile != null)
            {
                MediaFile.Delete();
            }
        }

        /// <summary>
        /// Shows minutes:seconds; for example, a duration of 65000 ms appears as 01:05.
        /// </summary>
        void MediaPlayer.IOnPreparedListener.OnPrepared(MediaPlayer mp)
        {
            TimerLabel.Text = $"{TimeSpan.FromMilliseconds(player.CurrentPosition):mm\\:ss} / {TimeSpan.FromMilliseconds(player.Duration):mm\\:ss}";
        }

        #region Click handlers
        void RecordButton_Click(object sender, EventArgs evt)
        {
            // Context is expected to be a CustomForm activity. When the permission is missing, the
            // request is shown and this tap is dropped, so the user taps again after granting.
            var activity = Context as CustomForm;
            
            // If record permission is not granted -> ask for it and dismiss button click
            if (activity.NeedRequestAppPermissions(Android.Manifest.Permission.RecordAudio))
                return;
            
            // If application has permissions -> proceed with recording
            StartRecording();
        }
        
        void PlayButton_Click(object sender, EventArgs e)
        {
            StartPlayer();
        }

        /// <summary>
        /// Stop acts on whichever mode is active; recording takes precedence and returns early.
        /// </summary>
        void StopButton_Click(object sender, EventArgs e)
        {
            if (IsRecording)
            {
                StopRecording();
                return;
            }

            if (IsPlaying)
            {
                StopPlayer();
            }
        }
        #endregion

        #region Audio Recording
        /// <summary>
        /// Any failure during setup or start leaves the mode unchanged and releases the recorder,
        /// so the next attempt builds a new one.
        /// </summary>
        void StartRecording()
        {
            try
            {
                // Recreate media file for new recording
                if (MediaFile != null)
                {
                    // The previous clip file is removed before a new temp file replaces it.
                    MediaFile.Delete();
                }
                
                MediaFile = Java.IO.File.CreateTempFile("galmetra_cfmedia", ".mp4", Context.ExternalCacheDir);

                // A recorder left from an earlier run is reset to its initial state instead of
                // being recreated.
                if (recorder == null)
                {
                    recorder = new MediaRecorder();
                    recorder.SetOnInfoListener(this);
                }
                else
                {
                    recorder.Reset();
                }

                // The source must be set before the output format, and the encoder and output file
                // after it, all before Prepare.
                recorder.SetAudioSource(GetAudioSource());
                recorder.SetAudioChannels(1);  // Mono recording only
                recorder.SetOutputFormat(OutputFormat.Mpeg4);  // Output /mp4/ format
                recorder.SetAudioEncoder(AudioEncoder.Aac);  // Using AAC encoder -> Usually yields best results
                
                // Adjust bit rate by parameters
                var preset = AudioHelper.GetPreset(SampleRate, Quality);
                // With the default quality 50 and a rate of 48, this gives 96000 bps at 48000 Hz.
                recorder.SetAudioEncodingBitRate(preset.BitRate);
                recorder.SetAudioSamplingRate(preset.SampleRate);

                recorder.SetOutputFile(MediaFile.Path);  // Override last recording
                // The limit in milliseconds: 60 s becomes 60000, after which the recorder reports
                // MaxDurationReached.
                recorder.SetMaxDuration((int) MaxDuration.TotalMilliseconds);

                recorder.Prepare();
                recorder.Start();

                // The elapsed-time base is restarted and the limit handed over before the first
                // tick is posted.
                recordTimeUpdater.Reset();
                recordTimeUpdater.MaxDuration = MaxDuration;
                handler.Post(recordTimeUpdater);

                SetRecordingMode();
            }
            catch (Exception)
            {
                if (recorder != null)
                {
                    recorder.Release();
                    recorder.Dispose();
                    recorder = null;
                }
            }
        }

        /// <summary>
        /// Only an explicit Mic request yields Mic; any other request is treated as voice
        /// recognition.
        /// </summary>
        AudioSource GetAudioSource()
        {
            if (RequestedAudioSource == AudioSource.Mic)
                return AudioSource.Mic;
            
            // If VOICE RECOGNITION is requested, try to get UNPROCESSED source -> fallback is VOICE RECOGNITION
            if (UnprocessedAudioAvailable)
                return AudioSource.Unprocessed;
            
            return AudioSource.VoiceRecognition;
        }
        
        // Check if limit exceeded (recorded max time is reached)
        void MediaRecorder.IOnInfoListener.OnInfo(MediaRecorder mr, [GeneratedEnum] MediaRecorderInfo what, int extra)
        {
            // 800 = MAX_DURATION_REACHED
            if (what == MediaRecorderInfo.MaxDurationReached)
            {
                // Reaching the limit goes through the same cleanup and mode reset as pressing
                // Stop.
                StopRecording();
            }
        }

        /// <summary>
        /// On success, the file is read back into Base64Data and loaded into the player. On
        /// failure, the recorder is released and the file dropped. Either way, the record timer is
        /// unposted and idle mode is set.
        /// </summary>
        void StopRecording()
        {
            try
            {
                if (recorder != null)
                {
                    recorder.Stop();
                    recorder.Release();
                    recorder = null;
                    
                    // File recorded - set Base64 representation
                    if (MediaFile.Length() > 0)
                    {
                        // Reached only for a non-empty file; an empty one leaves Base64Data and
                        // the player as they were.
                        Base64Data = Convert.ToBase64String(System.IO.File.ReadAllBytes(MediaFile.Path));
                        AudioRecorded?.Invoke(this, EventArgs.Empty);
                    
                        // Reload contents for player
                        // N.B.: Re-opening within same instance or re-creating instance is SLOWER than repopulating
                        FileInputStream previousPlayerInputStream = null;
                        
                        // The old stream is closed only after the player has been reset and given
                        // the new descriptor.
                        if (playerInputStream != null)
                        {
                            previousPlayerInputStream = playerInputStream;
                        }
                        
                        player.Reset();
                        playerInputStream = new FileInputStream(MediaFile);
                        player.SetDataSource(playerInputStream.FD);
                        player.Prepare();

                        if (previousPlayerInputStream != null)
                        {
                            previousPlayerInputStream.Dispose();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Stop failed: release the recorder and drop the unusable file
                if (recorder != null)
                {
                    recorder.Release();
                    recorder.Dispose();
                    recorder = null;

                    // With MediaFile null, SetIdleMode in the finally block disables Play.
                    if (MediaFile != null)
                    {
                        MediaFile.Delete();
                        MediaFile = null;
                    }
                }
            }
            finally
            {
                handler.RemoveCallbacks(recordTimeUpdater);
                SetIdleMode();
            }
        }
        #endregion

        #region Media playback
        /// <summary>
        /// The player is re-fed from the current file on every start, so it always plays the latest
        /// clip; a failure leaves the mode unchanged.
        /// </summary>
        void StartPlayer()
        {
            try
            {
                player.Reset();  // most stable option - takes care of everything (recreates inner MediaPlayer instance)

                if (playerInputStream != null)
                {
                    playerInputStream.Dispose();
                }

                playerInputStream = new FileInputStream(MediaFile);
                player.SetDataSource(playerInputStream.FD);
                player.Prepare();

                player.Start();

                // Posting the playback runnable starts the timer updates for this run.
                handler.Post(playTimeUpdater);

                SetPlayMode();
            }
            catch (Exception)
            {
                // pass
            }
        }

        /// <summary>
        /// The finally block runs even if Stop throws, so the timer is always unposted, the label
        /// shows 00:00 against the duration, and idle mode is restored.
        /// </summary>
        void StopPlayer()
        {
            try
            {
                if (player != null && player.IsPlaying)
                {
                    player.Stop();
                }
            }
            finally
            {
                // Cleanup
                handler.RemoveCallbacks(playTimeUpdater);
                TimerLabel.Text =
                    $"{TimeSpan.Zero:mm\\:ss} / {TimeSpan.FromMilliseconds(player.Duration):mm\\:ss}";

                SetIdleMode();
            }
        }

        /// <summary>
        /// Playback reaching its end takes the same path as pressing Stop.
        /// </summary>
        void Player_Completion(object sender, EventArgs e)
        {
            StopPlayer();
        }
        #endregion
        
        partial class RecordTimeUpdater : Java.Lang.Object, Java.Lang.IRunnable
        {
            public Handler Handler { get; set; }
            public TextView Label { get; set; }

            readonly TimeSpan Period = TimeSpan.FromSeconds(1);
            DateTime startTime = DateTime.Now;

            public TimeSpan MaxDuration { get; set; }
            
            public void Reset()
            {
                startTime = DateTime.Now;
            }

            /// <summary>
            /// Only clears the handler reference; callbacks already posted are removed separately
            /// through the handler.
            /// </summary>
            public void Dispose()
            {
                Handler = null;
            }
        }
        
        partial class PlaybackTimeUpdater : Java.Lang.Object, Java.Lang.IRunnable
        {
            public Handler Handler { get; set; }
            public TextView Label { get; set; }
            public MediaPlayer Player { get; set; }

            readonly TimeSpan Period = TimeSpan.FromSeconds(1);

            /// <summary>
            /// Drops the handler and player references; OnDetachedFromWindow calls it after
            /// unposting this runnable.
            /// </summary>
            public void Dispose()
            {
                Handler = null;
                Player = null;
            }
        }
    }
}
