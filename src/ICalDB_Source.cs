using System.Collections.ObjectModel;
using System.Drawing;
using Cal.CalDB;

namespace Cal.DB.Interface
{
    /// <summary>
    /// A calibration records store: its active entries, the current selections, and the
    /// calibrations recorded against them.
    /// </summary>
    public interface ICalDB_Source
    {
        ReadOnlyCollection<IIdentity> Identities { get; }
        ReadOnlyCollection<ICalibrator> Calibrators { get; }
        ReadOnlyCollection<IClient> Clients { get; set; }

        IIdentity SelectedIdentity { get; set; }
        ICalibrator SelectedCalibrator { get; set; }
        IClient SelectedClient { get; set; }

        IIdentity AddIdentity(string Name, string URL, string Email, string Notes, TemporaryAddress address, Image Image);
        ICalibrator AddCalibrator(string Name, string Phone, string Email, string Notes, Image Image);
        IClient AddClient(string Name, string Notes, string Email, TemporaryAddress address);

        ICalibration AddCalibration(TemporaryCalibration calibrationData, string filePath);
        ICalibration GetCalibration(int calibrationID);
        TemporaryCalibration GetDefaultTempCalibration();

        /// <summary>
        /// An ID of -1 applies no filter; empty text applies no text filter.
        /// </summary>
        CalibrationSummary[] SearchCalibrations(int identityID, int calibratorID, int clientID, int clientLocationID, int workstationID, int displayID, string textSearch);

        IDB_Localizer Localizer { get; }
    }
}
