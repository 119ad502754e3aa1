using Cal.DB;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.Linq;

namespace Cal.CalDB.SQLite
{
    /// <summary>
    /// Holds one Addresses row. Instances are shared through a static cache keyed by ID. Any change
    /// to a property marks the object modified until it is saved or reloaded.
    /// </summary>
    public class Address_SQLite : IAddress, INotifyPropertyChanged
    {
        /// <summary>
        /// returns the address with the given ID from the DB cache
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        internal static Address_SQLite GetAddress(int ID)
        {
            // The outer check skips the lock once an ID is cached. The inner check repeats it
            // under the lock, so two threads asking for the same new ID do not both load and store
            // it. If the constructor throws for an unknown ID, nothing is stored.
            if (!dbCache.ContainsKey(ID))
            {
                lock (cacheSync)
                {
                    if (!dbCache.ContainsKey(ID))
                    {
                        dbCache[ID] = new Address_SQLite(ID);
                    }
                }
            }

            // Every caller gets the same instance for an ID, so unsaved edits made through one
            // reference are visible through all the others.
            return dbCache[ID];
        }
        private static object cacheSync = new object();//used to only allow one thread to edit the data at any one time
        /// <summary>
        /// An entry is removed only when its address is saved under a new ID.
        /// </summary>
        private static ConcurrentDictionary<int, Address_SQLite> dbCache = new ConcurrentDictionary<int, Address_SQLite>();//stores addresses prevents database duplication

        public event PropertyChangedEventHandler PropertyChanged;
                
        /// <summary>
        /// loads the address with the given ID
        /// </summary>
        private Address_SQLite(int ID)
        {
            AddressID = ID;
            // Loading goes through the property setters, so PropertyChanged is raised for each
            // field that differs from its starting value.
            LoadPersistedState();//loads information from the DB
        }

        private bool IsModified;

        /// <summary>
        /// the database primary key
        /// </summary>
        public int AddressID { get; private set; }

        private string _ContactName;
        /// <summary>
        /// Name of the contact
        /// </summary>
        public string ContactName 
        {
            get { return _ContactName; }
            set { 
                // Assigning the current value raises no event and leaves IsModified as it was.
                if (value != _ContactName)
                {
                    _ContactName = value;
                    OnPropertyChanged("ContactName");
                }
            }
        }

        private string _Company;
        public string Company
        {
            get { return _Company; }
            set
            {
                if (value != _Company)
                {
                    _Company = value;
                    OnPropertyChanged("Company");
                }
            }
        }

        private string _AddressLine1;
        public string AddressLine1
        {
            get { return _AddressLine1; }
            set
            {
                if (value != _AddressLine1)
                {
                    _AddressLine1 = value;
                    OnPropertyChanged("AddressLine1");
                }
            }
        }

        private string _AddressLine2;
        public string AddressLine2
        {
            get { return _AddressLine2; }
            set
            {
                if (value != _AddressLine2)
                {
                    _AddressLine2 = value;
                    OnPropertyChanged("AddressLine2");
                }
            }
        }

        private string _City;
        public string City
        {
            get { return _City; }
            set
            {
                if (value != _City)
                {
                    _City = value;
                    OnPropertyChanged("City");
                }
            }
        }

        private string _State;
        public string State
        {
            get { return _State; }
            set
            {
                if (value != _State)
                {
                    _State = value;
                    OnPropertyChanged("State");
                }
            }
        }

        private string _Zip;
        public string Zip
        {
            get { return _Zip; }
            set
            {
                if (value != _Zip)
                {
                    _Zip = value;
                    OnPropertyChanged("Zip");
                }
            }
        }

        /// <summary>
        /// returns a formated string of the City, State Zip.
        /// </summary>
        public string CityStateZip { get { return TemporaryAddress.CityStateZipFormat(City, State, Zip); } }

        private string _Phone1;
        public string Phone1
        {
            get { return _Phone1; }
            set
            {
                if (value != _Phone1)
                {
                    _Phone1 = value;
                    OnPropertyChanged("Phone1");
                }
            }
        }

        private string _Phone2;
        public string Phone2
        {
            get { return _Phone2; }
            set
            {
                if (value != _Phone2)
                {
                    _Phone2 = value;
                    OnPropertyChanged("Phone2");
                }
            }
        }
                
        
        /// <summary>
        /// loads the persited state from the database
        /// </summary>
        private void LoadPersistedState()
        {
            //load database information
            DataTable dt = new DataTable();//where data is stored
            using (SQLiteConnection connection = new SQLiteConnection(CalDB_SQLite_Source.ConnectionString))
            {
                SQLiteDataAdapter dataAdapter = new SQLiteDataAdapter(String.Format("SELECT * FROM Addresses WHERE AddressID={0}", AddressID), connection);
                connection.Open();
                dataAdapter.Fill(dt);
                connection.Close();
            }

            // Throws for any row count other than one, and the message says not found in both the
            // zero and the many case.
            if (dt.Rows.Count != 1)
            {
                throw new Exception("Address ID " + AddressID + " not found");
            }

            //fill the data based on the values from the database
            ContactName = dt.Rows[0]["ContactName"].ToString();
            // A NULL column reads as an empty string here because DBNull converts to empty text,
            // so a reload never puts null into a field.
            Company = dt.Rows[0]["Company"].ToString();
            AddressLine1 = dt.Rows[0]["AddressLine1"].ToString();
            AddressLine2 = dt.Rows[0]["AddressLine2"].ToString();
            City = dt.Rows[0]["City"].ToString();
            State = dt.Rows[0]["State"].ToString();
            Zip = dt.Rows[0]["Zip"].ToString();
            Phone1 = dt.Rows[0]["Phone1"].ToString();
            Phone2 = dt.Rows[0]["Phone2"].ToString();

            // Each setter above set IsModified, so it is cleared only after every field is
            // assigned. Clearing it earlier would leave a freshly loaded address looking edited.
            IsModified = false;
            dt.Dispose();
        }
        
        /// <summary>
        /// Overwrites the persited state with the current state
        /// </summary>
        /// <returns></returns>
        public bool SaveChanges()
        {
            // A save inserts a new Addresses row and moves AddressID to it. The previous row stays
            // in the table, and the cache moves this object to the new ID, so the old ID loads
            // the old row again. Returns true whether or not anything was written.
            if (IsModified)
            {
                TemporaryAddress tempAddress = ToTemporaryAddress();
                int loadedAddressID = AddressID;
                AddressID = CreateAddress(tempAddress);
                dbCache.TryRemove(loadedAddressID, out _);
                dbCache[AddressID] = this;
                IsModified = false;
            }
            return true;
        }

        /// <summary>
        /// returns a temporary address based on the current values of this address
        /// </summary>
        /// <returns></returns>
        public TemporaryAddress ToTemporaryAddress()
        {
            // The copy holds the values as they are now, saved or not, and later edits to either
            // side do not reach the other.
            TemporaryAddress tempAddress = new TemporaryAddress();
            tempAddress.ContactName = ContactName;
            tempAddress.Company = Company;
            tempAddress.AddressLine1 = AddressLine1;
            tempAddress.AddressLine2 = AddressLine2;
            tempAddress.City = City;
            tempAddress.State = State;
            tempAddress.Zip = Zip;
            tempAddress.Phone1 = Phone1;
            tempAddress.Phone2 = Phone2;

            return tempAddress;
        }

        /// <summary>
        /// overwrites the current values of this with those from the temporary address
        /// </summary>
        /// <param name="tempAddress"></param>
        public void UpdateFromTemporraryAddress(TemporaryAddress tempAddress)
        {
            // Only fields whose value differs raise PropertyChanged, but any such difference marks
            // the address modified.
            ContactName = tempAddress.ContactName;
            Company = tempAddress.Company;
            AddressLine1 = tempAddress.AddressLine1;
            AddressLine2 = tempAddress.AddressLine2;
            City = tempAddress.City;
            State = tempAddress.State;
            Zip = tempAddress.Zip;
            Phone1 = tempAddress.Phone1;
            Phone2 = tempAddress.Phone2;
        }

        /// <summary>
        /// Discards unsaved changes 
        /// </summary>
        /// <returns></returns>
        public bool CancelChanges()
        {
            // Reloads from the row at the current AddressID, which after a save is the newly
            // inserted row. Throws if that row is gone.
            LoadPersistedState();
            return true;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // Every setter that changes a value lands here, including those run while loading,
            // which is why loading clears the flag afterwards.
            IsModified = true;
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// creates a new address from the provided temporary address and returns its ID
        /// </summary>
        /// <param name="tempAddress"></param>
        internal static int CreateAddress(TemporaryAddress tempAddress)
        {
            int addressID;

            using (SQLiteConnection connect = new SQLiteConnection(CalDB_SQLite_Source.ConnectionString))
            {
                SQLiteCommand command = new SQLiteCommand("INSERT INTO Addresses (ContactName, Company, AddressLine1, AddressLine2, City, State, Zip, Phone1, Phone2) VALUES (@ContactName, @Company, @AddressLine1, @AddressLine2, @City, @State, @Zip, @Phone1, @Phone2)", connect);
                command.Parameters.Add(new SQLiteParameter("@ContactName", DbType.String) { Value = tempAddress.ContactName });
                command.Parameters.Add(new SQLiteParameter("@Company", DbType.String) { Value = tempAddress.Company });
                command.Parameters.Add(new SQLiteParameter("@AddressLine1", DbType.String) { Value = tempAddress.AddressLine1 });
                command.Parameters.Add(new SQLiteParameter("@AddressLine2", DbType.String) { Value = tempAddress.AddressLine2 });
                command.Parameters.Add(new SQLiteParameter("@City", DbType.String) { Value = tempAddress.City });
                command.Parameters.Add(new SQLiteParameter("@State", DbType.String) { Value = tempAddress.State });
                command.Parameters.Add(new SQLiteParameter("@Zip", DbType.String) { Value = tempAddress.Zip });
                command.Parameters.Add(new SQLiteParameter("@Phone1", DbType.String) { Value = tempAddress.Phone1 });
                command.Parameters.Add(new SQLiteParameter("@Phone2", DbType.String) { Value = tempAddress.Phone2 });
                connect.Open();
                command.ExecuteNonQuery();
                //gets the current (this) ROWID of the last inserted value
                addressID = Convert.ToInt32(new SQLiteCommand("Select last_insert_rowid();", connect).ExecuteScalar().ToString());
                connect.Close();
            }

            return addressID;
        }
    }
}
