/*
 * Offers a fixed, read-only list of states for picking. The full list is loaded once into a field
 * when the provider is created and searched in memory, with no add, toggle or post-save behavior.
 */
using Ixnovik.Core.DataModel;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixnovik.Core.Providers
{
	public class StateSearchProvider : ISearchProvider 
	{
		private List<State> states = State.GetAll();

		public StateSearchProvider ()
		{
			OnItemSelected = (obj) => { };
		}

		public IEnumerable<BaseCellViewModel> Search (string term)
		{
			// Contains is case-sensitive, and the result is a lazy query over the cached list.
			// Count always reports the whole list, whatever the term.
			return states.Where (state => state.Name.Contains (term)).Select (state => new StateCellViewModel(state));
		}

		public int Count 
		{
			get {
				return states.Count;
			}
		}

		public System.Type ReceivePostSaveFrom
		{
			get {
				return null;
			}
		}

		public Action AddAction { 
			get {
				return null;
			}
		}

		public Action<BaseCellViewModel> OnItemSelected { get; set; }

		public Action<Cirrious.MvvmCross.ViewModels.IMvxViewModel> OnItemAdded {
			get {
				return null;
			}
		}

		public bool CloseOnItemAdded {
			get {
				return false;
			}
		}

		public bool SearchOnItemAdded 
		{
			get {
				return false;
			}
		}

		public bool ToggleList 
		{
			get {
				return false;
			}
		}

		public string FirstSegmentTitle 
		{
			get {
				return string.Empty;
			}
		}

		public string SecondSegmentTitle 
		{
			get {
				return string.Empty;
			}
		}

		public void Toggled ()
		{
		}
	}
}
