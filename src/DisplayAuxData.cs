namespace CalAppPlatform
{
    /// <summary>
    /// A display's extra data, built from its stored XML form, or from null when none was stored.
    /// </summary>
    public class DisplayAuxData
    {
        private readonly DisplayAuxData_XML saveData;

        public DisplayAuxData(DisplayAuxData_XML xml)
        {
            saveData = xml ?? new DisplayAuxData_XML();
        }

        /// <summary>
        /// The XML form to store.
        /// </summary>
        public DisplayAuxData_XML GetSaveData()
        {
            return saveData;
        }
    }
}
