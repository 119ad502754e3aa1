using System;

namespace Cal.CalDB
{
    /// <summary>
    /// Thrown when a database has no readable version or lacks what its version promises.
    /// </summary>
    public class IncompatibleDB_Exception : Exception
    {
        public IncompatibleDB_Exception()
            : base("The database is not a compatible calibration database")
        {
        }
    }
}
