/*
 * Lays out a label and a compound button in one RelativeLayout row, with the button pinned to the
 * right and centred vertically. The class is abstract and never creates the button itself: it
 * takes it from Element. Checked-state changes flow through OnElementChanged, which stores them
 * into Value before the base handling runs. After the first layout pass, the label width is set to
 * the screen width minus the button width and a margin, so a long label stays out of the button's
 * space.
 */
using System;
using CustomForms.Core.Fields;
using Android.Widget;
using Android.Content;
using Android.Views;
using Android.Runtime;

namespace CustomForms.Droid
{
    public abstract class BooleanFieldRenderer : FieldRenderer
    {
        private CompoundButton booleanElement { get; set; }

        public BooleanField Field {
            get { return base.Field as BooleanField; }
        }

        public BooleanFieldRenderer (Context context, CustomField field) : base(context, field)
        {
            var container = RootElement as ViewGroup;
            var label = new ThemedTextView(context) { Text = this.Label };
            // Element must be a CompoundButton; any other type leaves booleanElement null, and the
            // lines below depend on it.
            booleanElement = Element as CompoundButton;
            var layoutParams = new RelativeLayout.LayoutParams (ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            layoutParams.AddRule (LayoutRules.AlignParentRight);
            layoutParams.AddRule(LayoutRules.CenterVertical);
            booleanElement.LayoutParameters = layoutParams;
            // The handler is attached before Checked is set, so if the stored value differs from
            // the button's current state, that assignment raises CheckedChange and runs
            // OnElementChanged.
            booleanElement.CheckedChange += OnElementChanged;
            booleanElement.Checked = Field.Value;

            // this is the hackish part, as we must wait for the booleanElement to reflow with its content (text)
            // we must wait 1 marginal cycle, until the view reports its width after IsChecked changes
            // only then can we calculate the right label width downstream and give the element space for the label
            label.Post(() => {
                var windowManager = Context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
                var displayMetrics = new Android.Util.DisplayMetrics();
                windowManager.DefaultDisplay.GetMetrics(displayMetrics);
         
                // Worked example: a screen 1080 px wide, a button 200 px wide and a scaled density
                // of 3 give 1080 - 200 - 72 = 808 px for the label. The screen width is used, not
                // the container's width.
                var width = displayMetrics.WidthPixels - booleanElement.Width - (24 * displayMetrics.ScaledDensity);
                var layoutParams2 = new RelativeLayout.LayoutParams((int)width, ViewGroup.LayoutParams.WrapContent);
                label.LayoutParameters = layoutParams2;
            });

            container.AddView(label);
            // The button's AlignParentRight rule keeps it at the right edge even though it is
            // added after the label.
            container.AddView(booleanElement);
        }

        public override void OnElementChanged (object sender, EventArgs args)
        {
            // args must be CheckedChangeEventArgs, which is what the CheckedChange subscription
            // delivers.
            Value = (args as CompoundButton.CheckedChangeEventArgs).IsChecked;
            base.OnElementChanged (sender, args);
        }

        protected override void CreateRootElement ()
        {
            var root = new RelativeLayout (Context);
            // The width is MatchParent so that AlignParentRight reaches the right edge of the
            // whole row.
            root.LayoutParameters = new RelativeLayout.LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            RootElement = root;
        }

        protected override void Dispose (bool disposing)
        {
            booleanElement.CheckedChange -= OnElementChanged;
            base.Dispose (disposing);
        }
    }
}
