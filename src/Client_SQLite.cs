/*
 * Wraps one row of Clients, together with its active locations, as an editable object cached per
 * ID. LoadPersistedState fills in the name, notes, email and address, builds a read-only list of
 * active locations sorted by name, and selects the last of them. Edits raise PropertyChanged.
 * SaveChanges writes the address first and then the client row, and CancelChanges reloads
 * everything from the database. CreateNewClient inserts an address and a client, then gives the
 * new client a default location built from localized strings.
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
    public class Client_SQLite : IClient, ICalDataSourceProvider, INotifyPropertyChanged
    {
        internal readonly int ID;

        private static object cacheSync = new object();
        private static ConcurrentDictionary<int, Client_SQLite> dbCache = new ConcurrentDictionary<int, Client_SQLite>();

        /// <summary>
        /// Cache hits skip the lock, and the recheck under cacheSync means only one thread
        /// constructs a given ID. A constructor that throws leaves nothing cached.
        /// </summary>
        internal static Client_SQLite GetClient(int ID)
        {
            // if the entry is not in the cache, aquire a lock and check again, then create
            if (!dbCache.ContainsKey(ID))
            {
                lock (cacheSync)
                {
                    if (!dbCache.ContainsKey(ID))
                    {
                        dbCache[ID] = new Client_SQLite(ID);
                    }
                }
            }

            return dbCache[ID];
        }

        private Client_SQLite(int clientID)
        {
            this.ID = clientID;
            LoadPersistedState();
        }

        private string _Name;
        public string Name
        {
            get { return _Name; }
            set
            {
                if (value != _Name)
                {
                    _Name = value;
                    this.OnPropertyChanged("Name");
                }
            }
        }

        private IAddress _Address;
        public IAddress Address
        {
            get { return _Address; }
            // Private, so only LoadPersistedState replaces the address object, and it always comes
            // from Address_SQLite.GetAddress.
            private set
            {
                if (value != _Address)
                {
                    _Address = value;
                    this.OnPropertyChanged("Address");
                }
            }
        }

        private string _Notes;
        public string Notes
        {
            get { return _Notes; }
            set
            {
                if (value != _Notes)
                {
                    _Notes = value;
                    this.OnPropertyChanged("Notes");
                }
            }
        }

        private string _Email;
        public string Email
        {
            get { return _Email; }
            set
            {
                if (value != _Email)
                {
                    _Email = value;
                    this.OnPropertyChanged("Email");
                }
            }
        }

        public bool SaveChanges()
        {
            this.SaveToPersistedState();

            return true;
        }

        /// <summary>
        /// Reading the row again pushes the stored values back through the setters, so each field
        /// that differs from an unsaved edit raises PropertyChanged. The locations list is also
        /// rebuilt and the selection reset to its last entry. Always returns true.
        /// </summary>
        public bool CancelChanges()
        {
            this.LoadPersistedState();

            return true;
        }

        private void LoadPersistedState()
        {
            DataTable dataTable = new DataTable();
            DataTable locationTable = new DataTable();

            using (SQLiteConnection dbConnection = new SQLiteConnection(CalDB_SQLite_Source.ConnectionString))
            {
                // Only locations with Active=1 are loaded, so deactivated ones drop out of
                // Locations on the next load. Both queries run on the one open connection.
                SQLiteDataAdapter locationAdapter = new SQLiteDataAdapter("SELECT LocationID FROM ClientLocations WHERE Active=1 AND ClientID=" + this.ID, dbConnection);
                SQLiteDataAdapter dataAdapter = new SQLiteDataAdapter(string.Format("SELECT * FROM Clients WHERE ClientID={0}", ID), dbConnection);

                dbConnection.Open();

                dataAdapter.Fill(dataTable);
                locationAdapter.Fill(locationTable);

                dbConnection.Close();
            }

            // The location query has already run by this point, but an unknown client still ends
            // in this exception and is not cached.
            if (dataTable.Rows.Count < 1)
            {
                throw new Exception("Client ID " + ID + " not found");
            }

            Name = dataTable.Rows[0]["Name"].ToString();
            Notes = dataTable.Rows[0]["Notes"].ToString();
            Email = dataTable.Rows[0]["Email"].ToString();
            Int32 AddressID = Convert.ToInt32(dataTable.Rows[0]["AddressID"]);
            Address = Address_SQLite.GetAddress(AddressID);

            // Each location ID goes through ClientLocation_SQLite's cache, so the same location
            // object may also be held elsewhere.
            List<IClientLocation> locationList = new List<IClientLocation>();
            foreach (DataRow row in locationTable.Rows)
            {
                var id = Convert.ToInt32(row["LocationID"]);
                var location = ClientLocation_SQLite.GetLocation(id);
                locationList.Add(location);
            }

            // The Locations setter sorts this list by Name, so LastOrDefault picks the
            // alphabetically last location, or null when there is none. For example, loaded "B"
            // then "A" become "A", "B", and "B" is selected.
            this.Locations = new System.Collections.ObjectModel.ReadOnlyCollection<IClientLocation>(locationList);
            this.SelectedLocation = this.Locations.LastOrDefault();
        }

        /// <summary>
        /// Saves the address before the client row, so the AddressID written below belongs to a
        /// stored address. The cast succeeds because the address can only have come from
        /// Address_SQLite.GetAddress.
        /// </summary>
        private void SaveToPersistedState()
        {
            (Address as Address_SQLite).SaveChanges();

            using (SQLiteConnection dbConnection = new SQLiteConnection(CalDB_SQLite_Source.ConnectionString))
            {
                // Writes all four columns from the current in-memory values.
                SQLiteCommand command = new SQLiteCommand("UPDATE Clients SET Name=@Name, Notes=@Notes, AddressID=@AddressID, Email=@Email WHERE ClientID=" + ID, dbConnection);

                command.Parameters.Add(new SQLiteParameter("@Name", DbType.String) { Value = Name });
                command.Parameters.Add(new SQLiteParameter("@Notes", DbType.String) { Value = Notes });
                command.Parameters.Add(new SQLiteParameter("@Email", DbType.String) { Value = Email });
                command.Parameters.Add(new SQLiteParameter("@AddressID", DbType.String) { Value = Address.AddressID });

                dbConnection.Open();

                command.ExecuteNonQuery();

                dbConnection.Close();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler eventHandler = this.PropertyChanged;
            if (eventHandler != null)
                eventHandler(this, new PropertyChangedEventArgs(propertyName));
        }

        internal static int CreateNewClient(string Name, string Notes, string Email, TemporaryAddress address)
        {
            int clientID;

            // The address row is inserted first so that its new ID can go into the client row.
            int addressID = Address_SQLite.CreateAddress(address);

            // Make sure Name, Notes and Email are not NULL
            if (Name == null) Name = "";
            if (Notes == null) Notes = "";
            if (Email == null) Email = "";

            // By this point Name, Notes and Email are non-null, so this insert never stores NULL
            // in those columns.
            using (SQLiteConnection dbConnection = new SQLiteConnection(CalDB_SQLite_Source.ConnectionString))
            {
                SQLiteCommand command = new SQLiteCommand("INSERT INTO Clients (Name, AddressID, Notes, Email) VALUES (@Name, @AddressID, @Notes, @Email)", dbConnection);

                command.Parameters.Add(new SQLiteParameter("@Name", DbType.String) { Value = Name });
                command.Parameters.Add(new SQLiteParameter("@AddressID", DbType.String) { Value = addressID });
                command.Parameters.Add(new SQLiteParameter("@Notes", DbType.String) { Value = Notes });
                command.Parameters.Add(new SQLiteParameter("@Email", DbType.String) { Value = Email });

                dbConnection.Open();

                command.ExecuteNonQuery();

                // Runs on the same open connection as the insert, because last_insert_rowid is
                // tracked per connection.
                clientID = Convert.ToInt32(new SQLiteCommand("Select last_insert_rowid();", dbConnection).ExecuteScalar());

                dbConnection.Close();
            }

            // GetClient loads and caches the new client. AddDefaultLocation then inserts a
            // location for it and selects it, so every client made here starts with at least one
            // location.
            GetClient(clientID).AddDefaultLocation();

            return clientID;
        }


        private System.Collections.ObjectModel.ReadOnlyCollection<IClientLocation> _Locations;
        public System.Collections.ObjectModel.ReadOnlyCollection<IClientLocation> Locations
        {
            get { return _Locations; }
            private set
            {
                // Callers here always pass a new collection, so the reference check passes and the
                // list is sorted by Name each time. OrderBy is stable, so locations with equal
                // names keep their input order.
                if (value != _Locations)
                {
                    _Locations = new System.Collections.ObjectModel.ReadOnlyCollection<IClientLocation>(value.OrderBy((location) => location.Name).ToList());
                    this.OnPropertyChanged("Locations");
                }
            }
        }

        private IClientLocation _SelectedLocation;
        public IClientLocation SelectedLocation
        {
            get { return _SelectedLocation; }
            set
            {
                if (value != _SelectedLocation)
                {
                    _SelectedLocation = value;
                    this.OnPropertyChanged("SelectedLocation");
                }
            }
        }

        /// <summary>
        /// Inserts the location row for this client, fetches it through the location cache and
        /// appends it. Assigning Locations sorts the list, so the new location may not end up last,
        /// which is why it is selected explicitly.
        /// </summary>
        public IClientLocation AddLocation(string name, string notes, TemporaryAddress address)
        {
            ClientLocation_SQLite newLocation = ClientLocation_SQLite.GetLocation(ClientLocation_SQLite.CreateNewLocation(name, notes, address, ID));
            var l = this.Locations.ToList();
            l.Add(newLocation);
            Locations = new System.Collections.ObjectModel.ReadOnlyCollection<IClientLocation>(l);
            SelectedLocation = newLocation;
            return newLocation;
        }

        private void AddDefaultLocation()
        {
            // Every default value is a localized string looked up by key through the shared static
            // localizer.
            var localizer = CalDB_SQLite_Source.StaticLocalizer;
            AddLocation(localizer.Localize("Default_Location_Name", true), localizer.Localize("Default_Location_Notes", true),
                new TemporaryAddress()
                {
                    ContactName = localizer.Localize("Default_Location_ContactName", true),
                    AddressLine1 = localizer.Localize("Default_Location_AddressLine1", true),
                    AddressLine2 = localizer.Localize("Default_Location_AddressLine2", true),
                    City = localizer.Localize("Default_Location_City", true),
                    State = localizer.Localize("Default_Location_State", true),
                    Zip = localizer.Localize("Default_Location_Zip", true),
                    Phone1 = localizer.Localize("Default_Location_Phone1", true),
                    Phone2 = localizer.Localize("Default_Location_Phone2", true)
                });
        }

        /// <summary>
        /// Returns the shared ClientNames list. GetPropertyValue passes this instance and a name to
        /// FieldValueReflectorProperty.
        /// </summary>
        public string[] PropertyNames
        {
            get { return CalDB_PropertyNames.ClientNames; }
        }

        public IFieldValue GetPropertyValue(string propertyName)
        {
            return FieldValueReflectorProperty.GetPropertyValue(this, propertyName);
        }
    }
}
