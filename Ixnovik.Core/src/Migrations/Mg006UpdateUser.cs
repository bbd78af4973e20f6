/*
 * Copies profile fields from the UserProfile table into the matching User rows, joined on
 * UserProfile.LocalUserId equal to User.LocalId. It first checks sqlite_master for a UserProfile
 * table and skips the update entirely when that table does not exist.
 */
using Ixnovik.Core.DataModel;

using SQLite;

namespace Ixnovik.Core.Migrations
{
	public class Mg006UpdateUser: IDbMigration
	{
		public void Run (Ixnovik.Core.DataModel.IxnovikDatabase conn)
		{
			// Counts sqlite_master entries of type table named UserProfile, so the result is 0 or
			// 1.
			var profileTable = conn.ExecuteScalar<int>("select count(*) from sqlite_master where type='table' and name=\'UserProfile\'");

			if( profileTable > 0 )
			{
				// The UPDATE has no WHERE clause, so it rewrites every User row. A user with no
				// matching profile gets NULL in each listed column, because a scalar subquery that
				// finds no row yields NULL.
				conn.Execute(@"
					UPDATE User SET
					BirthDate = (select BirthDate from UserProfile where LocalUserId = User.LocalId),
					Picture = (select Picture from UserProfile where LocalUserId = User.LocalId),
					LanguageCode = (select LanguageCode from UserProfile where LocalUserId = User.LocalId),
					CurrencyCode = (select CurrencyCode from UserProfile where LocalUserId = User.LocalId),
					CountryCode = (select CountryCode from UserProfile where LocalUserId = User.LocalId),
					PinCode = (select PinCode from UserProfile where LocalUserId = User.LocalId),
					Blocked = (select Blocked from UserProfile where LocalUserId = User.LocalId),
					IsManager = (select IsManager from UserProfile where LocalUserId = User.LocalId),
					ReceiveEmail = (select ReceiveEmail from UserProfile where LocalUserId = User.LocalId),
					IsActive = (select IsActive from UserProfile where LocalUserId = User.LocalId),
					LocalAccountId = (select LocalAccountId from UserProfile where LocalUserId = User.LocalId),
					GlobalAccountId = (select GlobalAccountId from UserProfile where LocalUserId = User.LocalId),
					ModificationTimestamp = (select ModificationTimestamp from UserProfile where LocalUserId = User.LocalId),
					WasDeleted = (select WasDeleted from UserProfile where LocalUserId = User.LocalId)
				");
			}
		}
	}
}
