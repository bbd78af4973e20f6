/*
 * Wraps an Appointment for a list row, turning its schedule and status into display strings and an
 * indicator icon name, and makes removing the row cancel the appointment. The constructor loads
 * missing Company and Visit children and copies the company name, status and start time into plain
 * properties. Those three reflect the model at construction, while Name and the ids read through
 * to the model.
 */
using System;
using Cirrious.MvvmCross.ViewModels;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using Cyroto.MvxPlugins.UI.Core;

namespace Ixnovik.Core
{
    public class AppointmentCellViewModel
        : SyncCellViewModel
    {
        public AppointmentCellViewModel()
            : base(new Appointment())
        {
            // Removing an appointment row cancels the appointment instead of deleting it.
            this.DoRemoveItem = () => this.DoCancelAppointment();
        }

        public AppointmentCellViewModel(Appointment appointment)
            : base(appointment)
        {
            this.DoRemoveItem = () => this.DoCancelAppointment();
            if (appointment.Company == null)
                Db.GetChild(appointment, "Company");

            this.CompanyName = appointment.Company.BrandName;
            this.Name = appointment.Name;
            this.Status = appointment.Status;

            if (appointment.Visit == null)
                Db.GetChild(appointment, "Visit");
            // Appointments still to do show their scheduled start; any other status shows when the
            // visit started.
            this.StartTime = (appointment.Status == AppointmentStatus.ToDo) ? appointment.BeginningScheduling.Beginning : appointment.Visit.StartTime;
        }

        public override bool CanRemove
        {
            // Only appointments still to do can be removed, since removal means cancelling.
            get { return this.Status == AppointmentStatus.ToDo; }
        }

        public Appointment Model
        {
            get { return base.Model as Appointment; }
            set { base.Model = value; }
        }

        public override int LocalId
        {
            get { return this.Model.LocalId; }
            set { this.Model.LocalId = value; }
        }

        public int LocalCompanyId
        {
            get { return this.Model.LocalCompanyId; }
            set { this.Model.LocalCompanyId = value; }
        }

        public int LocalPersonId
        {
            get { return this.Model.LocalPersonId; }
            set { this.Model.LocalPersonId = value; }
        }

        public string Name
        {
            get { return this.Model.Name; }
            set { this.Model.Name = value; }
        }

        public string CompanyName { get; set; }

        public DateTime StartTime { get; set; }

        public string BeginningScheduling 
        {
            get
            {
                // MinValue means there is no start time, and it shows as empty text.
                if (this.StartTime == DateTime.MinValue)
                    return "";
                
                DateTime today = DateTime.Now;
                // A start on a later day shows only the date, and a start today or earlier shows
                // only the time: for a start on 25/03 at 14:00 this reads "25/03" on 24/03 and
                // "14:00" on 25/03.
                if (DateTime.Compare(this.StartTime.Date, today.Date) > 0)
                    return String.Format("{0:dd/MM}", StartTime);
                else
                    return String.Format("{0:HH:mm}", StartTime);
            }
        }

        public string StartTimeDisplay
        {
            get
            {
                if (this.StartTime == DateTime.MinValue)
                    return "";

                // For today or tomorrow a localized word precedes the time, e.g. the word for
                // today plus " 14:00"; other days show "dd/MM HH:mm".
                if (this.IsToday)
                    return Localization.LocalizeText ("today") + String.Format (" {0:HH:mm}", this.StartTime);
                if (this.IsTomorrow)
                    return Localization.LocalizeText ("tomorrow") + String.Format (" {0:HH:mm}", this.StartTime);
                return this.StartTime.ToString ("dd/MM HH:mm");
            }
        }

        public bool IsToday
        {
            get { return this.StartTime.Date == DateTime.Now.Date; }
        }

        public bool IsTomorrow
        {
            get { return this.StartTime.Date == (DateTime.Now + TimeSpan.FromDays(1)).Date; }
        }

        public string Status {get;set;}

        public string StatusIndicator
        {
            get
            {
                if (this.Status == AppointmentStatus.ToDo)
                {
                    DateTime today = DateTime.Now;

                    int dateDifference = DateTime.Compare(this.StartTime.Date, today.Date);
                    // Lateness compares the full time, while future compares only the date: on
                    // 24/03 at 11:00, a 10:00 start that day is late, a 15:00 start that day gets
                    // the plain indicator, and any time on 25/03 is future.
                    if (DateTime.Compare(this.StartTime, today) < 0)
                        return "ic_indicator_visit_late";
                    else if (dateDifference > 0)
                        return "ic_indicator_visit_future";
                    else
                        return "ic_indicator_visit";
                }
                else if (this.Status == AppointmentStatus.InProgress || this.Status == AppointmentStatus.RatingPending)
                    return "ic_indicator_visit_in_progress";
                else
                    return "";
            }
        }

        public override string ToString()
        {
            return this.Name;
        }

        public void DoCancelAppointment()
        {
            // Reloads the appointment with its children by local id before cancelling, publishes
            // the change at once, and only then removes the row.
            var appointment = Db.GetWithChildren<Appointment>(this.LocalId);
            Appointment.CancelAppointment(appointment);
            SyncService.PublishNow();

            this.RemovedItem(this);
            
        }
    }
}
