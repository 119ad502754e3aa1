/*
 * A calibrator entry with a numeric ID, editable contact fields and a logo, saved through
 * SaveChanges.
 */
using System.Drawing;
using Cal.CalIO;

namespace Cal.CalDB
{
    public interface ICalibrator : ICalDataSourceProvider
    {
        int ID { get; }
        string Name { get; set; }
        string Email { get; set; }
        string Phone { get; set; }
        string Notes { get; set; }
        Image Logo { get; set; }

        bool SaveChanges();
    }
}
