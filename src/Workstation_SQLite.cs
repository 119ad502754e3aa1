/*
 * Represents one Workstations row and its active displays as a cached object that raises
 * PropertyChanged. On first request, GetWorkstation loads the row, the auxiliary data stored as
 * XML in CalibrationTarget, and the active Display_SQLite instances. Name, Description and AuxData
 * are written back only by SaveChanges, while AddDisplay and RemoveDisplay change the database
 * immediately and then replace the sorted Displays collection. Property changes on any display are
 * passed on as Displays and Workstation_Displays notifications. CreateNewWorkstation and
 * DeleteWorkstation add and remove rows, and IsRemovable and IsDefault check calibrations and the
 * localized defaults.
 */
namespace Cal.CalDB.SQLite
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.SQLite;
	using System.Linq;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using Cal.CalIO;
	using CalAppPlatform;

	public class Workstation_SQLite : IWorkstation, ICalDataSourceProvider, INotifyPropertyChanged
	{
		#region Private member variables.

		/// <summary>
		/// Primary key of the Workstations row, fixed at construction and used by every query here.
		/// </summary>
		internal readonly int ID;

		private string _Name;
		private string _Description;

		/// <summary>
		/// Kept sorted by name then serial, with this object subscribed to each display's
		/// PropertyChanged.
		/// </summary>
		private ReadOnlyCollection<IDisplays> _Displays;

		#endregion Private member variables.

		public event PropertyChangedEventHandler PropertyChanged;

		#region Instance retreival

		/// <summary>
		/// Serializes instance creation so concurrent first requests for one ID load it only once.
		/// </summary>
		private static object cacheSync = new object();
		private static ConcurrentDictionary<int, Workstation_SQLite> dbCache = new ConcurrentDictionary<int, Workstation_SQLite>();

		/// <summary>
		/// Double-checked caching as in the other SQLite entities. DeleteWorkstation removes
		/// entries, so a later request for a deleted ID builds a new instance, and that throws
		/// because the row is gone.
		/// </summary>
		internal static Workstation_SQLite GetWorkstation(int ID)
		{
			if (!dbCache.ContainsKey(ID))
			{
				lock (cacheSync)
				{
					if (!dbCache.ContainsKey(ID))
					{
						dbCache[ID] = new Workstation_SQLite(ID);
					}
				}
			}

			return dbCache[ID];
		}

		/// <summary>
		/// Private, so instances come only from GetWorkstation; construction reads the database at
		/// once.
		/// </summary>
		private Workstation_SQLite(int workstationID)
		{
			ID = workstationID;
			LoadPersistedState();
		}

		#endregion Instance retreival

		#region Public Properties

		public string Name
		{
			get { return _Name; }
			set { if (value != _Name) { _Name = value; OnPropertyChanged("Name"); } }
		}

		public string Description
		{
			get { return _Description; }
			set { if (value != _Description) { _Description = value; OnPropertyChanged("Description"); } }
		}

		public ReadOnlyCollection<IDisplays> Displays
		{
			get { return _Displays; }
			private set
			{
				// This is a reference comparison, so each newly built collection counts as a
				// change, even one with the same displays.
				if (value != _Displays)
				{
					// Clean up old collection and attach new collection to all update wrappers

					if (_Displays != null)
					{
						// Unsubscribes from the old displays so a display dropped from the list no
						// longer raises notifications here or keeps this object referenced.
						_Displays.ForEach(display => display.PropertyChanged -= display_PropertyChanged);
					}


					// Ordering is by the string of name, a space and serial. For example, two
					// displays named "A" with serials "2" and "10" order as "A 10" before "A 2".
					this._Displays = new ReadOnlyCollection<IDisplays>(
						value.OrderBy(display => (display.Name + " " + display.Serial)).ToList()
					);

					if (_Displays != null)
					{
						_Displays.ForEach(display => display.PropertyChanged += display_PropertyChanged);
					}

					OnPropertyChanged("Displays");
				}
			}
		}

		/// <summary>
		/// Largest Row of any display; Max on an empty sequence throws InvalidOperationException,
		/// so this needs at least one display.
		/// </summary>
		public int Rows
		{
			get { return _Displays.Select(display => display.Row).Max(); }
		}

		public int Cols
		{
			get { return _Displays.Select(display => display.Col).Max(); }
		}

		/// <summary>
		/// A change to any single display is reported as a change to the whole Displays list and to
		/// the Workstation_Displays field value.
		/// </summary>
		private void display_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			this.OnPropertyChanged("Displays");
			this.OnPropertyChanged("Workstation_Displays");
		}

		private IDisplays _SelectedDisplay;

		/// <summary>
		/// Only in memory: it is set on load and by AddDisplay and is never saved.
		/// </summary>
		public IDisplays SelectedDisplay
		{
			get { return _SelectedDisplay; }
			set { if (value != _SelectedDisplay) { _SelectedDisplay = value; OnPropertyChanged("SelectedDisplay"); } }
		}

		#endregion Public Properties

		private void LoadPersistedState()
		{
			DataTable dtWS = new DataTable();
			DataTable dtDisplays = new DataTable();

			using (SQLiteConnection dbConn = new SQLiteConnection(CalDB_SQLite_Source.ConnectionString))
			{
				SQLiteDataAdapter dapWS = new SQLiteDataAdapter(string.Format("SELECT * FROM Workstations WHERE WorkstationID={0}", this.ID), dbConn);
				// Only displays with Active=1 are loaded; the Displays setter sorts them
				// afterwards.
				SQLiteDataAdapter dapDisplays = new SQLiteDataAdapter("SELECT DisplayID FROM Displays WHERE Active=1 AND WorkstationID=" + this.ID, dbConn);

				dbConn.Open();
				dapWS.Fill(dtWS);
				dapDisplays.Fill(dtDisplays);
				dbConn.Close();
			}

			if (dtWS.Rows.Count < 1)
			{
				throw new Exception("Client ID " + ID + " not found");
			}

			// ToString turns NULL columns into empty strings.
			Name = dtWS.Rows[0]["Name"].ToString();
			Description = dtWS.Rows[0]["Description"].ToString();

			string xml = dtWS.Rows[0]["CalibrationTarget"].ToString();
			WorkstationAuxData_XML xmlAux = null;

			// A blank or NULL CalibrationTarget leaves xmlAux null, and WorkstationAuxData is then
			// built from null; the "as" cast also gives null if the XML deserializes to another
			// type.
			if (!string.IsNullOrWhiteSpace(xml))
			{
				xmlAux = (CalAppPlatform.CalXML_Writer.XML_StringToObject(typeof(WorkstationAuxData_XML), xml) as WorkstationAuxData_XML);
			}

			// Set through the private setter, so no change notification is raised.
			this.AuxData = new WorkstationAuxData(xmlAux);

			var result_Displays = new List<IDisplays>();
			foreach (DataRow row in dtDisplays.Rows)
			{
				Display_SQLite display = Display_SQLite.GetDisplay(Convert.ToInt32(row[0]));
				result_Displays.Add(display);
			}

			Displays = new ReadOnlyCollection<IDisplays>(result_Displays);
			// Selects the first display after sorting, or null when the workstation has none.
			SelectedDisplay = Displays.FirstOrDefault();
		}

		/// <summary>
		/// Inserts the display row at once, fetches its cached instance, rebuilds Displays so the
		/// new display is sorted in and subscribed, then selects it. Unlike Name and Description,
		/// this does not wait for SaveChanges.
		/// </summary>
		public IDisplays AddDisplay(string manufacturer, string model, string serial, string notes, int col, int row)
		{
			var display = Display_SQLite.GetDisplay(Display_SQLite.CreateNewDisplay(
				this.ID,
				manufacturer,
				model,
				serial,
				notes,
				col,
				row));

			var displays = Displays.ToList();
			displays.Add(display);
			Displays = new ReadOnlyCollection<IDisplays>(displays);
			SelectedDisplay = display;

			return display;
		}

		public bool RemoveDisplay(IDisplays oldDisplay)
		{
			// Returns false without touching the database unless the display belongs to this list
			// and reports itself removable. The list changes only when the database removal
			// succeeds. The cast needs a Display_SQLite, which every display loaded or added here
			// is.
			if (Displays.Contains(oldDisplay) && oldDisplay.IsRemovable())
			{
				bool result = Display_SQLite.RemoveDisplay((oldDisplay as Display_SQLite).ID);
				if (result)
				{
					var displays = Displays.ToList();
					displays.Remove(oldDisplay);
					Displays = new ReadOnlyCollection<IDisplays>(displays);
				}


				return result;
			}
			else
			{
				return false;
			}
		}

		public bool SaveChanges()
		{
			return SaveToPersistedState();
		}

		/// <summary>
		/// Always returns true; database errors propagate as exceptions.
		/// </summary>
		private bool SaveToPersistedState()
		{
			using (SQLiteConnection dbConn = new SQLiteConnection(CalDB_SQLite_Source.ConnectionString))
			{
				string sqlcmd = "UPDATE Workstations  SET ";
				sqlcmd += "Name=@Name, Description=@Description, CalibrationTarget=@CalibrationTarget WHERE WorkstationID=";
				sqlcmd += this.ID;
				SQLiteCommand dbCommand = new SQLiteCommand(sqlcmd, dbConn);

				dbCommand.Parameters.Add(new SQLiteParameter("@Name", DbType.String) { Value = this.Name });
				dbCommand.Parameters.Add(new SQLiteParameter("@Description", DbType.String) { Value = this.Description });

				// AuxData goes back as XML into CalibrationTarget, the same column
				// LoadPersistedState reads it from.
				string XML = CalAppPlatform.CalXML_Writer.XML_SerializableObjectToString(AuxData.GetSaveData());

				dbCommand.Parameters.Add(new SQLiteParameter("@CalibrationTarget", DbType.String) { Value = XML });

				dbConn.Open();
				dbCommand.ExecuteNonQuery();
				dbConn.Close();
			}

			return true;
		}

		#region Internal methods.

		/// <summary>
		/// Inserts the row and reads its ID with last_insert_rowid on the same connection, since
		/// SQLite tracks it per connection. It then loads and caches the instance, and with
		/// includeDefaultDisplay also adds the localized default display at column 1, row 1.
		/// Returns the new ID.
		/// </summary>
		internal static int CreateNewWorkstation(string Name, string Description, int locationID, bool includeDefaultDisplay)
		{
			int result;

			using (SQLiteConnection dbConn = new SQLiteConnection(CalDB_SQLite_Source.ConnectionString))
			{
				SQLiteCommand dbCommand = new SQLiteCommand(
					"INSERT INTO Workstations (LocationID, Name, Description ) " +
					"VALUES (@LocationID, @Name, @Description)", dbConn);

				dbCommand.Parameters.Add(new SQLiteParameter("@LocationID", DbType.Int64) { Value = locationID });
				dbCommand.Parameters.Add(new SQLiteParameter("@Name", DbType.String) { Value = Name });
				dbCommand.Parameters.Add(new SQLiteParameter("@Description", DbType.String) { Value = Description });

				dbConn.Open();
				dbCommand.ExecuteNonQuery();
				result = Convert.ToInt32(new SQLiteCommand("Select last_insert_rowid();", dbConn).ExecuteScalar());
				dbConn.Close();
			}

			var workstation = GetWorkstation(result);

			if (includeDefaultDisplay)
			{
				workstation.AddDefaultDisplay();
			}

			return result;
		}

		/// <summary>
		/// Any exception is reported as false. Only the Workstations row is deleted here, and its
		/// instance leaves the cache.
		/// </summary>
		internal static bool DeleteWorkstation(int ID)
		{
			try
			{
				using (SQLiteConnection dbConn = new SQLiteConnection(CalDB_SQLite_Source.ConnectionString))
				{
					SQLiteCommand dbCommand = new SQLiteCommand(
						"DELETE FROM Workstations WHERE WorkStationID=@WorkStationID", dbConn);

					dbCommand.Parameters.Add(new SQLiteParameter("@WorkStationID", DbType.Int64) { Value = ID });
					dbConn.Open();
					// ExecuteScalar simply runs the DELETE here; its result is ignored.
					dbCommand.ExecuteScalar();
					dbConn.Close();
				}
				// Reached only after the DELETE succeeds, so if it fails the instance stays
				// cached.
				dbCache.TryRemove(ID, out _);
			}
			catch
			{
				return false;
			}
			return true;
		}


		#endregion Internal methods.

		/// <summary>
		/// Copies the delegate to a local so a concurrent unsubscribe can't null it between the
		/// check and the call.
		/// </summary>
		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;

			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		internal bool AddDefaultDisplay()
		{
			// The manufacturer, model, serial and notes come from localized resources; IsDefault
			// later compares the workstation's own name and description against related resource
			// keys.
			IDB_Localizer localizer = CalDB_SQLite_Source.StaticLocalizer;

			AddDisplay(
				localizer.Localize("Default_Display_Manufacturer", true),
				localizer.Localize("Default_Display_Model", true),
				localizer.Localize("Default_Display_Serial", true),
				localizer.Localize("Default_Display_Notes", true), 1, 1);

			return true;
		}

		/// <summary>
		/// Filled from the CalibrationTarget XML on load and serialized back on save; only loading
		/// replaces it.
		/// </summary>
		public WorkstationAuxData AuxData
		{
			get;
			private set;
		}

		#region ICalDataSourceProvider members

		public string[] PropertyNames
		{
			get { return CalDB_PropertyNames.WorkstationNames; }
		}

		public IFieldValue GetPropertyValue(string propertyName)
		{
			// Workstation_Displays is not a property, so it is built here: display names joined by
			// newlines in the sorted order, e.g. "Left" and "Right" give "Left\nRight".
			if (propertyName == "Workstation_Displays")
			{
				return new StringFieldValue(string.Join("\n", this.Displays.Select(display => display.Name).ToArray()));
			}
			else
			{
				return FieldValueReflectorProperty.GetPropertyValue(this, propertyName);
			}
		}

		#endregion ICalDataSourceProvider members

		//This method tells if a workstation is removable. 
		public bool IsRemovable()
		{
			int records_count = -1;

			using (SQLiteConnection dbConn = new SQLiteConnection(CalDB_SQLite_Source.ConnectionString))
			using (SQLiteCommand dbCommand = new SQLiteCommand(@"SELECT COUNT(*) FROM  Calibrations WHERE WorkStationID=@WorkStationID", dbConn))
			{
				dbCommand.Parameters.Add(new SQLiteParameter("@WorkStationID", DbType.Int64) { Value = this.ID });

				dbConn.Open();
				// COUNT(*) always returns one row, so ExecuteScalar yields a number even when no
				// calibration matches.
				records_count = Convert.ToInt32(dbCommand.ExecuteScalar());
				dbConn.Close();
			}

			//The records_count can only return 0 or more .
			//Returns false if the workstation is used in a calibration 
			return records_count == 0;
		}

		/// <summary>
		/// Default means at most one display, a name and description equal to the localized
		/// defaults, and that display reporting itself default.
		/// </summary>
		public bool IsDefault()
		{
			IDB_Localizer localizer = CalDB_SQLite_Source.StaticLocalizer;

			if (Displays.Count > 1)
			{
				return false;
			}

			if (Name != localizer.Localize("Default_Workstation_Name", true) ||
				Description != localizer.Localize("Default_Workstation_Description", true))
			{
				return false;
			}

			// With zero displays the count check passes, and indexing Displays[0] then throws
			// ArgumentOutOfRangeException.
			if (!Displays[0].IsDefault())
			{
				return false;
			}

			return true;
		}
	}
}
