/*
 * Tests that a new client, and a new location, start with default children and become selected.
 */
using Xunit;

namespace Cal.CalDB.SQLite.Tests
{
    public class ClientTests
    {
        [Fact]
        public void AddedClientStartsWithDefaultLocationWorkstationAndDisplay()
        {
            CalDB_SQLite_Source source = TestDatabase.Source;

            // AddClient selects the new client and lists it.
            IClient client = source.AddClient("Client Added", "notes", "client@example.com", new TemporaryAddress { City = "Dover" });

            Assert.Same(client, source.SelectedClient);
            Assert.Contains(client, source.Clients);
            Assert.Equal("Dover", client.Address.City);
            IClientLocation location = Assert.Single(client.Locations);
            // A new client starts with one location, named by its key text, holding one default
            // workstation with one default display.
            Assert.Equal("Default_Location_Name", location.Name);
            IWorkstation workstation = Assert.Single(location.Workstations);
            Assert.True(workstation.IsDefault());
            Assert.True(Assert.Single(workstation.Displays).IsDefault());
        }

        [Fact]
        public void AddedLocationStartsWithDefaultWorkstationAndIsSelected()
        {
            IClient client = TestDatabase.NewClient("Client Location");

            // A second location joins the client's first and becomes the selected one, so the
            // count is 2.
            IClientLocation location = client.AddLocation("Annex", "east wing", new TemporaryAddress { City = "Annex City" });

            Assert.Same(location, client.SelectedLocation);
            Assert.Equal(2, client.Locations.Count);
            Assert.Equal("Annex City", location.Address.City);
            IWorkstation workstation = Assert.Single(location.Workstations);
            Assert.True(workstation.IsDefault());
            // The new location's only workstation is default and already selected.
            Assert.Same(workstation, location.SelectedWorkstation);
        }
    }
}
