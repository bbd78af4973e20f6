/*
 * Video capture field configured from its definition: resolution, video quality, audio source,
 * audio sample rate, audio quality and maximum duration. Each setting falls back to a default when
 * its key is missing or cannot be converted. Resolution, both qualities and the duration also fall
 * back when out of range. The recording is a string Value. LoadData fetches it from Context.Data
 * under media.<page>.<name> or <page>.media.<name>. Update writes a "video/mp4" marker under the
 * field name and the recording inside a "media" object.
 */
using System;
using CustomForms.Core.Constants;
using CustomForms.Core.Extensions;
using CustomForms.Core.Abstractions;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Fields
{
    public class VideoField : CustomField
    {
        public const int DefaultResolution = 480;
        public const int DefaultQuality = 50;
        public const int DefaultFrameRate = 30;
        public const int DefaultAudioSampleRate = 24;
        public static readonly string DefaultAudioSource = "mic";
        public const int DefaultAudioQuality = 50;
        public const int DefaultMaxDuration = 60;

        public int Resolution { get; set; }
        public int Quality { get; set; }
        public string AudioSource { get; set; }
        public int AudioSampleRate { get; set; }
        public int AudioQuality { get; set; }
        public int MaxDuration { get; set; }

        public VideoField(Context context, string pageName, JToken fieldDefinition) : base(context, pageName, fieldDefinition)
        {
            try
            {
                Resolution = (int) fieldDefinition["resolution"];
                // Only 480, 720 and 1080 are kept; e.g. 600 or 0 becomes 480.
                if (Resolution  != DefaultResolution && Resolution != 720 && Resolution != 1080)
                {
                    Resolution  = DefaultResolution;
                }
            }
            catch 
            {
                Resolution = DefaultResolution;
            }

            try
            {
                Quality = (int) fieldDefinition["quality"];
                // Range 10 to 100, so 5 or 120 becomes 50, the same number as DefaultQuality.
                if (Quality < 10 || Quality > 100)
                {
                    Quality = 50;
                }
            }
            catch
            {
                Quality = DefaultQuality;
            }

            try
            {
                // Same rule as AudioField's "source" but read from "audio-source": a missing or
                // empty value gives "mic", and any other string is kept.
                AudioSource = (string) fieldDefinition["audio-source"];
                if (string.IsNullOrEmpty(AudioSource))
                {
                    AudioSource = AudioField.MicSource;
                }
            }
            catch
            {
                AudioSource = AudioField.MicSource;
            } 

            try
            {
                // Any integer present is kept without a range check; a missing key or a
                // non-integer gives 24.
                AudioSampleRate = (int) fieldDefinition["audio-sample-rate"];
            }
            catch
            {
                AudioSampleRate = DefaultAudioSampleRate;
            }

            try
            {
                AudioQuality = (int) fieldDefinition["audio-quality"];
                // Same 10 to 100 range as video quality; e.g. 150 becomes 50.
                if (AudioQuality < 10 || AudioQuality > 100)
                {
                    AudioQuality = 50;
                }
            }
            catch 
            {
                AudioQuality = DefaultAudioQuality;
            }

            try
            {
                MaxDuration = (int) fieldDefinition["max-duration"];
                // Zero or negative durations become 60, as does a missing key.
                if (MaxDuration < 1)
                {
                    MaxDuration = DefaultMaxDuration;
                }
            }
            catch 
            {
                MaxDuration = DefaultMaxDuration;
            }
        }

        /// <summary>
        /// Convert.ToString makes a missing recording read as an empty string, which the
        /// IsNullOrEmpty check in LoadData relies on.
        /// </summary>
        public new string Value 
        {
            get
            {
                return Convert.ToString(base.Value);
            }

            set 
            {
                base.Value = value;
            }
        }

        /// <summary>
        /// The field key holds only the "video/mp4" marker. The recording goes under
        /// media.&lt;Name&gt;, and the other entries of an existing media object are kept.
        /// </summary>
        public override void Update (JObject data)
        {
            data.UpdateKey(Name, "video/mp4");

            var media = data["media"] as JObject ?? new JObject();
            media.UpdateKey(Name, Value);

            data.UpdateKey("media", media);
        }

		/// <summary>
		/// The second path is tried only when the first yields null or an empty string.
		/// </summary>
		protected override void LoadData(string pageName)
		{
			base.LoadData(pageName);

			string theRoute = $"media.{pageName}.{Name}";
            Value = GetMedia(theRoute);
            if (string.IsNullOrEmpty(Value))
            {
                theRoute = $"{pageName}.media.{Name}";
                Value = GetMedia(theRoute);
            }
		}

        /// <summary>
        /// Returns the token text at path in Context.Data, or null when the path does not resolve.
        /// </summary>
        private string GetMedia(string path)
        {
            var routeTokenReference = Context.Data.SelectToken(path);
            if (routeTokenReference == null)
            {
                return null;
            }

            return routeTokenReference.ToString();
        }
    }
}
