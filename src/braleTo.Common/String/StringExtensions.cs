/*
 * String helpers: a Contains overload that takes a StringComparison, and Between, which extracts
 * the text between two markers.
 */
using System;

namespace braleTo.Common.String
{
    public static class StringExtensions
    {
        public static bool Contains(this string source, string toCheck, StringComparison comp)
        {
            return source.IndexOf(toCheck, comp) >= 0;
        }

        public static string Between(this string src, string findfrom, string findto)
        {
            int start = src.IndexOf(findfrom);
            // The end marker is searched only after the start marker, so "a[b]c".Between("[", "]")
            // gives start 1, end 3 and result "b". If either marker is missing, the result is an
            // empty string.
            int end = start < 0 ? -1 : src.IndexOf(findto, start + findfrom.Length);
            if ((start < 0) || (end < 0)) return "";

            return src.Substring(start + findfrom.Length, end - start - findfrom.Length);
        }
    }
}
