namespace CalAppPlatform
{
    /// <summary>
    /// The XML form of a workstation's extra data, stored in Workstations.CalibrationTarget.
    /// </summary>
    public class WorkstationAuxData_XML
    {
    }
}
