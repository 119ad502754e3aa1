/*
 * Holds one calibration search hit: its ID, text fields, date and path, and the entries it was
 * recorded against as interface references. Every value is set once by the constructor, and the
 * setters are private. The ID can be passed to GetCalibration to load the full calibration.
 */
using System;
using Cal.CalDB;

namespace Cal.DB
{
    /// <summary>
    /// One result of a calibration search.
    /// </summary>
    public class CalibrationSummary
    {
        /// <summary>
        /// Stores each argument as given, with no checks, so null text or entries stay null.
        /// </summary>
        public CalibrationSummary(int id, string name, string description, string preNotes, string postNotes,
            IIdentity identity, ICalibrator calibrator, IClient client, IClientLocation location,
            IWorkstation workstation, IDisplays display, DateTime date, string path)
        {
            ID = id;
            Name = name;
            Description = description;
            PreNotes = preNotes;
            PostNotes = postNotes;
            Identity = identity;
            Calibrator = calibrator;
            Client = client;
            Location = location;
            Workstation = workstation;
            Display = display;
            Date = date;
            Path = path;
        }

        public int ID { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public string PreNotes { get; private set; }
        public string PostNotes { get; private set; }
        public IIdentity Identity { get; private set; }
        public ICalibrator Calibrator { get; private set; }
        public IClient Client { get; private set; }
        public IClientLocation Location { get; private set; }
        public IWorkstation Workstation { get; private set; }
        public IDisplays Display { get; private set; }
        public DateTime Date { get; private set; }
        public string Path { get; private set; }
    }
}
