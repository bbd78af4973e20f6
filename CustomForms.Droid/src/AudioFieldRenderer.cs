/*
 * Connects an AudioField to an AudioControls recording widget. CreateRootElement builds the
 * control from the field's label, value, sample rate, quality and maximum duration, and subscribes
 * OnElementChanged to its AudioRecorded event. After each recording the control's base64 data is
 * copied into Field.Value before the base handler runs. Dispose removes that subscription.
 */
using System;
using Android.Content;
using CustomForms.Core.Fields;

namespace CustomForms.Droid
{
    public class AudioFieldRenderer : FieldRenderer
	{
		
		/// <summary>
		/// Hides the base Field with a typed view of it; this is null when the wrapped field is not
		/// an AudioField.
		/// </summary>
		public new AudioField Field {
			get { return base.Field as AudioField; }
		}

		public AudioFieldRenderer (Context context, CustomField field) : base(context, field) {}

		public override void OnElementChanged (object sender, EventArgs args) {
			var audioControl = sender as AudioControls;
			Field.Value = audioControl.Base64Data;

			base.OnElementChanged (sender, args);
		}

		protected override void CreateRootElement () {
            Android.Media.AudioSource audioSource;
            // MicSource maps to Mic; RawSource and any other value map to Unprocessed.
            if (Field.AudioSource == AudioField.MicSource)
            {
                audioSource = Android.Media.AudioSource.Mic;
            }
            else if (Field.AudioSource == AudioField.RawSource)
            {
                audioSource = Android.Media.AudioSource.Unprocessed;
            } else
            {
                audioSource = Android.Media.AudioSource.Unprocessed;
            }

			var audioControl = new AudioControls(Context, Field.Label, Field.Value) {
                SampleRate = Field.SampleRate,
                Quality = Field.Quality,
                MaxDuration = TimeSpan.FromSeconds(Field.MaxDuration),
                RequestedAudioSource = audioSource
            };

			audioControl.AudioRecorded += OnElementChanged;
			RootElement = audioControl;
		}

		protected override void CreateElement () {
			// The recording control is both the root and the element, so no wrapper view is added.
			Element = RootElement;
		}

		protected override void Dispose (bool disposing) {
			var audioControl = RootElement as AudioControls;
			if (audioControl != null) {
				audioControl.AudioRecorded -= OnElementChanged;
			}
			base.Dispose (disposing);
		}
	}
}
