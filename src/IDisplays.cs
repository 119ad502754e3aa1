/*
 * A display entry placed at a row and column in its workstation, with a read-only name and extra
 * data. It raises PropertyChanged.
 */
using System.ComponentModel;
using Cal.CalIO;
using CalAppPlatform;

namespace Cal.CalDB
{
    public interface IDisplays : ICalDataSourceProvider, INotifyPropertyChanged
    {
        string Name { get; }
        string Manufacturer { get; set; }
        string Model { get; set; }
        string Serial { get; set; }
        DisplayAuxData AuxData { get; }
        string Notes { get; set; }
        int Row { get; set; }
        int Col { get; set; }

        bool SaveChanges();
        bool IsDefault();
        bool IsRemovable();
    }
}
