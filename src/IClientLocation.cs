/*
 * A client's location holding workstations, one of them selected. Workstations can be added bare
 * or with a first display's fields, and can be removed. TrimUnusedDefaultWorkstations reports by a
 * bool whether it did anything.
 */
using System.Collections.ObjectModel;
using Cal.CalIO;

namespace Cal.CalDB
{
    public interface IClientLocation : ICalDataSourceProvider
    {
        string Name { get; set; }
        IAddress Address { get; }
        string Notes { get; set; }
        ReadOnlyCollection<IWorkstation> Workstations { get; set; }
        IWorkstation SelectedWorkstation { get; set; }

        bool SaveChanges();
        bool CancelChanges();
        IWorkstation AddWorkstation(string name, string Description);
        IWorkstation AddWorkstation(string name, string description, string display_manufacturer, string display_model, string display_serial, string display_notes);
        bool TrimUnusedDefaultWorkstations();
        bool RemoveWorkstation(IWorkstation oldStation);
    }
}
