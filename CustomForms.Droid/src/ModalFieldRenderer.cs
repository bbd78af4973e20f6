/*
 * Renders a modal field as a black-text button that opens a dialog listing the modal's sub-fields,
 * each built through Factory. Pressing the dialog's Ok button runs OnElementChanged. That copies
 * the modal's data into Value, notifies the base renderer and puts an accept icon on the button.
 * Factory receives Context cast to Activity.
 */
using System;
using Android.App;
using Android.Content;
using Android.Widget;
using Android.Views;
using CustomForms.Core.Fields;
using CustomForms.Core;
using CustomForms.Droid.Extensions;

namespace CustomForms.Droid
{
    public class ModalFieldRenderer : FieldRenderer
    {
        private BlackTextButton button { get; set; }
        protected ModalField Field => base.Field as ModalField;
        protected Activity Activity => Context as Activity;
        protected CustomForm CustomForm => Context as CustomForm;

        public ModalFieldRenderer(
            Context context,
            CustomForms.Core.Fields.CustomField field) : base(context, field)
        {
            // Element is added to the root here, and this cast requires the root to be a
            // LinearLayout.
            var rootElement = RootElement as LinearLayout;
            rootElement.AddView(Element);
        }

        public override void OnElementChanged(object sender, EventArgs args)
        {
            Value = Field.Modal.Data;
            base.OnElementChanged(sender, args);
            SetCheck();
        }

        protected override void CreateElement()
        {
            button = new BlackTextButton(Context);
            button.Text = Field.Label;
            button.Click += ShowModal;

            Element = button;
        }

        private void SetCheck()
        {
            // The root's first child is the button added in the constructor.
            var rootElement = ((RootElement as ViewGroup).GetChildAt(0) as Button);
            rootElement.SetCompoundDrawablesWithIntrinsicBounds(0, 0, Resource.Drawable.ic_modal_accept, 0);
        }

        private void ShowModal(object sender, EventArgs args)
        {
            var ad = new AlertDialog.Builder(Context);
            float dens = Application.Context.Resources.DisplayMetrics.Density;

            // Converts 14 dp to pixels, rounded: at density 1.5 this is (int)21.5 = 21 px.
            int dp14 = (int)(14 * dens + 0.5f);

            var scroll = new ScrollView(Context);
            var layout = new LinearLayout(Context) { Orientation = Orientation.Vertical };
            layout.SetPadding(dp14, dp14, dp14, dp14);
            scroll.AddView(layout);

            foreach (var item in Field.Modal.Fields)
            {
                // Sub-field renderers are built anew each time the dialog opens.
                var renderer = Factory.CreateElement(Activity, item);
                layout.AddView(renderer.RootElement);
            }

            ad.SetTitle(Field.Label);
            ad.SetView(scroll);
            ad.SetPositiveButton("Ok", OnElementChanged);

            var dialog = ad.Create();



            dialog.Show();
        }

        protected override void Dispose(bool disposing)
        {
            button.Click -= ShowModal;
            base.Dispose(disposing);
        }
    }
}
