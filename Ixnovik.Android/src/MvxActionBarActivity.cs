/*
 * Abstract base for the app's action-bar activities. The constructor creates an MvvmCross binding
 * context, and DataContext and ViewModel both read and write through it. Layouts are inflated with
 * bindings attached. Lifecycle calls are forwarded to the view model's BaseViewModel hooks: create
 * and resume after the base call, pause and destroy before it. The up button and view clicks act
 * as back.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Cirrious.CrossCore.Core;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Cirrious.MvvmCross.Droid.Views;
using Cirrious.MvvmCross.ViewModels;
using Ixnovik.Core;

namespace Ixnovik.Android
{
	public abstract class MvxActionBarActivity : MvxActionBarEventSourceActivity, IMvxAndroidView, IMvxLayoutInflater, IMvxBindingContextOwner, View.IOnClickListener
	{
		protected MvxActionBarActivity()
		{
			// Created in the constructor so DataContext and ViewModel work before OnCreate runs.
			BindingContext = new Cirrious.MvvmCross.Binding.Droid.BindingContext.MvxAndroidBindingContext(this, this);
			this.AddEventListeners();
		}

		public object DataContext
		{
			get { return BindingContext.DataContext; }
			set { BindingContext.DataContext = value; }
		}

		public IMvxViewModel ViewModel
		{
			get { return DataContext as IMvxViewModel; }
			// The model is stored on the binding context first, then OnViewModelSet runs, so
			// subclasses can inflate bound layouts with the model already in place.
			set { DataContext = value; OnViewModelSet(); }
		}

		protected override void OnCreate(global::Android.OS.Bundle bundle)
		{
			// ViewModel must be a BaseViewModel here and in the other lifecycle overrides;
			// otherwise the as-cast yields null and the hook call throws.
			base.OnCreate(bundle);
            (ViewModel as BaseViewModel).OnCreate();
		}

		protected override void OnResume()
		{
			base.OnResume();
			(ViewModel as BaseViewModel).OnShow();
		}

		protected override void OnPause()
		{
            (ViewModel as BaseViewModel).OnHide();
			base.OnPause();
		}

		protected override void OnDestroy()
		{
            (ViewModel as BaseViewModel).OnClose();
			base.OnDestroy();
		}

		public void MvxInternalStartActivityForResult(Intent intent, int requestCode)
		{
			base.StartActivityForResult(intent, requestCode);
		}

		public IMvxBindingContext BindingContext { get; set; }

		public override void SetContentView(int layoutResId)
		{
			// Inflating through the binding context attaches the layout's bindings to the current
			// DataContext.
			var view = this.BindingInflate(layoutResId, null);
			SetContentView(view);
		}

		protected virtual void OnViewModelSet()
		{
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			// The action bar home/up button behaves exactly like the back key.
			if (item.ItemId == global::Android.Resource.Id.Home)
			{
				base.OnBackPressed();
				return true;
			}
			return base.OnOptionsItemSelected(item);
		}

		public void OnClick(View v)
		{
			base.OnBackPressed();
		}
	}
}
