/*
 * Relays the fragment lifecycle to a BaseViewModel. OnCreate follows the base call, while OnShow,
 * OnHide and OnClose come before the base OnResume, OnPause and OnDestroy. View models of other
 * types are left alone.
 */
using Android.Runtime;
using Cirrious.MvvmCross.Droid.FullFragging.Fragments;
using Ixnovik.Core;

namespace Ixnovik.Android.Fragments
{
	public class MvxBaseFragment : MvxFragment
	{
		public override void OnCreate(global::Android.OS.Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			var viewModel = ViewModel as BaseViewModel;

			if (viewModel != null)
				viewModel.OnCreate();
		}

		public override void OnDestroy()
		{
			var viewModel = ViewModel as BaseViewModel;

			if (viewModel != null)
				viewModel.OnClose();

			base.OnDestroy();
		}

		public override void OnPause()
		{
			var viewModel = ViewModel as BaseViewModel;

			if (viewModel != null)
				viewModel.OnHide();

			base.OnPause();
		}

		public override void OnResume()
		{
			var viewModel = ViewModel as BaseViewModel;

			if (viewModel != null)
				viewModel.OnShow();

			base.OnResume();
		}
	}
}
