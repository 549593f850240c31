/*
 * Handles store actions. Rating opens the review task and records that the app was rated. Buying a
 * task package unlocks it once its license is active. Buying ad removal refreshes an in-memory
 * flag that ShouldShowAd reads; the flag starts false, so ads show until UnlockAd sees an active
 * license.
 */
using System;
using System.Threading.Tasks;
using braleTo.QuestionAction.Core.Repositories;
using Microsoft.Phone.Tasks;
using Windows.ApplicationModel.Store;

namespace braleTo.QuestionAction.Controllers
{
    public class MarketplaceController : IMarketplaceController
    {
        private const string RemoveAdProductId = "RemoveAd";

        private readonly IRateRepository _rateRepository;
        private readonly IGameController _gameController;

        private bool _isAdRemoved;

        public MarketplaceController(IRateRepository rateRepository, IGameController gameController)
        {
            _rateRepository = rateRepository;
            _gameController = gameController;
        }

        public void RateApp()
        {
            new MarketplaceReviewTask().Show();
            _rateRepository.MarkAsRated();
        }

        public bool ShouldShowAd()
        {
            return !_isAdRemoved;
        }

        /// <summary>
        /// async void, so callers cannot await it; if the purchase or the license lookup throws,
        /// the method ends without unlocking.
        /// </summary>
        public async void UnlockAlbum(string taskPackageCode)
        {
            try
            {
                await CurrentApp.RequestProductPurchaseAsync(taskPackageCode, false);

                if (CurrentApp.LicenseInformation.ProductLicenses[taskPackageCode].IsActive)
                {
                    _gameController.UnlockTaskPackage(taskPackageCode);
                }
            }
            catch (Exception)
            {
            }
        }

        public async Task RemoveAd()
        {
            try
            {
                await CurrentApp.RequestProductPurchaseAsync(RemoveAdProductId, false);
            }
            catch (Exception)
            {
            }

            // Runs even when the purchase call threw, so the flag still reflects whatever license
            // is currently recorded.
            UnlockAd();
        }

        public void UnlockAd()
        {
            try
            {
                // If the lookup throws, for example for a product id with no license entry, the
                // flag keeps its previous value.
                _isAdRemoved = CurrentApp.LicenseInformation.ProductLicenses[RemoveAdProductId].IsActive;
            }
            catch (Exception)
            {
            }
        }
    }
}
