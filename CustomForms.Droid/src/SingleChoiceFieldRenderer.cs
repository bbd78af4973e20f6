/*
 * Renders a single-choice field as a labelled SingleChoiceSpinner. The spinner starts at the
 * field's SelectedIndex, and each selection writes the value at the chosen position back to the
 * field.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.App;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using CustomForms.Core.Events;
using CustomForms.Core.Fields;
using CustomForms.Droid.UI;

namespace CustomForms.Droid
{
	public class SingleChoiceFieldRenderer : FieldRenderer, AdapterView.IOnItemSelectedListener
	{
        protected SingleChoiceField Field => base.Field as SingleChoiceField;

        public SingleChoiceFieldRenderer (Context context, CustomField field)
			: base(context, field)
        {
            ViewGroup root = RootElement as ViewGroup;
            var tvName = new ThemedTextView(context);
            tvName.Text = Label;
            root.AddView(tvName);
            root.AddView(Element);
        }

        void AdapterView.IOnItemSelectedListener.OnItemSelected(AdapterView parent, View view, int position, long id)
        {
            OnElementChanged(parent, new EventArgs());
        }

        void AdapterView.IOnItemSelectedListener.OnNothingSelected(AdapterView parent)
        {
        }

        public override void OnElementChanged(object sender, EventArgs args)
        {
            var spinner = sender as SingleChoiceSpinner;
            // The spinner position indexes Values, so Options and Values must line up: choosing
            // position 1 stores Values[1].
            Value = Field.Values[spinner.SelectedItemPosition];
            base.OnElementChanged(sender, args);
        }

        /// <summary>
        /// Overridden as a no-op, so field updates do not change the spinner.
        /// </summary>
        public override void OnFieldChanged(object sender, ValueChangedArgs args)
        {
        }

        protected override void CreateElement()
        {
            // Options supply the shown text; SelectedIndex sets the initial position.
            var items = Field.Options.Select(item => item.ToString()).ToArray();
            SingleChoiceSpinner spinner = 
                new SingleChoiceSpinner(Context, items, Field.SelectedIndex);
            spinner.OnItemSelectedListener = this;
            Element = spinner;
        }
	}
}
