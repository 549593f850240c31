/*
 * Extension methods that apply a Where filter only when a flag is true and otherwise return the
 * source sequence unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace braleTo.Common.Linq
{
    public static class LinqExtensions
    {
        public static IEnumerable<TSource> WhereIf<TSource>(this IEnumerable<TSource> source, bool condition, Func<TSource, bool> predicate)
        {
            return condition ? source.Where(predicate) : source;
        }

        /// <summary>
        /// Same as above, but the predicate also receives each element's zero-based index.
        /// </summary>
        public static IEnumerable<TSource> WhereIf<TSource>(this IEnumerable<TSource> source, bool condition, Func<TSource, int, bool> predicate)
        {
            return condition ? source.Where(predicate) : source;
        }
    }
}
