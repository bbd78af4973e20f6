/*
 * A fragment that shows the MyProgress layout bound to a MyProgressViewModel.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Droid.FullFragging.Core;
using Ixnovik.Android.Fragments;
using Ixnovik.Core;

using Android.Support.V4.Widget;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Ixnovik.Core.DataModel;
using CustomForms.Core.Fields;
using Cirrious.MvvmCross.Droid.FullFragging.Fragments;

namespace Ixnovik.Android
{
	public class MyProgressFragment : MvxBaseFragment
	{
		protected View contentView;

		/// <summary>
		/// Casts the base view model, so this is null if the base holds another type.
		/// </summary>
		public new MyProgressViewModel ViewModel
		{
			get => base.ViewModel as MyProgressViewModel;
			set => base.ViewModel = value;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// The binding context must exist before BindingInflate, which binds the inflated views
			// to it.
			this.EnsureBindingContextIsSet(savedInstanceState);
			// Inflated with no parent, so the root is not attached to container here; the fragment
			// system attaches the returned view.
			contentView = this.BindingInflate(Resource.Layout.MyProgress, null);
			return contentView;
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();
		}
	}
}
