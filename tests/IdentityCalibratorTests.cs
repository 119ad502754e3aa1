/*
 * Tests adding identities and calibrators: they are selected, they keep address, logo and contact
 * fields, a missing or NULL logo reads as null, and a calibrator edit raises PropertyChanged and
 * is saved.
 */
using System.ComponentModel;
using System.Drawing;
using Xunit;

namespace Cal.CalDB.SQLite.Tests
{
    public class IdentityCalibratorTests
    {
        [Fact]
        public void AddedIdentityKeepsAddressAndLogoAndIsSelected()
        {
            CalDB_SQLite_Source source = TestDatabase.Source;

            // A 7 by 5 bitmap, so its size can be checked after the round trip through storage.
            IIdentity identity = source.AddIdentity("Ident Logo", "http://ident.example", "ident@example.com", "notes",
                new TemporaryAddress { ContactName = "Ann", City = "Springfield", State = "IL", Zip = "62701" }, new Bitmap(7, 5));

            Assert.Same(identity, source.SelectedIdentity);
            Assert.Contains(identity, source.Identities);
            // City, State and Zip are combined as "Springfield, IL 62701".
            Assert.Equal("Springfield, IL 62701", identity.Address.CityStateZip);
            // The identity was loaded from the row just written, so the logo comes from its bytes.
            Assert.Equal(new Size(7, 5), identity.Logo.Size);
        }

        [Fact]
        public void IdentityStoredWithoutLogoComesBackWithNone()
        {
            IIdentity identity = TestDatabase.Source.AddIdentity("Ident No Logo", "", "", "", new TemporaryAddress(), null);

            // A logo of null is stored so that it comes back as null.
            Assert.Null(identity.Logo);

            // A NULL Image column means no logo too, so cancelling drops an unsaved one.
            TestDatabase.Scalar(TestDatabase.FileName, "UPDATE Identities SET Image = NULL WHERE IdentityName = @p0", "Ident No Logo");
            identity.Logo = new Bitmap(3, 3);
            identity.CancelChanges();
            // After the column is set to NULL and a new logo is set unsaved, cancelling brings
            // back no logo.
            Assert.Null(identity.Logo);
        }

        [Fact]
        public void AddedCalibratorIsListedAndSelected()
        {
            CalDB_SQLite_Source source = TestDatabase.Source;

            // AddCalibrator selects the new calibrator and lists it.
            ICalibrator calibrator = source.AddCalibrator("Calibrator Added", "555-0100", "added@example.com", "night shift", null);

            Assert.Same(calibrator, source.SelectedCalibrator);
            Assert.Contains(calibrator, source.Calibrators);
            Assert.Equal("555-0100", calibrator.Phone);
            Assert.Equal("night shift", calibrator.Notes);
            Assert.Null(calibrator.Logo);
        }

        [Fact]
        public void CalibratorNotesChangeIsAnnouncedAndSaved()
        {
            ICalibrator calibrator = TestDatabase.Source.AddCalibrator("Calibrator Notes", "", "", "old", null);
            // Stays null unless the event fires, so the Notes assert fails when nothing is
            // announced.
            string changed = null;
            ((INotifyPropertyChanged)calibrator).PropertyChanged += (sender, e) => changed = e.PropertyName;

            // ICalibrator does not declare INotifyPropertyChanged, so the cast above needs the
            // object to implement it.
            calibrator.Notes = "new";
            calibrator.SaveChanges();

            Assert.Equal("Notes", changed);
            // The value is read from the Note column by the calibrator's ID.
            Assert.Equal("new", TestDatabase.Scalar(TestDatabase.FileName, "SELECT Note FROM Calibrators WHERE CalibratorID = @p0", calibrator.ID));
        }
    }
}
