/*
 * Models a suggestion that a user visit a company at an address, and lists, matches, accepts or
 * refuses such suggestions. A suggestion is open while its acceptance, refusal and expiration
 * dates all still hold default(DateTime). The SQL lookup and the LINQ lookup both test for that,
 * and RefuseSuggestion closes a suggestion by stamping RefusalDate. One SQL filter body is shared
 * by two SELECT lists. AcceptSuggestion builds an appointment with a visit and one scheduling from
 * the suggestion's loaded relations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Core.DataModel
{
    public class Suggestion : BaseModel
    {
        #region Propriedades

        [ForeignKey (typeof (User))]
        public int LocalSuggestedToId { get; set; }
        [Indexed]
        public int GlobalSuggestedToId { get; set; }
        [ManyToOne (nameof (LocalSuggestedToId))]
        public User SuggestedTo { get; set; }

        /// <summary>
        /// Unset dates keep default(DateTime), which the raw SQL below matches as the text
        /// '0001-01-01T00:00:00.000'.
        /// </summary>
        public DateTime SuggestionDate { get; set; }
        public DateTime AcceptanceDate { get; set; }
        public DateTime ExpirationDate { get; set; }
        public DateTime RefusalDate { get; set; }

        [ForeignKey (typeof (Company))]
		public int LocalCompanyId { get; set; }
		[Indexed]
		public int GlobalCompanyId { get; set; }
        [ManyToOne (nameof (LocalCompanyId))]
        public Company Company { get; set; }
        
        
        [ForeignKey (typeof (Address))]
		public int LocalAddressId { get; set; }
		[Indexed]
		public int GlobalAddressId { get; set; }
        [ManyToOne (nameof (LocalAddressId))]
        public Address Address { get; set; }
        
        [OneToMany (nameof (Appointment.LocalOriginSuggestionId))]
		public List <Appointment> Appointments { get; set; }

        #endregion
        
        #region Consultas

        /// <summary>
        /// Filter body shared by the two queries below, taking two parameters: the user's local id
        /// and a cutoff date. It leaves out suggestions that are deleted, dated at or before the
        /// cutoff, or already accepted, refused or expired. It also drops any company where the
        /// same person already has a non-deleted appointment with Status 'T'.
        /// </summary>
        static readonly string AcceptableSuggestionsQueryBase = @"
            FROM Suggestion S
            INNER JOIN Company C
            ON C.LocalId = S.LocalCompanyId
            WHERE S.LocalSuggestedToId = ?
            AND S.WasDeleted = 0
            AND SuggestionDate > ?
            AND AcceptanceDate = '0001-01-01T00:00:00.000'
            AND RefusalDate = '0001-01-01T00:00:00.000'
            AND ExpirationDate = '0001-01-01T00:00:00.000'
            AND C.LocalId NOT IN (SELECT LocalCompanyId
                    FROM Appointment
                    WHERE WasDeleted = 0
                    AND Status = 'T'
                    AND LocalPersonId = S.LocalSuggestedToId)
        ";

        /// <summary>
        /// Binds the same two parameters as the shared filter but returns only the suggestion id
        /// and the company's brand name.
        /// </summary>
        public static readonly string ListViewQuery = @"
			SELECT S.LocalId, C.BrandName as CompanyName
		" + AcceptableSuggestionsQueryBase;

        static readonly string AcceptableSuggestionsQuery = @"
            SELECT S.*
        " + AcceptableSuggestionsQueryBase;

        #endregion

        #region Métodos
        
        public static List <Suggestion> GetActiveSuggestions (User user)
        {
            using (IxnovikDatabase db = IxnovikDatabase.GetConnection ())
            {
                // Midnight today is the cutoff, so a suggestion dated today at 09:00 is listed and
                // one dated yesterday is not.
                var hoje = DateTime.Now.Date;
                return db.Query<Suggestion> (AcceptableSuggestionsQuery, user.LocalId, hoje);
            }
        }
        
        /// <summary>
        /// appointment.Visit must be set, since its LocalAddressId is read inside the filter.
        /// </summary>
        public static Suggestion GetMatching (Appointment appointment)
        {
            using (var db = IxnovikDatabase.GetConnection ())
            {
                return db.Table<Suggestion> ().Where (suggestions =>
                                                      suggestions.WasDeleted == false &&
                                                      suggestions.LocalSuggestedToId == appointment.LocalPersonId &&
                                                      suggestions.LocalCompanyId == appointment.LocalCompanyId &&
                                                      suggestions.LocalAddressId == appointment.Visit.LocalAddressId &&
                                                      suggestions.AcceptanceDate == default (DateTime) &&
                                                      suggestions.RefusalDate == default (DateTime) &&
                                                      suggestions.ExpirationDate == default (DateTime)).EvaluateOne<Suggestion> ();
            }
        }

        /// <summary>
        /// Reads suggestion.Company, SuggestedTo and Address, so those navigation properties need
        /// loading before the call.
        /// </summary>
        public static Appointment AcceptSuggestion (Suggestion suggestion, string name, DateTime startTime)
        {
            var appointment = new Appointment ();
            appointment.Company = suggestion.Company;
            appointment.Name = name;
            appointment.Person = suggestion.SuggestedTo;
            appointment.Status = AppointmentStatus.ToDo;
            appointment.IsSuggestionMode = true;
            appointment.OriginSuggestion = suggestion;

            var visit = new Visit ();
            visit.Appointment = appointment;
            visit.Address = suggestion.Address;
            appointment.Visit = visit;

            var scheduling = new Scheduling ();
            scheduling.Appointment = appointment;
            scheduling.Beginning = startTime;
            // Every accepted suggestion gets a fixed 30-minute slot, so a 14:00 start ends at
            // 14:30.
            scheduling.End = startTime + TimeSpan.FromMinutes (30);
            scheduling.SchedulingTime = DateTime.Now;
            appointment.Schedulings = new List <Scheduling> ();
            appointment.Schedulings.Add (scheduling);

            // Appointment, visit and scheduling are saved in that order, and this method does not
            // write the suggestion record.
            appointment.Save (saveChildren: true);
            visit.Save (saveChildren: true);
            scheduling.Save (saveChildren: true);

            return appointment;
        }

        /// <summary>
        /// A non-default RefusalDate drops the suggestion from both GetActiveSuggestions and
        /// GetMatching.
        /// </summary>
        public static void RefuseSuggestion (Suggestion suggestion)
        {
            suggestion.RefusalDate = DateTime.Now;
            suggestion.Save (saveChildren: true);
        }
		#endregion
    }
}
