namespace Cal.CalDB
{
    /// <summary>
    /// An address not stored anywhere: the values for a new address row, or a copy of one.
    /// </summary>
    public class TemporaryAddress
    {
        public string ContactName { get; set; }
        public string Company { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Phone1 { get; set; }
        public string Phone2 { get; set; }

        /// <summary>
        /// "City, State Zip"
        /// </summary>
        public static string CityStateZipFormat(string city, string state, string zip)
        {
            return string.Format("{0}, {1} {2}", city, state, zip);
        }
    }
}
