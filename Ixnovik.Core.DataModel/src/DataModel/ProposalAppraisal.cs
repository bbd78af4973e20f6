/*
 * Links one user's probability estimate to a proposal, by local ids for on-device joins and by
 * global ids; Proposal.GetLastAppraisal returns the last of these rows in list order.
 */
using System;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Platform;
using Cirrious.CrossCore.Plugins;
using Cirrious.MvvmCross.Plugins.File;
using Ixnovik.Core.DataModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using SQLiteNetExtensions.Attributes;
using Ixnovik.Core.DataModel.Serializers;

namespace Ixnovik.Core.DataModel
{
	/// <summary>
	/// A probability estimate by one user on a proposal. No range is enforced on Probability here.
	/// </summary>
	public class ProposalAppraisal : BaseModel
	{
		/// <summary>
		/// Proposal.ProposalAppraisals gathers rows by this key, and the Proposal property below is
		/// resolved through it.
		/// </summary>
		[ForeignKeyAttribute(typeof(Proposal))]
		public int LocalProposalId { get; set; }

		/// <summary>
		/// This global id is not nullable, so an unset one reads as zero.
		/// </summary>
		[Indexed]
		public int GlobalProposalId { get; set; }

		[ManyToOne("LocalProposalId")]
		public Proposal Proposal { get; set; }

		[ForeignKeyAttribute(typeof(User))]
		public int LocalAppraiserId { get; set; }

		[Indexed]
		public int GlobalAppraiserId { get; set; }

		[ManyToOne("LocalAppraiserId")]
		public User Appraiser { get; set; }

		public int Probability { get; set; }
		public DateTime Date { get; set; }
	}
}
