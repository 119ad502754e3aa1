/*
 * An address entry. Its fields are editable, CityStateZip is read-only, and edits are saved or
 * cancelled. It converts to and from the unstored TemporaryAddress form.
 */
namespace Cal.CalDB
{
    public interface IAddress
    {
        int AddressID { get; }
        string ContactName { get; set; }
        string Company { get; set; }
        string AddressLine1 { get; set; }
        string AddressLine2 { get; set; }
        string City { get; set; }
        string State { get; set; }
        string Zip { get; set; }
        string CityStateZip { get; }
        string Phone1 { get; set; }
        string Phone2 { get; set; }

        bool SaveChanges();
        bool CancelChanges();
        TemporaryAddress ToTemporaryAddress();
        void UpdateFromTemporraryAddress(TemporaryAddress tempAddress);
    }
}
