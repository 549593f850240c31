/*
 * Gives the views one property per screen view model, each resolving its interface through
 * ServiceLocator.Current every time it is read. The static constructor registers every
 * interface-to-class pair in SimpleIoc's default container before any instance of this class
 * exists. This class reads ServiceLocator.Current but does not set it, so the getters work only
 * once that locator points at the same container. SimpleIoc hands back one cached instance per
 * interface, so repeated reads give the same view model.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;


namespace braleTo.QuestionAction.ViewModels
{
    public class ViewModelLocator
    {
        static ViewModelLocator()
        {
            InitializeViewModels();
        }

        public IMainMenuViewModel MainMenu
        {
            get { return ServiceLocator.Current.GetInstance<IMainMenuViewModel>(); }
        }

        public ILobbyViewModel Lobby
        {
            get { return ServiceLocator.Current.GetInstance<ILobbyViewModel>(); }
        }

        public IGameViewModel Game
        {
            get { return ServiceLocator.Current.GetInstance<IGameViewModel>(); }
        }

        public IResultViewModel Result
        {
            get { return ServiceLocator.Current.GetInstance<IResultViewModel>(); }
        }

        public ISettingsViewModel Settings
        {
            get { return ServiceLocator.Current.GetInstance<ISettingsViewModel>(); }
        }

        public IAlbumsViewModel Albums
        {
            get { return ServiceLocator.Current.GetInstance<IAlbumsViewModel>(); }
        }

        public ITaskPackageViewModel TaskPackage
        {
            get { return ServiceLocator.Current.GetInstance<ITaskPackageViewModel>(); }
        }

        private static void InitializeViewModels()
        {
            // Registration has to finish before any getter runs, because SimpleIoc throws when
            // asked for an interface it has no registration for.
            SimpleIoc.Default.Register<IMainMenuViewModel, MainMenuViewModel>();
            SimpleIoc.Default.Register<ILobbyViewModel, LobbyViewModel>();
            SimpleIoc.Default.Register<IGameViewModel, GameViewModel>();
            SimpleIoc.Default.Register<IResultViewModel, ResultViewModel>();
            SimpleIoc.Default.Register<ISettingsViewModel, SettingsViewModel>();
            SimpleIoc.Default.Register<IAlbumsViewModel, AlbumsViewModel>();
            SimpleIoc.Default.Register<ITaskPackageViewModel, TaskPackageViewModel>();
            SimpleIoc.Default.Register<IToggleTaskVisibilityPopupViewModel, ToggleTaskVisibilityPopupViewModel>();
        }
    }
}
