/*
 * Tests that edits are saved to the database or cancelled back to their last saved values. Checks
 * run as direct SQL counts on the database file, not on the loaded objects. The address tests show
 * that saving a changed address makes a new address row, while a calibration recorded earlier
 * keeps pointing at the old row. A cancelled address change adds no row.
 */
using Xunit;

namespace Cal.CalDB.SQLite.Tests
{
    public class EditTests
    {
        [Fact]
        public void EditedEntriesAreSavedOrCancelled()
        {
            IIdentity identity = TestDatabase.Source.AddIdentity("Ident Edit", "", "", "", new TemporaryAddress(), null);
            IClient client = TestDatabase.NewClient("Client Edit");
            IClientLocation location = client.SelectedLocation;
            IWorkstation workstation = location.SelectedWorkstation;
            IDisplays display = workstation.SelectedDisplay;

            identity.Name = "Ident Edited";
            client.Email = "edited@example.com";
            location.Notes = "Location Edited";
            workstation.Description = "Workstation Edited";
            display.Notes = "Display Edited";
            // The && chain stops at the first false, so a failed save leaves the later entries
            // unsaved.
            Assert.True(identity.SaveChanges() && client.SaveChanges() && location.SaveChanges() && workstation.SaveChanges() && display.SaveChanges());

            // Each count of 1 shows the row was written with the edited value.
            Assert.Equal(1L, TestDatabase.Number(TestDatabase.FileName, "SELECT COUNT(*) FROM Identities WHERE IdentityName = @p0", "Ident Edited"));
            Assert.Equal(1L, TestDatabase.Number(TestDatabase.FileName, "SELECT COUNT(*) FROM Clients WHERE Name = @p0 AND Email = @p1", "Client Edit", "edited@example.com"));
            Assert.Equal(1L, TestDatabase.Number(TestDatabase.FileName, "SELECT COUNT(*) FROM ClientLocations WHERE Notes = @p0", "Location Edited"));
            Assert.Equal(1L, TestDatabase.Number(TestDatabase.FileName, "SELECT COUNT(*) FROM Workstations WHERE Description = @p0", "Workstation Edited"));
            Assert.Equal(1L, TestDatabase.Number(TestDatabase.FileName, "SELECT COUNT(*) FROM Displays WHERE Notes = @p0", "Display Edited"));

            identity.Name = "Ident Unsaved";
            client.Email = "unsaved@example.com";
            location.Notes = "Location Unsaved";
            // Cancelling goes back to the last saved values, the edits above, not to the values at
            // creation.
            Assert.True(identity.CancelChanges() && client.CancelChanges() && location.CancelChanges());

            // These asserts require that cancelling went back to the saved edits and did not keep
            // the unsaved values.
            Assert.Equal("Ident Edited", identity.Name);
            Assert.Equal("edited@example.com", client.Email);
            Assert.Equal("Location Edited", location.Notes);
        }

        [Fact]
        public void AddressSavedWithChangesBecomesNewRowAndOlderCalibrationKeepsOldOne()
        {
            IClient client = TestDatabase.NewClient("Client Moves");
            // The ID is read before the move, to compare against the ID after saving.
            int oldAddressID = client.Address.AddressID;
            // This calibration is recorded while the old address row is current.
            TestDatabase.Record(client, "Before Move Calibration");

            client.Address.City = "Moved City";
            client.SaveChanges();

            // Saving a changed address gives the client a new AddressID, not an updated row.
            Assert.NotEqual(oldAddressID, client.Address.AddressID);
            // Exactly one row joins this client to the moved city.
            Assert.Equal(1L, TestDatabase.Number(TestDatabase.FileName, "SELECT COUNT(*) FROM Clients JOIN Addresses USING (AddressID) WHERE Name = @p0 AND City = @p1", "Client Moves", "Moved City"));
            // The earlier calibration still joins to the old address, whose city the test client
            // was given as its name plus " City".
            Assert.Equal("Client Moves City", TestDatabase.Scalar(TestDatabase.FileName,
                "SELECT City FROM Calibrations JOIN Addresses ON Addresses.AddressID = ClientAddressID WHERE CalibrationName = @p0", "Before Move Calibration"));
            // The moved address is the one a later calibration loads, not a second copy.
            Assert.Same(client.Address, TestDatabase.Record(client, "After Move Calibration").ClientAddress);
        }

        [Fact]
        public void CancelledAddressComesBackAndAddsNoRowWhenSaved()
        {
            IClient client = TestDatabase.NewClient("Client Stays");
            // Address rows counted before the cancelled edit.
            long addresses = TestDatabase.Number(TestDatabase.FileName, "SELECT COUNT(*) FROM Addresses");

            client.Address.City = "Unsaved City";
            client.Address.CancelChanges();
            // The save after the cancel must not add an address row, so the count stays the same.
            client.SaveChanges();

            // Expects the city the test client was given at creation, restored by the cancel.
            Assert.Equal("Client Stays City", client.Address.City);
            Assert.Equal(addresses, TestDatabase.Number(TestDatabase.FileName, "SELECT COUNT(*) FROM Addresses"));
        }
    }
}
