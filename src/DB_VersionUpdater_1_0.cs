/*
 * Passes 1 to the base updater and overrides the update step with an empty body, so it runs
 * nothing.
 */
namespace Cal.CalDB.SQLite
{
	using System.Data.SQLite;

	internal class DB_VersionUpdater_1_0 : DB_VersionUpdater_Base
	{
		public DB_VersionUpdater_1_0(string connectionString)
			: base(connectionString, 1)
		{
		}

		protected override void UpdateToCurrent(string connectionString)
		{
		}
	}
}
