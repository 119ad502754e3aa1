/*
 * Tests recording calibrations through the shared test source and reading them back. They cover
 * the identity of loaded objects, the default temporary calibration built from the selections, and
 * word-start text search. They also cover each ID filter of SearchCalibrations and report field
 * access. All tests share one database, so each uses its own client and calibration names and
 * checks results by those names.
 */
using System;
using System.Linq;
using Cal.DB;
using Xunit;

namespace Cal.CalDB.SQLite.Tests
{
    public class CalibrationTests
    {
        /// <summary>
        /// All six ID filters are -1, so only the text narrows the search.
        /// </summary>
        private static CalibrationSummary[] Search(string text)
        {
            return TestDatabase.Source.SearchCalibrations(-1, -1, -1, -1, -1, -1, text);
        }

        [Fact]
        public void RecordedCalibrationIsReadBack()
        {
            IClient client = TestDatabase.NewClient("Client Recorded");

            ICalibration calibration = TestDatabase.Record(client, "Recorded Calibration");

            Assert.NotNull(calibration);
            Assert.Equal("Recorded Calibration", calibration.Name);
            // Same, not Equal: the calibration hands back the very entry objects the caller holds.
            Assert.Same(client, calibration.Client);
            Assert.Same(client.SelectedLocation.SelectedWorkstation.SelectedDisplay, calibration.Display);
            Assert.Same(client.Address, calibration.ClientAddress);
            // Searching by name, then loading by the hit's ID, yields the same object
            // AddCalibration returned.
            Assert.Same(calibration, TestDatabase.Source.GetCalibration(Assert.Single(Search("Recorded Calibration")).ID));
        }

        [Fact]
        public void DefaultTempCalibrationTakesTheSelections()
        {
            CalDB_SQLite_Source source = TestDatabase.Source;
            IClient client = TestDatabase.NewClient("Client Temp");

            TemporaryCalibration temp = source.GetDefaultTempCalibration();

            // The temporary calibration starts with every current selection, and the client just
            // made is the selected one.
            Assert.Same(source.SelectedIdentity, temp.Identity);
            Assert.Same(source.SelectedCalibrator, temp.Calibrator);
            Assert.Same(client, temp.Client);
            Assert.Same(client.SelectedLocation, temp.Location);
            Assert.Same(client.SelectedLocation.SelectedWorkstation, temp.Workstation);
            Assert.Same(client.SelectedLocation.SelectedWorkstation.SelectedDisplay, temp.Display);
            // Expects the test localizer's default name, which depends on today's date.
            Assert.Equal("Calibration of " + DateTime.Now.ToShortDateString(), temp.Name);
        }

        [Fact]
        public void SearchMatchesTheStartOfAWordInAnySearchedField()
        {
            ICalibration north = TestDatabase.Record(TestDatabase.NewClient("North Quokka"), "Search North");
            // "Bquokka" holds the search word only inside a word, so it must not match.
            TestDatabase.Record(TestDatabase.NewClient("Bquokka"), "Search Inside Word");
            IClient plain = TestDatabase.NewClient("Client Plain");
            IDisplays display = plain.SelectedLocation.SelectedWorkstation.SelectedDisplay;
            display.Serial = "QUOKKA-7";
            // The serial is saved before recording so the search can see it.
            display.SaveChanges();
            ICalibration bySerial = TestDatabase.Record(plain, "Search Serial");

            string[] found = Search("quokka").Select(summary => summary.Name).ToArray();

            // The comparison ignores order, since the search promises none. "quokka" must match
            // "North Quokka" (a word start, in any case) and "QUOKKA-7" in the display serial.
            Assert.Equal(new[] { bySerial.Name, north.Name }.OrderBy(name => name), found.OrderBy(name => name));
            // "okka" starts no word in any field, so nothing matches.
            Assert.Empty(Search("okka"));
            // A text of one space still returns the inside-word calibration, so whitespace alone
            // does not exclude it.
            Assert.Contains(Search(" "), summary => summary.Name == "Search Inside Word");
        }

        [Fact]
        public void EachIdFilterNarrowsWithTextOrWithout()
        {
            CalDB_SQLite_Source source = TestDatabase.Source;
            source.AddIdentity("Filter Identity", "", "", "", new TemporaryAddress(), null);
            source.AddCalibrator("Filter Calibrator", "", "", "", null);
            // Each add selects the new identity or calibrator, and each recording uses a new
            // client. So all six IDs of "Wombat One" differ from those of "Wombat Two".
            TestDatabase.Record(TestDatabase.NewClient("Filter Client One"), "Wombat One");
            source.AddIdentity("Filter Identity Two", "", "", "", new TemporaryAddress(), null);
            source.AddCalibrator("Filter Calibrator Two", "", "", "", null);
            TestDatabase.Record(TestDatabase.NewClient("Filter Client Two"), "Wombat Two");
            // The entries' IDs are not public, so they are read from the calibration's row.
            int[] ids = new[] { "IdentityID", "CalibratorID", "ClientID", "LocationID", "WorkStationID", "DisplayID" }
                .Select(column => (int)TestDatabase.Number(TestDatabase.FileName, "SELECT " + column + " FROM Calibrations WHERE CalibrationName = @p0", "Wombat One"))
                .ToArray();
            int firstID = Search("Wombat").Single(summary => summary.Name == "Wombat One").ID;

            Assert.Equal(2, Search("Wombat").Length);
            // For example, filter 2 gives args [-1, -1, clientID, -1, -1, -1]. With "Wombat" or
            // with null text, exactly "Wombat One" must come back.
            for (int filter = 0; filter < ids.Length; filter++)
            {
                int[] args = Enumerable.Repeat(-1, ids.Length).ToArray();
                args[filter] = ids[filter];
                foreach (string text in new[] { "Wombat", null })
                {
                    Assert.Equal(firstID, Assert.Single(source.SearchCalibrations(args[0], args[1], args[2], args[3], args[4], args[5], text)).ID);
                }
            }
        }

        [Fact]
        public void EntriesGiveTheirFieldsForAReport()
        {
            IClient client = TestDatabase.NewClient("Client Report");
            IWorkstation workstation = client.SelectedLocation.SelectedWorkstation;
            // Adds a display at column 2, row 1, beside the default one at 1,1.
            workstation.AddDisplay("Acme", "M9", "S9", "", 2, 1);
            ICalibration calibration = TestDatabase.Record(client, "Report Calibration");

            // Each display line is "Model Serial - col,row", joined by "\n". The default display's
            // model and serial hold their key texts.
            Assert.Equal("Default_Display_Model Default_Display_Serial - 1,1\nM9 S9 - 2,1", workstation.GetPropertyValue("Workstation_Displays").Value);
            Assert.Equal("Report Calibration", calibration.GetPropertyValue("Name").Value);
            // Expects the notes that the test client is given: its name followed by " notes".
            Assert.Equal("Client Report notes", client.GetPropertyValue("Notes").Value);
            Cal.CalIO.ICalDataSourceProvider[] providers =
            {
                calibration, calibration.Identity, calibration.Calibrator, client, client.SelectedLocation, workstation, calibration.Display
            };
            foreach (Cal.CalIO.ICalDataSourceProvider provider in providers)
            {
                // Every listed name must give a non-null value on all seven entries, the default
                // display included.
                Assert.All(provider.PropertyNames, name => Assert.NotNull(provider.GetPropertyValue(name).Value));
            }
        }
    }
}
