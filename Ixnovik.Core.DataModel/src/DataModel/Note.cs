/*
 * Stores a text note that can be linked to an author, a company, an opportunity and an
 * appointment. Each link has a local foreign key, which the SQLite relations use, and a separate
 * indexed global key.
 */
using CustomForms.Core.Extensions;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Core.DataModel
{
	public class Note : BaseModel 
	{
		public string Value { get; set; }

		[ForeignKey(typeof(User))]
		public int LocalAuthorId { get; set; }
		[Indexed]
		public int GlobalAuthorId { get; set; }
		[ManyToOne(nameof(LocalAuthorId))]
		public User Author { get; set; }

		[ForeignKey(typeof(Company))]
		public int LocalCompanyId { get; set; }
		[Indexed]
		public int GlobalCompanyId { get; set; }
		[ManyToOne(nameof(LocalCompanyId))]
		public Company Company { get; set; }

		[ForeignKey(typeof(Opportunity))]
		public int LocalOpportunityId { get; set; }
		[Indexed]
		public int GlobalOpportunityId { get; set; }
		[ManyToOne(nameof(LocalOpportunityId))]
		public Opportunity Opportunity { get; set; }

		[ForeignKey(typeof(Appointment))]
		public int LocalAppointmentId { get; set; }
		[Indexed]
		public int GlobalAppointmentId { get; set; }
		/// <summary>
		/// Unlike the other links, which are many-to-one, the appointment is mapped one-to-one on
		/// LocalAppointmentId.
		/// </summary>
		[OneToOne(nameof(LocalAppointmentId))]
		public Appointment Appointment { get; set; }

	}
}
