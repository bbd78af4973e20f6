/*
 * Account settings row: an auto-incremented local key, an indexed global id, name and timezone
 * capped at 64 characters, a suggestion time value and boolean feature switches.
 */
using SQLite;

namespace Ixnovik.Core.DataModel
{
	public class Account : IDualPrimaryKey
	{
		[PrimaryKey, AutoIncrement]
		public int LocalId{ get; set; }

		[Indexed]
		public int GlobalId{ get; set; }

		[MaxLength(64)]
		public string TimezoneName{ get; set; }

		[MaxLength(64)]
		public string AccountName{ get; set; }

		public long SuggestionGenerationTime{ get; set; }

		public bool WasDeleted{ get; set; }

		public bool AllowProposalsCreation{ get; set; }

		public bool RequirePin{ get; set; }

		public bool CompanyPermissionEnabled{ get; set; }

		public bool EstimateDistance{ get; set; }

		public bool AchievementsEnabled{ get; set; }
	}
}
