/*
 * Converts objects to and from XML text with DataContractSerializer, using either the object's
 * runtime type or a given target type. The stream overload reads from the stream directly, without
 * wrapping it in an XmlReader.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace braleTo.Common.Serialization
{
    public static class SerializationUtils
    {
        public static string Serialize(object data)
        {
            // The serializer is built from the runtime type, so a null data throws before anything
            // is written, and a derived object is written under its own contract.
            var serializer = new DataContractSerializer(data.GetType());
            var builder = new StringBuilder();
            // The writer must be disposed before reading the builder, because disposing flushes
            // the remaining XML into it.
            using (var writer = XmlWriter.Create(builder))
            {
                serializer.WriteObject(writer, data);
            }

            return builder.ToString();
        }

        public static T Deserialize<T>(string xml)
        {
            // Delegates to the non-generic overload and casts its result to T.
            return (T)Deserialize(xml, typeof(T));
        }

        public static T Deserialize<T>(Stream inputStream)
        {
            var serializer = new DataContractSerializer(typeof(T));
            return (T)serializer.ReadObject(inputStream);
        }

        public static object Deserialize(string xml, Type targetType)
        {
            var serializer = new DataContractSerializer(targetType);
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                return serializer.ReadObject(reader);
            }
        }
    }
}
