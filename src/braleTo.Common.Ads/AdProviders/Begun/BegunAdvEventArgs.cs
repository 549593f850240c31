/*
 * Carries one Begun event as a type string and message, both empty by default.
 */
namespace Begun.Ads.WindowsPhone7
{
    public class BegunAdvEventArgs
    {
        public string EventType = "";
        public string EventMessage = "";
        public BegunAdvEventArgs()
        {
        }
    }

}
