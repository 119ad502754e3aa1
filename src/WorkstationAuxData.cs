namespace CalAppPlatform
{
    /// <summary>
    /// A workstation's extra data, built from its stored XML form, or from null when none was
    /// stored.
    /// </summary>
    public class WorkstationAuxData
    {
        private readonly WorkstationAuxData_XML saveData;

        public WorkstationAuxData(WorkstationAuxData_XML xml)
        {
            saveData = xml ?? new WorkstationAuxData_XML();
        }

        /// <summary>
        /// The XML form to store.
        /// </summary>
        public WorkstationAuxData_XML GetSaveData()
        {
            return saveData;
        }
    }
}
