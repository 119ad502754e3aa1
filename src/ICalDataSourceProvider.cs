namespace Cal.CalIO
{
    /// <summary>
    /// An entry whose fields a report can read by name.
    /// </summary>
    public interface ICalDataSourceProvider
    {
        string[] PropertyNames { get; }
        IFieldValue GetPropertyValue(string propertyName);
    }
}
