/*
 * A GridLayout whose children are built from a bound ItemsSource through an MvvmCross adapter. The
 * adapter raises DataSetChanged, and AdapterOnDataSetChanged updates the children from that
 * change. Children removed from the grid have their bindings cleared. ItemsSource and
 * ItemTemplateId only forward to the current adapter, and replacing the adapter carries both over.
 */
using System.Collections;
using System.Collections.Specialized;

using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.Bindings;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Cirrious.MvvmCross.Binding.Attributes;

using GridLayout = Android.Widget.GridLayout;

namespace Ixnovik.Android
{
	public class MvxGridLayout : GridLayout, IMvxWithChangeAdapter
	{
		private IMvxAdapterWithChangedEvent _adapter;

		public MvxGridLayout(Context context, IAttributeSet attrs)
			: this(context, attrs, new MvxAdapterWithChangedEvent(context))
		{
		}

		public MvxGridLayout(Context context, IAttributeSet attrs, IMvxAdapterWithChangedEvent adapter)
			: base(context, attrs)
		{
			// The template id comes from the layout attributes. With a null adapter it is read but
			// not kept.
			var template = MvxAttributeHelpers.ReadListItemTemplateId(context, attrs);
			if (adapter != null)
			{
				Adapter = adapter;
				Adapter.ItemTemplateId = template;
			}
			ChildViewRemoved += OnChildViewRemoved;
		}

		public void AdapterOnDataSetChanged(object sender, NotifyCollectionChangedEventArgs eventArgs)
		{
			this.UpdateDataSetFromChange(sender, eventArgs);
		}

		private void OnChildViewRemoved(object sender, ViewGroup.ChildViewRemovedEventArgs childViewRemovedEventArgs)
		{
			// Only children that own a binding context have bindings to clear; other children are
			// ignored.
			var owner = childViewRemovedEventArgs.Child as IMvxBindingContextOwner;
			if (owner == null)
				return;

			owner.ClearAllBindings();
		}

		public IMvxAdapterWithChangedEvent Adapter
		{
			get { return _adapter; }
			protected set
			{
				// Order matters here. The old adapter is unsubscribed first, so later changes on
				// it, including the clearing below, no longer reach this grid. Its items and
				// template are copied to the new adapter before its ItemsSource is cleared.
				var existing = _adapter;
				if (existing == value)
					return;

				if (existing != null)
				{
					existing.DataSetChanged -= AdapterOnDataSetChanged;
					if (value != null)
					{
						value.ItemsSource = existing.ItemsSource;
						value.ItemTemplateId = existing.ItemTemplateId;
					}
				}
				_adapter = value;
				if (_adapter != null)
				{
					_adapter.DataSetChanged += AdapterOnDataSetChanged;
				}
				else
				{
					MvxBindingTrace.Warning("Setting Adapter to null is not recommended - you amy lose ItemsSource binding when doing this");
				}

				if (existing != null)
				{
					existing.ItemsSource = null;
				}
			}
		}

		[MvxSetToNullAfterBinding]
		public IEnumerable ItemsSource
		{
			get
			{
				// Reads through Adapter, so an adapter must be set.
				return Adapter.ItemsSource;
			}

			set
			{
				Adapter.ItemsSource = value;
			}
		}

		public int ItemTemplateId
		{
			get
			{
				return Adapter.ItemTemplateId;
			}

			set
			{
				Adapter.ItemTemplateId = value;
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Explicit disposal drops both event subscriptions. The adapter itself is left alone.
			if (disposing)
			{
				if (_adapter != null)
				{
					_adapter.DataSetChanged -= AdapterOnDataSetChanged;
				}
				ChildViewRemoved -= OnChildViewRemoved;
			}

			base.Dispose(disposing);
		}
	}
}
