/*
 * Decides whether the current thread's culture names one of six listed country codes, using the
 * text after the last hyphen of the culture name.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace braleTo.Common.Culture
{
    public class CultureHelper
    {
        private static readonly List<string> SngCountries = new List<string>
        {
            "RU",
            "UA",
            "AZ",
            "BY",
            "KZ",
            "UZ"
        };

        public static bool IsSng()
        {
            var res = false;

            var currentCulture = Thread.CurrentThread.CurrentCulture.Name;
            // With no hyphen, LastIndexOf gives -1 and the whole name is kept. The invariant
            // culture's empty name gives false below.
            currentCulture = currentCulture.Substring(currentCulture.LastIndexOf('-') + 1); // the country code: "UA" of "uk-UA"

            if (!string.IsNullOrEmpty(currentCulture) &&
                SngCountries.Contains(currentCulture.ToUpperInvariant()))
            {
                res = true;
            }

            return res;
        }
    }
}
