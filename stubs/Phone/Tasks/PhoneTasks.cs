// Stand-in for the phone's launchers (Microsoft.Phone.Tasks): no store, browser, mail, SMS or call
// is opened here; Show() prints what the phone would open.
using System;

namespace Microsoft.Phone.Tasks
{
    /// <summary>
    /// Each Show only writes one console line from its properties and returns at once; a null
    /// ContentIdentifier prints as this app, other nulls as empty.
    /// </summary>
    public enum MarketplaceContentType
    {
        Applications
    }

    public sealed class MarketplaceReviewTask
    {
        public void Show()
        {
            Console.WriteLine("phone: the store's review page of this app would open");
        }
    }

    public sealed class MarketplaceDetailTask
    {
        public MarketplaceContentType ContentType { get; set; }

        public string ContentIdentifier { get; set; }

        public void Show()
        {
            Console.WriteLine("phone: the store's page of {0} '{1}' would open", ContentType, ContentIdentifier ?? "this app");
        }
    }

    public sealed class WebBrowserTask
    {
        public Uri Uri { get; set; }

        public void Show()
        {
            Console.WriteLine("phone: the browser would open {0}", Uri);
        }
    }

    public sealed class EmailComposeTask
    {
        public string To { get; set; }

        public void Show()
        {
            Console.WriteLine("phone: a mail to {0} would be written", To);
        }
    }

    public sealed class SmsComposeTask
    {
        public string To { get; set; }

        public void Show()
        {
            Console.WriteLine("phone: an SMS to {0} would be written", To);
        }
    }

    public sealed class PhoneCallTask
    {
        public string PhoneNumber { get; set; }

        public void Show()
        {
            Console.WriteLine("phone: {0} would be called", PhoneNumber);
        }
    }
}
