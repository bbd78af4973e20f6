/*
 * Binding that sets a view's background from a colour string.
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
	public class ViewBinding : MvxAndroidTargetBinding
	{
		public ViewBinding(View view) : base (view)
		{
			
		}

		protected override void SetValueImpl(object target, object value)
		{
			throw new NotImplementedException();
		}

		public override void SetValue(object value)
		{
			if(value == null)
			{
				return;
			}

			var target = Target as View;
			// Color.ParseColor takes forms such as "#FF0000" (opaque red) or "#80FF0000"
			// (half-transparent red) and throws on text it cannot parse. A value that is not a
			// string becomes null here.
			var color = Color.ParseColor(value as string);
			target.SetBackgroundColor(color);
		}

		public override Type TargetType
		{
			get
			{
				return typeof(object);
			}
		}

		public override MvxBindingMode DefaultMode
		{
			get { return MvxBindingMode.TwoWay; }
		}
	}
}
