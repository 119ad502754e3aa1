using System;
using System.IO;
using Xunit;

namespace Cal.CalDB.SQLite.Tests
{
    public class VersionCheckTests
    {
        [Fact]
        public void VersionOneFileGainsTheNewColumnsAndIsStoredAsVersionFive()
        {
            string fileName = TestDatabase.NewFile();
            string connectionString = TestDatabase.ConnectionString(fileName);

            // IsCurrent returns true after it upgrades the file, not only when the file was
            // already current.
            Assert.True(DB_VersionCheck.IsCurrent(connectionString));

            Assert.Equal(5L, TestDatabase.Number(fileName, "SELECT VersionNumber FROM Version"));
            // The six tables' column names are combined with UNION ALL, so a single count covers
            // every table. A name appears at most once per table, so a result of 6 means each
            // table has exactly one Active column.
            Assert.Equal(6L, TestDatabase.Number(fileName,
                "SELECT COUNT(*) FROM (SELECT name FROM pragma_table_info('Calibrators') UNION ALL SELECT name FROM pragma_table_info('Clients') " +
                "UNION ALL SELECT name FROM pragma_table_info('Displays') UNION ALL SELECT name FROM pragma_table_info('Identities') " +
                "UNION ALL SELECT name FROM pragma_table_info('ClientLocations') UNION ALL SELECT name FROM pragma_table_info('Workstations')) WHERE name = 'Active'"));
            // Displays must now have Row, Col and WorkstationID, and 3 means it has all of them.
            Assert.Equal(3L, TestDatabase.Number(fileName,
                "SELECT COUNT(*) FROM pragma_table_info('Displays') WHERE name IN ('Row', 'Col', 'WorkstationID')"));
            Assert.Equal(1L, TestDatabase.Number(fileName, "SELECT COUNT(*) FROM pragma_table_info('Calibrations') WHERE name = 'Path'"));
            Assert.Equal(1L, TestDatabase.Number(fileName, "SELECT COUNT(*) FROM pragma_table_info('Clients') WHERE name = 'Email'"));

            // A current file is left as it is: the updaters would fail on the columns they added.
            Assert.True(DB_VersionCheck.IsCurrent(connectionString));
        }

        [Fact]
        public void FileWithoutVersionTableIsRefused()
        {
            string fileName = Path.Combine(Path.GetTempPath(), "caldb test " + Guid.NewGuid() + ".db");

            // No Version table can be read at this path, so the check must throw rather than
            // return false.
            Assert.Throws<IncompatibleDB_Exception>(() => DB_VersionCheck.IsCurrent(TestDatabase.ConnectionString(fileName)));
        }
    }
}
