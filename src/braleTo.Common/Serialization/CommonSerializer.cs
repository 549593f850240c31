/*
 * An instance wrapper that passes each serialize and deserialize call unchanged to the static
 * SerializationUtils. Callers can then depend on ICommonSerializer instead of the static class.
 */
using System;
using System.IO;

namespace braleTo.Common.Serialization
{
    public class CommonSerializer : ICommonSerializer
    {
        public string Serialize(object data)
        {
            return SerializationUtils.Serialize(data);
        }

        public T Deserialize<T>(string xml)
        {
            return SerializationUtils.Deserialize<T>(xml);
        }

        public T Deserialize<T>(Stream inputStream)
        {
            return SerializationUtils.Deserialize<T>(inputStream);
        }

        public object Deserialize(string xml, Type targetType)
        {
            return SerializationUtils.Deserialize(xml, targetType);
        }
    }
}
