/*
 * Shows extra information attached to an item, either as free text or as a table whose columns
 * come from a JSON specification. Build chooses the mode from the info type. For a table, each
 * JSON row object becomes a RowViewModel holding one CellViewModel per specified column. Has* and
 * IsTable are derived flags whose setters ignore assignments, and they are refreshed whenever the
 * value they depend on changes.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Cirrious.CrossCore;
using System.Linq.Expressions;

namespace Ixnovik.Core
{
	public class ExtraInfoViewModel : BaseCellViewModel
	{
		/// <summary>
		/// One table row. Its cells appear in the same order as the columns in the specification.
		/// </summary>
		public class RowViewModel : BaseCellViewModel
		{
			public List<CellViewModel> Cells 
			{
				get { return _cells; }
				set {
					_cells = value;
					RaisePropertyChanged (() => Cells);
				}
			}

			/// <summary>
			/// The first cell, or null for an empty row.
			/// </summary>
			public CellViewModel Head 
			{
				get {
					if (Cells.Count > 0)
						return Cells [0];
					return null;
				}
			}

			/// <summary>
			/// Returns a new list of every cell after the first. For three cells this is
			/// GetRange(1, 2). With one cell or none it returns an empty list.
			/// </summary>
			public List<CellViewModel> Tail 
			{
				get {
					if (Cells.Count > 1)
						return Cells.GetRange (1, Cells.Count - 1);
					return new List<CellViewModel> ();
				}
			}

			List<ExtraInfoViewModel.CellViewModel> _cells = new List<ExtraInfoViewModel.CellViewModel>();

			public RowViewModel ()
			{
			}
		}

		public class CellViewModel : BaseCellViewModel
		{
			public string Caption
			{
				get{ return this._caption; }
				set{ 
					this._caption = value;
					RaisePropertyChanged (() => Caption);
				}
			}

			public string Value
			{
				get{ return this._value; }
				set{ 
					this._value = value;
					RaisePropertyChanged (() => Value);
				}
			}

			string _caption;
			string _value;
		}

		private string _title;
		private string _extraText;
		List<RowViewModel> _items = new List<RowViewModel>();

		/// <summary>
		/// Derived from the title. The empty setter lets bindings assign to it without any effect.
		/// </summary>
		public bool HasTitle
		{
			get { 
				return !String.IsNullOrEmpty (_title);
			}
			set {
				
			}
		}

		/// <summary>
		/// Also raises HasTitle, so views that hide an empty title update together with it.
		/// </summary>
		public override string Title {
			get {
				return _title;
			}
			set {
				_title = value;
				RaisePropertyChanged (() => Title); 
				RaisePropertyChanged (() => HasTitle);
			}
		}

		public bool HasExtraText
		{
			get { 
				return !String.IsNullOrEmpty (_extraText);
			}
			set {

			}
		}

		public string ExtraText {
			get {
				return this._extraText;
			}
			set {
				this._extraText = value;
				RaisePropertyChanged (() => ExtraText);
				RaisePropertyChanged (() => HasExtraText);
			}
		}

		/// <summary>
		/// True only when at least one row exists.
		/// </summary>
		public bool IsTable
		{
			get {
				return _items != null && _items.Count > 0;
			}
			set {

			}
		}

		public List<RowViewModel> Rows {
			get {
				return _items;
			}
			set {
				_items = value;
				RaisePropertyChanged (() => Rows);
				RaisePropertyChanged (() => IsTable);
			}
		}
			
		public ExtraInfoViewModel ()
		{
			
		}

		/// <summary>
		/// The specification is parsed first, even in text mode, so an invalid specification is
		/// logged and nothing is shown. Every parse or build error is logged here and never thrown
		/// to the caller.
		/// </summary>
		public void Build(string infoType, string specification, string info) {
			try {
				JObject spec = JObject.Parse( specification );
				if(infoType == "table") {
					
					BuildTable( spec, JArray.Parse(info) );
					
				} else if(infoType == "text") {
					
					ExtraText = info;
				
				} else {
					Mvx.Error("ExtraInfoViewModel.Build - Invalid extra info type: " + (String)spec["type"]);
				}
			} catch (Exception e) {
				Mvx.Error("ExtraInfoViewModel.Build - " + e.ToString());
			}
		}

		/// <summary>
		/// Appends to a copy of the current rows and then assigns the copy back, which raises
		/// change notifications for both Rows and IsTable.
		/// </summary>
		void BuildTable( JObject spec, JArray items ) {
			JArray specColumns = (JArray)spec ["columns"];
			var rows = new List<RowViewModel> (Rows);
			foreach (JObject row in items.Children()) {
				rows.Add(BuildTableRow( specColumns, row ));
			}
			Rows = rows;
		}

		/// <summary>
		/// Each column supplies a key and a caption. For example, columns {key "a", title "A"} and
		/// {key "b", title "B"} with the row {a: "1"} produce the cells ("A", "1") and ("B", ""),
		/// because a missing key becomes an empty string.
		/// </summary>
		RowViewModel BuildTableRow( JArray columns, JObject row ) {
			var rowVM = new RowViewModel ();
			foreach (JObject column in columns.Children()) {
				var cell = new CellViewModel ();
				var key = (String)column["key"];
				cell.Caption = (String)column["title"];
				if (row [key] != null) {
					cell.Value = (String)row [key];
				} else {
					cell.Value = "";
				}
				rowVM.Cells.Add (cell);
			}
			return rowVM;
		}
	}
}
