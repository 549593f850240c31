/*
 * A contract for turning objects into strings and back, reading from a string or a stream, by
 * generic type or by runtime Type.
 */
using System;
using System.IO;

namespace braleTo.Common.Serialization
{
    public interface ICommonSerializer
    {
        string Serialize(object data);
        T Deserialize<T>(string xml);
        T Deserialize<T>(Stream inputStream);
        object Deserialize(string xml, Type targetType);
    }
}
