/*
 * Registers each controller interface with its implementation in the SimpleIoc default container,
 * once, from the static constructor.
 */
using braleTo.QuestionAction.Controllers;
using GalaSoft.MvvmLight.Ioc;


namespace braleTo.QuestionAction.IoC
{
    public class ControllerLocator
    {
        static ControllerLocator()
        {
            InitializeControllers();
        }

        /// <summary>
        /// Calling this empty method is enough to trigger the static constructor, so registration
        /// happens on first use of the class and never repeats.
        /// </summary>
        public static void InitializeLocator()
        {
        }

        private static void InitializeControllers()
        {
            SimpleIoc.Default.Register<IGameController, GameController>();
            SimpleIoc.Default.Register<INavigationController, NavigationController>();
            SimpleIoc.Default.Register<IGamePropertiesController, GamePropertiesController>();
            SimpleIoc.Default.Register<ISettingsController, SettingsController>();
            SimpleIoc.Default.Register<IMarketplaceController, MarketplaceController>();
        }
    }
}
