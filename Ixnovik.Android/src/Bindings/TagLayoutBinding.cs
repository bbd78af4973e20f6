/*
 * Binding that hands either a tag list or a tag-attribution collection to a TagLayout, choosing
 * the property by the value's runtime type.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.Droid.Target;
using Ixnovik.Core.DataModel;
using System;
using Android.Content;
using Android.Content.Res;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Ixnovik.Android.Bindings
{
	public class TagLayoutBinding : MvxAndroidTargetBinding
	{
		public TagLayoutBinding(TagLayout tagLayout)
		: base(tagLayout)
		{
		}

		protected override void SetValueImpl(object target, object value)
		{
			throw new NotImplementedException();
		}

		public override void SetValue(object value)
		{
            if (value == null)
            {
                return;
            }

			var view = Target as TagLayout;
			// The types are checked in order, so a value matching IEnumerable<Tag> goes to Tags
			// before the attribution branch is tried. A null value, or any type matching neither
			// branch, changes nothing.
			if (value is IEnumerable<Tag>)
			{
				view.Tags = value as IEnumerable<Tag>;
			}
            else if (value is ObservableCollection<TagAttribution>) 
            {
                // The collection instance itself is assigned, not a copy of its items.
                view.TagAttributions = value as ObservableCollection<TagAttribution>;
            }

		}

		public override Type TargetType
		{
			get { return typeof(object); }
		}

		public override MvxBindingMode DefaultMode
		{
			get { return MvxBindingMode.TwoWay; }
		}
	}
}
