namespace Cal.CalIO
{
    /// <summary>
    /// A field's value for a report.
    /// </summary>
    public interface IFieldValue
    {
        object Value { get; }
    }
}
