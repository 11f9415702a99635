/*
 * Converts between objects and XML text with XmlSerializer; requests and responses pass through it
 * as strings. The file also holds the event kinds and the shape of the error that Audit writes.
 */
using System.IO;
using System.Xml.Serialization;

namespace Core
{
    public static class Common
    {
        /// <summary>Writes the object with XmlSerializer; the text starts with a utf-16 declaration.</summary>
        public static string Serialize(object value)
        {
            using (StringWriter writer = new StringWriter())
            {
                new XmlSerializer(value.GetType()).Serialize(writer, value);
                return writer.ToString();
            }
        }

        public static T Deserialize<T>(string xml)
        {
            using (StringReader reader = new StringReader(xml))
            {
                // A text that does not match T's XML shape makes Deserialize throw
                // InvalidOperationException, and a null text makes StringReader throw
                // ArgumentNullException.
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }

    public enum EventType
    {
        HotelSearch,
        HotelRoom,
        PreBook,
        HotelBook,
        Cancel
    }

    /// <summary>What Audit.SerializeError writes.</summary>
    public class Error
    {
        public string Message { get; set; }
        public string TraceId { get; set; }
    }
}
