/*
 * Declares store actions for rating, ads and album unlocks; only RemoveAd returns an awaitable
 * Task.
 */
namespace braleTo.QuestionAction.Controllers
{
    public interface IMarketplaceController
    {
        void RateApp();
        bool ShouldShowAd();
        void UnlockAlbum(string taskPackageCode);
        System.Threading.Tasks.Task RemoveAd();
        void UnlockAd();
    }
}
