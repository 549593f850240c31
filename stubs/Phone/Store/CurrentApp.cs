// Stand-in for Windows.ApplicationModel.Store (the phone store's in-app billing): a store where nothing is paid.
// The listing and the licences are empty, a purchase request buys nothing and answers later, on the UI
// thread; only a test's own call (SetProduct) may list a product and set its licence.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Windows.ApplicationModel.Store
{
    public enum ProductType
    {
        Unknown,
        Durable,
        Consumable
    }

    public sealed class ProductListing
    {
        public string ProductId { get; internal set; }

        public ProductType ProductType { get; internal set; }
    }

    public sealed class ListingInformation
    {
        public IReadOnlyDictionary<string, ProductListing> ProductListings { get; internal set; }
    }

    public sealed class ProductLicense
    {
        public string ProductId { get; internal set; }

        public bool IsActive { get; internal set; }
    }

    public sealed class LicenseInformation
    {
        public IReadOnlyDictionary<string, ProductLicense> ProductLicenses { get; internal set; }
    }

    public static class CurrentApp
    {
        private static readonly object SyncLock = new object();
        private static readonly Dictionary<string, ProductListing> Listings = new Dictionary<string, ProductListing>();
        private static readonly Dictionary<string, ProductLicense> Licenses = new Dictionary<string, ProductLicense>();

        public static LicenseInformation LicenseInformation
        {
            get
            {
                lock (SyncLock)
                {
                    return new LicenseInformation { ProductLicenses = new ReadOnlyDictionary<string, ProductLicense>(Licenses.ToDictionary(x => x.Key, x => x.Value)) };
                }
            }
        }

        public static Task<ListingInformation> LoadListingInformationAsync()
        {
            lock (SyncLock)
            {
                return Task.FromResult(new ListingInformation { ProductListings = new ReadOnlyDictionary<string, ProductListing>(Listings.ToDictionary(x => x.Key, x => x.Value)) });
            }
        }

        public static Task<string> RequestProductPurchaseAsync(string productId, bool includeReceipt)
        {
            Console.WriteLine("store: purchase of '{0}' requested; nothing is bought", productId);
            // the store's purchase screen answers later, on the UI thread
            var answer = new TaskCompletionSource<string>();
            // The answer here is always an empty string, and no licence changes. After a real
            // purchase the store activates the bought product's licence.
            System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() => answer.SetResult(string.Empty));
            return answer.Task;
        }

        // Not part of the store: a test's own call lists a product and sets whether its licence is active.
        public static void SetProduct(string productId, ProductType productType, bool isLicenseActive)
        {
            lock (SyncLock)
            {
                Listings[productId] = new ProductListing { ProductId = productId, ProductType = productType };
                Licenses[productId] = new ProductLicense { ProductId = productId, IsActive = isLicenseActive };
            }
        }
    }
}
