/*
 * Records that the user has rated the app as a single true flag under the Rated key. HasRated
 * reads the flag as bool?, so an unsaved flag yields false.
 */
namespace braleTo.QuestionAction.Core.Repositories
{
    public class RateRepository:RepositoryBase,IRateRepository
    {
        public RateRepository(IIsolatedStorageAccessor storageAccessor)
            : base(storageAccessor)
        {
        }

        public static string Rated="Rated";

        public void MarkAsRated()
        {
            StorageAccessor.AddOrUpdate(Rated,true);
        }

        public bool HasRated()
        {
            return StorageAccessor.GetData<bool?>(Rated, false) ?? false;
        }
    }
}
