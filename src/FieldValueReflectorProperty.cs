using System;
using System.Reflection;

namespace Cal.CalIO
{
    public static class FieldValueReflectorProperty
    {
        /// <summary>
        /// Reads the public property of that name as text. A name the source has no property for
        /// throws ArgumentException.
        /// </summary>
        public static IFieldValue GetPropertyValue(object source, string propertyName)
        {
            PropertyInfo property = source.GetType().GetProperty(propertyName);
            if (property == null)
            {
                throw new ArgumentException("No property " + propertyName + " on " + source.GetType().Name, "propertyName");
            }
            object value = property.GetValue(source, null);
            return new StringFieldValue(value == null ? null : value.ToString());
        }
    }
}
