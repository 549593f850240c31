/*
 * Points CommonServiceLocator's ServiceLocator at SimpleIoc.Default. It registers the serializer,
 * the storage accessor and the repositories there, all in the static constructor, which the empty
 * InitializeLocator triggers. IsolatedStorageAccessor needs an ICommonSerializer in its
 * constructor, and SimpleIoc supplies it from the CommonSerializer registration.
 */
using braleTo.Common.Serialization;
using braleTo.QuestionAction.Core.Repositories;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;


namespace braleTo.QuestionAction.IoC
{
    public class RepositoryLocator
    {
        static RepositoryLocator()
        {
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            InitializeRepositories();
        }

        public static void InitializeLocator()
        {
        }

        private static void InitializeRepositories()
        {
            SimpleIoc.Default.Register<ICommonSerializer, CommonSerializer>();
            SimpleIoc.Default.Register<IIsolatedStorageAccessor, IsolatedStorageAccessor>();
            SimpleIoc.Default.Register<IGameRepository, GameRepository>();
            SimpleIoc.Default.Register<IGameSettingRepository, GameGameSettingRepository>();
            SimpleIoc.Default.Register<ITaskRepository, TaskRepository>();
            SimpleIoc.Default.Register<IAppSettingRepository, AppSettingRepository>();
            SimpleIoc.Default.Register<IRateRepository, RateRepository>();
        }
    }
}
