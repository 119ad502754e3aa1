/*
 * Represents one row of the Identities table as a cached object that raises PropertyChanged.
 * GetIdentity hands out at most one instance per ID, building it on first request by loading the
 * row. Property edits stay in memory until SaveChanges writes them back with an UPDATE, and
 * CancelChanges rereads the row to discard them. The linked address is loaded through
 * Address_SQLite and saved before the identity row. CreateNewIdentity inserts a new address and
 * identity and returns the new row ID, which callers then pass to GetIdentity.
 */
namespace Cal.CalDB.SQLite
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Linq;
	using System.Text;
	using System.Data;
	using System.Data.SQLite;
	using System.ComponentModel;
	using Cal.CalIO;

	public class Identity_SQLite : IIdentity, INotifyPropertyChanged, ICalDataSourceProvider
	{
		#region Private member variables.

		/// <summary>
		/// Primary key of the Identities row, fixed at construction and used by every load and
		/// save.
		/// </summary>
		internal readonly int ID;

		private string _Name;
		private IAddress _Address;
		private string _URL;
		private string _Email;
		private string _Notes;
		private Image _Logo;

		#endregion Private member variables.

		public event PropertyChangedEventHandler PropertyChanged;

		#region Instance retreival

		/// <summary>
		/// Serializes instance creation so two threads asking for the same uncached ID don't both
		/// load and store it.
		/// </summary>
		private static object cacheSync = new object();
		private static ConcurrentDictionary<int, Identity_SQLite> dbCache = new ConcurrentDictionary<int, Identity_SQLite>();

		/// <summary>
		/// Double-checked: the outer ContainsKey skips the lock on a cache hit, and the inner one
		/// stops a thread that waited on the lock from replacing an instance another thread just
		/// stored. If the constructor throws because the row is missing, nothing is cached and the
		/// exception reaches the caller.
		/// </summary>
		internal static Identity_SQLite GetIdentity(int ID)
		{
			if (!dbCache.ContainsKey(ID))
			{
				lock (cacheSync)
				{
					if (!dbCache.ContainsKey(ID))
					{
						dbCache[ID] = new Identity_SQLite(ID);
					}
				}
			}
			return dbCache[ID];
		}

		/// <summary>
		/// Private, so instances come only from GetIdentity; construction reads the database at
		/// once.
		/// </summary>
		private Identity_SQLite(int identityID)
		{
			ID = identityID;
			LoadPersistedState();
		}

		#endregion Instance retreival

		#region Public Properties

		/// <summary>
		/// The setters raise PropertyChanged only when the value differs; strings compare by value,
		/// while Address and Logo compare by reference.
		/// </summary>
		public string Name
		{
			get { return _Name; }
			set { if (value != _Name) { _Name = value; OnPropertyChanged("Name"); } }
		}

		public IAddress Address
		{
			get { return _Address; }
			// Private: only LoadPersistedState replaces the address object.
			private set { if (value != _Address) { _Address = value; OnPropertyChanged("Address"); } }
		}

		public string URL
		{
			get { return _URL; }
			set { if (value != _URL) { _URL = value; OnPropertyChanged("URL"); } }
		}

		public string Email
		{
			get { return _Email; }
			set { if (value != _Email) { _Email = value; OnPropertyChanged("Email"); } }
		}

		public string Notes
		{
			get { return _Notes; }
			set { if (value != _Notes) { _Notes = value; OnPropertyChanged("Notes"); } }
		}

		public Image Logo
		{
			get { return _Logo; }
			set { if (value != _Logo) { _Logo = value; OnPropertyChanged("Logo"); } }
		}

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Always returns true; database errors propagate as exceptions instead.
		/// </summary>
		public bool SaveChanges()
		{
			SaveToPersistedState();
			return true;
		}

		/// <summary>
		/// Rereads the stored row, and each setter raises PropertyChanged only for values that
		/// differ from what was in memory.
		/// </summary>
		public bool CancelChanges()
		{
			LoadPersistedState();
			return true;
		}

		#endregion Public Methods

		#region Internal method.

		private void LoadPersistedState()
		{
			#region Load Identity record into DataTable

			DataTable result = new DataTable();

			using (SQLiteConnection dbConn = new SQLiteConnection(CalDB_SQLite_Source.ConnectionString))
			using (SQLiteDataAdapter dap = new SQLiteDataAdapter(string.Format("SELECT * FROM Identities WHERE IdentityID={0}", ID), dbConn))
			{
				dbConn.Open();
				dap.Fill(result);
				dbConn.Close();
			}

			if (result.Rows.Count < 1)
			{
				throw new Exception("Identity ID " + ID + " not found");
			}

			#endregion Get Identity from DataTable

			// ToString on a NULL column (DBNull) gives an empty string, so these four properties
			// are never null after loading.
			this.Name = result.Rows[0]["IdentityName"].ToString();
			this.URL = result.Rows[0]["WebsiteURL"].ToString();
			this.Email = result.Rows[0]["Email"].ToString();
			this.Notes = result.Rows[0]["Notes"].ToString();

			// A NULL column arrives as DBNull rather than byte[], and stands for no logo.
			object imageobj = result.Rows[0]["Image"];
			if (imageobj.GetType() == typeof(byte[]))
			{
				this.Logo = ImageByteConverter.GetImageEX((byte[])imageobj);
			}
			else
			{
				this.Logo = null;
			}

			// Convert.ToInt32 throws on a NULL AddressID, so loading fails for a row without an
			// address.
			int addressID = Convert.ToInt32(result.Rows[0]["AddressID"]);
			this.Address = Address_SQLite.GetAddress(addressID);
		}

		/// <summary>
		/// Saves the address first and then updates the identity row on its own connection, so if
		/// the UPDATE fails the address changes stay written.
		/// </summary>
		private void SaveToPersistedState()
		{
			(this.Address as Address_SQLite).SaveChanges();

			using (SQLiteConnection dbConn = new SQLiteConnection(CalDB_SQLite_Source.ConnectionString))
			{
				using SQLiteCommand dbCommand = new SQLiteCommand(
					"UPDATE Identities SET IdentityName=@Name, WebsiteURL=@URL, Email=@Email, Notes=@Notes, AddressID=@AddressID, Image=@Image " +
					"WHERE IdentityID=" + this.ID, dbConn);

				dbCommand.Parameters.Add(new SQLiteParameter("@Name", DbType.String) { Value = this.Name });
				dbCommand.Parameters.Add(new SQLiteParameter("@URL", DbType.String) { Value = this.URL });
				dbCommand.Parameters.Add(new SQLiteParameter("@Email", DbType.String) { Value = this.Email });
				dbCommand.Parameters.Add(new SQLiteParameter("@Notes", DbType.String) { Value = this.Notes });
				// AddressID is written from the current Address, which is always the loaded one
				// because its setter is private.
				dbCommand.Parameters.Add(new SQLiteParameter("@AddressID", DbType.String) { Value = this.Address.AddressID });

				// The parameter size is taken from the length of the converted logo bytes.
				byte[] imageBytes = ImageByteConverter.GetBytes(this.Logo);
				dbCommand.Parameters.Add(new SQLiteParameter("@Image", DbType.Binary, imageBytes.Length) { Value = imageBytes });

				dbConn.Open();
				dbCommand.ExecuteNonQuery();
				dbConn.Close();
			}
		}

		#endregion Internal methods.

		/// <summary>
		/// Copies the delegate to a local so a handler removed on another thread between the null
		/// check and the call can't cause a null reference.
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
		/// Creates the address first, then the identity row pointing at it, and returns the new
		/// IdentityID. last_insert_rowid must run on the same open connection because SQLite tracks
		/// the last inserted row per connection. The new identity is not cached here.
		/// </summary>
		internal static int CreateNewIdentity(string Name, string URL, string Email, string Notes, TemporaryAddress address, Image Image)
		{
			int result;

			int addressID = Address_SQLite.CreateAddress(address);

			using (SQLiteConnection dbConn = new SQLiteConnection(CalDB_SQLite_Source.ConnectionString))
			{
				using SQLiteCommand dbCommand = new SQLiteCommand(
					"INSERT INTO Identities (IdentityName, WebsiteURL, Email, AddressID, Notes, Image) VALUES (@Name, @URL, @Email, @AddressID, @Notes, @Image)", dbConn);

				dbCommand.Parameters.Add(new SQLiteParameter("@Name", DbType.String) { Value = Name });
				dbCommand.Parameters.Add(new SQLiteParameter("@URL", DbType.String) { Value = URL });
				dbCommand.Parameters.Add(new SQLiteParameter("@Email", DbType.String) { Value = Email });
				dbCommand.Parameters.Add(new SQLiteParameter("@AddressID", DbType.String) { Value = addressID });
				dbCommand.Parameters.Add(new SQLiteParameter("@Notes", DbType.String) { Value = Notes });

				byte[] imageBytes = ImageByteConverter.GetBytes(Image);
				dbCommand.Parameters.Add(new SQLiteParameter("@Image", DbType.Binary, imageBytes.Length) { Value = imageBytes });

				dbConn.Open();
				dbCommand.ExecuteNonQuery();
				using SQLiteCommand rowidCommand = new SQLiteCommand("Select last_insert_rowid();", dbConn);
				result = Convert.ToInt32(rowidCommand.ExecuteScalar());
				dbConn.Close();
			}

			return result;
		}
		
		#region ICalDataSourceProvider members

		/// <summary>
		/// The exposed names come from the shared CalDB_PropertyNames list, not from this class's
		/// members.
		/// </summary>
		public string[] PropertyNames
		{
			get { return CalDB_PropertyNames.IdentityNames; }
		}

		/// <summary>
		/// Hands the named lookup to FieldValueReflectorProperty with this instance.
		/// </summary>
		public IFieldValue GetPropertyValue(string propertyName)
		{
			return FieldValueReflectorProperty.GetPropertyValue(this, propertyName);
		}

		#endregion ICalDataSourceProvider members
	}
}
