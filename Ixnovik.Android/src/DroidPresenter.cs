/*
 * Shows view models the normal MvvmCross way, except CustomFormViewModel requests, which open the
 * CustomForms renderer activity instead. Request parameters become string extras, which
 * IxnovikCustomForm and OpportunityListRenderer read back by key, such as formId.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using CustomForms.Core.Fields;
using CustomForms.Droid;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Droid.Platform;
using Cirrious.MvvmCross.Droid.Views;
using Cirrious.MvvmCross.ViewModels;
using Ixnovik.Core;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;

namespace Ixnovik.Android
{
	public class DroidPresenter : MvxAndroidViewPresenter
	{
		public override void Show(MvxViewModelRequest request)
		{
			if (request.ViewModelType == typeof(CustomFormViewModel))
			{
				StartCustomFormsNavigation(request);
				return;
			}

			base.Show(request);
		}

		private void StartCustomFormsNavigation(MvxViewModelRequest request)
		{
			var intent = new Intent(Activity, CustomForms.Droid.Factory.FormRenderer);
			foreach (var parameter in request.ParameterValues)
				intent.PutExtra(parameter.Key, parameter.Value);
			// These are style resource ids the renderer uses for label and read-only text. They
			// are ints, unlike the string request parameters.
			intent.PutExtra("style_label", Resource.Style.MyTextViewStyleLabel);
			intent.PutExtra("style_readonly", Resource.Style.MyTextViewStyleReadOnly);
			Show(intent);
		}
	}
}
