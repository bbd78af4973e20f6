/*
 * Reads tags from the local database: one looked up by a fixed value, the ones flagged for
 * companies, all rows, and the tags currently applied to a company or an opportunity. The last two
 * go through TagAttribution and keep only rows whose UnattributionDate is still default(DateTime).
 * They then load each row's Tag and sort the result in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Core.DataModel
{
    /// <summary>
    ///     Representa uma tag que pode ser relacionada na Ligação atual com o Cliente que está sendo visitado.
    /// </summary>
    public class Tag : BaseModel
    {
        [MaxLength (32)]
        public string Value { get; set; }
        [ForeignKey (typeof (User))]
        public int LocalCreatedById { get; set; }
        [Indexed]
        public int GlobalCreatedById { get; set; }
        [ManyToOne (nameof (LocalCreatedById))]
        public User CreatedBy { get; set; }
        public bool ApplicableToCompany { get; set; }
        public bool ApplicableToOpportunity { get; set; }
        public bool ApplicableToSalesman { get; set; }
        public int DisplayOrder { get; set; }

        [OneToMany (nameof (TagAttribution.LocalTagId))]
		public List <TagAttribution> TagAttributions { get; set; }

        #region Métodos

        /// <summary>
        /// Matches the literal value "ativa" without checking WasDeleted, and returns null when no
        /// tag has it.
        /// </summary>
        public static Tag GetActiveTag ()
        {
            using (var db = IxnovikDatabase.GetConnection ())
            {
                return db.Table <Tag> ().Where (tags => tags.Value == "ativa").Evaluate <Tag> ().FirstOrDefault ();
            }
        }

        /// <summary>
        /// Only non-deleted tags flagged ApplicableToCompany are returned.
        /// </summary>
        public static List <Tag> GetCompanyTags ()
        {
            using (var db = IxnovikDatabase.GetConnection ())
            {
                return db.Table <Tag> ().Where (tags => tags.WasDeleted == false && tags.ApplicableToCompany == true).OrderBy (tags => tags.DisplayOrder).OrderBy (tags => tags.GlobalId).Evaluate <Tag> ();
            }
        }

        /// <summary>
        /// Sorts by DisplayOrder, breaking ties by LocalId: tags with orders 2, 1, 2 and local ids
        /// 5, 4, 3 come out as 4, 3, 5. A tag attributed twice to the company appears twice.
        /// </summary>
        public static List <Tag> GetFor (Company company)
        {
            using (var db = IxnovikDatabase.GetConnection ())
            {
                return db.Table <TagAttribution> ().Where (attr =>
                                                           attr.LocalCompanyId == company.LocalId &&
                                                           attr.UnattributionDate == default (DateTime)).Evaluate <TagAttribution> ().Select (attr => Db.GetWithChildren (attr).Tag).OrderBy (t => t.DisplayOrder).ThenBy (t => t.LocalId).ToList ();
            }
        }

        /// <summary>
        /// Same steps as the company overload, but keyed on the opportunity's local id.
        /// </summary>
        public static List <Tag> GetFor (Opportunity opportunity)
        {
            using (var db = IxnovikDatabase.GetConnection ())
            {
                return db.Table <TagAttribution> ().Where (attr =>
                                                           attr.LocalOpportunityId == opportunity.LocalId &&
                                                           attr.UnattributionDate == default (DateTime)).Evaluate <TagAttribution> ().Select (attr => Db.GetWithChildren (attr).Tag).OrderBy (t => t.DisplayOrder).ThenBy (t => t.LocalId).ToList ();
            }
        }
		
		/// <summary>
		/// Returns every tag row, deleted ones included.
		/// </summary>
		public static List <Tag> GetAll ()
		{
			using (var db = IxnovikDatabase.GetConnection ())
			{
				return db.Table <Tag> ().Evaluate <Tag> ();
			}
		}

        #endregion
    }
}
