using System;
using System.Data.SQLite;
using System.IO;
using Xunit;

// Only one source can be built in a process, so every test shares it and they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cal.CalDB.SQLite.Tests
{
    /// <summary>
    /// The caller's part: a localizer that answers with the key itself.
    /// </summary>
    public class TestLocalizer : IDB_Localizer
    {
        public string Localize(string key, bool Suffix_UpperLocstd = false)
        {
            return key == "Default_Calibration_Name" ? "Calibration of {0}" : key;
        }
    }

    /// <summary>
    /// The one source of the test run, opened on a new file made from the schema script, and
    /// the selections it made when it opened.
    /// </summary>
    public static class TestDatabase
    {
        public static readonly string FileName = NewFile();
        public static readonly CalDB_SQLite_Source Source = new CalDB_SQLite_Source(FileName, new TestLocalizer());
        public static readonly IIdentity OpenedIdentity = Source.SelectedIdentity;
        public static readonly ICalibrator OpenedCalibrator = Source.SelectedCalibrator;
        public static readonly IClient OpenedClient = Source.SelectedClient;

        public static string ConnectionString(string fileName)
        {
            return String.Format("Version=3;data source=\"{0}\";", fileName);
        }

        /// <summary>
        /// Makes a version-1 database in a new file from the library's schema script.
        /// </summary>
        public static string NewFile()
        {
            string fileName = Path.Combine(Path.GetTempPath(), "caldb test " + Guid.NewGuid() + ".db");
            using (SQLiteConnection conn = new SQLiteConnection(ConnectionString(fileName)))
            {
                conn.Open();
                new SQLiteCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "CalDB_Schema.sql")), conn).ExecuteNonQuery();
            }
            return fileName;
        }

        /// <summary>
        /// A new client of the shared source, which starts with a default location, workstation
        /// and display.
        /// </summary>
        public static IClient NewClient(string name)
        {
            return Source.AddClient(name, name + " notes", "", new TemporaryAddress { City = name + " City" });
        }

        /// <summary>
        /// Records a calibration of the client's selected location, workstation and display.
        /// </summary>
        public static ICalibration Record(IClient client, string name)
        {
            IClientLocation location = client.SelectedLocation;
            return Source.AddCalibration(new TemporaryCalibration
            {
                Identity = Source.SelectedIdentity,
                Calibrator = Source.SelectedCalibrator,
                Client = client,
                Location = location,
                Workstation = location.SelectedWorkstation,
                Display = location.SelectedWorkstation.SelectedDisplay,
                Name = name
            }, "");
        }

        /// <summary>
        /// The number the SQL reads from the file, such as a COUNT(*).
        /// </summary>
        public static long Number(string fileName, string sql, params object[] values)
        {
            return Convert.ToInt64(Scalar(fileName, sql, values));
        }

        /// <summary>
        /// The first value the SQL reads from the file, with values bound to @p0, @p1 and on.
        /// </summary>
        public static object Scalar(string fileName, string sql, params object[] values)
        {
            using (SQLiteConnection conn = new SQLiteConnection(ConnectionString(fileName)))
            using (SQLiteCommand command = new SQLiteCommand(sql, conn))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }
                conn.Open();
                return command.ExecuteScalar();
            }
        }
    }
}
