/*
 * Runs every added validation against the view model and fills its Errors map, keyed by property
 * name. Errors is cleared on each run and a change notification is raised afterward. The view
 * model must derive from MvxNotifyPropertyChanged for that notification.
 */
using System.Collections.Generic;
using Cirrious.MvvmCross.ViewModels;
using Ixnovik.Core.Validations;

namespace Ixnovik.Core {
	public class FormValidation {
		List<BaseValidation> validations;

		IFormValidate Form;

		public FormValidation(IFormValidate viewModel) {
			this.validations = new List<BaseValidation>();

			this.Form = viewModel;

			viewModel.Errors = new Dictionary<string, ValidationItem>();
		}

		public void AddValidation(BaseValidation validation) {
			this.validations.Add(validation);
		}

		/// <summary>
		/// Validate form.
		/// </summary>
		public bool Validate() {
			this.Form.Errors.Clear();

			var isValid = true;
			var viewModel = this.Form as MvxNotifyPropertyChanged;

			foreach (BaseValidation validation in this.validations) {
				if (!validation.Validate(this.Form)) {
					isValid = false;
					// Only the first failure gets true as the second argument. Two failing
					// validations on the same property make Add throw.
					this.Form.Errors.Add(validation.Property.Name, new ValidationItem(validation.ErrorMessage, this.Form.Errors.Count == 0));
				}
			}

			viewModel.RaisePropertyChanged(() => this.Form.Errors);

			return isValid;
		}
	}
}
