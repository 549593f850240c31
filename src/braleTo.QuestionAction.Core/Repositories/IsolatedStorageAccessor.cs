/*
 * Stores serialized objects in the application's isolated storage, one file per data key, with
 * ICommonSerializer converting them to text and back. Each write replaces the whole file. The list
 * helpers read the stored list, change it in memory and write it back, so there is no per-item
 * update. An empty file stands for null: AddOrUpdate writes one for null data, and GetData returns
 * default for it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using braleTo.Common.Exceptions;
using braleTo.Common.Serialization;

namespace braleTo.QuestionAction.Core.Repositories
{
    public class IsolatedStorageAccessor : IIsolatedStorageAccessor
    {
        #region Private fields

        private readonly ICommonSerializer _commonSerializer;

        #endregion

        #region ctor

        public IsolatedStorageAccessor(ICommonSerializer commonSerializer)
        {
            _commonSerializer = commonSerializer;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// With throwOnError false, a missing file or any read or deserialize failure returns
        /// default(TDataType). With true, a missing key throws DataNotFoundException and any other
        /// error propagates.
        /// </summary>
        public TDataType GetData<TDataType>(string dataKey, bool throwOnError = true)
        {
            var isoStore = IsolatedStorageFile.GetUserStoreForApplication();
            TDataType returnObject = default(TDataType);

            if (isoStore.FileExists(dataKey))
            {
                try
                {
                    using (var isoStream = isoStore.OpenFile(dataKey, FileMode.Open, FileAccess.Read))
                    {
                        using (var streamReader = new StreamReader(isoStream))
                        {
                            string contents = streamReader.ReadToEnd();
                            returnObject = string.IsNullOrEmpty(contents) ? default(TDataType) : _commonSerializer.Deserialize<TDataType>(contents);
                        }
                    }
                }
                catch (Exception)
                {
                    if (throwOnError)
                    {
                        throw;
                    }
                }
            }
            else if (throwOnError)
            {
                throw new DataNotFoundException(dataKey);
            }

            return returnObject;
        }

        public void AddOrUpdate(string dataKey, object data)
        {
            var isoStore = IsolatedStorageFile.GetUserStoreForApplication();

            // FileMode.Create truncates an existing file, so the previous content is fully
            // replaced.
            using (var sw = new StreamWriter(isoStore.OpenFile(dataKey, FileMode.Create)))
            {
                sw.Write(data != null ? _commonSerializer.Serialize(data) : string.Empty);
            }
        }

        public void AddToList<TDataType, TDataTypeKey>(string dataKey, TDataType data, Func<TDataType, TDataTypeKey> keyGetter) where TDataType : class
        {
            var list = GetData<List<TDataType>>(dataKey, false) ?? new List<TDataType>();
            // Removes every stored item with the same key before appending, so the list holds at
            // most one entry per key and an updated item moves to the end; for example, items with
            // keys [1, 2] plus a new item with key 1 become [2, 1].
            list.RemoveAll(item => Equals(keyGetter(item), keyGetter(data)));
            list.Add(data);
            AddOrUpdate(dataKey, list);
        }

        public void RemoveFromList<TDataType, TDataTypeKey>(string dataKey, TDataTypeKey dataTypeKey, Func<TDataType, TDataTypeKey> keyGetter) where TDataType : class
        {
            var list = GetData<List<TDataType>>(dataKey, false);
            // Writes back only when something was removed; a missing or unreadable list is left
            // untouched.
            if (list != null && list.RemoveAll(item => Equals(keyGetter(item), dataTypeKey)) > 0)
            {
                AddOrUpdate(dataKey, list);
            }
        }

        public void Remove(string dataKey)
        {
            var isoStore = IsolatedStorageFile.GetUserStoreForApplication();
            if (isoStore.FileExists(dataKey))
            {
                isoStore.DeleteFile(dataKey);
            }
        }

        #endregion
    }
}
