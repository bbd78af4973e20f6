/*
 * Drives the appointment view models through the Screen test helper, which hands back, in order,
 * each dialog, picker or navigation request that a command shows. The constructor saves an
 * account, a rep with a fresh global id, a bakery company, its shop address and a buyer contact.
 * It also points the account and user settings at them. Visit builds on these an appointment with
 * its visit and a one-hour scheduling. Each test runs commands, answers the next screen item, and
 * reads the result back from the database.
 */
using System;
using System.Linq;
using System.Threading;
using Android.Content;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Droid.Platform;
using Cirrious.MvvmCross.ViewModels;
using Cyroto.MvxPlugins.UI.Core;
using Ixnovik.Android;
using Ixnovik.Core;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using Ixnovik.Tests.DataModel;
using Newtonsoft.Json.Linq;
using Xunit;
using DroidForm = CustomForms.Droid;
using TextView = Android.Widget.TextView;

namespace Ixnovik.Tests.Core
{
    /// <summary>A rep's appointments at a bakery, from scheduling one to the visit's report.</summary>
    [Collection("Database")]
    public class AppointmentTests
    {
        /// <summary>
        /// Upper bound for every wait and polling loop below.
        /// </summary>
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Shared by all test instances. Interlocked.Increment gives each constructor run a
        /// distinct id above 8500, so usernames and global ids never collide between tests.
        /// </summary>
        static int lastUser = 8500;

        readonly Screen screen;
        readonly User rep;
        readonly Company bakery;
        readonly Address shop;
        readonly Contact buyer;

        public AppointmentTests(Database database)
        {
            screen = Screen.Start();
            Db.Save(new Account { GlobalId = 8500, AccountName = "Padaria Sales" });
            IxnovikInfo.SetSetting("account_id", "8500");
            var userId = Interlocked.Increment(ref lastUser);
            rep = new User { Username = "rep-" + userId };
            rep.Save(sync: false);
            // The rep is saved locally first and then given its global id, which is the same
            // number written to the user_id setting next.
            DualKeyHelper.UpdateGlobalId(typeof(User), rep.LocalId, userId);
            IxnovikInfo.SetSetting("user_id", userId.ToString());
            bakery = new Company { BrandName = "Padaria", IsActive = true };
            bakery.Save(sync: false);
            shop = new Address { Name = "Loja", Company = bakery };
            shop.Save(sync: false);
            buyer = new Contact { Name = "Bia", Company = bakery };
            buyer.Save(sync: false);
        }

        /// <summary>
        /// Builds an appointment for the rep at the bakery with the given status, plus its visit at
        /// the shop and one scheduling.
        /// </summary>
        Appointment Visit(string status, CustomForm form = null)
        {
            var appointment = new Appointment { Name = "Visita", Person = rep, Company = bakery, Contact = buyer, Status = status };
            appointment.Save(sync: false);
            // Only an in-progress visit gets a start time, twenty minutes ago, and other statuses
            // keep the default DateTime. LocalFormId stays null when no form is passed.
            new Visit { Appointment = appointment, Address = shop, LocalFormId = form?.LocalId, StartTime = status == AppointmentStatus.InProgress ? DateTime.Now.AddMinutes(-20) : default }.Save(sync: false);
            // The scheduling spans the last hour and ends now.
            new Scheduling { Appointment = appointment, Beginning = DateTime.Now.AddHours(-1), End = DateTime.Now }.Save(sync: false);
            return appointment;
        }

        [Fact]
        public void A_new_appointment_is_refused_without_company_or_contact_and_stored_with_its_visit_and_scheduling_with_them()
        {
            var edit = new AppointmentEditViewModel();
            edit.Init(0);
            edit.Name = "Apresentar catálogo";
            edit.Save.Execute(null);
            // With no company and no contact, Save reports exactly these two error keys, in this
            // order.
            Assert.Equal(new[] { "Company", "Contact" }, edit.Errors.Keys);

            var saved = new ManualResetEventSlim();
            // PostSave fires once the save has finished writing, and the wait below blocks on it
            // for up to ten seconds.
            edit.PostSave += vm => saved.Set();
            edit.Company = bakery;
            edit.Address = shop;
            edit.Contact = buyer;
            var day = DateTime.Today.AddDays(2);
            edit.ShowDatePicker.Execute(null);
            // Each Show command pushes a picker to the screen helper, and the test answers it as
            // the user would.
            screen.Next<DatePicker>().OnDateSelected(day);
            edit.ShowTimePicker.Execute(null);
            screen.Next<TimePicker>().OnTimeSelected(new TimeSpan(14, 30, 0));
            edit.ShowDurationPicker.Execute(null);
            screen.Next<ListItemPicker>().OnItemSelected(TimeSpan.FromMinutes(45));
            edit.Save.Execute(null);
            Assert.Empty(edit.Errors);
            // The confirmation e-mail: no.
            screen.Next<AlertDialog>().NeutralButton.Action();

            Assert.True(saved.Wait(Wait));
            var stored = Db.GetWithChildren<Appointment>(edit.Appointment.LocalId);
            Assert.Equal(("Apresentar catálogo", AppointmentStatus.ToDo, bakery.LocalId, buyer.LocalId, rep.LocalId, rep.LocalId),
                (stored.Name, stored.Status, stored.LocalCompanyId, stored.LocalContactId, stored.LocalPersonId, stored.LocalCreatedById));
            Assert.Equal(shop.LocalId, stored.Visit.LocalAddressId);
            var scheduling = Assert.Single(stored.Schedulings);
            // Worked example: the chosen day at 14:30 is 14.5 hours after midnight, and adding the
            // 45 minutes gives 15.25 hours.
            Assert.Equal((day.AddHours(14.5), day.AddHours(15.25)), (scheduling.Beginning, scheduling.End));
        }

        [Fact]
        public void Cancelling_an_appointment_answered_no_keeps_it_and_yes_sets_it_canceled()
        {
            var appointment = Visit(AppointmentStatus.ToDo);
            var view = new AppointmentViewModel();
            view.Init(appointment.LocalId);

            view.CancelAppointment.Execute(null);
            // The neutral button answers no and must leave the status untouched. The second round
            // answers yes with the positive button.
            screen.Next<AlertDialog>().NeutralButton.Action();
            Assert.Equal(AppointmentStatus.ToDo, Db.Get<Appointment>(appointment.LocalId).Status);

            view.CancelAppointment.Execute(null);
            screen.Next<AlertDialog>().PositiveButton.Action();

            Assert.Equal(AppointmentStatus.Canceled, Db.Get<Appointment>(appointment.LocalId).Status);
        }

        [Fact]
        public void A_visit_with_a_form_started_and_its_report_sent_stores_the_form_data_and_is_done()
        {
            // The workflow goes from the start through the single visit page to the end. Its one
            // text field, remark, is the one the test fills.
            var form = new CustomForm { Name = "report-" + rep.GlobalId, Definition = @"{ 'title': 'Report',
                'workflow': { '#start': '#visit', 'visit': 'end' },
                'pages': { 'visit': { 'title': 'Visit', 'fields': [ { 'name': 'remark', 'type': 'text', 'label': 'Remark' } ] } } }" };
            form.Save(sync: false);
            var appointment = Visit(AppointmentStatus.ToDo, form);
            var view = new AppointmentViewModel();
            view.Init(appointment.LocalId);

            view.StartAppointment.Execute(null);
            // Starting a visit with a form first requests CustomFormViewModel and then closes the
            // current screen. By then the stored status is already InProgress.
            var request = screen.Next<MvxViewModelRequest>();
            Assert.Equal(typeof(CustomFormViewModel), request.ViewModelType);
            screen.Next<MvxClosePresentationHint>();
            Assert.Equal(AppointmentStatus.InProgress, Db.Get<Appointment>(appointment.LocalId).Status);

            // The form's screen, as Android starts it for the request.
            Mvx.RegisterSingleton<IMvxViewModelLocator>(new IxnovikViewLocator());
            // The locator, lifetime listener and form setup are registered before the activity is
            // created, so it is built the way the app starts it.
            Mvx.RegisterSingleton<IMvxAndroidActivityLifetimeListener>(new MvxAndroidLifetimeMonitor());
            DroidForm.CustomForm.Initialize();
            var intent = new Intent();
            // The request's parameters become intent extras, the way they reach an activity
            // started for the request.
            foreach (var extra in request.ParameterValues)
                intent.PutExtra(extra.Key, extra.Value);
            var report = new IxnovikCustomForm { Intent = intent };
            report.PerformCreate(null);
            // The page shown in the fragment area exposes its fields by name.
            var page = (DroidForm.CustomPage)report.FragmentManager.FindFragmentById(DroidForm.Resource.Id.fragment_area);
            ((TextView)page["remark"].Element).Text = "Pediu catálogo";

            // Finish (an explanation is shown), then send the report.
            report.FindViewById<TextView>(DroidForm.Resource.Id.custom_form_finish).PerformClick();
            // The explanation dialog is taken from the screen helper without being answered.
            screen.Next<AlertDialog>();
            var send = report.FindViewById<TextView>(DroidForm.Resource.Id.custom_form_send_report);
            // Send becomes enabled only some time after finishing, so the test polls instead of
            // clicking at once.
            Assert.True(SpinWait.SpinUntil(() => send.Enabled, Wait));
            send.PerformClick();

            // The status reaches Done after sending, without the test waiting on a signal, so the
            // stored row is polled.
            Assert.True(SpinWait.SpinUntil(() => Db.Get<Appointment>(appointment.LocalId).Status == AppointmentStatus.Done, Wait));
            using (var conn = IxnovikDatabase.GetConnection())
            {
                // AppointmentFormData links the appointment to its saved form data, and Single
                // requires exactly one link.
                var link = conn.Table<AppointmentFormData>().Where(a => a.LocalAppointmentId == appointment.LocalId).Single();
                var data = Db.Get<CustomFormData>(link.LocalFormDataId);
                // The form data JSON is keyed by page name and then by field name.
                Assert.Equal((form.LocalId, "Pediu catálogo"), (data.LocalFormId, (string)JObject.Parse(data.Data)["visit"]["remark"]));
            }
        }

        [Fact]
        public void A_visit_without_a_form_ended_rated_and_noted_stores_the_note_and_is_done()
        {
            // This visit already has a start time twenty minutes back, set by Visit.
            var appointment = Visit(AppointmentStatus.InProgress);
            var visit = new AppointmentInProgressViewModel();
            visit.Init(appointment.LocalId);

            visit.EndAppointment.Execute(null);
            screen.Next<AlertDialog>();
            // Ending shows a dialog and later reveals the send report option. At that point the
            // stored status is RatingPending.
            Assert.True(SpinWait.SpinUntil(() => !visit.HideSendReport, Wait));
            Assert.Equal(AppointmentStatus.RatingPending, Db.Get<Appointment>(appointment.LocalId).Status);

            visit.Rating = 4;
            visit.Note = "Pediu catálogo";
            visit.SendVisitReport.Execute(null);
            // Sending the report closes the screen.
            screen.Next<MvxClosePresentationHint>();

            var done = Db.GetWithChildren<Appointment>(appointment.LocalId);
            Assert.Equal((AppointmentStatus.Done, 4), (done.Status, done.Visit.Rating));
            using (var conn = IxnovikDatabase.GetConnection())
            {
                var note = conn.Table<Note>().Where(n => n.LocalAppointmentId == appointment.LocalId).Single();
                // The note's author is expected to be the rep.
                Assert.Equal(("Pediu catálogo", rep.LocalId), (note.Value, note.LocalAuthorId));
            }
        }
    }
}
