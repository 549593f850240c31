/*
 * Adds no behaviour of its own to the shared ad control. Both constructors pass every argument
 * unchanged to the matching base constructor. The second one takes the optional parameters as a
 * raw string as well as a dictionary.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace Torranor.Nokia.Ad
{
    class TorranorAdControl : Torranor.Ad.TorranorAdControl
    {
        public TorranorAdControl(string appId, TorranorAd.IaAdType adType, Grid rootGrid,
            int reloadTime, string distIdStr, Dictionary<Torranor.Ad.TorranorAd.IaOptionalParams, string> optionalParams, bool isNokia, bool isXaml)
        : base(appId, adType, rootGrid, reloadTime, distIdStr, optionalParams, isNokia, isXaml) { }

        public TorranorAdControl(string appId, TorranorAd.IaAdType adType, Grid rootGrid,
            int reloadTime, string distIdStr, string optionalParamsStr, Dictionary<Torranor.Ad.TorranorAd.IaOptionalParams, string> optionalParams, bool isNokia, bool isXaml)
        : base(appId, adType, rootGrid, reloadTime, distIdStr, optionalParamsStr, optionalParams, isNokia, isXaml) { }
    }
}
