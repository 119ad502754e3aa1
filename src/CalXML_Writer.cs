using System;
using System.IO;
using System.Xml.Serialization;

namespace CalAppPlatform
{
    /// <summary>
    /// Writes serializable objects as XML text and reads them back.
    /// </summary>
    public static class CalXML_Writer
    {
        public static string XML_SerializableObjectToString(object value)
        {
            XmlSerializer serializer = new XmlSerializer(value.GetType());
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, value);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Throws InvalidOperationException when the text is empty or not XML of that type.
        /// </summary>
        public static object XML_StringToObject(Type type, string xml)
        {
            XmlSerializer serializer = new XmlSerializer(type);
            using (StringReader reader = new StringReader(xml))
            {
                return serializer.Deserialize(reader);
            }
        }
    }
}
