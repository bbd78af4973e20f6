/*
 * Records, per account, which user leads in four categories: visit count, visit duration, accepted
 * proposals and created companies. Each leader is kept as a local User foreign key with a
 * ManyToOne object and an indexed global id.
 */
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
using Ixnovik.Core.DataModel.Serializers;

namespace Ixnovik.Core.DataModel
{
	public class StatsChampions : BaseModel
	{
		[ForeignKeyAttribute(typeof(User))]
		public int LocalVisitsCountChampionId { get; set; }

		[Indexed]
		public int GlobalVisitsCountChampionId { get; set; }

		[ManyToOne("LocalVisitsCountChampionId")]
        public User VisitsCountChampion { get; set; }


        [ForeignKeyAttribute(typeof(User))]
        public int LocalVisitsDurationChampionId { get; set; }

        [Indexed]
        public int GlobalVisitsDurationChampionId { get; set; }

        [ManyToOne("LocalVisitsDurationChampionId")]
        public User VisitsDurationChampion { get; set; }


		[ForeignKeyAttribute(typeof(User))]
		public int LocalAcceptedProposalsCountChampionId { get; set; }

		[Indexed]
		public int GlobalAcceptedProposalsCountChampionId { get; set; }

		[ManyToOne("LocalAcceptedProposalsCountChampionId")]
		public User AcceptedProposalsCountChampion { get; set; }


		[ForeignKeyAttribute(typeof(User))]
		public int LocalCreatedCompaniesCountChampionId { get; set; }

		[Indexed]
		public int GlobalCreatedCompaniesCountChampionId { get; set; }

		[ManyToOne("LocalCreatedCompaniesCountChampionId")]
		public User CreatedCompaniesCountChampion { get; set; }


		/// <summary>
		/// Returns the first non-deleted row for the account; no ordering is applied, so with
		/// several matches which one comes first is not fixed. With no row it returns a new
		/// instance whose ids are all 0, not the -1 values of NoChampions, so a check for -1 does
		/// not detect this case.
		/// </summary>
		public static StatsChampions GetForAccount(Account account)
		{
			using (var connection = IxnovikDatabase.GetConnection())
			{
				return connection.Table<StatsChampions>()
					.Where(champions => 
						champions.LocalAccountId == account.LocalId && 
						champions.WasDeleted == false)
					.FirstOrDefault() ?? new StatsChampions();
			}
		}

		/// <summary>
		/// Builds a fresh instance on each read with all eight local and global champion ids set to
		/// -1.
		/// </summary>
		public static StatsChampions NoChampions
		{
			get
			{
				return new StatsChampions {
					LocalVisitsCountChampionId = -1,
					GlobalVisitsCountChampionId = -1,
					LocalVisitsDurationChampionId = -1,
					GlobalVisitsDurationChampionId = -1,
					LocalAcceptedProposalsCountChampionId = -1,
					GlobalAcceptedProposalsCountChampionId = -1,
					LocalCreatedCompaniesCountChampionId = -1,
					GlobalCreatedCompaniesCountChampionId = -1
				};

			}
		}
	}
}
