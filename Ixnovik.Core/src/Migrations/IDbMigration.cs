namespace Ixnovik.Core.Migrations
{
	/// <summary>
	/// One database migration step, run by MigrationService inside a transaction.
	/// </summary>
	public interface IDbMigration
	{
		void Run(Ixnovik.Core.DataModel.IxnovikDatabase conn);
	}
}
