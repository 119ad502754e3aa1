/*
 * Opens a SQLite calibration database file and keeps its connection string and localizer in static
 * properties, which the entity classes such as Address_SQLite read when they open their own
 * connections. The constructor checks the file, loads the active identities, calibrators and
 * clients into name-sorted read-only lists, creates a localized default for any list that comes
 * back empty, and then picks the current selections from the newest calibration. The Add methods
 * write a row through the entity class's static creator, fetch the object for the new ID, rebuild
 * the sorted list and select the new item. SearchCalibrations builds one joined query from
 * optional text and ID filters and turns each row into a CalibrationSummary. Only one instance can
 * be built per process, because the connection string is static and a second constructor call
 * throws.
 */
using Cal.DB;
using Cal.DB.Interface;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System;
using System.Drawing;

namespace Cal.CalDB.SQLite
{
    public class CalDB_SQLite_Source : ICalDB_Source, INotifyPropertyChanged
    {
        /// <summary>
        /// The steps run in a fixed order: the connection string first, because every later query
        /// reads it; the localizer before the default-creating calls, because they read Localizer,
        /// which returns StaticLocalizer; and the selection setup last, because it needs the three
        /// lists filled. ConnectionString is assigned before the checks below run, so if one of
        /// them throws, a later construction still finds it set and throws the "already
        /// initialized" exception.
        /// </summary>
        public CalDB_SQLite_Source(string fileName, IDB_Localizer localizer)
        {
            //create connection string
            if (ConnectionString == null)
            {
                // For fileName cal.db this yields Version=3;data
                // source="cal.db";UseUTF16Encoding=True; with the path wrapped in double quotes.
                ConnectionString = String.Format("Version=3;data source=\"{0}\";UseUTF16Encoding=True;", fileName);
            }
            else
            {
                throw new Exception("CalDB SQLite Source has already been initialized");
            }
            
            DB_VersionCheck.IsCurrent(ConnectionString);

            //test var DB
            using (SQLiteConnection conn = new SQLiteConnection(ConnectionString))
            {
                // Reading Clients confirms the file holds that table; if it does not,
                // ExecuteReader throws and the constructor fails before anything is loaded.
                conn.Open();
                using SQLiteCommand comm = new SQLiteCommand("SELECT * FROM Clients", conn);
                using SQLiteDataReader reader = comm.ExecuteReader();
                // An open reader keeps a read lock on the file after the connection closes.
                reader.Close();
                conn.Close();
            }

            //create static versions
            StaticLocalizer = localizer;

            // Each loader assigns its list through the property setter, which sorts by Name and
            // raises PropertyChanged.
            LoadAllIdentities();
            LoadAllCalibrators();
            LoadAllClients();

            // A default is created only for a list that is empty; AddIdentity and the other Add
            // methods also set the matching selection, which SetupSelectedDefaults then replaces.
            if (Identities.Count == 0)
            {
                AddDefaultIdentity();
            }
            if (Calibrators.Count == 0)
            {
                AddDefaultCalibrator();
            }
            if (Clients.Count == 0)
            {
                AddDefaultClient();
            }

            // Needs the lists populated, because it falls back to their last entries when the
            // Calibrations table has no rows.
            SetupSelectedDefaults();
        }

        /// <summary>
        /// These backing fields always hold sorted copies built by the setters below, never the
        /// collection that was passed in.
        /// </summary>
        private ReadOnlyCollection<IIdentity> _Identities;
        private ReadOnlyCollection<ICalibrator> _Calibrators;
        private ReadOnlyCollection<IClient> _Clients;

        /// <summary>
        /// uses the most recent calibration to get the currently selected items
        /// or uses the last item in the list for each catagory
        /// </summary>
        private void SetupSelectedDefaults()
        {
            //do query
            DataTable dt = new DataTable();//where data is stored
            using (SQLiteConnection connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();
                // The newest calibration by date, at most one row; the selections are restored
                // from the items that calibration used.
                SQLiteDataAdapter dataAdapter = new SQLiteDataAdapter("SELECT * FROM Calibrations ORDER BY date DESC LIMIT 1", connection);
                dataAdapter.Fill(dt);
                connection.Close();
            }

            //if not calibrations this exist use the last value
            if (dt.Rows.Count <= 0)
            {
                // The lists are sorted by Name, so "last" means last alphabetically rather than
                // most recently added: with clients Acme and Zeta, Zeta is selected. LastOrDefault
                // gives null only when a list is empty.
                SelectedIdentity = Identities.LastOrDefault();
                SelectedCalibrator = Calibrators.LastOrDefault();
                SelectedClient = Clients.LastOrDefault();
                return;
            }

            //get items
            Calibration_SQLite calibration = Calibration_SQLite.GetCalibration(Convert.ToInt32(dt.Rows[0]["CalibrationID"]));

            SelectedIdentity = calibration.Identity;
            SelectedCalibrator = calibration.Calibrator;
            SelectedClient = calibration.Client;

            //use the location and work station assoctated with the client index so that the client is changed 
            //this will allow the full tree to be stepped through
            SelectedClient.SelectedLocation = calibration.ClientLocation;
            // Each line reads the selection set by the line before it, so this order must stay; if
            // any of these getters returns null, the following line throws a
            // NullReferenceException.
            SelectedClient.SelectedLocation.SelectedWorkstation = calibration.Workstation;
            SelectedClient.SelectedLocation.SelectedWorkstation.SelectedDisplay = calibration.Display;
        }

        private void LoadAllIdentities()
        {
            DataTable dt = new DataTable();
            using (SQLiteConnection connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();
                // Only rows flagged active=1 are loaded; the list order comes from the Identities
                // setter, not from the query.
                SQLiteDataAdapter dataAdapter = new SQLiteDataAdapter("SELECT IdentityID FROM Identities Where active=1", connection);
                dataAdapter.Fill(dt);
                connection.Close();
            }

            List<IIdentity> entries = new List<IIdentity>();
            foreach (DataRow data in dt.Rows)
            {
                int identityID = Convert.ToInt32(data["IdentityID"]);
                // Each ID becomes an object through Identity_SQLite.GetIdentity; the list holds
                // whatever that method returns for the ID.
                entries.Add(Identity_SQLite.GetIdentity(identityID));
            }
            Identities = new ReadOnlyCollection<IIdentity>(entries);
        }
        private void LoadAllCalibrators()
        {
            DataTable dt = new DataTable();
            using (SQLiteConnection connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();
                // The same pattern as LoadAllIdentities, filtered on active=1 in the Calibrators
                // table.
                SQLiteDataAdapter dataAdapter = new SQLiteDataAdapter("SELECT CalibratorID FROM Calibrators Where active=1", connection);
                dataAdapter.Fill(dt);
                connection.Close();
            }

            List<ICalibrator> entries = new List<ICalibrator>();
            foreach (DataRow data in dt.Rows)
            {
                int calibratorID = Convert.ToInt32(data["CalibratorID"]);
                entries.Add(Calibrator_SQLite.GetCalibrator(calibratorID));
            }
            Calibrators = new ReadOnlyCollection<ICalibrator>(entries);
        }
        private void LoadAllClients()
        {
            DataTable dt = new DataTable();
            using (SQLiteConnection connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();
                // The same pattern again for the Clients table.
                SQLiteDataAdapter dataAdapter = new SQLiteDataAdapter("SELECT ClientID FROM Clients Where active=1", connection);
                dataAdapter.Fill(dt);
                connection.Close();
            }

            List<IClient> clients = new List<IClient>();
            foreach (DataRow data in dt.Rows)
            {
                int clientID = Convert.ToInt32(data["ClientID"]);
                clients.Add(Client_SQLite.GetClient(clientID));
            }

            Clients = new ReadOnlyCollection<IClient>(clients);
        }


        public ReadOnlyCollection<IIdentity> Identities
        {
            get { return _Identities; }
            private set
            {
                if (value != _Identities)
                {
                    // The check compares references, and the stored value is always a fresh sorted
                    // copy, so any collection other than the stored one re-sorts the list and
                    // raises the event. OrderBy is stable, so items with equal names keep their
                    // input order. A null value throws inside OrderBy.
                    _Identities = new ReadOnlyCollection<IIdentity>(value.OrderBy((ident) => ident.Name).ToList());
                    OnPropertyChanged("Identities");
                }
            }
        }
        public ReadOnlyCollection<ICalibrator> Calibrators
        {
            get { return _Calibrators; }
            private set
            {
                if (value != _Calibrators)
                {
                    _Calibrators = new ReadOnlyCollection<ICalibrator>(value.OrderBy((calibrator) => calibrator.Name).ToList());
                    OnPropertyChanged("Calibrators");
                }
            }
        }
        public ReadOnlyCollection<IClient> Clients
        {
            get { return _Clients; }
            // Unlike Identities and Calibrators, this setter is public, so callers can replace the
            // client list; it is still stored sorted by Name.
            set
            {
                if (value != _Clients)
                {
                    _Clients = new ReadOnlyCollection<IClient>(value.OrderBy((client) => client.Name).ToList());
                    OnPropertyChanged("Clients");
                }
            }
        }

        private IIdentity _SelectedIdentity;
        private ICalibrator _SelectedCalibrator;
        private IClient _SelectedClient;
        /// <summary>
        /// Any object is accepted, including one not in Identities; the event fires only when the
        /// reference changes.
        /// </summary>
        public IIdentity SelectedIdentity 
        {
            get { return _SelectedIdentity; }
            set
            {
                if (value != _SelectedIdentity)
                {
                    _SelectedIdentity = value;
                    OnPropertyChanged("SelectedIdentity");
                }
            }
        }
        public ICalibrator SelectedCalibrator 
        {
            get { return _SelectedCalibrator; }
            set
            {
                if (value != _SelectedCalibrator)
                {
                    _SelectedCalibrator = value;
                    OnPropertyChanged("SelectedCalibrator");
                }
            }
        }
        public IClient SelectedClient 
        {
            get { return _SelectedClient; }
            set
            {
                if (value != _SelectedClient)
                {
                    _SelectedClient = value;
                    OnPropertyChanged("SelectedClient");
                }
            }
        }
        
        /// <summary>
        /// The row is written before the object is fetched, so the returned object carries the new
        /// database ID. The list is copied, the new item is appended, and the setter re-sorts it:
        /// adding Charlie to Beta and Delta gives Beta, Charlie, Delta. The new item also becomes
        /// the selection.
        /// </summary>
        public IIdentity AddIdentity(string Name, string URL, string Email, string Notes, TemporaryAddress address, Image Image)
        {
            //add the entry to the database
            int identityID = Identity_SQLite.CreateNewIdentity(Name, URL, Email, Notes, address, Image);
            Identity_SQLite newItem = Identity_SQLite.GetIdentity(identityID);//create the new object

            //add to the cache
            List<IIdentity> identities = Identities.ToList();
            identities.Add(newItem);
            Identities = new ReadOnlyCollection<IIdentity>(identities);
            SelectedIdentity = newItem;

            return newItem;
        }
        private void AddDefaultIdentity()
        {
            // The logo is loaded from whatever the localizer returns for this key and is passed to
            // AddIdentity with the other localized default values.
            Image img = ImageByteConverter.GetImageEX(Localizer.Localize("Default_Identity_Logo", true));//Converts the logo from location stored in the localizer
            //creates a default identity
            AddIdentity(
                Localizer.Localize("Default_Identity_Name", true),
                Localizer.Localize("Default_Identity_URL", true),
                Localizer.Localize("Default_Identity_Email", true),
                Localizer.Localize("Default_Identity_Notes", true),
                new TemporaryAddress
                {
                    ContactName = Localizer.Localize("Default_Identity_ContactName", true),
                    AddressLine1 = Localizer.Localize("Default_Identity_AddressLine1", true),
                    AddressLine2 = Localizer.Localize("Default_Identity_AddressLine2", true),
                    City = Localizer.Localize("Default_Identity_City", true),
                    State = Localizer.Localize("Default_Identity_State", true),
                    Zip = Localizer.Localize("Default_Identity_Zip", true),
                    Phone1 = Localizer.Localize("Default_Identity_Phone1", true),
                    Phone2 = Localizer.Localize("Default_Identity_Phone2", true)
                },
                img);
        }

        /// <summary>
        /// Follows the same steps as AddIdentity: database row, object, re-sorted list, then
        /// selection.
        /// </summary>
        public ICalibrator AddCalibrator(string Name, string Phone, string Email, string Notes, Image Image)
        {
            //add the entry to the database
            int calibratorID = Calibrator_SQLite.CreateNewCalibrator(Name, Phone, Email, Notes, Image);
            Calibrator_SQLite newItem = Calibrator_SQLite.GetCalibrator(calibratorID);//create the new object

            //add to the cache
            List<ICalibrator> calibrators = Calibrators.ToList();
            calibrators.Add(newItem);
            Calibrators = new ReadOnlyCollection<ICalibrator>(calibrators);
            SelectedCalibrator = newItem;

            return newItem;
        }
        /// <summary>
        /// The default calibrator has no image, so null is passed for it.
        /// </summary>
        private void AddDefaultCalibrator()
        {
            //creates a default calibrator
            AddCalibrator(Localizer.Localize("Default_Calibrator_Name", true), Localizer.Localize("Default_Calibrator_Phone", true), Localizer.Localize("Default_Calibrator_Email", true), Localizer.Localize("Default_Calibrator_Notes", true), null);
        }
                
        /// <summary>
        /// Follows the same steps as AddIdentity for clients, assigning through the public Clients
        /// setter.
        /// </summary>
        public IClient AddClient(string Name, string Notes, string Email, TemporaryAddress address)
        {
            //add the entry to the database
            int clientID = Client_SQLite.CreateNewClient(Name, Notes, Email, address);
            Client_SQLite newItem = Client_SQLite.GetClient(clientID);//creates the new object

            //add to the cache
            List<IClient> clients = Clients.ToList();
            clients.Add(newItem);
            Clients = new ReadOnlyCollection<IClient>(clients);
            SelectedClient = newItem;

            return newItem;
        }
        private void AddDefaultClient()
        {
            //creates a default client
            AddClient(
                Localizer.Localize("Default_Client_Name", true),
                Localizer.Localize("Default_Client_Notes", true),
                Localizer.Localize("Default_Client_Email", true), 
                new TemporaryAddress
                {
                    ContactName = Localizer.Localize("Default_Client_ContactName", true),
                    AddressLine1 = Localizer.Localize("Default_Client_AddressLine1", true),
                    AddressLine2 = Localizer.Localize("Default_Client_AddressLine2", true),
                    City = Localizer.Localize("Default_Client_City", true),
                    State = Localizer.Localize("Default_Client_State", true),
                    Zip = Localizer.Localize("Default_Client_Zip", true),
                    Phone1 = Localizer.Localize("Default_Client_Phone1", true),
                    Phone2 = Localizer.Localize("Default_Client_Phone2", true)
                });
        }        

        public ICalibration AddCalibration(TemporaryCalibration calibrationData, string filePath)
        {
            // Writes the calibration row and loads it by the returned ID; the lists and selections
            // are not changed.
            return GetCalibration(Calibration_SQLite.CreateNewCalibration(calibrationData, filePath));
        }
        public ICalibration GetCalibration(int calibrationID)
        {
            return Calibration_SQLite.GetCalibration(calibrationID);
        }

        /// <summary>
        /// Returns a temporary calibration with the values from the results.
        /// Use this to populate a calibration uploaded.
        /// </summary>
        /// <returns></returns>
        public TemporaryCalibration GetDefaultTempCalibration()
        {
            // Fills the new calibration from the current selections and walks the client, then its
            // location, then its workstation, so a null at any step throws. The name comes from
            // the localized template with "{0}" replaced by today's date in the current culture's
            // short format. Replace touches only that token, so any other braces in the template
            // stay as they are.
            return new TemporaryCalibration
            {
                Identity = SelectedIdentity,
                Calibrator = SelectedCalibrator,
                Client = SelectedClient,
                Location = SelectedClient.SelectedLocation,
                Workstation = SelectedClient.SelectedLocation.SelectedWorkstation,
                Display = SelectedClient.SelectedLocation.SelectedWorkstation.SelectedDisplay,
                Name = Localizer.Localize("Default_Calibration_Name").Replace("{0}", DateTime.Now.ToShortDateString())
            };
            
        }

        /// <summary>
        /// if the value is -1, no filter is applyed
        /// </summary>
        /// <param name="identityID"></param>
        /// <param name="calibratorID"></param>
        /// <param name="clientID"></param>
        /// <param name="clientLocationID"></param>
        /// <param name="workstationID"></param>
        /// <param name="displayID"></param>
        /// <param name="textSearch"></param>
        /// <returns></returns>
        public CalibrationSummary[] SearchCalibrations(int identityID, int calibratorID, int clientID, int clientLocationID, int workstationID, int displayID, string textSearch)
        {
            // Every ID filter left at -1 is skipped. A text search is OR'ed across 19 columns of
            // the joined tables, and that whole group is AND'ed with the ID filters that are set.
            List<CalibrationSummary> results = new List<CalibrationSummary>();

            //do query
            DataTable dt = new DataTable();//where data is stored
            // Records whether WHERE has already been written, so that each later clause is joined
            // with AND instead.
            bool accumulatedClause = false;
            // Inner joins drop any calibration whose identity, calibrator, client, location,
            // workstation or display row is missing from its table.
            String query = "SELECT Calibrations.CalibrationID, Calibrations.IdentityID, Calibrations.CalibratorID, Calibrations.ClientID, Calibrations.LocationID, Calibrations.WorkstationID, Calibrations.DisplayID, Calibrations.Date, Calibrations.CalibrationName, Calibrations.CalibrationDescription, Calibrations.CalibrationPreNotes, Calibrations.CalibrationPostNotes, Calibrations.Path FROM Calibrations " +
                "INNER JOIN Identities ON Calibrations.IdentityID = Identities.IdentityID " +
                " INNER JOIN Calibrators ON Calibrations.CalibratorID = Calibrators.CalibratorID " +
                "INNER JOIN Clients ON Calibrations.ClientID = Clients.ClientID " +
                "INNER JOIN ClientLocations ON Calibrations.LocationID = ClientLocations.LocationID " +
                "INNER JOIN Workstations ON Calibrations.WorkStationID = WorkStations.WorkStationID " +
                "INNER JOIN Displays ON Calibrations.DisplayID = Displays.DisplayID ";

            //Build the text seach clause
            if (!String.IsNullOrWhiteSpace(textSearch))
            {
                // The parentheses keep the OR chain together, so the AND filters below apply to
                // the text match as a whole.
                query += " WHERE (";
                accumulatedClause = true;

                //add all searched items (adds an OR missing the last item)...all the values have a space added to the front to prevent items from being associated together

                //calibration fields
                AppendSearchClause(ref query, "Calibrations.CalibrationName", true);
                AppendSearchClause(ref query, "Calibrations.CalibrationDescription", true);
                AppendSearchClause(ref query, "Calibrations.CalibrationPreNotes", true);
                AppendSearchClause(ref query, "Calibrations.CalibrationPostNotes", true);

                //Identity fields
                AppendSearchClause(ref query, "Identities.IdentityName", true);
                AppendSearchClause(ref query, "Identities.Notes", true);

                //Calibrator Fields
                AppendSearchClause(ref query, "Calibrators.Name", true);
                AppendSearchClause(ref query, "Calibrators.Note", true);

                //Client Fields
                AppendSearchClause(ref query, "Clients.Name", true);
                AppendSearchClause(ref query, "Clients.Notes", true);
                AppendSearchClause(ref query, "Clients.Email", true);

                //Client Location
                AppendSearchClause(ref query, "ClientLocations.Name", true);
                AppendSearchClause(ref query, "ClientLocations.Notes", true);

                //Workstation
                AppendSearchClause(ref query, "Workstations.Name", true);
                AppendSearchClause(ref query, "Workstations.Description", true);

                //Display
                AppendSearchClause(ref query, "Displays.Model", true);
                AppendSearchClause(ref query, "Displays.Manufacturer", true);
                AppendSearchClause(ref query, "Displays.Serial", true);
                // The final field passes false so the group ends without a dangling OR before the
                // closing parenthesis.
                AppendSearchClause(ref query, "Displays.Notes", false);

                query += ") ";
            }

            //filter based on user selections
            if (identityID != -1)
            {
                // The integer ID is concatenated into the SQL text, so it needs no parameter.
                string clause = "Calibrations.IdentityID=" + identityID;
                if (!accumulatedClause)
                {
                    query += " WHERE " + clause;
                }
                else
                {
                    query += " AND " + clause;
                }
                accumulatedClause = true;
            }

            if (calibratorID != -1)
            {
                string clause = "Calibrations.CalibratorID=" + calibratorID;
                if (!accumulatedClause)
                {
                    query += " WHERE " + clause;
                }
                else
                {
                    query += " AND " + clause;
                }
                accumulatedClause = true;
            }

            if (clientID != -1)
            {
                string clause = "Calibrations.ClientID=" + clientID;
                if (!accumulatedClause)
                {
                    query += " WHERE " + clause;
                }
                else
                {
                    query += " AND " + clause;
                }
                accumulatedClause = true;
            }

            if (clientLocationID != -1)
            {
                string clause = "Calibrations.LocationID =" + clientLocationID;
                if (!accumulatedClause)
                {
                    query += " WHERE " + clause;
                }
                else
                {
                    query += " AND " + clause;
                }
                accumulatedClause = true;
            }

            if (workstationID != -1)
            {
                string clause = "Calibrations.WorkStationID =" + workstationID;
                if (!accumulatedClause)
                {
                    query += " WHERE " + clause;
                }
                else
                {
                    query += " AND " + clause;
                }
                accumulatedClause = true;
            }

            if (displayID != -1)
            {
                string clause = "Calibrations.DisplayID=" + displayID;
                if (!accumulatedClause)
                {
                    query += " WHERE " + clause;
                }
                else
                {
                    query += " AND " + clause;
                }
                accumulatedClause = true;
            }

            //additional formating
            query += " ORDER BY DATE DESC";

            //query the DB
            using (SQLiteConnection connection = new SQLiteConnection(ConnectionString))
            {
                SQLiteDataAdapter dataAdapter = new SQLiteDataAdapter(query, connection);
                // The parameter is always added; when there is no text clause the query never
                // refers to it, so a null or blank textSearch does no harm.
                dataAdapter.SelectCommand.Parameters.Add(new SQLiteParameter("@searchString", DbType.String) { Value = textSearch });

                connection.Open();
                dataAdapter.Fill(dt);
                connection.Close();
            }

            //parse query
            foreach (DataRow dataRow in dt.Rows)
            {
                // Each related ID is turned back into an object through the entity classes' static
                // getters, so every row costs one lookup per related item.
                int calibrationID = Convert.ToInt32(dataRow["CalibrationID"].ToString());
                Identity_SQLite identity = Identity_SQLite.GetIdentity(Convert.ToInt32(dataRow["IdentityID"].ToString()));
                Calibrator_SQLite calibrator = Calibrator_SQLite.GetCalibrator(Convert.ToInt32(dataRow["CalibratorID"].ToString()));
                Client_SQLite  client = Client_SQLite.GetClient(Convert.ToInt32(dataRow["ClientID"].ToString()));
                ClientLocation_SQLite location = ClientLocation_SQLite.GetLocation(Convert.ToInt32(dataRow["LocationID"].ToString()));
                Workstation_SQLite workstation = Workstation_SQLite.GetWorkstation(Convert.ToInt32(dataRow["WorkStationID"].ToString()));
                Display_SQLite display = Display_SQLite.GetDisplay(Convert.ToInt32(dataRow["DisplayID"].ToString()));

                // The stored date is read as text and parsed with the current culture's rules.
                DateTime date = Convert.ToDateTime(dataRow["Date"].ToString());

                results.Add(new CalibrationSummary(
                    calibrationID,
                    dataRow["CalibrationName"].ToString(),
                    dataRow["CalibrationDescription"].ToString(),
                    dataRow["CalibrationPreNotes"].ToString(),
                    dataRow["CalibrationPostNotes"].ToString(),
                    identity,
                    calibrator,
                    client,
                    location,
                    workstation,
                    display,
                    date,
                    dataRow["Path"].ToString()
                    ));
            }

            
            // The SQL already orders by date descending; this stable sort in memory leaves the
            // returned array newest first.
            return results.OrderByDescending(summary => summary.Date).ToArray();
        }

        /// <summary>
        /// Adds one column's test to the growing query: a row matches when the column begins with
        /// the search text, or when any word after a space begins with it.
        /// </summary>
        private void AppendSearchClause(ref string baseString, string fieldName, bool addTrailingOR)
        {
            string OR = (addTrailingOR) ? "OR " : "";
            // For Displays.Notes with addTrailingOR false this appends " Displays.Notes LIKE
            // @searchString||'%' OR Displays.Notes LIKE '% '||@searchString||'%' ". A note of
            // "Main lab" matches the search "lab" through the second pattern, because ' lab'
            // follows a space. SQLite's LIKE ignores ASCII case, and a % or _ in the search text
            // acts as a wildcard.
            baseString += String.Format(@" {0} LIKE @searchString||'%' OR {0} LIKE '% '||@searchString||'%' {1}", fieldName,OR);
        }


        #region IDB_Source

        /// <summary>
        /// Static so the entity classes can reach the localizer without holding this instance; the
        /// instance property Localizer returns the same object.
        /// </summary>
        internal static IDB_Localizer StaticLocalizer { get; private set; }
        public IDB_Localizer Localizer { get { return StaticLocalizer; } }

        /// <summary>
        /// Set once by the constructor and read by every SQLite entity class when it opens a
        /// connection; it stays null until the constructor has run.
        /// </summary>
        internal static string ConnectionString { get; private set; }

        #endregion
        
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the handler to a local first means a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
