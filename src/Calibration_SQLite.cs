/*
 * Loads one calibration row by ID, caches it per ID, and inserts new rows. GetCalibration is the
 * only way to get an instance. It runs the private constructor once per ID, and the constructor
 * reads the row and resolves nine referenced IDs through the Get methods of the Identity, Address,
 * Calibrator, Client, ClientLocation, Workstation and Display types. CreateNewCalibration writes a
 * row from a TemporaryCalibration and returns the new ID. Callers then pass that ID to
 * GetCalibration. The class also lists its field names and values through the data-source provider
 * members.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using Cal.CalIO;

namespace Cal.CalDB.SQLite
{
    /// <summary>
    /// Read-only view of one row in Calibrations. Each referenced record is resolved through its
    /// own cache. Instances come only from GetCalibration, so a cached instance keeps the values read
    /// when it was first loaded.
    /// </summary>
    public class Calibration_SQLite : ICalibration, ICalDataSourceProvider, INotifyPropertyChanged
    {
        /// <summary>
        /// Row key used in the SELECT of LoadPersistedState and as the key in dbCache.
        /// </summary>
        internal readonly int ID;

        public IIdentity Identity { get; private set; }

        public IAddress IdentityAddress { get; private set; }

        public ICalibrator Calibrator { get; private set; }

        public IClient Client { get; private set; }

        public IAddress ClientAddress { get; private set; }

        public IClientLocation ClientLocation { get; private set; }

        public IAddress ClientLocationAddress { get; private set; }

        public IWorkstation Workstation { get; private set; }

        public IDisplays Display { get; private set; }

        public DateTime Date { get; private set; }

        public string Description { get; private set; }

        public string Name { get; private set; }

        public string PreData { get; private set; }

        public string PreNotes { get; private set; }

        public string PostData { get; private set; }

        public string PostNotes { get; private set; }

        private static object cacheSync = new object();
        /// <summary>
        /// Shared by all threads and holding one instance per CalibrationID. This class only adds
        /// entries and never removes them, so a row changed in the database after loading is not
        /// read again through GetCalibration.
        /// </summary>
        private static ConcurrentDictionary<int, Calibration_SQLite> dbCache = new ConcurrentDictionary<int, Calibration_SQLite>();
        internal static Calibration_SQLite GetCalibration(int ID)
        {
            // if the entry is not in the cache, aquire a lock and check again, then create
            if (!dbCache.ContainsKey(ID))
            {
                lock (cacheSync)
                {
                    if (!dbCache.ContainsKey(ID))
                    {
                        dbCache[ID] = new Calibration_SQLite(ID);
                    }
                }
            }

            return dbCache[ID];
        }

        /// <summary>
        /// The whole row is read here at construction, including every referenced record, so an
        /// instance never exists half-loaded.
        /// </summary>
        private Calibration_SQLite(int calibrationID)
        {
            this.ID = calibrationID;
            LoadPersistedState();
        }

        /// <summary>
        /// Inserts a row and returns its new CalibrationID. Every reference in calData must be the
        /// SQLite implementation. The casts use "as", so any other type gives null and reading ID
        /// throws NullReferenceException. The new row is not cached here; GetCalibration loads it on
        /// demand.
        /// </summary>
        internal static int CreateNewCalibration(TemporaryCalibration calData, string Path)
        {
            int calibrationID;

            // Each call opens its own connection from the shared connection string, and the using
            // block disposes it even if the insert throws.
            using (SQLiteConnection dbConnection = new SQLiteConnection(CalDB_SQLite_Source.ConnectionString))
            {
                SQLiteCommand command = new SQLiteCommand("INSERT INTO Calibrations (CalibrationName, CalibrationDescription, Date, IdentityID, IdentityAddressID, CalibratorID, ClientID, ClientAddressID, LocationID, LocationAddressID, WorkStationID, DisplayID, CalibrationPreData, CalibrationPreNotes, CalibrationPostData, CalibrationPostNotes, Path) VALUES (@CalibrationName, @CalibrationDescription, @Date, @IdentityID, @IdentityAddressID, @CalibratorID, @ClientID, @ClientAddressID, @LocationID, @LocationAddressID, @WorkStationID, @DisplayID, @CalibrationPreData, @CalibrationPreNotes, @CalibrationPostData, @CalibrationPostNotes, @Path) ", dbConnection);

                command.Parameters.Add(new SQLiteParameter("@CalibrationName", DbType.String, 200) { Value = calData.Name });
                command.Parameters.Add(new SQLiteParameter("@CalibrationDescription", DbType.String) { Value = calData.Description });
                // Date is set at insert time rather than taken from calData, so LoadPersistedState
                // later returns this moment.
                command.Parameters.Add(new SQLiteParameter("@Date", DbType.DateTime) { Value = DateTime.Now });
                command.Parameters.Add(new SQLiteParameter("@IdentityID", DbType.Int64) { Value = (calData.Identity as Identity_SQLite).ID });
                // Address IDs are copied from each entity's Address at insert time and stored in
                // their own columns. LoadPersistedState reads these columns back rather than
                // asking the entity for its address.
                command.Parameters.Add(new SQLiteParameter("@IdentityAddressID", DbType.Int64) { Value = calData.Identity.Address.AddressID });
                command.Parameters.Add(new SQLiteParameter("@CalibratorID", DbType.Int64) { Value = (calData.Calibrator as Calibrator_SQLite).ID });
                command.Parameters.Add(new SQLiteParameter("@ClientID", DbType.Int64) { Value = (calData.Client as Client_SQLite).ID });
                command.Parameters.Add(new SQLiteParameter("@ClientAddressID", DbType.Int64) { Value = calData.Client.Address.AddressID });
                command.Parameters.Add(new SQLiteParameter("@LocationID", DbType.Int64) { Value = (calData.Location as ClientLocation_SQLite).ID });
                command.Parameters.Add(new SQLiteParameter("@LocationAddressID", DbType.Int64) { Value = calData.Location.Address.AddressID });
                command.Parameters.Add(new SQLiteParameter("@WorkStationID", DbType.Int64) { Value = (calData.Workstation as Workstation_SQLite).ID });
                command.Parameters.Add(new SQLiteParameter("@DisplayID", DbType.Int64) { Value = (calData.Display as Display_SQLite).ID });
                // The measurement data go in as the XML text from calData, and LoadPersistedState
                // returns that text unparsed in PreData and PostData.
                command.Parameters.Add(new SQLiteParameter("@CalibrationPreData", DbType.String) { Value = calData.PreDataAsXML });
                command.Parameters.Add(new SQLiteParameter("@CalibrationPreNotes", DbType.String) { Value = calData.PreNotes });
                command.Parameters.Add(new SQLiteParameter("@CalibrationPostData", DbType.String) { Value = calData.PostDataAsXML });
                command.Parameters.Add(new SQLiteParameter("@CalibrationPostNotes", DbType.String) { Value = calData.PostNotes });
                command.Parameters.Add(new SQLiteParameter("@Path", DbType.String) { Value = Path });

                dbConnection.Open();
                command.ExecuteNonQuery();

                // last_insert_rowid is tracked per connection, so it must run on this same open
                // connection right after the insert. The 64-bit rowid is narrowed to int, and
                // Convert.ToInt32 throws OverflowException if it is out of int range.
                calibrationID = Convert.ToInt32(new SQLiteCommand("Select last_insert_rowid();", dbConnection).ExecuteScalar());

                dbConnection.Close();
            }

            return calibrationID;
        }

        private void LoadPersistedState()
        {
            DataTable dataTable = new DataTable();

            using (SQLiteConnection dbConnection = new SQLiteConnection(CalDB_SQLite_Source.ConnectionString))
            {
                // Reads every column of the row with this ID. The connection is closed before the
                // row is used, so no connection is held while the referenced records load below.
                SQLiteDataAdapter dataAdapter = new SQLiteDataAdapter(string.Format("SELECT * FROM Calibrations WHERE CalibrationID={0}", ID), dbConnection);

                dbConnection.Open();

                dataAdapter.Fill(dataTable);

                dbConnection.Close();
            }

            // An unknown ID ends construction with this exception. GetCalibration passes it to its
            // caller without caching anything.
            if (dataTable.Rows.Count < 1)
            {
                throw new Exception("Calibration ID " + ID + " not found");
            }

            // Each reference column goes through Convert.ToInt32, so a NULL in any of them throws
            // InvalidCastException. Each resolved record comes from its type's own cache and may
            // be the same object other calibrations hold.
            Int32 IdentityID = Convert.ToInt32(dataTable.Rows[0]["IdentityID"]);
            this.Identity = Identity_SQLite.GetIdentity(IdentityID);

            Int32 IdentityAddressID = Convert.ToInt32(dataTable.Rows[0]["IdentityAddressID"]);
            IdentityAddress = Address_SQLite.GetAddress(IdentityAddressID);

            Int32 CalibratorID = Convert.ToInt32(dataTable.Rows[0]["CalibratorID"]);
            Calibrator = Calibrator_SQLite.GetCalibrator(CalibratorID);

            Int32 ClientID = Convert.ToInt32(dataTable.Rows[0]["ClientID"]);
            Client = Client_SQLite.GetClient(ClientID);

            Int32 ClientAddressID = Convert.ToInt32(dataTable.Rows[0]["ClientAddressID"]);
            ClientAddress = Address_SQLite.GetAddress(ClientAddressID);

            Int32 LocationID = Convert.ToInt32(dataTable.Rows[0]["LocationID"]);
            ClientLocation = ClientLocation_SQLite.GetLocation(LocationID);

            Int32 LocationAddressID = Convert.ToInt32(dataTable.Rows[0]["LocationAddressID"]);
            ClientLocationAddress = Address_SQLite.GetAddress(LocationAddressID);

            Int32 WorkStationID = Convert.ToInt32(dataTable.Rows[0]["WorkStationID"]);
            Workstation = Workstation_SQLite.GetWorkstation(WorkStationID);

            Int32 DisplayID = Convert.ToInt32(dataTable.Rows[0]["DisplayID"]);
            Display = Display_SQLite.GetDisplay(DisplayID);

            // The text columns use ToString, which turns a NULL column into an empty string rather
            // than null.
            Date = Convert.ToDateTime(dataTable.Rows[0]["Date"]);
            Description = dataTable.Rows[0]["CalibrationDescription"].ToString();
            Name = dataTable.Rows[0]["CalibrationName"].ToString();
            PreData = dataTable.Rows[0]["CalibrationPreData"].ToString();
            PreNotes = dataTable.Rows[0]["CalibrationPreNotes"].ToString();
            PostData = dataTable.Rows[0]["CalibrationPostData"].ToString();
            PostNotes = dataTable.Rows[0]["CalibrationPostNotes"].ToString();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the handler to a local first means a subscriber removed on another thread
            // between the null check and the call cannot cause a NullReferenceException.
            PropertyChangedEventHandler eventHandler = this.PropertyChanged;
            if (eventHandler != null)
                eventHandler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns the shared CalibrationNames list. GetPropertyValue passes this instance and one
        /// of those names to FieldValueReflectorProperty to get the value.
        /// </summary>
        public string[] PropertyNames
        {
            get { return CalDB_PropertyNames.CalibrationNames; }
        }

        public IFieldValue GetPropertyValue(string propertyName)
        {
            return FieldValueReflectorProperty.GetPropertyValue(this, propertyName);
        }
    }
}
