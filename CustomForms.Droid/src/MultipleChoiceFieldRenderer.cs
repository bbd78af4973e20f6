/*
 * Renders a multiple-choice field as a labelled MultipleChoiceSpinner. The initial checks come
 * from matching the field's current values against its Values list. On selection, the values whose
 * flags are set are pushed to the field.
 */
using System;
using System.Collections.Generic;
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
using CustomForms.Core.Fields;
using CustomForms.Droid.UI;

namespace CustomForms.Droid
{
    public class MultipleChoiceFieldRenderer : FieldRenderer, AdapterView.IOnItemSelectedListener
    {
        /// <summary>
        /// The spinner's selection flags, not the chosen values.
        /// </summary>
        public override Object Value => (Element as MultipleChoiceSpinner).Selected;
        protected MultipleChoiceField Field => base.Field as MultipleChoiceField;

        public MultipleChoiceFieldRenderer(Context context, CustomField field)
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
            var spinner = sender as MultipleChoiceSpinner;
            // Nothing is pushed while the spinner reports no flags.
            if(spinner.Selected.Count != 0)
            {
                // Keeps each value whose index is flagged; with Values [a, b, c] and flags [true,
                // false, true], the result is a and c. The filter is lazy, so it reads the flags
                // when enumerated.
                var value = Field.Values.Where((item, index) => 
                {
                    return spinner.Selected[index];
                });
                Field.UpdateValue(value, CustomForms.Core.Events.Actor.Element);
            }
        }

        protected override void CreateElement()
        {
            var items = new string[0];
            var selected = new bool[0];
            try {
                if(Field.Value != null) {
                    // Values are compared as strings: a stored "b" checks every entry of Values
                    // whose string form is "b".
                    var options = (Field.Value as IEnumerable<object>).Select(item => item.ToString()).ToList();
                    selected = Field.Values.Select(item => options.Contains(item.ToString())).ToArray();
                }
                items = Field.Options.Select(item => item.ToString()).ToArray();
            }
            catch(ArgumentNullException) {
                selected = new bool[0];
                items = new string[0];
            }
            MultipleChoiceSpinner spinner = new MultipleChoiceSpinner(Context, items, selected);
            spinner.OnItemSelectedListener = this;
            Element = spinner;
        }
    }
}
