/*
 * Exercises the workstations and displays of client locations through the shared source. It covers
 * adding workstations by either overload, removing them, trimming duplicate default workstations,
 * adding and removing displays, and storing aux data as XML. Each test makes its own client
 * through TestDatabase.NewClient and works on that client's location. Where a test needs an item
 * in use, TestDatabase.Record writes a calibration against the selected location, workstation and
 * display, and the library must then refuse to remove those items.
 */
using CalAppPlatform;
using Xunit;

namespace Cal.CalDB.SQLite.Tests
{
    public class WorkstationDisplayTests
    {
        [Fact]
        public void WorkstationsAreAddedByEitherOverloadAndRemoved()
        {
            IClientLocation location = TestDatabase.NewClient("Client Workstations").SelectedLocation;

            // The two-argument overload gives the workstation a default display. The six-argument
            // overload builds its display from the manufacturer, model, serial and notes passed
            // in.
            IWorkstation plain = location.AddWorkstation("Bench", "bench top");
            IWorkstation withDisplay = location.AddWorkstation("Booth", "dark room", "Acme", "M1", "S1", "matte");

            Assert.True(Assert.Single(plain.Displays).IsDefault());
            IDisplays display = Assert.Single(withDisplay.Displays);
            // The display name combines model and serial with a position pair, giving "M1 S1 -
            // 1,1" for this first display.
            Assert.Equal("M1 S1 - 1,1", display.Name);
            // Adding a workstation selects it. The count of 3 is the default workstation NewClient
            // made plus the two added here.
            Assert.Same(withDisplay, location.SelectedWorkstation);
            Assert.Equal(3, location.Workstations.Count);

            Assert.True(location.RemoveWorkstation(withDisplay));

            Assert.DoesNotContain(withDisplay, location.Workstations);
            // Removing the selected workstation moves the selection to one that is still present.
            Assert.Contains(location.SelectedWorkstation, location.Workstations);
            // The row is deleted from the file, not just dropped from the in-memory list.
            Assert.Equal(0L, TestDatabase.Number(TestDatabase.FileName, "SELECT COUNT(*) FROM Workstations WHERE Name = @p0", "Booth"));
            // Once the workstation is gone, a second removal returns false.
            Assert.False(location.RemoveWorkstation(withDisplay));
        }

        [Fact]
        public void WorkstationUsedByCalibrationIsNotRemoved()
        {
            IClient client = TestDatabase.NewClient("Client Used Workstation");
            IWorkstation used = client.SelectedLocation.SelectedWorkstation;
            // The calibration refers to the selected workstation and display, which puts both in
            // use.
            TestDatabase.Record(client, "Used Workstation Calibration");

            // IsRemovable reports the refusal in advance, RemoveWorkstation returns false, and the
            // workstation keeps its one display.
            Assert.False(used.IsRemovable());
            Assert.False(client.SelectedLocation.RemoveWorkstation(used));

            Assert.Contains(used, client.SelectedLocation.Workstations);
            Assert.Single(used.Displays);
        }

        [Fact]
        public void TrimLeavesOneOfOnlyUnusedDefaults()
        {
            IClientLocation location = TestDatabase.NewClient("Client Trim Defaults").SelectedLocation;
            // Two more default-named workstations join the one NewClient made, giving three unused
            // defaults.
            location.AddWorkstation("Default_Workstation_Name", "Default_Workstation_Description");
            location.AddWorkstation("Default_Workstation_Name", "Default_Workstation_Description");

            // Trimming returns true here because it removed two of the three, and the one that
            // remains is the selected one.
            Assert.True(location.TrimUnusedDefaultWorkstations());

            Assert.Same(location.SelectedWorkstation, Assert.Single(location.Workstations));
        }

        [Fact]
        public void TrimKeepsWorkstationsThatAreNotDefaultOrAreUsed()
        {
            IClient client = TestDatabase.NewClient("Client Trim Mixed");
            IClientLocation location = client.SelectedLocation;
            IWorkstation used = location.SelectedWorkstation;
            TestDatabase.Record(client, "Trim Mixed Calibration");
            IWorkstation named = location.AddWorkstation("Bench", "bench top");
            // This workstation has the default name but a non-default display, so it does not
            // count as a default and survives the trim.
            IWorkstation otherDisplay = location.AddWorkstation("Default_Workstation_Name", "Default_Workstation_Description", "Acme", "M1", "S1", "");
            location.AddWorkstation("Default_Workstation_Name", "Default_Workstation_Description");

            location.TrimUnusedDefaultWorkstations();

            // Of the four workstations, only the plain default added last is removed. The used
            // default is kept, so no extra unused default has to remain.
            Assert.Equal(3, location.Workstations.Count);
            Assert.Contains(named, location.Workstations);
            Assert.Contains(otherDisplay, location.Workstations);
            Assert.Contains(used, location.Workstations);
        }

        [Fact]
        public void DisplaysAreAddedAndRemovedUnlessUsed()
        {
            IClient client = TestDatabase.NewClient("Client Displays");
            IWorkstation workstation = client.SelectedLocation.SelectedWorkstation;
            IDisplays used = workstation.SelectedDisplay;
            TestDatabase.Record(client, "Displays Calibration");

            // Adding a display selects it. Passing 2 and 1 as the last arguments leaves the
            // workstation with two columns.
            IDisplays added = workstation.AddDisplay("Acme", "M2", "S2", "", 2, 1);

            Assert.Same(added, workstation.SelectedDisplay);
            Assert.Equal(2, workstation.Cols);
            // The display used by the calibration is refused, the added display is removed, and
            // only the used display remains.
            Assert.False(workstation.RemoveDisplay(used));
            Assert.True(workstation.RemoveDisplay(added));
            Assert.Same(used, Assert.Single(workstation.Displays));
        }

        [Fact]
        public void AuxDataIsStoredAsXmlAndLoadedBack()
        {
            IClientLocation location = TestDatabase.NewClient("Client Aux Data").SelectedLocation;
            IWorkstation workstation = location.SelectedWorkstation;
            IDisplays display = workstation.SelectedDisplay;
            // New rows hold no XML, so their AuxData is built from nothing.
            Assert.NotNull(workstation.AuxData);
            Assert.NotNull(display.AuxData);

            // The new name and serial let the saved rows be found by value in the shared file.
            // SaveChanges writes each item together with its aux data.
            workstation.Name = "Aux Workstation";
            display.Serial = "Aux Serial";
            workstation.SaveChanges();
            display.SaveChanges();

            // Workstation aux data is stored in CalibrationTarget and display aux data in
            // ConnectXML, and each must deserialize to its own XML type.
            string workstationXml = (string)TestDatabase.Scalar(TestDatabase.FileName, "SELECT CalibrationTarget FROM Workstations WHERE Name = @p0", "Aux Workstation");
            string displayXml = (string)TestDatabase.Scalar(TestDatabase.FileName, "SELECT ConnectXML FROM Displays WHERE Serial = @p0", "Aux Serial");
            Assert.IsType<WorkstationAuxData_XML>(CalXML_Writer.XML_StringToObject(typeof(WorkstationAuxData_XML), workstationXml));
            Assert.IsType<DisplayAuxData_XML>(CalXML_Writer.XML_StringToObject(typeof(DisplayAuxData_XML), displayXml));

            // A copy of both rows, loaded as the location reloads, reads the stored XML back.
            TestDatabase.Scalar(TestDatabase.FileName,
                "INSERT INTO Workstations (LocationID, Name, Description, CalibrationTarget) SELECT LocationID, @p0, Description, CalibrationTarget FROM Workstations WHERE Name = @p1; " +
                "INSERT INTO Displays (WorkstationID, Manufacturer, Model, Serial, Notes, ConnectXML) SELECT last_insert_rowid(), Manufacturer, Model, Serial, Notes, ConnectXML FROM Displays WHERE Serial = @p2", "Aux Copy", "Aux Workstation", "Aux Serial");
            // The copied rows were written behind the source's back, so they appear in
            // Workstations only after this reload.
            location.CancelChanges();

            // The copy is found by its name and must have exactly one display, which is the copied
            // Displays row.
            IWorkstation copy = Assert.Single(location.Workstations, w => w.Name == "Aux Copy");
            Assert.NotNull(copy.AuxData);
            Assert.NotNull(Assert.Single(copy.Displays).AuxData);
        }
    }
}
