/*
 * Report field value holding the given string, null included.
 */
namespace Cal.CalIO
{
    public class StringFieldValue : IFieldValue
    {
        public StringFieldValue(string value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }
}
