using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Interop;

namespace CustomForms.Droid.UI
{
	/// <summary>
	/// Spinner whose dialog ticks several items; the closed spinner shows one row with the ticked
	/// items joined by ", ".
	/// </summary>
	public class MultipleChoiceSpinner : Spinner, IDialogInterfaceOnMultiChoiceClickListener
	{
		/// <summary>
		/// Working copy edited while the dialog is open; only copied into Selected on Ok, so Cancel
		/// leaves Selected unchanged.
		/// </summary>
		List<bool> tempSelected;

		public List<bool> Selected { get; private set; }

		// internal values for bound properties
		protected string[] Items { get; set; }

		/// <summary>
		/// An empty selected array means nothing ticked; otherwise its length should match items,
		/// since indexes are shared.
		/// </summary>
		public MultipleChoiceSpinner(Context context, string[] items, bool[] selected) : base(context)
		{
			Items = items;

			// Create our selected list... set our bools array or initialize all to false
			if (selected.Count() == 0)
			{
				Selected = new List<bool>(items.Select(item => false));
			}
			else
			{
				Selected = new List<bool>(selected);
			}

			UpdateAdapter();
		}

		string SelectedAsString()
		{
			if (Items == null)
			{
				return string.Empty;
			}

			if (Selected.Count == 0)
			{
				return string.Empty;
			}

			// Keeps items whose index is ticked, e.g. items {A,B,C} with {true,false,true} gives
			// "A, C".
			IEnumerable<string> selectedItems = Items.Where((item, index) => Selected[index]);
			return String.Join(", ", selectedItems);
		}

		void UpdateAdapter()
		{
			string items = SelectedAsString();

			// Create dapter.. get simple spinner and drop down view from resources
			var adapter = new ArrayAdapter<string>(Context, global::Android.Resource.Layout.SimpleSpinnerItem,
												   new[] { items });
			adapter.SetDropDownViewResource(global::Android.Resource.Layout.SimpleSpinnerDropDownItem);

			// Set the adapter...
			this.Adapter = adapter;
		}

		#region IDialogInterfaceOnMultiChoiceClickListener impl
		void IDialogInterfaceOnMultiChoiceClickListener.OnClick(IDialogInterface dialog, int which, bool isChecked)
		{
			// which is the item index, not a button code.
			tempSelected[which] = isChecked;
		}
		#endregion

		// Show dialog when being clicked from parent java class
		public override bool PerformClick()
		{
			// copy Selected to tempSelected... will write tempSelected to selected on "Ok"
			tempSelected = new List<bool>(Selected);

			// Build/show the dialog
			AlertDialog.Builder builder = new AlertDialog.Builder(Context);
			// Dialog starts from Selected, while ticks are written to tempSelected.
			builder.SetMultiChoiceItems(Items, Selected.ToArray(), this);

			// set button text for "Ok"
			builder.SetPositiveButton(Android.Resource.String.Ok, this);
			builder.SetNegativeButton(Android.Resource.String.Cancel, this);

			builder.Show();

			return true; // handled click
		}

		// IDialogInterfaceOnClickListener handler... 
		// responds to Ok push button
		// responds to Cancel push button
		public override void OnClick(IDialogInterface dialog, int which)
		{
			switch (which)
			{
				case (int)DialogButtonType.Negative:
					break;
				// Replaces Selected with a new list rather than sharing tempSelected, so a later
				// dialog cannot change it.
				case (int)DialogButtonType.Positive:
					// Set the selected...
					Selected = new List<bool>(tempSelected);

					UpdateAdapter();
					break;
			}

			dialog.Dismiss();
		}
	}
}
