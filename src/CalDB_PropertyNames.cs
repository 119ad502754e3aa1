/*
 * Lists, for each kind of entry, the names a report may ask of it through GetPropertyValue. A name
 * need not be a property of the interface: "Workstation_Displays" is read as text listing a
 * workstation's displays, one per line.
 */
namespace Cal.CalDB
{
    /// <summary>
    /// The properties of each entry that a report can read through GetPropertyValue.
    /// </summary>
    public static class CalDB_PropertyNames
    {
        public static readonly string[] IdentityNames = { "Name", "URL", "Email", "Notes" };
        public static readonly string[] CalibratorNames = { "ID", "Name", "Email", "Phone", "Notes" };
        public static readonly string[] ClientNames = { "Name", "Notes", "Email" };
        public static readonly string[] ClientLocationNames = { "Name", "Notes" };
        public static readonly string[] WorkstationNames = { "Name", "Description", "Rows", "Cols", "Workstation_Displays" };
        public static readonly string[] DisplayNames = { "Name", "Manufacturer", "Model", "Serial", "Notes", "Row", "Col" };
        public static readonly string[] CalibrationNames = { "Name", "Description", "PreData", "PreNotes", "PostData", "PostNotes" };
    }
}
