/*
 * Brings an SQLite database schema up to version 5 through a chain of updaters, each tied to one
 * target version. Every updater's constructor reads the single value in the Version table. If that
 * value is below its target, it applies its schema change and then stores the target number.
 * IsCurrent constructs the updaters for versions 1 through 5 in that order, so each one sees the
 * version the previous step left. A database with no readable version raises
 * IncompatibleDB_Exception rather than returning false.
 */
using System;
using System.Data;
using System.Data.SQLite;



namespace Cal.CalDB.SQLite
{
    public class DB_VersionCheck
    {
        /// <summary>
        /// The constructors do the work, and each one either sets IsCurrent to true or throws. So
        /// this method returns true or lets an exception escape. Example: a database at version 3
        /// passes the 2.0 and 3.0 updaters unchanged, gets Clients.Email from 4.0, and 5.0 then
        /// confirms Calibrations.Path exists.
        /// </summary>
        public static bool IsCurrent(string connString)
        {
            DB_VersionUpdater_1_0 ver1 = new DB_VersionUpdater_1_0(connString);
            DB_VersionUpdater_2_0 ver2 = new DB_VersionUpdater_2_0(connString);
            DB_VersionUpdater_3_0 ver3 = new DB_VersionUpdater_3_0(connString);
            DB_VersionUpdater_4_0 ver4 = new DB_VersionUpdater_4_0(connString);
            DB_VersionUpdater_5_0 ver5 = new DB_VersionUpdater_5_0(connString);

            return ver1.IsCurrent && ver2.IsCurrent && ver3.IsCurrent && ver4.IsCurrent && ver5.IsCurrent;
        }
    }

    //5.0
    internal class DB_VersionUpdater_5_0 : DB_VersionUpdater_Base
    {
        public DB_VersionUpdater_5_0(string connectionString) : base(connectionString, 5)
        {}

        /// <summary>
        /// Makes no schema change. It probes for Calibrations.Path, added by the 3.0 step, and
        /// turns any failure into IncompatibleDB_Exception, so the stored version is not raised to
        /// 5.
        /// </summary>
        protected override void UpdateToCurrent(string connectionString)
        {
            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                try
                {
                    //Attempt to access a field that older versions lack
                    SQLiteCommand cmd = new SQLiteCommand("Select Path FROM Calibrations", conn);
                    // ExecuteNonQuery still prepares the SELECT, and that is the step that fails
                    // when the column is absent.
                    cmd.ExecuteNonQuery();
                }
                catch
                {
                    //field we're trying to work with doesn't exist in this older version.                    
                    throw new IncompatibleDB_Exception();
                }

                conn.Close();
            }
        }
    }

    //4.0
    internal class DB_VersionUpdater_4_0 : DB_VersionUpdater_Base
    {
        public DB_VersionUpdater_4_0(string connectionString) : base(connectionString, 4)
        {}

        /// <summary>
        /// Adds Clients.Email with an empty default, so existing rows get a value.
        /// </summary>
        protected override void UpdateToCurrent(string connectionString)
        {
            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand("ALTER TABLE Clients ADD COLUMN \"Email\" NVARCHAR(1000) DEFAULT \"\"", conn);
                cmd.ExecuteNonQuery();

                conn.Close();
            }
        }

    }

    //3.0
    internal class DB_VersionUpdater_3_0 : DB_VersionUpdater_Base
    {
        public DB_VersionUpdater_3_0(string connectionString) : base(connectionString, 3)
        {
        }

        /// <summary>
        /// SQLite only allows adding a NOT NULL column to an existing table when a non-null default
        /// is given, hence the DEFAULT.
        /// </summary>
        protected override void UpdateToCurrent(string connectionString)
        {
            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand("ALTER TABLE Calibrations ADD COLUMN \"Path\" NVARCHAR(1000) NOT NULL  DEFAULT \"\"", conn);
                cmd.ExecuteNonQuery();

                conn.Close();
            }
        }
    }


    //2.0
    internal class DB_VersionUpdater_2_0 : DB_VersionUpdater_Base
    {

        public DB_VersionUpdater_2_0(string connectionString) : base(connectionString, 2)
        {            
        }

        /// <summary>
        /// Adds Active with default 1 to six tables, so existing rows read as active;
        /// ClientLocation_SQLite loads only workstations with Active=1. Row and Col default to 1,
        /// and existing displays get WorkstationID -1. The statements run one at a time without a
        /// transaction, and an exception stops the sequence before SetCurrentVersion.
        /// </summary>
        protected override void UpdateToCurrent(string connectionString)
        {
            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand("ALTER TABLE Calibrators ADD COLUMN \"Active\" BOOL NOT NULL  DEFAULT 1", conn);
                cmd.ExecuteNonQuery();
                cmd = new SQLiteCommand("ALTER TABLE Clients ADD COLUMN \"Active\" BOOL NOT NULL  DEFAULT 1", conn);
                cmd.ExecuteNonQuery();                
                cmd = new SQLiteCommand("ALTER TABLE Displays ADD COLUMN \"Active\" BOOL NOT NULL  DEFAULT 1", conn);
                cmd.ExecuteNonQuery();
                cmd = new SQLiteCommand("ALTER TABLE Identities ADD COLUMN \"Active\" BOOL NOT NULL  DEFAULT 1", conn);
                cmd.ExecuteNonQuery();
                cmd = new SQLiteCommand("ALTER TABLE ClientLocations ADD COLUMN \"Active\" BOOL NOT NULL  DEFAULT 1", conn);
                cmd.ExecuteNonQuery();
                cmd = new SQLiteCommand("ALTER TABLE Workstations ADD COLUMN \"Active\" BOOL NOT NULL  DEFAULT 1", conn);
                cmd.ExecuteNonQuery();

                cmd = new SQLiteCommand("ALTER TABLE Displays ADD COLUMN \"Row\" INTEGER NOT NULL  DEFAULT 1", conn);
                cmd.ExecuteNonQuery();
                cmd = new SQLiteCommand("ALTER TABLE Displays ADD COLUMN \"Col\" INTEGER NOT NULL  DEFAULT 1", conn);
                cmd.ExecuteNonQuery();
                cmd = new SQLiteCommand("ALTER TABLE Displays ADD COLUMN \"WorkstationID\" INTEGER NOT NULL  DEFAULT -1", conn);
                cmd.ExecuteNonQuery();
                conn.Close();
            }
        }
    }

    /// <summary>
    /// Runs one version step inside its constructor, so constructing an updater can change the
    /// database.
    /// </summary>
    internal abstract class DB_VersionUpdater_Base
    {
        /// <summary>
        /// Null means the Version table gave no usable number.
        /// </summary>
        protected readonly int? currentVersion;
        /// <summary>
        /// The initializer is always overwritten by the constructor's version argument.
        /// </summary>
        protected readonly int upgradeToVerion = 1;

        public bool IsCurrent {get; protected set;}

        protected abstract void UpdateToCurrent(string connectionString);

        /// <summary>
        /// SetCurrentVersion runs only after UpdateToCurrent returns, so an update that throws
        /// leaves the stored version unchanged. Example: stored 3 with target 4 updates and stores
        /// 4, while stored 4 or higher with target 4 runs nothing. Both branches set IsCurrent to
        /// true.
        /// </summary>
        public DB_VersionUpdater_Base(string connectionString, int version){
            this.upgradeToVerion = version;
            this.currentVersion = DB_VersionUpdater_Base.GetCurrentVersion(connectionString);

            //DB has a version number, we're good to check
            if (currentVersion.HasValue)
            {
                if (currentVersion.Value < upgradeToVerion)
                {
                    UpdateToCurrent(connectionString);
                    SetCurrentVersion(connectionString, upgradeToVerion);
                    IsCurrent = true;
                }
                else
                {
                    //if the current version is newer than DB update
                    IsCurrent = true;
                }
            }
            else
            {
                //DB doesn't have version number? Throw that, so we quit.
                throw new IncompatibleDB_Exception();
            }
        }

        /// <summary>
        /// Returns the first column of the only Version row. It returns null for a NULL value, a
        /// missing table, a non-numeric value, or a row count other than one, because the
        /// corrupted-table exception thrown inside is caught by the same handler.
        /// </summary>
        protected static int? GetCurrentVersion(string connectionString)
        {
            try
            {
                DataTable dtV = new DataTable();
                using (SQLiteConnection conn = new SQLiteConnection(connectionString))
                {
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter("Select * FROM Version", conn);
                    conn.Open();
                    adapter.Fill(dtV);                    
                    conn.Close();
                    if (dtV.Rows.Count == 1)//we have a compatible verison
                    {
                        if (dtV.Rows[0][0] == DBNull.Value)
                        {
                            return null;
                        }
                        else
                        {
                            return Convert.ToInt32(dtV.Rows[0][0]);
                        }
                    }
                    else
                    {
                        throw new Exception("DB Version table corrupted");
                    }
                }
            }
            catch (Exception)
            {
                //no version exists
                return null;
            }
        }

        /// <summary>
        /// Updates every row of Version. GetCurrentVersion accepts the table only when it holds
        /// exactly one row.
        /// </summary>
        protected static void SetCurrentVersion(string connectionString, int NewVersion)
        {
            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                SQLiteCommand cmd = new SQLiteCommand("UPDATE Version SET VersionNumber=" + NewVersion.ToString(), conn);
                conn.Open();
                cmd.ExecuteNonQuery();
                conn.Close();
            }
        }
    }
}
