/*
 * Photo capture field built on MediaField. The constructor reads "resolution", keeping only 480,
 * 720 or 1080, and "quality", clamped to the range 10 to 90. Either one gets its default when its
 * key is missing or is not an integer. Update writes an "image/jpeg" marker under the field name
 * and the held media inside a "media" object of the data it is given.
 */
using System;
using CustomForms.Core.Constants;
using CustomForms.Core.Extensions;
using CustomForms.Core.Abstractions;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Fields
{
    public class PhotoField : MediaField
    {
        public const int DefaultResolution = 480;
        public const int DefaultQuality = 75;

        public int Resolution { get; set; }
        public int Quality { get; set; }

        public PhotoField(Context context, string pageName, JToken fieldDefinition) : base(context, pageName, fieldDefinition)
        {
            try
            {
                Resolution = (int) fieldDefinition["resolution"];
                // e.g. 0 or -1 becomes 480, and so does any other value besides 480, 720 and 1080,
                // such as 600.
                if (Resolution  < 1)
                {
                    Resolution  = DefaultResolution;
                }
                else if (Resolution != DefaultResolution && Resolution != 720 && Resolution != 1080)
                {
                    Resolution = DefaultResolution;
                }
            }
            catch 
            {
                Resolution = DefaultResolution;
            }

            try
            {
                Quality = (int) fieldDefinition["quality"];
                // Clamped rather than reset: 95 becomes 90 and 5 becomes 10, while a missing key
                // gives 75.
                if (Quality > 90)
                {
                    Quality = 90;
                }
                else if (Quality < 10)
                {
                    Quality = 10;
                }
            }
            catch
            {
                Quality = DefaultQuality;
            }
        }

        /// <summary>
        /// Reads MediaField's Value, that is the held media, with a null turned into an empty
        /// string.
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
        /// Writes into the given data object, keeping the other entries of an existing media object
        /// there and creating one when absent.
        /// </summary>
        public override void Update (JObject data)
        {
            data.UpdateKey(Name, "image/jpeg");

            var media = data["media"] as JObject ?? new JObject();
            media.UpdateKey(Name, Value);

            data.UpdateKey("media", media);
        }
    }
}
