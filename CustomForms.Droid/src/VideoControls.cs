/*
 * Records video from the camera and a chosen audio source into a temporary MP4, keeps it as base64
 * in Base64Data, and plays it back in a VideoView. The constructor builds the layout and checks
 * once whether unprocessed audio is supported. OnAttachedToWindow writes existing data to a temp
 * file and wires the buttons and timer runnables; OnDetachedFromWindow undoes that and deletes the
 * file. Record, stop and play switch between recording, playing and idle modes, which set which
 * buttons are enabled. StopRecording runs from the stop button or when the recorder reports its
 * maximum duration, and raises VideoCaptured only when a non-empty file was written.
 */
using System;
using Android;
using Android.Views;
using Android.Content;
using Android.Widget;
using Android.Graphics;
using Android.Runtime;
using Android.Media;
using Android.Hardware;
using Java.IO;
using System.Collections.Generic;
using CustomForms.Core.Fields;
using CustomForms.Droid.Extensions;
using CustomForms.Droid.Helpers;
using Android.OS;
using Java.Lang;
using Android.Net;
using Camera = Android.Hardware.Camera;

namespace CustomForms.Droid
{
    public partial class VideoControls : LinearLayout, MediaPlayer.IOnPreparedListener
    {
        /// <summary>
        /// Shared by both timer updaters, so only one of them should be posted at a time.
        /// </summary>
        ThemedTextView TimerLabel;
        public string Base64Data { get; private set; }
        /// <summary>
        /// MakeCamcoderProfile understands 480, 720 and 1080; any other value records at 480p.
        /// </summary>
        public int Resolution { get; set; }
        /// <summary>
        /// Percentage of the base video bitrate; 50 at 480p gives 2500000 * 50 / 100 = 1250000 bits
        /// per second.
        /// </summary>
        public int Quality { get; set; }
        public AudioSource RequestedAudioSource { get; set; }
        public int AudioSampleRate { get; set; }
        public int AudioQuality { get; set; }
        public event EventHandler VideoCaptured;
        public TimeSpan MaxDuration { get; set; }

        /// <summary>
        /// Path of the current temp file, null until one is created; idle mode enables play only
        /// when it is set.
        /// </summary>
        Android.Net.Uri MediaUri { get; set; }

        bool IsRecording { get; set; }

        bool IsPlaying { get; set; }

        /// <summary>
        /// Set once in the constructor; GetAudioSource reads it for every recording.
        /// </summary>
        bool UnprocessedAudioAvailable { get; set; }

		MediaRecorder recorder { get; set;  }

		Camera camera { get; set; }

		VideoView VideoView { get; set;  }

		ImageButton RecordButton { get; set;  }

		ImageButton PlayButton { get; set;  }

		ImageButton StopButton { get; set;  }

		/// <summary>
		/// Created with the instance, so it posts runnables to the looper of the thread that built
		/// the control.
		/// </summary>
		Handler handler = new Handler();

		RecordTimeUpdater recordTimeUpdater;

		PlaybackTimeUpdater playbackTimeUpdater;

		/// <summary>
		/// Created lazily before a recording and disposed in ReleaseRecorder, so each recording
		/// gets a fresh one.
		/// </summary>
		RecorderInfoListener recorderInfoListener;

		public VideoControls (Context context, string label) : base(context)
		{
            Resolution = 480;
            Quality = 50;
            RequestedAudioSource = AudioSource.Camcorder;
            AudioSampleRate = AudioField.DefaultSampleRate;
            AudioQuality = 50;

            MaxDuration = TimeSpan.FromSeconds(60);

            Orientation = Orientation.Vertical;

            var questionText = new ThemedTextView(context);
			questionText.Text = label;
			AddView (questionText);

			var cameraFrame = new RelativeLayout (context);
            cameraFrame.SetBackgroundColor(Color.Black);
            // Fixed 240dp tall black frame; the video sits centered in a 180x240dp box, a 3:4
            // portrait shape.
            cameraFrame.LayoutParameters = new LinearLayout.LayoutParams(LayoutParams.MatchParent, BitmapHelpers.DpToPx(240));
			VideoView = new VideoView(context);
			VideoView.SetOnPreparedListener (this);
            VideoView.SetBackgroundColor(Color.Transparent);
            var layout = new RelativeLayout.LayoutParams (BitmapHelpers.DpToPx(180), BitmapHelpers.DpToPx(240));
			layout.AddRule (LayoutRules.CenterInParent);
            VideoView.LayoutParameters = layout;
			cameraFrame.AddView (VideoView);
			AddView (cameraFrame);

            TimerLabel = new ThemedTextView(context);
            TimerLabel.Text = "00:00";
            TimerLabel.Gravity = GravityFlags.Center;
            AddView(TimerLabel);

            var horizontalPad = BitmapHelpers.DpToPx(32);
            var verticalPad = BitmapHelpers.DpToPx(16);

			RecordButton = new ImageButton (context);
			RecordButton.SetImageResource (Resource.Drawable.ic_record_selector_24dp);
			RecordButton.SetScaleType (ImageView.ScaleType.FitCenter);
            RecordButton.SetPadding( horizontalPad, verticalPad, horizontalPad, verticalPad );

			PlayButton = new ImageButton (context);
			PlayButton.SetImageResource (Resource.Drawable.ic_play_selector_24dp);
			PlayButton.SetScaleType (ImageView.ScaleType.FitCenter);
            PlayButton.SetPadding(horizontalPad, verticalPad, horizontalPad, verticalPad);

            StopButton = new ImageButton (context);
			StopButton.SetImageResource (Resource.Drawable.ic_stop_selector_24dp);
			StopButton.SetScaleType(ImageView.ScaleType.FitCenter);
            StopButton.SetPadding(horizontalPad, verticalPad, horizontalPad, verticalPad);

            var controlLayout = new LinearLayout(context);
            controlLayout.Orientation = Orientation.Horizontal;
            controlLayout.SetGravity(GravityFlags.CenterHorizontal);
			controlLayout.AddView (RecordButton);
			controlLayout.AddView (StopButton);
			controlLayout.AddView (PlayButton);
			AddView (controlLayout);


			var audioManager = (AudioManager)Context.GetSystemService(Context.AudioService);

			// The string comparison is false when the property is missing, so unsupported devices
			// fall back to VoiceRecognition for non-camcorder requests.
			UnprocessedAudioAvailable = audioManager.GetProperty("android.media.property.SUPPORT_AUDIO_SOURCE_UNPROCESSED") == "true";
		}

		/// <summary>
		/// Null or empty content leaves Base64Data unset, so no temp file is written on attach.
		/// </summary>
		public VideoControls (Context context, string label, string base64Content) : this(context, label) {
			if (!string.IsNullOrEmpty (base64Content)) {
				Base64Data = base64Content;
			}
		}

		void SetRecordingMode() {
            IsRecording = true;
            IsPlaying = false;

            PlayButton.Enabled = false;
            RecordButton.Enabled = false;
            StopButton.Enabled = true;
		}

		/// <summary>
		/// Play and record stay disabled during playback, so stop is the only way out besides the
		/// completion event.
		/// </summary>
		void SetPlayMode() {
            IsRecording = false;
            IsPlaying = true;

            PlayButton.Enabled = false;
            RecordButton.Enabled = false;
            StopButton.Enabled = true;
        }

        /// <summary>
        /// Play needs a file to exist; record is always available when idle.
        /// </summary>
        void SetIdleMode() {
            IsRecording = false;
            IsPlaying = false;

            PlayButton.Enabled = MediaUri != null;
            RecordButton.Enabled = true;
            StopButton.Enabled = false;
        }

		/// <summary>
		/// Each attach decodes Base64Data into a new temp file in the external cache and points the
		/// VideoView at it, which triggers OnPrepared. The updaters are created here, so
		/// OnDetachedFromWindow depends on attach having run first.
		/// </summary>
		protected override void OnAttachedToWindow() {
			base.OnAttachedToWindow ();

			if (!string.IsNullOrEmpty (Base64Data)) {
				var temp = Java.IO.File.CreateTempFile ("flt_cfmedia", ".mp4", Context.ExternalCacheDir);
				MediaUri = Android.Net.Uri.FromFile (temp);
				System.IO.File.WriteAllBytes (MediaUri.Path, Convert.FromBase64String (Base64Data));
				VideoView.SetVideoPath (MediaUri.Path);
			}

			SetIdleMode ();

			RecordButton.Click += RecordButton_Click;
			PlayButton.Click += PlayButton_Click;
			StopButton.Click += StopButton_Click;
			VideoView.Completion += VideoView_Completion;

			recordTimeUpdater = new RecordTimeUpdater() {
				Label = TimerLabel,
				Handler = handler,
			};

			playbackTimeUpdater = new PlaybackTimeUpdater() {
				Label = TimerLabel,
				Handler = handler,
			};

			playbackTimeUpdater.Player = VideoView;
		}

		protected override void OnDetachedFromWindow() {
			base.OnDetachedFromWindow ();

			RecordButton.Click -= RecordButton_Click;
			PlayButton.Click -= PlayButton_Click;
			StopButton.Click -= StopButton_Click;
			VideoView.Completion -= VideoView_Completion;

			// Callbacks are removed before Dispose clears the updater's references, so no queued
			// run sees them cleared.
			handler.RemoveCallbacks (playbackTimeUpdater);
			playbackTimeUpdater.Dispose ();

			// Recorder before camera, because ReleaseRecorder relocks the camera that
			// ReleaseCamera then frees.
			ReleaseRecorder ();
			ReleaseCamera ();

			if (MediaUri != null) ClearTempFile (MediaUri);
		}

		/// <summary>
		/// Frees the recorder and camera but keeps the file, handlers and mode, unlike a detach.
		/// </summary>
		internal void OnPause() {
			ReleaseRecorder ();
			ReleaseCamera ();
		}

		void RecordButton_Click(object sender, EventArgs e) {
			var form = Context as CustomForm;
			// When this returns true, the click ends here; recording starts only on a click where
			// it returns false.
			if (form.NeedRequestAppPermissions(
				Manifest.Permission.RecordAudio, Manifest.Permission.Camera, Manifest.Permission.WriteExternalStorage, Manifest.Permission.ReadExternalStorage)) {
				return;
			}

			try
            {
				// Playback is stopped and the previous file deleted before a new temp file is
				// made; Base64Data keeps the old content until a new recording succeeds.
				VideoView.StopPlayback ();
				// Clear existing file
				ClearTempFile(MediaUri);
				// Create temp file
				var temp = Java.IO.File.CreateTempFile ("flt_cfmedia", ".mp4", Context.ExternalCacheDir);
				MediaUri = Android.Net.Uri.FromFile (temp);

				ReleaseRecorder ();
				// SetupCamera opens and unlocks the camera, which MediaRecorder needs before
				// SetCamera.
				SetupCamera ();
				if (recorderInfoListener == null) {
					recorderInfoListener = new RecorderInfoListener (this);
				}
				recorder = new MediaRecorder();
                recorder.SetCamera(camera);
                // MediaRecorder requires the audio and video sources before SetProfile, and the
                // profile and output file before Prepare; Start comes last.
                recorder.SetAudioSource(GetAudioSource());
                recorder.SetVideoSource(VideoSource.Camera);
                CamcorderProfile profile = MakeCamcoderProfile();
                recorder.SetProfile(profile);
                recorder.SetOutputFile(MediaUri.Path);
                // Matches the 90-degree display orientation set in SetupCamera so the saved file
                // plays upright.
                recorder.SetOrientationHint(90);
                recorder.SetPreviewDisplay(VideoView.Holder.Surface);
				// When this limit is reached the recorder reports MaxDurationReached to
				// recorderInfoListener, which calls StopRecording.
				recorder.SetMaxDuration ((int)MaxDuration.TotalMilliseconds);
				recorder.SetOnInfoListener (recorderInfoListener);
				recorder.Prepare();
                recorder.Start();

				// The timer is reset and posted only after Start has succeeded.
				recordTimeUpdater.Reset ();
				recordTimeUpdater.MaxDuration = MaxDuration;
				handler.Post (recordTimeUpdater);
				SetRecordingMode();
            }
            catch (System.Exception)
            {
                // On any failure the hardware is freed and the mode is left unchanged, so no
                // VideoCaptured is raised.
                ReleaseRecorder();
                ReleaseCamera();
            }
		}

		void SetupCamera() {
            // Camera.Open without an id opens the first back-facing camera; continuous video focus
            // is applied only when the device lists it.
            camera = Camera.Open();
            camera.SetDisplayOrientation(90);
            Camera.Parameters parameters = camera.GetParameters();
            IList<string> focusModes = parameters.SupportedFocusModes;
            if (focusModes.Contains("continuous-video"))
            {
                parameters.FocusMode = "continuous-video";
                camera.SetParameters(parameters);
            }
            camera.Unlock();
        }

        /// <summary>
        /// Camcorder passes through unchanged; any other request becomes Unprocessed when
        /// supported, else VoiceRecognition. For example, Mic requested on a device without
        /// unprocessed support records from VoiceRecognition.
        /// </summary>
        AudioSource GetAudioSource() {
            if (RequestedAudioSource == AudioSource.Camcorder) {
                return AudioSource.Camcorder;
            }

            if (UnprocessedAudioAvailable) {
                return AudioSource.Unprocessed;
            }
            
            return AudioSource.VoiceRecognition;
        }

		CamcorderProfile MakeCamcoderProfile() {
            CamcorderProfile profile;

            int bitrate;
            if (Resolution == 480) {
                // Each preset's frame width is overridden to a 4:3 width for its height, 640 for
                // 480p, 960 for 720p and 1440 for 1080p.
                profile = CamcorderProfile.Get(CamcorderQuality.Q480p);
                profile.VideoFrameWidth = 640;
                bitrate = 2500000; // Bits per second
            } else if (Resolution == 720) {
                profile = CamcorderProfile.Get(CamcorderQuality.Q720p);
                profile.VideoFrameWidth = 960;
                bitrate = 5000000;
            } else if (Resolution == 1080) {
                profile = CamcorderProfile.Get(CamcorderQuality.Q1080p);
                profile.VideoFrameWidth = 1440;
                bitrate = 8000000;
            } else {
                profile = CamcorderProfile.Get(CamcorderQuality.Q480p);
                profile.VideoFrameWidth = 640;
                bitrate = 2500000;
            }

            profile.FileFormat = OutputFormat.Mpeg4;
            profile.VideoCodec = VideoEncoder.H264;
            profile.AudioCodec = AudioEncoder.Aac;
            // Multiplying before dividing keeps precision; 720p at Quality 80 gives 5000000 * 80 /
            // 100 = 4000000.
            profile.VideoBitRate = bitrate * Quality / 100;

            // Audio bitrate and sample rate come from the preset for AudioSampleRate and
            // AudioQuality; audio is always mono.
            var preset = AudioHelper.GetPreset(AudioSampleRate, AudioQuality);
            profile.AudioBitRate = preset.BitRate;
            profile.AudioSampleRate = preset.SampleRate;

            profile.AudioChannels = 1;

            return profile;
        }

        /// <summary>
        /// The finally block removes the timer and returns to idle on every path, including the
        /// early return after a failed Stop.
        /// </summary>
        void StopRecording()
        {
            try
            {
                if (recorder != null) {
                    // Stop throws when nothing usable was recorded; the partial file is then
                    // discarded and the finally block returns the control to idle.
                    try {
                        recorder.Stop();
                    } catch (Java.Lang.RuntimeException) {
                        ReleaseRecorder ();
                        ReleaseCamera ();
                        ClearTempFile (MediaUri);
                        return;
                    }
                }

				// Recorder and camera are freed before the file is read back.
				ReleaseRecorder ();
				ReleaseCamera ();

				// Load to base64
				var file = new Java.IO.File (MediaUri.Path);
				// A zero-length file is deleted instead of replacing Base64Data, which then keeps
				// its previous value.
				if (file.Length () > 0) {
					Base64Data = Convert.ToBase64String (System.IO.File.ReadAllBytes (MediaUri.Path));

					// A local copy keeps the null check and the call on the same delegate.
					var captured = VideoCaptured;
					if (captured != null) {
						captured (this, EventArgs.Empty);
					}
				} else {
					ClearTempFile (MediaUri);
				}
            }
			finally {
				handler.RemoveCallbacks (recordTimeUpdater);
				SetIdleMode ();
			}
		}

        /// <summary>
        /// Every step is guarded, so repeated calls do nothing extra; it relocks the camera so
        /// ReleaseCamera can free it afterwards.
        /// </summary>
        void ReleaseRecorder()
        {
            if (recorder != null)
            {
                recorder.Release();
                recorder.Dispose();
                recorder = null;
            }
            if (camera != null)
            {
				camera.Lock();
			}
			if (recorderInfoListener != null) {
				recorderInfoListener.Dispose ();
				recorderInfoListener = null;
			}
        }

        void ReleaseCamera()
        {
            if (camera != null)
            {
                camera.Release();
                camera = null;
            }
        }

        void PlayButton_Click (object sender, EventArgs e) {

			// Reloads MediaUri on every press, so playback starts from the prepared position and
			// OnPrepared runs again.
			VideoView.SetVideoURI (MediaUri);
			VideoView.Start ();
			SetPlayMode ();
			handler.Post (playbackTimeUpdater);
		}

		/// <summary>
		/// Acts by mode; when neither recording nor playing it does nothing.
		/// </summary>
		void StopButton_Click(object sender, EventArgs e) {
			if (IsRecording) {
				StopRecording ();
			} else if (IsPlaying) {
				StopPlayback ();
			}
		}

		/// <summary>
		/// Returns to idle automatically when playback reaches the end.
		/// </summary>
		void VideoView_Completion (object sender, EventArgs e) {
			StopPlayback ();
		}

		void StopPlayback() {
			VideoView.StopPlayback ();
			handler.RemoveCallbacks (playbackTimeUpdater);
			SetIdleMode ();
		}

		/// <summary>
		/// A null uri is ignored, which covers the first recording, when no file exists yet.
		/// </summary>
		void ClearTempFile(Android.Net.Uri mediaUri) {
			// Clear existing file
			if (mediaUri != null) {
				var fileToDel = new Java.IO.File (mediaUri.Path);
				if (fileToDel != null) {
					fileToDel.Delete ();
					fileToDel.Dispose ();
				}
			}
		}

		/// <summary>
		/// Runs whenever the VideoView prepares a file, both on attach and on play. It seeks to 50
		/// ms and shows position and length, e.g. 0 and 75000 ms give "00:00 / 01:15".
		/// </summary>
		void MediaPlayer.IOnPreparedListener.OnPrepared (MediaPlayer mp) {
			mp.SeekTo (50);
			TimerLabel.Text = string.Format ("{0:mm\\:ss} / {1:mm\\:ss}", TimeSpan.FromMilliseconds(VideoView.CurrentPosition), TimeSpan.FromMilliseconds(VideoView.Duration));
		}

		partial class RecordTimeUpdater : Java.Lang.Object, IRunnable {
			public Handler Handler { get; set; }
			public TextView Label { get; set; }
			public TimeSpan MaxDuration { get; set; }
			readonly TimeSpan Period = TimeSpan.FromSeconds (1);
			/// <summary>
			/// Reset sets this just before each recording is posted, so elapsed time is measured
			/// from Start.
			/// </summary>
			DateTime startTime = DateTime.Now;
			public void Reset() {
				startTime = DateTime.Now;
			}

			/// <summary>
			/// Drops only the Handler reference.
			/// </summary>
			public void Dispose()
			{
				Handler = null;
			}
		}

		/// <summary>
		/// Holds a back-reference to its control; only MaxDurationReached acts, other info codes
		/// are ignored.
		/// </summary>
		class RecorderInfoListener : Java.Lang.Object, MediaRecorder.IOnInfoListener
		{
			VideoControls View;
			public RecorderInfoListener(VideoControls view) {
				View = view;
			}
			public void OnInfo (MediaRecorder mr, [GeneratedEnum] MediaRecorderInfo what, int extra)
			{
				if (what == MediaRecorderInfo.MaxDurationReached) { // max duration reached
					View.StopRecording ();
				}
			}
		}

		partial class PlaybackTimeUpdater : Java.Lang.Object, IRunnable {
			public Handler Handler { get; set; }
			public TextView Label { get; set; }
			/// <summary>
			/// Assigned in OnAttachedToWindow after construction, so it is null until then.
			/// </summary>
			public VideoView Player { get; set; }
			readonly TimeSpan Period = TimeSpan.FromSeconds (1);

			/// <summary>
			/// Clears both references.
			/// </summary>
			public void Dispose()
			{
				Handler = null;
				Player = null;
			}
		}
	}
}
