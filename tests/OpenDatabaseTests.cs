/*
 * Checks what the shared test source looks like after it opens a fresh version-1 file, and that
 * building a second source in the same process throws. Both tests reach the source through
 * TestDatabase, whose static fields open it the first time the class is used, so the order the
 * tests run in does not change the outcome.
 */
using System;
using Xunit;

namespace Cal.CalDB.SQLite.Tests
{
    public class OpenDatabaseTests
    {
        [Fact]
        public void NewFileIsUpgradedAndGetsSelectedDefaults()
        {
            CalDB_SQLite_Source source = TestDatabase.Source;

            // NewFile writes version 1, so reading 5 here shows the source upgraded the file while
            // opening it.
            Assert.Equal(5L, TestDatabase.Number(TestDatabase.FileName, "SELECT VersionNumber FROM Version"));
            // Assert.Single requires exactly one identity with the default name and returns it, so
            // Assert.Same can confirm the source selected that same object.
            Assert.Same(TestDatabase.OpenedIdentity, Assert.Single(source.Identities, i => i.Name == "Default_Identity_Name"));
            Assert.Same(TestDatabase.OpenedCalibrator, Assert.Single(source.Calibrators, c => c.Name == "Default_Calibrator_Name"));
            IClient client = Assert.Single(source.Clients, c => c.Name == "Default_Client_Name");
            Assert.Same(TestDatabase.OpenedClient, client);
            Assert.Equal("Default_Client_City", client.Address.City);

            // The default client must hold exactly one location, and that location must be its
            // selection. The same holds one level down for the workstation and one more level down
            // for the display.
            IClientLocation location = Assert.Single(client.Locations);
            Assert.Equal("Default_Location_Name", location.Name);
            Assert.Same(location, client.SelectedLocation);
            IWorkstation workstation = Assert.Single(location.Workstations);
            Assert.True(workstation.IsDefault());
            Assert.Same(workstation, location.SelectedWorkstation);
            IDisplays display = Assert.Single(workstation.Displays);
            Assert.True(display.IsDefault());
            Assert.Same(display, workstation.SelectedDisplay);
        }

        [Fact]
        public void SecondSourceIsRefused()
        {
            // The shared source is opened first, whichever test runs first.
            Assert.NotNull(TestDatabase.Source);
            // A fresh file is passed so that the file cannot be the reason for the refusal.
            // Assert.Throws matches only the exact type Exception, not a subclass of it.
            Exception refused = Assert.Throws<Exception>(() => new CalDB_SQLite_Source(TestDatabase.NewFile(), new TestLocalizer()));

            Assert.Contains("already been initialized", refused.Message);
            // The refused construction leaves the first source on its own file.
            TestDatabase.NewClient("Client After Refusal");
            // Counting the new name in the shared file shows the write went to
            // TestDatabase.FileName.
            Assert.Equal(1L, TestDatabase.Number(TestDatabase.FileName, "SELECT COUNT(*) FROM Clients WHERE Name = @p0", "Client After Refusal"));
        }
    }
}
