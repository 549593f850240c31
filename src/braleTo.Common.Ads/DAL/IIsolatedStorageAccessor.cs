using System;
using System.Windows;
using System.Windows.Controls;
using braleTo.Common.Exceptions;
using braleTo.Common.Serialization;

namespace braleTo.Common.Ads.DAL
{
    /// <summary>
    /// Key-value persistence where each key names one stored entry.
    /// </summary>
    public interface IIsolatedStorageAccessor
    {
        /// <summary>
        /// throwOnError chooses between throwing and returning an empty result when data is missing
        /// or unreadable.
        /// </summary>
        object GetData(string dataKey, Type dataType, bool useCache =  false, bool throwOnError = true);

        TDataType GetData<TDataType>(string dataKey, bool useCache = false, bool throwOnError = true);

        void AddOrUpdate(string dataKey, object data, bool useCache = false);
        void Remove(string dataKey);
        void ClearCache();
    }
}
