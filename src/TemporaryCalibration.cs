namespace Cal.CalDB
{
    /// <summary>
    /// The entries and text of a calibration that has not been recorded yet.
    /// </summary>
    public class TemporaryCalibration
    {
        public IIdentity Identity { get; set; }
        public ICalibrator Calibrator { get; set; }
        public IClient Client { get; set; }
        public IClientLocation Location { get; set; }
        public IWorkstation Workstation { get; set; }
        public IDisplays Display { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string PreNotes { get; set; }
        public string PostNotes { get; set; }
        public string PreDataAsXML { get; set; }
        public string PostDataAsXML { get; set; }
    }
}
