/*
 * An identity entry with an address, editable contact fields and a logo. Edits are saved or
 * cancelled.
 */
using System.Drawing;
using Cal.CalIO;

namespace Cal.CalDB
{
    public interface IIdentity : ICalDataSourceProvider
    {
        string Name { get; set; }
        IAddress Address { get; }
        string URL { get; set; }
        string Email { get; set; }
        string Notes { get; set; }
        Image Logo { get; set; }

        bool SaveChanges();
        bool CancelChanges();
    }
}
