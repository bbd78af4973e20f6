/*
 * Audio recording field. The constructor reads the sample rate, quality, maximum duration and
 * source from the field definition. Each falls back to a default when its key is missing or cannot
 * be converted, and quality and duration also do so when out of range. The recording is held as a
 * string Value. LoadData looks it up in the shared Context.Data under either of two paths. Update
 * writes an "audio/mpeg" marker under the field name and puts the recording itself inside a
 * "media" object.
 */
using System;
using CustomForms.Core.Constants;
using CustomForms.Core.Extensions;
using CustomForms.Core.Abstractions;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Fields
{
    public class AudioField : CustomField
    {
        /// <summary>
        /// Used when "quality" is missing, not an integer, or outside 1 to 100.
        /// </summary>
        public const int DefaultQuality = 50;
        public const int DefaultMaxDuration = 60;

        public static readonly string MicSource = "mic";
        public static readonly string RawSource = "raw";
        public static readonly int DefaultSampleRate = 24;

        public string AudioSource { get; set; }
        public int SampleRate { get; set; }
        public int Quality { get; set; }
        public int MaxDuration { get; set; }

        public AudioField(Context context, string pageName, JToken fieldDefinition) : base(context, pageName, fieldDefinition)
        {
            try
            {
                // A missing key makes the int cast throw, which leads to the default; any integer
                // present, even 0 or negative, is kept.
                SampleRate = (int) fieldDefinition["sample-rate"];
            }
            catch
            {
                SampleRate = DefaultSampleRate;
            }

            try
            {
                Quality = (int) fieldDefinition["quality"];
                // e.g. 0 or 150 becomes 50, while 1 and 100 are kept.
                if (Quality < 1 || Quality > 100)
                {
                    Quality = DefaultQuality;
                }
            }
            catch
            {
                Quality = DefaultQuality;
            }

            try
            {
                MaxDuration = (int) fieldDefinition["max-duration"];
                // e.g. 0 or -5 becomes 60.
                if (MaxDuration < 1)
                {
                    MaxDuration = DefaultMaxDuration;
                }
            }
            catch 
            {
                MaxDuration = DefaultMaxDuration;
            }

            try
            {
                // A missing or empty "source" becomes MicSource; any other string, RawSource
                // included, is kept as given.
                AudioSource = (string) fieldDefinition["source"];
                if (string.IsNullOrEmpty(AudioSource))
                {
                    AudioSource = AudioField.MicSource;
                }
            }
            catch
            {
                AudioSource = AudioField.MicSource;
            }
        }

        /// <summary>
        /// String view of the base value; Convert.ToString turns a null base value into an empty
        /// string, which LoadData's IsNullOrEmpty check sees as empty.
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

        public override void Update (JObject data)
        {
            // The field's own key holds only the MIME marker, while the recording goes under
            // media.<Name>.
            data.UpdateKey(Name, "audio/mpeg");

            // An existing media object is reused so other fields' entries in it survive; a missing
            // or non-object entry is replaced by a new object.
            var media = data["media"] as JObject ?? new JObject();
            media.UpdateKey(Name, Value);

            data.UpdateKey("media", media);
        }

		/// <summary>
		/// Tries media.&lt;page&gt;.&lt;name&gt; first and falls back to
		/// &lt;page&gt;.media.&lt;name&gt; only when the first gives nothing or an empty string.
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
        /// Returns the text of the token at path in Context.Data, or null when the path does not
        /// resolve.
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
