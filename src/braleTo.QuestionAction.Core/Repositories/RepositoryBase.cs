/*
 * Base for the storage-backed repositories: it keeps the injected storage accessor in a read-only
 * field, and the derived repositories read and write their keys through it.
 */
namespace braleTo.QuestionAction.Core.Repositories
{
    public abstract class RepositoryBase
    {
        #region Constructors (1) 

        protected RepositoryBase(IIsolatedStorageAccessor storageAccessor)
        {
            StorageAccessor = storageAccessor;
        }

        #endregion Constructors 

        #region Fields (1) 

        protected readonly IIsolatedStorageAccessor StorageAccessor;

        #endregion Fields 
    }
}
