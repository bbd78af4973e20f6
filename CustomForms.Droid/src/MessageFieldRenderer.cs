/*
 * Shows a field's label as a single read-only TextView that is both RootElement and Element, and
 * reports that text as its Value.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using CustomForms.Core.Fields;
using CustomForms.Droid.UI;

namespace CustomForms.Droid
{
	public class MessageFieldRenderer : FieldRenderer
	{
        /// <summary>
        /// The value is the displayed text, not the field's stored value.
        /// </summary>
        public override Object Value => (Element as TextView).Text;

        public MessageFieldRenderer (Context context, CustomField field)
			: base(context, field)
        {
            
        }

        protected override void CreateRootElement()
        {
            var tv = new TextView(Context);
            tv.Text = Label;
            RootElement = tv;
        }

        /// <summary>
        /// Element and root are the same view, so SetReadOnly enables or disables the label itself.
        /// </summary>
        protected override void CreateElement()
        {
            Element = RootElement;
        }
	}
}
