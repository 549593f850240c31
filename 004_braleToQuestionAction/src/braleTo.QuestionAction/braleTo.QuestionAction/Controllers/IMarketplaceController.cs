namespace braleTo.QuestionAction.Controllers
{
    public interface IMarketplaceController
    {
        void RateApp();
        bool ShouldShowAd();
        void UnlockAlbum(string taskPackageCode);
        void RemoveAd();
        void UnlockAd();
    }
}
