/*
 * An exception that carries the key of the data that could not be found.
 */
using System;

namespace braleTo.Common.Exceptions
{
    public class DataNotFoundException : Exception
    {
        public DataNotFoundException(string dataKey)
        {
            DataKey = dataKey;
        }

        public string DataKey { get; set; }
    }
}
