// Stand-in for the Google Analytics SDK's EasyTracker, as the app calls it. Analytics cannot be had
// here: nothing is sent over the network; each hit is written as one line to the debug output.
using System.Diagnostics;

namespace GoogleAnalytics
{
    public static class EasyTracker
    {
        private static readonly Tracker _tracker = new Tracker();

        public static Tracker GetTracker() { return _tracker; }
    }

    public sealed class Tracker
    {
        public void SendEvent(string category, string action, string label, long value)
        {
            Debug.WriteLine("analytics: event " + category + "/" + action + "/" + label + "/" + value);
        }

        public void SendView(string screenName)
        {
            Debug.WriteLine("analytics: view " + screenName);
        }

        public void SendException(string description, bool isFatal)
        {
            Debug.WriteLine("analytics: exception (fatal: " + isFatal + ") " + description);
        }
    }
}
