/*
 * A client entry with an address, editable text, and its locations, one of them selected.
 * AddLocation creates a location, and edits are saved or cancelled.
 */
using System.Collections.ObjectModel;
using Cal.CalIO;

namespace Cal.CalDB
{
    public interface IClient : ICalDataSourceProvider
    {
        string Name { get; set; }
        IAddress Address { get; }
        string Notes { get; set; }
        string Email { get; set; }
        ReadOnlyCollection<IClientLocation> Locations { get; }
        IClientLocation SelectedLocation { get; set; }

        bool SaveChanges();
        bool CancelChanges();
        IClientLocation AddLocation(string name, string notes, TemporaryAddress address);
    }
}
