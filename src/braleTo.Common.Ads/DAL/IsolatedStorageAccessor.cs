using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.IO.IsolatedStorage;
using braleTo.Common.Exceptions;
using braleTo.Common.Serialization;

namespace braleTo.Common.Ads.DAL
{
    /// <summary>
    /// Each key is a file name in the application's isolated store. The file holds the serializer's
    /// text, and an empty file stands for null.
    /// </summary>
    public class IsolatedStorageAccessor  : IIsolatedStorageAccessor
    {
        #region Private fields

        /// <summary>
        /// Static, so every instance in the process shares this cache. ClearCache on any instance
        /// empties it for all of them.
        /// </summary>
        private static Dictionary<string, Object> _cache = new Dictionary<string, object>();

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
        /// A cache hit returns the cached value even when it is null. With useCache set, a null
        /// produced by a missing file or a swallowed error is cached too. Later cached reads return
        /// that null without touching the file until ClearCache runs or AddOrUpdate writes with
        /// useCache.
        /// </summary>
        public object GetData(string dataKey, Type dataType, bool useCache = false, bool throwOnError = true)
        {
            if (useCache && _cache.ContainsKey(dataKey))
            {
                return _cache[dataKey];
            }

            var isoStore = IsolatedStorageFile.GetUserStoreForApplication();
            object returnObject = null;

            if (isoStore.FileExists(dataKey))
            {
                try
                {
                    using (var isoStream = isoStore.OpenFile(dataKey, FileMode.Open, FileAccess.Read))
                    {
                        using (var streamReader = new StreamReader(isoStream))
                        {
                            string contents = streamReader.ReadToEnd();
                            // An empty file is how AddOrUpdate stores null, so it reads back as
                            // null rather than going to the serializer.
                            returnObject = string.IsNullOrEmpty(contents) ? null : _commonSerializer.Deserialize(contents, dataType);
                        }
                    }
                }
                catch (Exception)
                {
                    // When throwOnError is false, read and deserialization errors are swallowed
                    // and the result stays null.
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

            if (useCache && !_cache.ContainsKey(dataKey))
            {
                _cache.Add(dataKey, returnObject);
            }

            return returnObject;
        }

        /// <summary>
        /// The cached object must be a TDataType. An entry cached through the non-generic overload
        /// as another type makes the cast throw, and a cached null casts only to reference or
        /// nullable types.
        /// </summary>
        public TDataType GetData<TDataType>(string dataKey, bool useCache = false, bool throwOnError = true)
        {
            if (useCache && _cache.ContainsKey(dataKey))
            {
                return (TDataType)_cache[dataKey];
            }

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

            if (useCache && !_cache.ContainsKey(dataKey))
            {
                _cache.Add(dataKey, returnObject);
            }

            return returnObject;
        }

        /// <summary>
        /// The cache is updated before the file is written. If the write throws, cached reads
        /// return the new value while the file still holds the old one.
        /// </summary>
        public void AddOrUpdate(string dataKey, object data, bool useCache = false)
        {
            if (useCache)
            {
                if (_cache.ContainsKey(dataKey))
                {
                    _cache[dataKey] = data;
                }
                else
                {
                    _cache.Add(dataKey, data);
                }
            }

            var isoStore = IsolatedStorageFile.GetUserStoreForApplication();

            // FileMode.Create truncates an existing file, so the previous content is fully
            // replaced.
            using (var sw = new StreamWriter(isoStore.OpenFile(dataKey, System.IO.FileMode.Create)))
            {
                // Null data leaves the content empty, and GetData reads that back as null or
                // default.
                string content = string.Empty;

                if (data != null)
                {
                    content = _commonSerializer.Serialize(data);
                }

                sw.Write(content);
                sw.Close();
            }
        }

        /// <summary>
        /// Only the file is deleted. A cached entry under the same key survives and is still
        /// returned by cached reads.
        /// </summary>
        public void Remove(string dataKey)
        {
            var isoStore = IsolatedStorageFile.GetUserStoreForApplication();
            if (isoStore.FileExists(dataKey))
            {
                isoStore.DeleteFile(dataKey);
            }
        }

        public void ClearCache()
        {
            // Swaps in a new dictionary rather than clearing the existing one.
            _cache = new Dictionary<string, object>();
        }


        #endregion
    }
}
