/*
 * Wraps a VideoControls view for a video field, configured from the field's resolution, quality,
 * audio settings and maximum duration. When a video is captured, the control's Base64 data is
 * copied into the field before the base change handling runs. Pause is forwarded to the control,
 * and dispose unhooks the capture handler.
 */
using Android.Content;
using System;
using Android.Media;
using CustomForms.Core;
using CustomForms.Core.Events;
using Android.Util;
using Android.Telephony;
using CustomForms.Core.Fields;

namespace CustomForms.Droid
{
    public class VideoFieldRenderer : FieldRenderer
    {
        public new VideoField Field => base.Field as VideoField;

        public VideoFieldRenderer(Context context, CustomField field) : base(context, field)
        {
        }

        public override void OnElementChanged(object sender, EventArgs args)
        {
            var control = sender as VideoControls;
            Field.Value = control.Base64Data;
            base.OnElementChanged(sender, args);
        }

        protected override void CreateRootElement()
        {
            // MicSource and any unmatched value map to Camcorder; only RawSource selects
            // Unprocessed.
            var requestedAudioSource = Field.AudioSource == AudioField.MicSource ? AudioSource.Camcorder : Field.AudioSource == AudioField.RawSource ? AudioSource.Unprocessed : AudioSource.Camcorder;

            var rootElement = new VideoControls(Context, Field.Label, Field.Value)
            {
                Resolution = Field.Resolution,
                Quality = Field.Quality,
                RequestedAudioSource = requestedAudioSource,
                AudioSampleRate = Field.AudioSampleRate,
                AudioQuality = Field.AudioQuality,
                MaxDuration = TimeSpan.FromSeconds(Field.MaxDuration)
            };

            rootElement.VideoCaptured += OnElementChanged;

            RootElement = rootElement;
        }

        protected override void CreateElement()
        {
            Element = RootElement;
        }

        internal override void OnPause()
        {
            var videoControls = RootElement as VideoControls;
            videoControls?.OnPause();
        }

        protected override void Dispose(bool disposing)
        {
            var videoControls = RootElement as VideoControls;
            if (videoControls != null)
            {
                // Unhooks the handler subscribed in CreateRootElement so the control no longer
                // calls into this renderer.
                videoControls.VideoCaptured -= OnElementChanged;
            }
            base.Dispose(disposing);
        }
    }
}
