using System;
using System.Xml.Linq;

namespace braleTo.Common.Ads.Helpers
{
    public static class XDocumentExtensions
    {
        public static int? GetIntAttribute(this XElement node, string key, int? defaultValue = null)
        {
            int? result = null;

            // A null node or empty key returns the default; an empty key would also throw when
            // converted to an XName.
            if (node != null && !string.IsNullOrEmpty(key))
            {
                var attribute = node.Attribute(key);
                int attributeValue;

                // Unparsable text such as "abc" is treated like a missing attribute.
                if (attribute != null && int.TryParse(attribute.Value, out attributeValue))
                {
                    result = attributeValue;
                }
            }

            if (!result.HasValue && defaultValue.HasValue)
            {
                result = defaultValue;
            }

            return result;
        }


        public static string GetStringAttribute(this XElement node, string key, string defaultValue = null)
        {
            string result = null;

            if (node != null && !string.IsNullOrEmpty(key))
            {
                var attribute = node.Attribute(key);

                if (attribute != null)
                {
                    result = attribute.Value;
                }
            }

            // An attribute that is present but empty stays empty; only a missing attribute uses
            // the default.
            if (result == null && defaultValue != null)
            {
                result = defaultValue;
            }

            return result;
        }

        public static bool? GetBoolAttribute(this XElement node, string key, bool? defaultValue = null)
        {
            bool? result = null;

            if (node != null && !string.IsNullOrEmpty(key))
            {
                var attribute = node.Attribute(key);
                bool attributeValue;

                // Only "true" or "false", case-insensitive, parse; "1" or "yes" fall back to the
                // default.
                if (attribute != null && bool.TryParse(attribute.Value, out attributeValue))
                {
                    result = attributeValue;
                }
            }

            if (!result.HasValue && defaultValue.HasValue)
            {
                result = defaultValue;
            }

            return result;
        }
    }
}
