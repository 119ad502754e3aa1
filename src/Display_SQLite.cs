/*
 * Represents one row of the Displays table as a cached, bindable object. GetDisplay returns one
 * instance per DisplayID, loaded once by the private constructor. Setters raise PropertyChanged,
 * and changes to Model, Serial, Row or Col also raise it for the computed Name. SaveChanges writes
 * every field back, including AuxData serialized to XML in the ConnectXML column. Static helpers
 * insert and delete rows, and RemoveDisplay also evicts the cache entry. IsDefault compares fields
 * with localized default values, and IsRemovable checks for calibrations that refer to the
 * display.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SQLite;

using Cal.CalIO;
using CalAppPlatform;

namespace Cal.CalDB.SQLite
{
    public class Display_SQLite : IDisplays, ICalDataSourceProvider, System.ComponentModel.INotifyPropertyChanged
    {
        private static object cacheSync = new object();
        /// <summary>
        /// The only way an entry leaves this cache is through RemoveDisplay.
        /// </summary>
        private static ConcurrentDictionary<int, Display_SQLite> dbCache = new ConcurrentDictionary<int, Display_SQLite>();
        internal readonly int ID;

        /// <summary>
        /// Uses the same double-checked pattern as the location cache. If the constructor throws
        /// for a missing row, nothing is stored.
        /// </summary>
        internal static Display_SQLite GetDisplay(int ID)
        {
            if (!dbCache.ContainsKey(ID))
            {
                lock (cacheSync)
                {
                    //double check within the lock
                    if (!dbCache.ContainsKey(ID))
                    {
                        //need to construct, it's not in the cache
                        Display_SQLite newDisplay = new Display_SQLite(ID);//construct the display
                        dbCache[ID] = newDisplay;
                    }
                }
            }
            return dbCache[ID];
        }
        private Display_SQLite(int displayID)
        {
            ID = displayID;
            LoadPersistedState();
        }

        /// <summary>
        /// Computed from Model, Serial, Col and Row. Example: model X, serial 42, Col 2, Row 1
        /// gives "X 42 - 2,1". It has no backing field, so each of those setters raises Name
        /// itself.
        /// </summary>
        public string Name
        {
            get { return String.Format("{0} {1} - {2},{3}", this.Model, this.Serial, this.Col, this.Row); }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        string _Manufacturer;
        public string Manufacturer
        {
            get
            {
                return this._Manufacturer;
            }
            set
            {
                if (value != this._Manufacturer)
                {
                    this._Manufacturer = value;
                    OnPropertyChanged("Manufacturer");
                }
            }
        }

        string _Model;
        public string Model
        {
            get
            {
                return this._Model;
            }
            set
            {
                if (value != this._Model)
                {
                    this._Model = value;
                    OnPropertyChanged("Model");
                    OnPropertyChanged("Name");//inform bindings that this has changed
                }
            }
        }

         string _Serial;
        public string Serial
        {
            get
            {
                return this._Serial;
            }
            set
            {
                if (value != this._Serial)
                {
                    this._Serial = value;
                    OnPropertyChanged("Serial");
                    OnPropertyChanged("Name");//inform bindings that this has changed
                }
            }
        }
        /// <summary>
        /// Set only during load. SaveToPersistedState serializes whatever GetSaveData returns.
        /// </summary>
        public DisplayAuxData AuxData { get; private set; }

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


         int _Row;
        public int Row
        {
            get
            {
                return this._Row;
            }
            set
            {
                if (value != this._Row)
                {
                    this._Row = value;
                    OnPropertyChanged("Row");
                    OnPropertyChanged("Name");//inform bindings that this has changed
                }
            }
        }

         int _Col;
        public int Col
        {
            get
            {
                return this._Col;
            }
            set
            {
                if (value != this._Col)
                {
                    this._Col = value;
                    OnPropertyChanged("Col");
                    OnPropertyChanged("Name");//inform bindings that this has changed
                }
            }
        }


        protected void OnPropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public bool SaveChanges()
        {
            SaveToPersistedState();
            return true;
        }

        /// <summary>
        /// Private and called only from the constructor. This class has no CancelChanges, so an
        /// instance never rereads its row. A missing row throws.
        /// </summary>
        void LoadPersistedState()
        {
            DataTable dBLoc = new DataTable();

            using (SQLiteConnection conn = new SQLiteConnection(CalDB_SQLite_Source.ConnectionString))
            {
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(String.Format("SELECT * FROM Displays WHERE DisplayID={0}", ID), conn);
                conn.Open();
                adapter.Fill(dBLoc);
                conn.Close();
            }
            if (dBLoc.Rows.Count < 1)
            {
                throw new Exception("Display ID " + ID + " not found");
            }
            Manufacturer = dBLoc.Rows[0]["Manufacturer"].ToString();
            Model = dBLoc.Rows[0]["Model"].ToString();
            Serial = dBLoc.Rows[0]["Serial"].ToString();

            // Any exception while parsing ConnectXML is swallowed, and DisplayAuxData is then
            // built from null. A stored value that fails to parse does not stop the display from
            // loading.
            string connectXML = dBLoc.Rows[0]["ConnectXML"].ToString();
            DisplayAuxData_XML _aux;
            try
            {
                _aux = (DisplayAuxData_XML)CalXML_Writer.XML_StringToObject(typeof(DisplayAuxData_XML), connectXML);
            }
            catch
            {
                _aux = null;
            }
            this.AuxData = new DisplayAuxData(_aux);
            // The auto-property setter raises no event, so the notification is raised here by
            // hand.
            this.OnPropertyChanged("AuxData");

            Notes = dBLoc.Rows[0]["Notes"].ToString();
            // Row and Col go through Convert.ToInt32, which throws on NULL. The 2.0 schema step
            // adds both columns as NOT NULL with default 1.
            Row = Convert.ToInt32(dBLoc.Rows[0]["Row"]);
            Col = Convert.ToInt32(dBLoc.Rows[0]["Col"]);

        }
        /// <summary>
        /// Writes every editable column. WorkstationID is not updated, so saving never moves a
        /// display to another workstation.
        /// </summary>
        void SaveToPersistedState()
        {
            using (SQLiteConnection conn = new SQLiteConnection(CalDB_SQLite_Source.ConnectionString))
            {
                SQLiteCommand dbCommand = new SQLiteCommand(String.Format("UPDATE Displays SET " +
                               " Manufacturer=@Manufacturer, Model=@Model, Serial=@Serial, Notes=@Notes, Col=@Col, Row=@Row, ConnectXML=@ConnectXML WHERE DisplayID={0}", ID), conn);
                dbCommand.Parameters.Add(new SQLiteParameter("@Manufacturer", DbType.String) { Value = Manufacturer });
                dbCommand.Parameters.Add(new SQLiteParameter("@Model", DbType.String) { Value = Model });
                dbCommand.Parameters.Add(new SQLiteParameter("@Serial", DbType.String) { Value = Serial });
                dbCommand.Parameters.Add(new SQLiteParameter("@Notes", DbType.String) { Value = Notes });

                // AuxData is always assigned during load, so it is non-null for any constructed
                // instance.
                string connectXML = CalXML_Writer.XML_SerializableObjectToString( this.AuxData.GetSaveData());
                dbCommand.Parameters.Add(new SQLiteParameter("@ConnectXML", DbType.String) { Value = connectXML });

                dbCommand.Parameters.Add(new SQLiteParameter("@Col", DbType.Int64) { Value = Col });
                dbCommand.Parameters.Add(new SQLiteParameter("@Row", DbType.Int64) { Value = Row });
                conn.Open();                                
                dbCommand.ExecuteNonQuery(); 
                conn.Close();
            }
        }

        /// <summary>
        /// ConnectXML is not part of the insert, and the load path tolerates a value that fails to
        /// parse. The new ID comes from last_insert_rowid on the same connection. The display is
        /// neither loaded nor cached here.
        /// </summary>
        internal static int CreateNewDisplay(int workstationID, string Manufacturer, string Model, string Serial, string Notes, int Col, int Row)
        {
            int displayID;
            using (SQLiteConnection conn = new SQLiteConnection(CalDB_SQLite_Source.ConnectionString))
            {
                SQLiteCommand dbCommand = new SQLiteCommand("INSERT INTO Displays (WorkstationID, Manufacturer, Model, Serial, Notes, Col, Row) VALUES (@WorkstationID, @Manufacturer, @Model, @Serial, @Notes, @Col, @Row)", conn);
                dbCommand.Parameters.Add(new SQLiteParameter("@Manufacturer", DbType.String) { Value = Manufacturer });
                dbCommand.Parameters.Add(new SQLiteParameter("@Model", DbType.String) { Value = Model });
                dbCommand.Parameters.Add(new SQLiteParameter("@Serial", DbType.String) { Value = Serial });
                dbCommand.Parameters.Add(new SQLiteParameter("@Notes", DbType.String) { Value = Notes });
                dbCommand.Parameters.Add(new SQLiteParameter("@Col", DbType.Int64) { Value = Col });
                dbCommand.Parameters.Add(new SQLiteParameter("@Row", DbType.Int64) { Value = Row });
                dbCommand.Parameters.Add(new SQLiteParameter("@WorkstationID", DbType.Int64) { Value = workstationID });
                              
                conn.Open();
                dbCommand.ExecuteNonQuery();
                
                displayID = Convert.ToInt32(new SQLiteCommand("Select last_insert_rowid();", conn).ExecuteScalar());
                conn.Close();
            }
            return displayID;
        }

        /// <summary>
        /// Any exception gives false. Deleting an ID that has no row still returns true. The cached
        /// instance leaves dbCache, so a later row with the same ID loads anew.
        /// </summary>
        internal static bool RemoveDisplay(int ID)
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(CalDB_SQLite_Source.ConnectionString))
                {
                    SQLiteCommand dbCommand = new SQLiteCommand("DELETE FROM Displays WHERE DisplayID=@DisplayID", conn);
                    dbCommand.Parameters.Add(new SQLiteParameter("@DisplayID", DbType.Int64) { Value = ID });

                    conn.Open();
                    dbCommand.ExecuteNonQuery();
                    conn.Close();
                }
                // Eviction comes after the delete, so a delete that throws keeps the cached
                // instance.
                dbCache.TryRemove(ID, out _);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True only when all four text fields equal their localized defaults and the display sits
        /// at column 1, row 1, the position ClientLocation_SQLite.AddWorkstation passes for its
        /// first display. String == compares by value.
        /// </summary>
        public bool IsDefault()
        {
            IDB_Localizer localizer = CalDB_SQLite_Source.StaticLocalizer;
            return Manufacturer == localizer.Localize("Default_Display_Manufacturer", Suffix_UpperLocstd: true) &&
                Model == localizer.Localize("Default_Display_Model", Suffix_UpperLocstd: true) &&
                Serial == localizer.Localize("Default_Display_Serial", Suffix_UpperLocstd: true) &&
                Notes == localizer.Localize("Default_Display_Notes", Suffix_UpperLocstd: true) &&
                this.Col == 1 && this.Row == 1;
        }

        /// <summary>
        /// Runs a query on every call. Returns true only when no Calibrations rows refer to this
        /// display.
        /// </summary>
        public bool IsRemovable()
        {
            // The starting -1 is always replaced by the COUNT result before the comparison.
            int Calibrations = -1;
            using (SQLiteConnection conn = new SQLiteConnection(CalDB_SQLite_Source.ConnectionString))
            {
                SQLiteCommand dbCommand = new SQLiteCommand("SELECT COUNT(*) FROM  Calibrations WHERE DisplayID=@DisplayID", conn);
                dbCommand.Parameters.Add(new SQLiteParameter("@DisplayID", DbType.Int64) { Value = ID });
                conn.Open();

                Calibrations = Convert.ToInt32(dbCommand.ExecuteScalar());
                conn.Close();                
            }

            return Calibrations == 0;
        }

        //ICalDatasource Provider Platform Integration
        public string[] PropertyNames
        {
            // The fixed name list used by the data-source integration, paired with
            // GetPropertyValue below.
            get { return CalDB_PropertyNames.DisplayNames; }
        }

        public IFieldValue GetPropertyValue(string propertyName)
        {
            return FieldValueReflectorProperty.GetPropertyValue(this, propertyName);
        }
    }
}
