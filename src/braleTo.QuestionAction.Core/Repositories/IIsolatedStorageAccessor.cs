/*
 * Declares typed access to data stored under string keys: read a value, add or replace one, add an
 * item to or remove one from a stored list, and delete a key.
 */
using System;

namespace braleTo.QuestionAction.Core.Repositories
{
    public interface IIsolatedStorageAccessor
    {
        TDataType GetData<TDataType>(string dataKey, bool throwOnError = true);

        void AddOrUpdate(string dataKey, object data);

        void AddToList<TDataType, TDataTypeKey>(string dataKey, TDataType data, Func<TDataType, TDataTypeKey> keyGetter) where TDataType : class;

        /// <summary>
        /// The item to remove is matched by comparing the given key with the key that keyGetter
        /// returns for each item.
        /// </summary>
        void RemoveFromList<TDataType, TDataTypeKey>(string dataKey, TDataTypeKey dataTypeKey, Func<TDataType, TDataTypeKey> keyGetter) where TDataType : class;

        void Remove(string dataKey);
    }
}
