/*
 * Command-line demo of the SQLite calibration source. It takes a database file and optional search
 * text, and builds the file from the schema script beside the program when no such file exists. It
 * then opens the source with a localizer that hands most keys back unchanged. It prints the active
 * entries and the chain of current selections, records one calibration from the default temporary
 * calibration, and lists every calibration the text search finds.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Cal.DB;

namespace Cal.CalDB.SQLite.Example
{
    /// <summary>
    /// The caller's localizer: each Default_* key is its own text.
    /// </summary>
    public class ExampleLocalizer : IDB_Localizer
    {
        /// <summary>
        /// Gives a format text only for Default_Calibration_Name. Any other key, such as
        /// Default_Location_Name, comes back as it stands and is printed that way.
        /// </summary>
        public string Localize(string key, bool Suffix_UpperLocstd = false)
        {
            return key == "Default_Calibration_Name" ? "Calibration {0}" : key;
        }
    }

    /// <summary>
    /// dotnet run --project example -- &lt;database file&gt; [search text]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- <database file> [search text]");
                // Exit code 2 marks a usage error; the 0 below marks a full run.
                return 2;
            }
            string fileName = args[0];
            // Null when no second argument is given, and null is passed to the search as the text.
            string searchText = args.Length > 1 ? args[1] : null;

            // An existing file is opened as it is, with no schema step.
            if (!File.Exists(fileName))
            {
                // A new database is made from the schema script that ships beside the library.
                using (SQLiteConnection conn = new SQLiteConnection(String.Format("Version=3;data source=\"{0}\";", fileName)))
                {
                    conn.Open();
                    // The whole schema script is read and run through a single command.
                    new SQLiteCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "CalDB_Schema.sql")), conn).ExecuteNonQuery();
                }
                Console.WriteLine("Made " + fileName);
            }

            CalDB_SQLite_Source source = new CalDB_SQLite_Source(fileName, new ExampleLocalizer());

            Console.WriteLine("Identities: " + String.Join(", ", source.Identities.Select(identity => identity.Name)));
            Console.WriteLine("Calibrators: " + String.Join(", ", source.Calibrators.Select(calibrator => calibrator.Name)));
            Console.WriteLine("Clients: " + String.Join(", ", source.Clients.Select(client => client.Name)));
            // Each selection in this chain must be set, or reading the next member throws
            // NullReferenceException.
            IClientLocation location = source.SelectedClient.SelectedLocation;
            Console.WriteLine("Selected: identity {0}, calibrator {1}, client {2}, location {3}, workstation {4}, display {5}",
                source.SelectedIdentity.Name, source.SelectedCalibrator.Name, source.SelectedClient.Name, location.Name,
                location.SelectedWorkstation.Name, location.SelectedWorkstation.SelectedDisplay.Name);

            // Every run records one more calibration, with an empty file path, so repeated runs
            // keep adding rows.
            ICalibration calibration = source.AddCalibration(source.GetDefaultTempCalibration(), "");
            Console.WriteLine("Recorded: {0}", calibration.Name);

            // Six IDs of -1 apply no entry filter, so only the text can narrow the results.
            CalibrationSummary[] found = source.SearchCalibrations(-1, -1, -1, -1, -1, -1, searchText);
            Console.WriteLine("Calibrations found for \"{0}\": {1}", searchText, found.Length);
            foreach (CalibrationSummary summary in found)
            {
                Console.WriteLine("  {0:yyyy-MM-dd HH:mm:ss}  {1}  client {2}  display {3}", summary.Date, summary.Name, summary.Client.Name, summary.Display.Name);
            }
            return 0;
        }
    }
}
