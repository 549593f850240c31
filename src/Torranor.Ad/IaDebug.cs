namespace Torranor.Ad
{
    // Debug output of the SDK
    static class IaDebug
    {
        /// <summary>
        /// Every SDK message goes through here with the same "TorranorAd: " prefix, so SDK output
        /// can be filtered out of debug output.
        /// </summary>
        public static void DebugError(string message)
        {
            System.Diagnostics.Debug.WriteLine("TorranorAd: " + message);
        }
    }
}
