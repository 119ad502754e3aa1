-- Makes a version-1 calibration database. Run it on a new, empty file; opening the file with
-- CalDB_SQLite_Source then upgrades it to the current version. The IDs are AUTOINCREMENT, so the ID of a
-- deleted workstation or display is never given again to a new row while the old one is still cached.
CREATE TABLE Version (VersionNumber INTEGER);
INSERT INTO Version (VersionNumber) VALUES (1);

CREATE TABLE Addresses (AddressID INTEGER PRIMARY KEY AUTOINCREMENT, ContactName TEXT, Company TEXT, AddressLine1 TEXT,
    AddressLine2 TEXT, City TEXT, State TEXT, Zip TEXT, Phone1 TEXT, Phone2 TEXT);

CREATE TABLE Identities (IdentityID INTEGER PRIMARY KEY AUTOINCREMENT, IdentityName TEXT, WebsiteURL TEXT, Email TEXT,
    AddressID INTEGER, Notes TEXT, Image BLOB);

CREATE TABLE Calibrators (CalibratorID INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT, Email TEXT, Phone TEXT, Note TEXT,
    Image BLOB);

CREATE TABLE Clients (ClientID INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT, AddressID INTEGER, Notes TEXT);

CREATE TABLE ClientLocations (LocationID INTEGER PRIMARY KEY AUTOINCREMENT, ClientID INTEGER, Name TEXT, AddressID INTEGER,
    Notes TEXT);

CREATE TABLE Workstations (WorkstationID INTEGER PRIMARY KEY AUTOINCREMENT, LocationID INTEGER, Name TEXT, Description TEXT,
    CalibrationTarget TEXT);

CREATE TABLE Displays (DisplayID INTEGER PRIMARY KEY AUTOINCREMENT, Manufacturer TEXT, Model TEXT, Serial TEXT, Notes TEXT,
    ConnectXML TEXT);

CREATE TABLE Calibrations (CalibrationID INTEGER PRIMARY KEY AUTOINCREMENT, CalibrationName TEXT, CalibrationDescription TEXT,
    Date DATETIME, IdentityID INTEGER, IdentityAddressID INTEGER, CalibratorID INTEGER, ClientID INTEGER,
    ClientAddressID INTEGER, LocationID INTEGER, LocationAddressID INTEGER, WorkStationID INTEGER,
    DisplayID INTEGER, CalibrationPreData TEXT, CalibrationPreNotes TEXT, CalibrationPostData TEXT,
    CalibrationPostNotes TEXT);
