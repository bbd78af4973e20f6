/*
 * Renders a labelled spinner whose entries are the string forms of Field.Options. Selecting an
 * entry takes its position, looks up the value at that position in Field.Values, and stores it as
 * Value, so Options and Values are matched by position. ThemedTextView wraps a context in a theme
 * so a style applies to a plain TextView; the renderers here use it for labels and read-only
 * texts.
 */
using System;
using System.Linq;
using static Android.Widget.AdapterView;
using CustomForms.Core.Fields;
using Android.Widget;
using Android.Content;
using Android.Runtime;
using Android.Views;

namespace CustomForms.Droid
{
    public class DropdownFieldRenderer : FieldRenderer, IOnItemSelectedListener
    {
        protected DropdownField Field {
            get { return base.Field as DropdownField; }
        }

        public DropdownFieldRenderer (Context context, CustomField field) : base(context, field)
        {
            var container = RootElement as ViewGroup;
            var label = new ThemedTextView(context) { Text = this.Label };
            container.AddView(label);
            container.AddView(Element);
        }

        void IOnItemSelectedListener.OnItemSelected (AdapterView parent, View view, int position, long id)
        {
            // The spinner is passed as the sender so OnElementChanged can read its selected
            // position.
            OnElementChanged (parent, new EventArgs ());
        }

        void IOnItemSelectedListener.OnNothingSelected (AdapterView parent)
        {
        }

        public override void OnElementChanged (object sender, EventArgs args)
        {
            var view = sender as Spinner;
            // The position indexes Values, so Values needs at least as many entries as Options.
            Value = Field.Values [view.SelectedItemPosition];
            base.OnElementChanged (sender, args);
        }

        protected override void CreateElement ()
        {
            // SimpleListItem1 lays out the closed spinner and SimpleSpinnerDropDownItem lays out
            // the open list.
            var adapter = new ArrayAdapter<string> (Context, Android.Resource.Layout.SimpleListItem1, Field.Options.Select (item => item.ToString ()).ToArray ());
            adapter.SetDropDownViewResource (Android.Resource.Layout.SimpleSpinnerDropDownItem);

            var spinner = new Spinner (Context) {
                OnItemSelectedListener = this,
                Adapter = adapter,
            };
            // The initial selection is the position of the current value within Values.
            spinner.SetSelection (Field.Values.IndexOf (Field.Value));
            Element = spinner;
        }
    }

    public class ThemedTextView : TextView
    {
        /// <summary>
        /// Without an explicit style, the default label style is used.
        /// </summary>
        public ThemedTextView (Context context) : base(new ContextThemeWrapper (context, CustomForm.StyleLabel))
        {
        }

        public ThemedTextView (Context context, int style) : base(new ContextThemeWrapper (context, style))
        {
        }
    }
}
