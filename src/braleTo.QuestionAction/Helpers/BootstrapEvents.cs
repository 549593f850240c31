/*
 * Holds the application lifecycle handlers. Construction merges a resolution-specific theme and
 * runs the locators, and launch seeds default tasks and settings and resolves repositories and
 * controllers through the service locator. Activation only reinitializes the dispatcher helper,
 * deactivation pauses the game, and unhandled exceptions are reported, with some ad-library
 * failures marked handled.
 */
using GalaSoft.MvvmLight.Threading;
using braleTo.Common.Ads.Core;
using braleTo.QuestionAction.Controllers;
using braleTo.QuestionAction.Core;
using braleTo.QuestionAction.Resources;
using Microsoft.Phone.Controls;
using CommonServiceLocator;
using braleTo.QuestionAction.Core.Repositories;
using System;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Windows;
using braleTo.QuestionAction.IoC;
using Coding4Fun.Toolkit.Controls;
using Microsoft.Phone.Info;
using braleTo.QuestionAction.Contracts.Entities.Tasks;
using TaskType = braleTo.QuestionAction.Contracts.Entities.Tasks.TaskType;


namespace braleTo.QuestionAction.Helpers
{
    public class BootstrapEvents
    {
        public static void ExecuteOnLaunching()
        {
            // DispatcherHelper captures the UI dispatcher here so later code can marshal work onto
            // it; ExecuteOnActivated repeats this.
            DispatcherHelper.Initialize();

            // The ad settings download is started but not awaited, so launch continues while it
            // runs.
            AdController.Instance.DownloadAdSettingsAsync(AdSettings.AdSettingsUri);

            var taskRepo = ServiceLocator.Current.GetInstance<ITaskRepository>();
            taskRepo.UploadDefaultTasks(TaskAddAction.UploadIfNotExists);

            var gameSettingRepo = ServiceLocator.Current.GetInstance<IGameSettingRepository>();
            gameSettingRepo.SetDefaultSettings();


            var appSettingRepo = ServiceLocator.Current.GetInstance<IAppSettingRepository>();
            appSettingRepo.SetDefaultSettings();

            var gameController = ServiceLocator.Current.GetInstance<IGameController>();
            gameController.UnlockTaskPackages();

            var marketPlaceController = ServiceLocator.Current.GetInstance<IMarketplaceController>();
            marketPlaceController.UnlockAd();
        }

        public static void ExecuteOnActivated()
        {
            DispatcherHelper.Initialize();
            
        }

        public static void ExecuteOnConstructor()
        {
            ThemeManager.ToDarkTheme();

            string themeUri = string.Empty;

            // The merged theme dictionary is chosen by the current screen resolution, one file per
            // listed resolution.
            switch (ResolutionHelper.CurrentResolution)
            {
                case Resolution.HD720p: 
                    themeUri = "/braleTo.QuestionAction;component/Themes/HD720p.xaml";
                    break;
                case Resolution.WVGA: 
                    themeUri = "/braleTo.QuestionAction;component/Themes/WVGA.xaml";
                    break;
                case Resolution.WXGA: 
                    themeUri = "/braleTo.QuestionAction;component/Themes/WXGA.xaml";
                    break;
            }

            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri(themeUri, UriKind.Relative) });

            // Each InitializeLocator call forces its locator's static constructor to run, which
            // for ControllerLocator registers the controller interfaces with SimpleIoc.
            RepositoryLocator.InitializeLocator();
            ControllerLocator.InitializeLocator();
            GameLogicsLocator.InitializeLocator();
        }

        public static void ExecuteOnUnhandled(ApplicationUnhandledExceptionEventArgs e)
        {

            string logToken = string.Empty;

            try
            {
                if(e != null && e.ExceptionObject != null)
                {
                    logToken = e.ExceptionObject.ToString();

                    if (e.ExceptionObject.StackTrace != null)
                    {
                        // An exception whose stack trace mentions any of the listed ad library
                        // names is marked handled, so the app keeps running; every other exception
                        // stays unhandled.
                        if (e.ExceptionObject.StackTrace.Contains("InMobi"))
                        {
                            e.Handled = true;
                        }

                        if (e.ExceptionObject.StackTrace.Contains("AdDuplex"))
                        {
                            e.Handled = true;
                        }

                        if (e.ExceptionObject.StackTrace.Contains("MillennialMedia"))
                        {
                            e.Handled = true;
                        }
                        
                        if (e.ExceptionObject.StackTrace.Contains("Torranor"))
                        {
                            e.Handled = true;
                        }

                        if (e.ExceptionObject.StackTrace.Contains("Begun"))
                        {
                            e.Handled = true;
                        }
                    }
                        
                }

                // The exception text is still reported as fatal even when it was marked handled
                // above. Failures while logging are swallowed so this handler itself never throws.
                if (!string.IsNullOrEmpty(logToken))
                {
                    Logger.SendException(logToken, true);
                }
            }
            catch (Exception)
            {  
            }
        }

        public static void ExecuteOnDeactivated()
        {
            // Leaving the app pauses the running game through the game controller.
            var gameController = ServiceLocator.Current.GetInstance<IGameController>();
            gameController.PauseGame();
        }
    }
}
