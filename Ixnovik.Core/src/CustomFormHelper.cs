/*
 * Opens the screen for filling in a visit. It uses the appointment's own custom form if that form
 * still exists, otherwise a form named "visit-form", otherwise the in-progress appointment view. A
 * form is shown by packing string parameters into an MvxBundle, adding the form's local id as
 * "formId", and asking the view dispatcher for CustomFormViewModel. Each HasForm overload opens
 * its own database connection, queries CustomForm rows while skipping those marked deleted, and
 * disposes the connection before returning.
 */
using Ixnovik.Core.DataModel;
using System.Collections.Generic;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using System.Linq;

namespace Ixnovik.Core
{
    public static class CustomFormHelper
    {
        public const string DEFAULT_FORM_NAME = "visit-form";

        /// <summary>
        /// Bundle keys that carry the appointment's company and appointment local ids to the form
        /// view model.
        /// </summary>
        public const string LOCAL_COMPANY_ID = "LocalCompanyId";
        public const string LOCAL_APPOINTMENT_ID = "LocalAppointmentId";

        public static void ShowVisitForm(Appointment appointment)
        {
            var dispatcher = Mvx.Resolve<IMvxViewDispatcher>();
            // Every later step reads Visit.LocalFormId or the ids, so the reloaded copy replaces
            // the argument.
            if (appointment.Visit == null) // We need to load based on the localID
                appointment = Db.GetWithChildren<Appointment>(appointment.LocalId);

            // The null check has to come first, because .Value on a null nullable throws. A form
            // id that points to a deleted or missing form falls through to the default form.
            if (appointment.Visit.LocalFormId != null && HasForm(appointment.Visit.LocalFormId.Value))
            {
                // "formIdentification" and LOCAL_APPOINTMENT_ID both carry the appointment's local
                // id.
                ShowCustomForm(DataModel.CustomForm.GetForm(appointment.Visit.LocalFormId), new Dictionary<string, string>
                {
                    { "formIdentification", appointment.LocalId.ToString() },
                    { LOCAL_APPOINTMENT_ID, appointment.LocalId.ToString() },
                    { LOCAL_COMPANY_ID, appointment.LocalCompanyId.ToString() }
                });
                return;
            }
            else if (HasForm(DEFAULT_FORM_NAME))
            {
                ShowCustomForm(DataModel.CustomForm.GetForm(DEFAULT_FORM_NAME), new Dictionary<string, string>
                {
                    { "formIdentification", appointment.LocalId.ToString() },
                    { LOCAL_APPOINTMENT_ID, appointment.LocalId.ToString() },
                    { LOCAL_COMPANY_ID, appointment.LocalCompanyId.ToString() }
                });
                return;
            }
            else
            {
                // With no form at all, the in-progress view gets only the appointment's local id,
                // under "LocalId".
                var bundle = new MvxBundle(new Dictionary<string, string>
                {
                    {"LocalId", appointment.LocalId.ToString()}
                });
                var request = new MvxViewModelRequest(typeof(AppointmentInProgressViewModel), bundle, null, null);

                dispatcher.ShowViewModel(request);
            }
        }

        public static void ShowCustomForm(CustomForm form, IDictionary<string, string> extraContent = null)
        {
            var dispatcher = Mvx.Resolve<IMvxViewDispatcher>();

            var bundle = new MvxBundle(extraContent);
            // "formId" is added after the caller's extra entries, so the form view model receives
            // it in every call.
            bundle.Data.Add("formId", form.LocalId.ToString());

            var request = new MvxViewModelRequest(typeof(CustomFormViewModel), bundle, null, null);

            dispatcher.ShowViewModel(request);

        }

        /// <summary>
        /// Checks for a form with the given name.
        /// </summary>
        /// <returns><c>true</c>, if has form was found, <c>false</c> otherwise.</returns>
        public static bool HasForm(string name)
        {
            // Each call opens and disposes its own connection, so nothing is held between checks.
            using (var db = IxnovikDatabase.GetConnection())
            {
                return db.Table<CustomForm>().Any(item => !item.WasDeleted && item.Name == name);
            }
        }

        public static bool HasForm(int localFormId)
        {
            using (var db = IxnovikDatabase.GetConnection())
            {
                return db.Table<CustomForm>().Any(item => !item.WasDeleted && item.LocalId == localFormId);
            }
        }

        /// <summary>
        /// True when at least one non-deleted form exists, whatever its name.
        /// </summary>
        public static bool HasForm()
        {
            using (var db = IxnovikDatabase.GetConnection())
            {
                return db.Table<CustomForm>().Any(item => !item.WasDeleted);
            }
        }
    }
}
