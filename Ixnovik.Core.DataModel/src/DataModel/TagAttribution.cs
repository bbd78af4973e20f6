/*
 * Links a tag to a company, an opportunity and a user profile, each through a local foreign key
 * plus an indexed global id, and records when the tag was applied and removed. An attribution is
 * in force while UnattributionDate holds default(DateTime). Both lookups filter on that, one for a
 * single company and tag, the other for all of a company's attributions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Core.DataModel
{
    /// <summary>
    ///     Relação de Tags aplicadas na ligação com o cliente e o que ocorreu com o cliente.
    /// </summary>
    public class TagAttribution : BaseModel
    {
        [ForeignKey (typeof (Tag))]
        public int LocalTagId { get; set; }
        [Indexed]
        public int GlobalTagId { get; set; }
        /// <summary>
        /// "ativa" é uma tag universal.
        /// </summary>
        [ManyToOne (nameof (LocalTagId))]
        public Tag Tag { get; set; }
        public DateTime AttributionDate { get; set; }
        /// <summary>
        /// Stays at default(DateTime) while the tag is still applied; Tag.GetFor and the lookups
        /// below treat any set value as removed.
        /// </summary>
        public DateTime UnattributionDate { get; set; }

        [ForeignKey (typeof (Company))]
        public int LocalCompanyId { get; set; }
        [Indexed]
        public int GlobalCompanyId { get; set; }
        [ManyToOne (nameof (LocalCompanyId))]
        public Company Company { get; set; }
        [ForeignKey (typeof (Opportunity))]
        public int LocalOpportunityId { get; set; }
        [Indexed]
        public int GlobalOpportunityId { get; set; }
        [ManyToOne (nameof (LocalOpportunityId))]
        public Opportunity Opportunity { get; set; }
        [ForeignKey (typeof (User))]
        public int LocalUserProfileId { get; set; }
        [Indexed]
        public int GlobalUserProfileId { get; set; }
        [ManyToOne (nameof (LocalUserProfileId))]
        public User UserProfile { get; set; }

        /// <summary>
        /// Candidates are sorted newest ModificationTimestamp first before EvaluateLastOne picks
        /// the row returned.
        /// </summary>
        public static TagAttribution GetFor (Company company, Tag tag)
        {
            using (var db = IxnovikDatabase.GetConnection ())
            {
                return db.Table <TagAttribution> ().Where (ta => ta.LocalTagId == tag.LocalId &&
                                                           ta.LocalCompanyId == company.LocalId &&
                                                           ta.UnattributionDate == default (DateTime)).OrderByDescending (ta => ta.ModificationTimestamp).EvaluateLastOne <TagAttribution> ();
            }
        }


        /// <summary>
        /// The LocalCompanyId &gt; 0 test keeps a company with LocalId 0 from matching attributions
        /// whose company key was never set, so such a company gets an empty list.
        /// </summary>
        public static List <TagAttribution> GetFor (Company company)
        {
            using (var db = IxnovikDatabase.GetConnection ())
            {
                return db.Table <TagAttribution> ().Where (ta =>
                                                           ta.LocalCompanyId == company.LocalId &&
                                                           ta.LocalCompanyId > 0 &&
                                                           ta.UnattributionDate == default (DateTime)).Evaluate <TagAttribution> ();
            }
        }
    }
}
