namespace CalAppPlatform
{
    /// <summary>
    /// The XML form of a display's extra data, stored in Displays.ConnectXML.
    /// </summary>
    public class DisplayAuxData_XML
    {
    }
}
