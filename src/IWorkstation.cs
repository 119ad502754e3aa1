/*
 * A workstation holding displays in a grid of Rows by Cols, one display selected. Displays are
 * added at a column and row, and default or removable workstations are told apart.
 */
using System.Collections.ObjectModel;
using Cal.CalIO;
using CalAppPlatform;

namespace Cal.CalDB
{
    public interface IWorkstation : ICalDataSourceProvider
    {
        string Name { get; set; }
        string Description { get; set; }
        ReadOnlyCollection<IDisplays> Displays { get; }
        int Rows { get; }
        int Cols { get; }
        IDisplays SelectedDisplay { get; set; }
        WorkstationAuxData AuxData { get; }

        IDisplays AddDisplay(string manufacturer, string model, string serial, string notes, int col, int row);
        bool RemoveDisplay(IDisplays oldDisplay);
        bool SaveChanges();
        bool IsRemovable();
        bool IsDefault();
    }
}
