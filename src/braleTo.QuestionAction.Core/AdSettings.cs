/*
 * Holds fixed configuration for the app's ad integrations: an address for ad settings and one
 * identifier per ad network. Every member is a static read-only property whose getter returns a
 * constant string, so each read yields the same value and nothing can change it at run time.
 */
namespace braleTo.QuestionAction.Core
{
    public class AdSettings
    {
        public static string AdSettingsUri
        {
            get { return "http://ads.example/adsettings/qa18.xml"; }
        }

        public static string AddDuplexAppId
        {
            get { return "YOUR_ADDUPLEX_APP_ID"; }
        }

        public static string Plus1AppId
        {
            get { return "YOUR_PLUS1_APP_ID"; }
        }

        public static string BegunPadId
        {
            get { return "YOUR_BEGUN_PAD_ID"; }
        }

        public static string BegunBlockId
        {
            get { return "YOUR_BEGUN_BLOCK_ID"; }
        }

        public static string InMobiId
        {
            get { return "YOUR_INMOBI_ID"; }
        }

        public static string AdMobiId
        {
            get { return "YOUR_ADMOB_ID"; }
        }

        public static string MMediaId
        {
            get { return "YOUR_MMEDIA_ID"; }
        }

        public static string TorraNorAppId
        {
            get { return "YOUR_TORRANOR_APP_ID"; }
        }
    }
}
