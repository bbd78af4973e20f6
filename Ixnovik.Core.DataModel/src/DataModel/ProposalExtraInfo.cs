/*
 * Stores one value of extra information on a proposal, typed by an ExtraInfoMetadata row, and
 * lists a proposal's values in the metadata's display order.
 */
using System.Collections.Generic;
using System.Linq;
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

namespace Ixnovik.Core.DataModel
{
	public class ProposalExtraInfo : BaseModel
	{
		[ForeignKeyAttribute(typeof(Proposal))]
		public int LocalProposalId { get; set; }

		[Indexed]
		public int GlobalProposalId { get; set; }

		[ManyToOne("LocalProposalId")]
		public Proposal Proposal { get; set; }


		[ForeignKeyAttribute(typeof(ExtraInfoMetadata))]
		public int LocalMetadataId { get; set; }

		[Indexed]
		public int GlobalMetadataId { get; set; }

		[ManyToOne("LocalMetadataId")]
		public ExtraInfoMetadata Metadata { get; set; }

		public string Value { get; set; }

		/// <summary>
		/// The inner join to ExtraInfoMetadata drops rows whose metadata row is missing, and
		/// selecting X.* fills only columns, leaving the Proposal and Metadata objects unset.
		/// WasDeleted is not checked here, so flagged rows are returned too.
		/// </summary>
		public static List<ProposalExtraInfo> GetFor(Proposal proposal)
		{
			using (var connection = IxnovikDatabase.GetConnection ())
			{
				return connection.Query<ProposalExtraInfo>(@"
					select X.* 
					from ProposalExtraInfo X, ExtraInfoMetadata M
					where X.LocalProposalId = ? 
					and M.LocalId = X.LocalMetadataId
					order by M.DisplayOrder
					",
					proposal.LocalId
				);
			}
		}
	}
}
