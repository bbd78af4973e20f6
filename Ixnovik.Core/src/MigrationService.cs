using System;
using System.Collections.Generic;
using System.Diagnostics;
using Cirrious.CrossCore;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Migrations;
using Ixnovik.Core.Shared;
using Cirrious.MvvmCross.Plugins.File;
using Microsoft.AppCenter.Crashes;

namespace Ixnovik.Core
{
	public class MigrationService
	{
		private static string AppVersionInSettings
		{
			get { return IxnovikInfo.GetSetting<string>("ixnovik_app_version"); }
			set { IxnovikInfo.SetSetting<string>("ixnovik_app_version", value); }
		}

		private static string AppVersion
		{
			get { return IxnovikInfo.Version; }
		}

		private static int DatabaseVersionInSettings
		{
			get { return IxnovikInfo.GetSetting<int>("database_version", 0); }
			set { IxnovikInfo.SetSetting<int>("database_version", value); }
		}

		private static int DatabaseVersion
		{
			get { return Constants.Database.VERSION; }
		}

		private static bool InitialSyncComplete
		{
			get { return IxnovikInfo.GetSetting<bool>("initial_sync_complete"); }
		}

		private static bool IsDatabaseResetRequired
		{
			get { return IxnovikInfo.GetSetting<bool>("database_reset_required"); }
			set { IxnovikInfo.SetSetting<bool>("database_reset_required", value); }
		}

		/// <summary>
		/// Checks if DB migration is required based on the application version
		/// neither migrates nor modify settings
		/// </summary>
		/// <value><c>true</c> if migration is required; otherwise, <c>false</c>.</value>
		public static bool IsMigrationRequired
		{
			// Skipped before initial sync or when a reset is pending, since the data will be
			// downloaded again anyway.
			get { return AppVersion != AppVersionInSettings && InitialSyncComplete && !IsDatabaseResetRequired; }
		}

		/// <summary>
		/// Migrates the database as required since version in the settings.
		/// </summary>
		public static void MigrateDatabase()
		{
			Mvx.Trace("MigrationService: Started");

			DateTime ini = DateTime.Now;

			IxnovikInfo.MigrateDatabase();

			if (DatabaseVersion > DatabaseVersionInSettings) {
				Mvx.Trace("MigrationService: running from v{0} to v{1}", DatabaseVersionInSettings, DatabaseVersion);
				RunMigrations();
			}

			// Saved even when migrations fell back to a reset, so this app version does not
			// migrate again.
			AppVersionInSettings = AppVersion;
			Mvx.Trace("MigrationService: finished in {0}s", (int) (DateTime.Now - ini).TotalSeconds);
		}

		private static void RunMigrations()
		{
			int version = 0;
			int i = 0;

			try {
				var migrations = Migrations.Migrations.GetAll();

				// upgrade until we are the same of the app
				for (version = DatabaseVersionInSettings + 1; version <= DatabaseVersion; version++) {
					if (migrations.ContainsKey(version)) {
						Mvx.Trace("MigrationService: running v{0}", version);

						IDbMigration migration = InitMigration(migrations[version]);
						if (migration != null) {
							RunMigration(migration);
							// Recorded after each commit, so a later failure leaves the stored
							// version at the last completed step.
							DatabaseVersionInSettings = version;
						}
						else {
							Mvx.Warning("MigrationService: migration for version {0} does not implement IDbMigration", version);
						}
					}
					else {
						// WE WARN AND CONTINUE
						// THIS IS IMPORTANT BECAUSE MAY THAT THIS VERSION IS REQUIRED
						// TO AVOID DB_RESET DURING SYNCH, AND THE USER MAY KEEP USING THE
						// APP.

						Mvx.Warning("MigrationService: migration for version {0} not defined", version);
					}
					i++;
				}
				Mvx.Trace("MigrationService: {0} migrations applied with sucess", i);
			}
			catch (DbResetRequiredExcetpion) {
				Mvx.Trace("--- DATABASE RESET REQUIRED ---");
				IsDatabaseResetRequired = true;
				// Version set to current so the reset is not followed by these migrations again.
				DatabaseVersionInSettings = DatabaseVersion;
			}
			catch (Exception ex) {
				Mvx.Error("MigrationService: could not execute migration {0}: {1}", version, ex.ToString());

				Crashes.TrackError(ex, new Dictionary <string, string> {
					{"migration", version.ToString()},
					{"error", "MigrationService.RunMigrations"}
				});

				Mvx.Warning("MigrationService: requesting DB reset");

				// Require database downloading again for DbResetVersion (supported feature)
				IsDatabaseResetRequired = true;
				// Any other failure also falls back to a full reset rather than leaving a partly
				// migrated database.
				DatabaseVersionInSettings = DatabaseVersion;

				// re-sync data will take place during normal controlled flow
			}
		}

		private static IDbMigration InitMigration(Type type)
		{
			return Activator.CreateInstance(type) as IDbMigration;
		}

		private static void RunMigration(IDbMigration migration)
		{
			using (var db = IxnovikDatabase.GetConnection()) {
				// Each migration commits or rolls back alone; an exception skips Commit and
				// disposing the transaction discards its changes.
				using (var trans = db.BeginTransaction()) {
					migration.Run(db);
					trans.Commit();
				}
			}
		}
	}
}
