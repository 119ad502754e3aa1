/*
 * Wraps one row of Calibrators as an editable object cached per ID. GetCalibrator builds each
 * instance once through the private constructor, which loads the row. The property setters raise
 * PropertyChanged only when a value differs, and edits stay in memory until SaveChanges writes all
 * five fields back with an UPDATE. CreateNewCalibrator inserts a row and returns its ID, leaving
 * loading to GetCalibrator.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.Drawing;
using System.Linq;
using Cal.CalIO;

namespace Cal.CalDB.SQLite
{
  public class Calibrator_SQLite : ICalibrator, INotifyPropertyChanged, ICalDataSourceProvider
  {
    private string _Name;
    private string _Email;
    private string _Phone;
    private string _Notes;
    private Image _Logo;

    public int ID { get; private set; }

    private static object cacheSync = new object();
    /// <summary>
    /// Holds one shared instance per CalibratorID, so every caller asking for the same ID edits the
    /// same object and sees each other's unsaved edits.
    /// </summary>
    private static ConcurrentDictionary<int, Calibrator_SQLite> dbCache = new ConcurrentDictionary<int, Calibrator_SQLite>();

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Cache hits skip the lock, and the recheck under cacheSync keeps two threads from both
    /// constructing the same ID. A constructor that throws stores nothing.
    /// </summary>
    internal static Calibrator_SQLite GetCalibrator(int ID)
    {
      // if the entry is not in the cache, aquire a lock and check again, then create
      if (!dbCache.ContainsKey(ID))
      {
        lock (cacheSync)
        {
          if (!dbCache.ContainsKey(ID))
          {
            dbCache[ID] = new Calibrator_SQLite(ID);
          }
        }
      }

      return dbCache[ID];
    }

    private Calibrator_SQLite(int id)
    {
      this.ID = id;
      LoadPersistedState();
    }

    public string Name
    {
      get { return _Name; }
      set
      {
        // Strings compare by value here, so assigning the same text again raises no event.
        if (value != _Name)
        {
          _Name = value;
          this.OnPropertyChanged("Name");
        }
      }
    }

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

    public string Phone
    {
      get { return _Phone; }
      set
      {
        if (value != _Phone)
        {
          _Phone = value;
          this.OnPropertyChanged("Phone");
        }
      }
    }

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

    public Image Logo
    {
      get { return _Logo; }
      set
      {
        // Image has no value equality here, so this compares references: assigning a different
        // Image object with identical pixels still raises PropertyChanged.
        if (value != _Logo)
        {
          _Logo = value;
          this.OnPropertyChanged("Logo");
        }
      }
    }

    /// <summary>
    /// Always returns true. A database failure surfaces as an exception from SavePersistedState
    /// instead.
    /// </summary>
    public bool SaveChanges()
    {
      this.SavePersistedState();

      return true;
    }

    private void LoadPersistedState()
    {
      DataTable dataTable = new DataTable();

      using (SQLiteConnection dbConnection = new SQLiteConnection(CalDB_SQLite_Source.ConnectionString))
      {
        SQLiteDataAdapter dataAdapter = new SQLiteDataAdapter(string.Format("SELECT * FROM Calibrators WHERE CalibratorID={0}", ID), dbConnection);

        dbConnection.Open();

        dataAdapter.Fill(dataTable);

        dbConnection.Close();
      }
      
      if (dataTable.Rows.Count < 1)
      {
        throw new Exception("Calibrators ID " + ID + " not found");
      }

      // These setters run inside the constructor, before any handler can subscribe, so the events
      // they raise reach no one. The Notes property maps to the column named Note.
      this.Name = dataTable.Rows[0]["Name"].ToString();
      this.Phone = dataTable.Rows[0]["Phone"].ToString();
      this.Email = dataTable.Rows[0]["Email"].ToString();
      this.Notes = dataTable.Rows[0]["Note"].ToString();

      // A NULL Image column leaves Logo null. Only a non-null value is converted from bytes.
      var imageData = dataTable.Rows[0]["Image"];
      if (imageData != null && imageData != DBNull.Value)
      {
        this.Logo = ImageByteConverter.GetImageEX((byte[])imageData);
      }
    }

    private void SavePersistedState()
    {
      using (SQLiteConnection dbConnection = new SQLiteConnection(CalDB_SQLite_Source.ConnectionString))
      {
        // Overwrites all five columns with the current in-memory values, whether or not each one
        // was edited.
        SQLiteCommand command = new SQLiteCommand("UPDATE Calibrators SET Name=@Name, Email=@Email, Phone=@Phone, Note=@Note, Image=@Image WHERE CalibratorID=" + ID, dbConnection);

        command.Parameters.Add(new SQLiteParameter("@Name", DbType.String) { Value = Name });
        command.Parameters.Add(new SQLiteParameter("@Email", DbType.String) { Value = Email });
        command.Parameters.Add(new SQLiteParameter("@Phone", DbType.String) { Value = Phone });
        command.Parameters.Add(new SQLiteParameter("@Note", DbType.String) { Value = Notes });
        command.Parameters.Add(new SQLiteParameter("@Image", DbType.Binary) { Value = ImageByteConverter.GetBytes(Logo) });
        
        dbConnection.Open();

        command.ExecuteNonQuery();

        dbConnection.Close();
      }
    }

    protected void OnPropertyChanged(string propertyName)
    {
      PropertyChangedEventHandler eventHandler = this.PropertyChanged;
      if (eventHandler != null)
        eventHandler(this, new PropertyChangedEventArgs(propertyName));
    }

    internal static int CreateNewCalibrator(string Name, string Phone, string Email, string Notes, Image Image)
    {
      int calibratorID;

      using (SQLiteConnection dbConnection = new SQLiteConnection(CalDB_SQLite_Source.ConnectionString))
      {
        // The @Description parameter carries the Notes argument into the Note column.
        SQLiteCommand command = new SQLiteCommand("INSERT INTO Calibrators (Name, Email, Phone, Note, Image) VALUES (@Name, @Email, @Phone, @Description, @Image)", dbConnection);

        command.Parameters.Add(new SQLiteParameter("@Name", DbType.String) { Value = Name });
        command.Parameters.Add(new SQLiteParameter("@Phone", DbType.String) { Value = Phone });
        command.Parameters.Add(new SQLiteParameter("@Email", DbType.String) { Value = Email });
        command.Parameters.Add(new SQLiteParameter("@Description", DbType.String) { Value = Notes });
        byte[] ImageBytes = ImageByteConverter.GetBytes(Image);
        command.Parameters.Add(new SQLiteParameter("@Image", DbType.Binary, ImageBytes.Length) { Value = ImageBytes });

        dbConnection.Open();

        command.ExecuteNonQuery();

        // Must run on the same open connection as the insert, because last_insert_rowid is tracked
        // per connection.
        calibratorID = Convert.ToInt32(new SQLiteCommand("Select last_insert_rowid();", dbConnection).ExecuteScalar());

        dbConnection.Close();
      }

      return calibratorID;
    }

    public string[] PropertyNames
    {
      get { return CalDB_PropertyNames.CalibratorNames; }
    }

    public IFieldValue GetPropertyValue(string propertyName)
    {
      return FieldValueReflectorProperty.GetPropertyValue(this, propertyName);
    }
  }
}
