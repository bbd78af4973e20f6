/*
 * One-way binding that sets an ImageView's picture from a drawable resource named by the bound
 * value.
 */
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.Droid.Target;
using System;

namespace Ixnovik.Android.Bindings
{
	public class ImageViewBinding : MvxAndroidTargetBinding
	{

		public ImageViewBinding (ImageView imageView) : base (imageView)
		{
			
		}

		protected override void SetValueImpl (object target, object value)
		{
			// SetValue is overridden without calling the base, so this method is not reached from
			// it.
			throw new System.NotImplementedException ();
		}

		public override void SetValue (object value)
		{
			// A null value leaves the current image in place.
			if (value == null) {
				return;
			}

			var imageview = Target as ImageView;
            var context = imageview.Context;
            // Looks up the value's string form as a drawable name in the app package;
            // GetIdentifier returns 0 when no such resource exists.
            var id = context.Resources.GetIdentifier(value.ToString(), "drawable", context.PackageName);
            imageview.SetImageResource(id);
		}

		public override System.Type TargetType {
			get {
				return typeof(string);
			}
		}

		public override MvxBindingMode DefaultMode {
			get { return MvxBindingMode.OneWay; }
		}
	}
}
