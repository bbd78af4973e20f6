/*
 * One-way binding that writes a bound integer into a ProgressBar's primary progress.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.Droid.Target;
using Ixnovik.Core.Validations;
using System;
using Android.Content;
using Android.Content.Res;

namespace Ixnovik.Android.Bindings
{
	public class ProgressBarPrimaryBinding : MvxAndroidTargetBinding
	{

		public ProgressBarPrimaryBinding (ProgressBar view) : base (view)
		{

		}

		protected override void SetValueImpl (object target, object value)
		{
			throw new System.NotImplementedException ();
		}

		public override void SetValue (object value)
		{

			// A null value keeps the current progress.
			if (value == null) {
				return;
			}
				
			// Only a boxed int is applied: 42 sets Progress to 42, while the string "42" or a long
			// is ignored, even though TargetType reports string.
			if (value is int) {
				var view = Target as ProgressBar;
				view.Progress = (int)value;
			}
		}

		public override System.Type TargetType {
			get { return typeof(string); }
		}

		public override MvxBindingMode DefaultMode {
			get { return MvxBindingMode.OneWay; }
		}
	}
}
