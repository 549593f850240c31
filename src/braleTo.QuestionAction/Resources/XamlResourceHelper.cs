namespace braleTo.QuestionAction.Resources
{
    using System.Windows;

    public static class XamlResourceHelper
    {
        /// <summary>
        /// The application's resource of that key (its own or from its merged dictionaries); null where it is absent.
        /// </summary>
        public static T GetResourceFromMergedDictionaries<T>(string key) where T : class
        {
            if (Application.Current == null || !Application.Current.Resources.Contains(key))
            {
                return null;
            }

            // A resource of another type also yields null, because the as cast fails.
            return Application.Current.Resources[key] as T;
        }
    }
}
