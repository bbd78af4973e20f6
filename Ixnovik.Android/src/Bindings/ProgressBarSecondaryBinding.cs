/*
 * One-way binding like the primary-progress one, but it writes a ProgressBar's secondary progress.
 */
using Android.Widget;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.Droid.Target;
using System;
using Microsoft.AppCenter.Crashes;

namespace Ixnovik.Android.Bindings
{
	public class ProgressBarSecondaryBinding : MvxAndroidTargetBinding
	{

		public ProgressBarSecondaryBinding (ProgressBar view) : base (view)
		{

		}

		protected override void SetValueImpl (object target, object value)
		{
			throw new System.NotImplementedException ();
		}

		public override void SetValue (object value)
		{
			if (value == null) {
				return;
			}

			// Only a boxed int is applied, so 30 sets SecondaryProgress to 30; any other type
			// leaves it unchanged.
			if (value is int) {
				var view = Target as ProgressBar;
				view.SecondaryProgress = (int)value;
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
