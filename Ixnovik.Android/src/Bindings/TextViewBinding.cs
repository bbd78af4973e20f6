/*
 * One-way binding that shows a ValidationItem on a text field. Its ErrorMessage becomes the
 * field's error text and, when RequestFocus is set, the field takes focus.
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
	public class TextViewBinding : MvxAndroidTargetBinding
	{

		public TextViewBinding (EditText editText) : base (editText)
		{

		}

		protected override void SetValueImpl(object target, object value)
		{
			throw new System.NotImplementedException();
		}

		public override void SetValue(object value)
		{

			if(value == null)
			{
				return ;
			}
			// The value is expected to be a ValidationItem. On Android an Error of null clears the
			// error indicator.
			var validation = value as ValidationItem;

			var view = Target as TextView;
			view.Error = validation.ErrorMessage;

			// Focus is requested only after the error text is in place.
			if(validation.RequestFocus)
			{
				view.RequestFocus();
			}
		}

		public override System.Type TargetType
		{
			get { return typeof(System.Collections.Generic.Dictionary<string, string>); }
		}

		public override MvxBindingMode DefaultMode
		{
			get { return MvxBindingMode.OneWay; }
		}
	}
}
