/*
 * Base for media fields that keep the captured media in a private string and store only an
 * "image/jpeg" marker as the field's own value. UpdateValue copies the media into Context.Data
 * under media.<page>.<name> and then passes the marker to the base. LoadData reads the media back
 * from either of two paths.
 */
using System;
using CustomForms.Core.Events;
using CustomForms.Core.Constants;
using CustomForms.Core.Extensions;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Fields
{
    public abstract class MediaField : CustomField
    {
        private string realValue;

        public MediaField(Context context, string pageName, JToken fieldDefinition) : base(context, pageName, fieldDefinition)
        {
        }

        public string Value
        {
            get
            {
                return realValue;
            }
            set
            {
                realValue = value;
            }
        }


        /// <summary>
        /// e.g. "abc" replaces realValue and is written to media.&lt;page&gt;.&lt;name&gt;; "" or
        /// "image/jpeg" keeps the earlier media, which is still written out again.
        /// </summary>
        public override void UpdateValue(object value, Actor actor)
        {
            // An empty incoming value, or the marker itself, keeps the previously held media.
            if (!string.IsNullOrEmpty(Convert.ToString(value)) && !Convert.ToString(value).Equals("image/jpeg"))
            {
                realValue = Convert.ToString(value);
            }

            // Nothing is written until some media has been held.
            if (string.IsNullOrEmpty(realValue) || realValue.Equals("image/jpeg"))
            {
                return;
            }

            // Existing media and page objects are reused so other pages' and fields' entries
            // survive; both are written back in case they were newly created.
            var data = Context.Data["media"] as JObject ?? new JObject();
            var page = data[PageName] as JObject ?? new JObject();
            page.UpdateKey(Name, realValue);
            data.UpdateKey(PageName, page);
            Context.Data.UpdateKey("media", data);
            // The base value records only the marker, never the media data.
            base.UpdateValue("image/jpeg", actor);
        }

		/// <summary>
		/// Sets realValue directly rather than through UpdateValue, so the lookup itself writes
		/// nothing back to Context.Data.
		/// </summary>
		protected override void LoadData(string pageName)
		{
			base.LoadData(pageName);

			string theRoute = $"media.{pageName}.{Name}";
            realValue = GetMedia(theRoute);
            // The second path, <page>.media.<name>, is tried only when the first yields null or
            // empty.
            if (string.IsNullOrEmpty(Value))
            {
                theRoute = $"{pageName}.media.{Name}";
                realValue = GetMedia(theRoute);
            }
		}

        protected string GetMedia(string path)
        {
            return Context.Data.SelectToken(path)?.ToString();
        }
    }
}
