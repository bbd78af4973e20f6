/*
 * Shows the chosen item as the spinner's only row and opens a single-choice dialog on tap; a pick
 * stores its index in selected, then UpdateAdapter rebuilds the row from it.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace CustomForms.Droid.UI
{
	public class SingleChoiceSpinner : Spinner, IDialogInterfaceOnClickListener
	{
		internal int selected;

		// internal values for bound properties
		protected string[] Items { get; set; }

		public SingleChoiceSpinner(Context context, string[] items, int selectedPosition) : base(context)
		{
			// Must be set before UpdateAdapter, which reads it through SelectedItemPosition; an
			// index outside Items throws there.
			selected = selectedPosition;

			Items = items;

			UpdateAdapter();
		}

		void UpdateAdapter()
		{
			string items = Items[this.SelectedItemPosition];

			// Create dapter.. get simple spinner and drop down view from resources
			var adapter = new ArrayAdapter<string>(Context, global::Android.Resource.Layout.SimpleSpinnerItem,
												   new[] { items });
			adapter.SetDropDownViewResource(global::Android.Resource.Layout.SimpleSpinnerDropDownItem);

			// Set the adapter...
			this.Adapter = adapter;
		}

		/// <summary>
		/// Returns the stored choice rather than a position in the adapter, which holds only a
		/// single row.
		/// </summary>
		public override int SelectedItemPosition
		{
			get => selected;
		}

		public override bool PerformClick()
		{
			// Build/show the dialog
			AlertDialog.Builder builder = new AlertDialog.Builder(Context);
			builder.SetSingleChoiceItems(Items, SelectedItemPosition, this);
			builder.SetNegativeButton(Android.Resource.String.Cancel, this);

			builder.Show();

			return true; // handled click
		}

		public override void OnClick(IDialogInterface dialog, int which)
		{
			// List taps pass the item index; Cancel passes a negative button code, so it only
			// dismisses.
			if (which >= 0)
			{
				// Set the selected...
				selected = which;
				UpdateAdapter();
			}

			dialog.Dismiss();
		}
	}
}
