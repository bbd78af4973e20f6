/*
 * Fills an opportunity list field with the opportunities of the form's company for the signed-in
 * user.
 */
using System;
using System.Linq;

using Android.Content;
using Android.OS;
using Android.Views;
using Android.Runtime;
using Android.Widget;
using Android.Graphics;

using CustomForms.Core.Fields;
using CustomForms.Droid;

using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;

namespace Ixnovik.Android
{
	public class OpportunityListRenderer : OpportunityListFieldRenderer
	{
		private int localCompanyId;

		public OpportunityListRenderer(Context context, OpportunityListField field) :
			base(context, field)
		{
			var user = IxnovikInfo.GetUser();

			GetLocalCompanyId();
			// The filter keeps only opportunities whose GlobalId is above 0.
			Field.Source = Opportunity
				.GetOpportunitiesFor(localCompanyId, user.LocalId)
				.Where(item => item.GlobalId > 0);
		}

		private void GetLocalCompanyId()
		{
			// Outside a IxnovikCustomForm the company id stays 0.
			var context = Context as IxnovikCustomForm;
			if (context == null)
				return;

			// The extra arrives as a string set through DroidPresenter, and a missing one converts
			// to 0.
			localCompanyId = Convert.ToInt32(context.Intent.GetStringExtra("LocalCompanyId"));
		}
	}
}
