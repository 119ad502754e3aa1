/*
 * Loads one client location row from SQLite, with its address and its active workstations, into a
 * bindable object that raises PropertyChanged. GetLocation hands out one cached instance per
 * location ID. The private constructor runs LoadPersistedState, which fills Name, Notes, Address,
 * a name-sorted workstation list and a selected workstation. Edits to Name and Notes stay in
 * memory until SaveChanges writes the address and then the location row, and CancelChanges rereads
 * everything. Adding or removing a workstation writes through Workstation_SQLite at once and then
 * replaces the read-only list. CreateNewLocation inserts a row and gives it one default
 * workstation.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SQLite;
using System.Collections.ObjectModel;
using System.ComponentModel;

using Cal.CalIO;
namespace Cal.CalDB.SQLite
{
    public class ClientLocation_SQLite : IClientLocation, ICalDataSourceProvider, INotifyPropertyChanged
    {
        /// <summary>
        /// Guards construction only. Reads of dbCache outside the lock rely on ConcurrentDictionary
        /// being safe for concurrent access.
        /// </summary>
        private static object cacheSync = new object();
        /// <summary>
        /// Holds one instance per location ID. Nothing in this class removes entries, so every
        /// caller asking for the same ID shares and edits the same object.
        /// </summary>
        private static ConcurrentDictionary<int, ClientLocation_SQLite> dbCache = new ConcurrentDictionary<int, ClientLocation_SQLite>();
        internal readonly int ID;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Double-checked lookup: the first ContainsKey skips the lock on a hit, and the second,
        /// inside the lock, stops two threads that both missed from each loading the row and one
        /// overwriting the other's instance. If the constructor throws because the row is missing,
        /// the exception propagates and nothing is cached.
        /// </summary>
        internal static ClientLocation_SQLite GetLocation(int ID)
        {
            if (!dbCache.ContainsKey(ID))
            {
                lock (cacheSync)
                {
                    //double check within the lock
                    if (!dbCache.ContainsKey(ID))
                    {
                        //need to construct, it's not in the cache
                        ClientLocation_SQLite newLocation = new ClientLocation_SQLite(ID);//construct the client location
                        dbCache[ID] = newLocation;
                    }
                }
            }
            return dbCache[ID];
        }
        /// <summary>
        /// Private so that instances come only through GetLocation and therefore through the cache.
        /// </summary>
        private ClientLocation_SQLite(int locationID)
        {
            ID = locationID;
            LoadPersistedState();
        }

        string _Name;
        public string Name
        {
            get
            {
                return this._Name;
            }
            set
            {
                // Raising only on a real change keeps LoadPersistedState from notifying bindings
                // when a reload assigns the same value.
                if (value != this._Name)
                {
                    this._Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }


        IAddress _Address;
        public IAddress Address
        {
            get
            {
                return this._Address;
            }
            // Private: the address changes only by reloading, and SaveToPersistedState saves the
            // address object in place instead of swapping it.
            private set
            {
                if (value != this._Address)
                {
                    this._Address = value;
                    OnPropertyChanged("Address");
                }
            }
        }


        string _Notes;
        public string Notes
        {
            get
            {
                return this._Notes;
            }
            set
            {
                if (value != this._Notes)
                {
                    this._Notes = value;
                    OnPropertyChanged("Notes");
                }
            }
        }

  
        /// <summary>
        /// Always returns true. Database errors come out as exceptions from SaveToPersistedState,
        /// not as false.
        /// </summary>
        public bool SaveChanges()
        {
            SaveToPersistedState();
            return true;
        }

        /// <summary>
        /// Discards unsaved edits by rereading the row. This also rebuilds Workstations and resets
        /// SelectedWorkstation to the first by name, so the previous selection is not kept.
        /// </summary>
        public bool CancelChanges()
        {
            LoadPersistedState();
            return true;
        }

        /// <summary>
        /// Both queries run on one open connection, and only workstations with Active=1 are loaded.
        /// </summary>
        void LoadPersistedState()
        {
            DataTable dBLoc = new DataTable();
            DataTable dBWorkstations = new DataTable();
            using (SQLiteConnection conn = new SQLiteConnection(CalDB_SQLite_Source.ConnectionString))
            {
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(String.Format("SELECT * FROM ClientLocations WHERE LocationID={0}", ID), conn);
                SQLiteDataAdapter workstationAdapter = new SQLiteDataAdapter("SELECT WorkstationID FROM Workstations WHERE Active=1 AND LocationID=" + ID, conn);
                conn.Open();
                adapter.Fill(dBLoc);
                workstationAdapter.Fill(dBWorkstations);
                conn.Close();
            }
            // A missing row throws. During construction this keeps the ID out of the cache.
            if (dBLoc.Rows.Count < 1)
            {
                throw new Exception("Client ID " + ID + " not found");
            }

            // A NULL Name or Notes column becomes an empty string, because DBNull.ToString()
            // returns String.Empty.
            Name = dBLoc.Rows[0]["Name"].ToString();
            Notes = dBLoc.Rows[0]["Notes"].ToString();

            // Unlike the text fields, a NULL AddressID throws here, because Convert.ToInt32 does
            // not accept DBNull.
            int addressID = Convert.ToInt32(dBLoc.Rows[0]["AddressID"]);

            Address = Address_SQLite.GetAddress(addressID);

            List<IWorkstation> workstationList = new List<IWorkstation>();
            // Each active workstation ID is resolved through Workstation_SQLite.GetWorkstation in
            // query order. The Workstations setter re-sorts them afterwards.
            foreach(DataRow row in dBWorkstations.Rows)
            {
                Workstation_SQLite workstation = Workstation_SQLite.GetWorkstation(Convert.ToInt32(row[0]));
                workstationList.Add(workstation);
            }
            // The setter stores a new name-sorted copy, so the list built here is not the one
            // kept.
            Workstations = new ReadOnlyCollection<IWorkstation>(workstationList);

            //pick the first workstation to set as selected
            SelectedWorkstation = Workstations.FirstOrDefault();
        }


        /// <summary>
        /// The address is saved before the location row so the AddressID written below refers to
        /// stored address data. Address is set only from Address_SQLite.GetAddress in this class,
        /// so the cast holds for instances loaded here.
        /// </summary>
        void SaveToPersistedState()
        {
           (Address as Address_SQLite).SaveChanges();

            using (SQLiteConnection conn = new SQLiteConnection(CalDB_SQLite_Source.ConnectionString))
            {
                // Only Name, Notes and AddressID are written. Workstation changes are already
                // stored when they are made.
                SQLiteCommand dbCommand = new SQLiteCommand(String.Format("UPDATE ClientLocations SET Name=@Name, Notes=@Notes, AddressID=@AddressID WHERE LocationID={0}", ID), conn);
                dbCommand.Parameters.Add(new SQLiteParameter("@Name", DbType.String) { Value = Name });
                dbCommand.Parameters.Add(new SQLiteParameter("@Notes", DbType.String) { Value = Notes });
                dbCommand.Parameters.Add(new SQLiteParameter("@AddressID", DbType.String) { Value = Address.AddressID });
                conn.Open();
                dbCommand.ExecuteNonQuery();
                conn.Close();
            }
        }

        /// <summary>
        /// Copying the delegate to a local first means a handler that unsubscribes on another
        /// thread between the null check and the call cannot cause a NullReferenceException.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Order matters: the address row is created first so its ID can go into the new location
        /// row. last_insert_rowid is read on the same connection as the INSERT, because SQLite
        /// tracks it per connection. The new location is then loaded and cached through GetLocation
        /// and given one default workstation. Returns the new LocationID.
        /// </summary>
        internal static int CreateNewLocation(string Name, string Notes, TemporaryAddress address, int clientID)
        {
            
            int AddressID = Address_SQLite.CreateAddress(address);
            int locationID;

            using (SQLiteConnection conn = new SQLiteConnection(CalDB_SQLite_Source.ConnectionString))
            {
                SQLiteCommand command = new SQLiteCommand("INSERT INTO ClientLocations (Name, AddressID, Notes, ClientID) VALUES (@Name, @AddressID, @Notes, @ClientID)", conn);
                command.Parameters.Add(new SQLiteParameter("@Name", DbType.String) { Value = Name });
                command.Parameters.Add(new SQLiteParameter("@AddressID", DbType.String) { Value = AddressID });
                command.Parameters.Add(new SQLiteParameter("@Notes", DbType.String) { Value = Notes });
                command.Parameters.Add(new SQLiteParameter("@ClientID", DbType.Int64) { Value = clientID });

                conn.Open();
                command.ExecuteNonQuery();
                locationID = Convert.ToInt32(new SQLiteCommand("Select last_insert_rowid();", conn).ExecuteScalar());
                conn.Close();
            }
            ClientLocation_SQLite clientLoc = ClientLocation_SQLite.GetLocation(locationID);

            clientLoc.AddDefaultWorkstation();

            return locationID;
        }

        /// <summary>
        /// Shares the ordering rule of its setter: the stored collection is always in
        /// workstation-name order.
        /// </summary>
        ReadOnlyCollection<IWorkstation> _Workstations;
        public ReadOnlyCollection<IWorkstation> Workstations
        {
            get
            {
                return this._Workstations;
            }
            // Every assignment stores a fresh copy sorted by Name. Example: passing [B, A] stores
            // [A, B]. The inequality check compares references, so any newly built collection
            // passes it.
            set
            {
                if (value != this._Workstations)
                {
                    this._Workstations = new ReadOnlyCollection<IWorkstation>(value.OrderBy(station => station.Name).ToList());
                    OnPropertyChanged("Workstations");
                }
            }
        }


        /// <summary>
        /// Not saved to the database. It exists for binding, and each load resets it.
        /// </summary>
        IWorkstation _SelectedWorkstation;
        public IWorkstation SelectedWorkstation
        {
            get
            {
                return this._SelectedWorkstation;
            }
            set
            {
                if (value != this._SelectedWorkstation)
                {
                    this._SelectedWorkstation = value;
                    OnPropertyChanged("SelectedWorkstation");
                }
            }
        }

        /// <summary>
        /// Creates the workstation row with the last argument true, then loads it through
        /// GetWorkstation. The new entry is appended, the setter sorts it into name order, and it
        /// becomes the selected workstation.
        /// </summary>
        public IWorkstation AddWorkstation(string name, string Description)
        {
            Workstation_SQLite workstation = Workstation_SQLite.GetWorkstation(Workstation_SQLite.CreateNewWorkstation(name, Description, this.ID, true));

            List<IWorkstation> newWorkstationList = Workstations.ToList();
            newWorkstationList.Add(workstation);
            //order will be re-sorted inside workstation create/utility setter
            this.Workstations = new ReadOnlyCollection<IWorkstation>(newWorkstationList);

            this.SelectedWorkstation = workstation;
            return workstation;
        }

        /// <summary>
        /// Unlike the two-argument overload, passes false to CreateNewWorkstation and then attaches
        /// one display at column 1, row 1 built from the given details.
        /// </summary>
        public IWorkstation AddWorkstation(string name, string description, string display_manufacturer, string display_model, string display_serial, string display_notes)
        {
            Workstation_SQLite workstation = Workstation_SQLite.GetWorkstation(Workstation_SQLite.CreateNewWorkstation(name, description, this.ID, false));
            workstation.AddDisplay(display_manufacturer, display_model, display_serial, display_notes, 1, 1);

            List<IWorkstation> newWorkstationList = Workstations.ToList();
            newWorkstationList.Add(workstation);
            //order will be re-sorted inside workstation create/utility setter
            this.Workstations = new ReadOnlyCollection<IWorkstation>(newWorkstationList);
            this.SelectedWorkstation = workstation;
            return workstation;
        }


        /// <summary>
        /// Loops over a snapshot array because RemoveWorkstation replaces Workstations during the
        /// loop. A workstation is removed only if it reports default and removable and at least one
        /// other remains, so this method never empties the list. Example: with default, removable
        /// stations A and B, A goes (count 2 &gt; 1) and B stays (count now 1). Always returns
        /// true, even if a removal fails.
        /// </summary>
        public bool TrimUnusedDefaultWorkstations()
        {
            foreach (IWorkstation workstation in Workstations.ToArray())
            {
                if (workstation.IsDefault() && workstation.IsRemovable() && this.Workstations.Count > 1)
                {
                    //If we're removing the selected one, select another, then remove
                    if (this.SelectedWorkstation == workstation)
                    {
                        // If Last is the workstation being removed, the selection is unchanged
                        // here, and RemoveWorkstation then moves it to the first remaining entry.
                        this.SelectedWorkstation = this.Workstations.Last();
                    }
                    RemoveWorkstation(workstation);
                }                
            }
            return true;
        }

        /// <summary>
        /// Returns false for a workstation not in this location's list. Displays are removed one at
        /// a time, and the first failure stops the loop. The workstation row is deleted only after
        /// its Displays count has reached zero.
        /// </summary>
        public bool RemoveWorkstation(IWorkstation oldStation)
        {

            if (Workstations.Contains(oldStation))
            {
                //Disconnect displays first
                foreach (IDisplays display in oldStation.Displays.ToList())
                {
                    if (!oldStation.RemoveDisplay(display))
                    {
                        break;//if one display doesn't remove, bail
                    }
                }

                if (oldStation.Displays.Count == 0)//DB says all was removed OK
                {
                    // The cast to Workstation_SQLite supplies the database ID for the delete.
                    if (Workstation_SQLite.DeleteWorkstation((oldStation as Workstation_SQLite).ID))//delete from the DB, clear the client's workstation
                    {

                        List<IWorkstation> newWorkstationList = Workstations.ToList();
                        newWorkstationList.Remove(oldStation);
                        // Selection moves before the list is replaced: to the first remaining
                        // entry in current name order, or to null if none remain.
                        if (!newWorkstationList.Contains(this.SelectedWorkstation))//we removed the selected old thing
                        {
                            //pick another to be selected
                            this.SelectedWorkstation = newWorkstationList.FirstOrDefault();
                        }
                        this.Workstations = new ReadOnlyCollection<IWorkstation>(newWorkstationList);
                        return true;
                    }
                    else//if we can't remove it from the DB, put the displays back
                    {
                        (oldStation as Workstation_SQLite).AddDefaultDisplay();
                        return false;
                    }
                }    
            }
            // Also reached when a display removal failed. The workstation then stays, with
            // whatever displays remain.
            return false;
        }

        /// <summary>
        /// Uses the two-argument AddWorkstation, so the new workstation also becomes selected. The
        /// name and description come from localized default keys.
        /// </summary>
        bool AddDefaultWorkstation()
        {
            IDB_Localizer localizer = CalDB_SQLite_Source.StaticLocalizer;
            AddWorkstation(localizer.Localize("Default_Workstation_Name", Suffix_UpperLocstd: true), localizer.Localize("Default_Workstation_Description", Suffix_UpperLocstd: true));
            return true;
        }

        /// <summary>
        /// Gives the data-source integration a fixed list of property names. GetPropertyValue
        /// passes this object and a name to FieldValueReflectorProperty.
        /// </summary>
        public string[] PropertyNames
        {
            get { return CalDB_PropertyNames.ClientLocationNames; }
        }

        public IFieldValue GetPropertyValue(string propertyName)
        {
            return FieldValueReflectorProperty.GetPropertyValue(this, propertyName);
        }

    }
}
