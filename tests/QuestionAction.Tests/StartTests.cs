/*
 * Starts the real App as the phone host does: it reads the start page from the app manifest,
 * builds App, clears test storage, raises Launching and navigates to the start page. Each test
 * then drives the pages' view models and commands and reads services through the service locator.
 * Show<T> pumps the dispatcher before checking the frame's current page, so a navigation started
 * by a command finishes first. Dispose hides any open prompts, clears the saved game and empties
 * storage, so the next test in the shared "Storage" collection starts fresh.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;
using braleTo.QuestionAction;
using braleTo.QuestionAction.Controllers;
using braleTo.QuestionAction.Core.Repositories;
using braleTo.QuestionAction.ViewModels;
using braleTo.QuestionAction.Views;
using Coding4Fun.Toolkit.Controls;
using CommonServiceLocator;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Xunit;

namespace QuestionAction.Tests
{
    /// <summary>The app started as the phone host starts it, and the jobs that go through the pages' markup.</summary>
    [Collection("Storage")]
    public class StartTests : IDisposable
    {
        readonly App _app;

        public StartTests()
        {
            // as stubs/PhoneHost does it: the manifest's start page, App, Launching, then the navigation
            var manifest = XDocument.Load(FindUp("src/braleTo.QuestionAction/Properties/WMAppManifest.xml"));
            var startPage = (string)manifest.Descendants("DefaultTask").Single().Attribute("NavigationPage");
            _app = new App();
            // Storage is cleared after App is built and before Launching, so Launching writes its
            // defaults into an empty store.
            TestStorage.Clear();
            _app.ApplicationLifetimeObjects.OfType<PhoneApplicationService>().Single().RaiseLaunching();
            _app.RootFrame.Navigate(new Uri("/" + startPage, UriKind.Relative));
            // Running the dispatcher completes the start navigation before any test reads the
            // frame.
            Dispatcher.Run();
        }

        public void Dispose()
        {
            while (MessagePrompt.Current != null) MessagePrompt.Current.Hide();
            // The saved game is cleared before storage is emptied, so nothing it writes while
            // being cleared survives.
            Get<IGameController>().ClearExistingGame();
            Dispatcher.Run();
            TestStorage.Clear();
        }

        static T Get<T>() => ServiceLocator.Current.GetInstance<T>();

        static string FindUp(string path)
        {
            // Walks from the test binary's folder up through each parent until the relative path
            // exists; it throws FileNotFoundException if no ancestor has it.
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, path))) return Path.Combine(dir.FullName, path);
            throw new FileNotFoundException(path);
        }

        T Show<T>() where T : PhoneApplicationPage
        {
            Dispatcher.Run();
            return Assert.IsType<T>(_app.RootFrame.Content);
        }

        [Fact]
        public void Launch_StoresTheDefaultAlbums_ThemesTheApp_AndShowsTheMainMenu()
        {
            var menu = Assert.IsAssignableFrom<IMainMenuViewModel>(Show<MainMenuPage>().DataContext);
            Assert.False(menu.HasPendingGame);
            Assert.Same(_app.RootFrame, _app.RootVisual);

            var albums = Get<ITaskRepository>().GetTaskPackages(false).ToList();
            // The five default albums are expected in this order.
            Assert.Equal(new[] { "Light", "Medium", "Hardcore", "ForTwo", "HandMade" }, albums.Select(a => a.Code));
            Assert.NotEmpty(albums[0].Tasks);
            Assert.Equal(Colors.Black, _app.Resources["PhoneBackgroundColor"]);
            Assert.NotNull(_app.Resources["MsgPromptNoOkButton"]); // the WVGA theme merged
        }

        [Fact]
        public void GameAndResultPages_HandTheBackKeyToTheirViewModels()
        {
            ((IMainMenuViewModel)Show<MainMenuPage>().DataContext).NavigateStartGameCommand.Execute(null);
            var lobby = (ILobbyViewModel)Show<LobbyPage>().DataContext;
            foreach (var name in new[] { "Ann", "Bob" })
            {
                lobby.NewPlayerName = name;
                lobby.AddNewPlayerCommand.Execute(null);
            }
            lobby.PickGameTypeCommand.Execute("Survival");
            lobby.StartNewGameCommand.Execute(null);
            var gamePage = Show<GamePage>();
            var game = (IGameViewModel)gamePage.DataContext;
            Assert.Equal(Visibility.Visible, ((UIElement)gamePage.FindName("AdControl")).Visibility); // ShowAd: the store answers unpaid

            // The first Back keeps the game page, pauses the game and opens a prompt; the second
            // Back closes the prompt and resumes.
            _app.RootFrame.PressBackKey();
            Assert.Same(gamePage, Show<GamePage>());
            Assert.True(game.IsPaused);
            Assert.NotNull(MessagePrompt.Current);

            _app.RootFrame.PressBackKey();
            Show<GamePage>();
            Assert.False(game.IsPaused);
            Assert.Null(MessagePrompt.Current);

            game.PickQuestionCommand.Execute(null);
            game.SurrenderCommand.Execute(null); // one player left: the game ends
            Show<ResultPage>();

            // Back from the result page goes to the main menu.
            _app.RootFrame.PressBackKey();
            Show<MainMenuPage>();
        }

        [Fact]
        public void AlbumsPage_FlickAndButtons_MoveTheSelectedAlbum()
        {
            Get<IMainMenuViewModel>().NavigateAlbumsCommand.Execute(null);
            var page = Show<AlbumsPage>();
            var albums = (IAlbumsViewModel)page.DataContext;
            var listener = GestureService.GetGestureListener((Grid)page.Content);

            // Each leftward flick at -800 moves the selection one album forward, so two flicks
            // take it from index 0 to 2.
            listener.RaiseFlick(page.Content, new FlickGestureEventArgs(Orientation.Horizontal, -800, 0));
            listener.RaiseFlick(page.Content, new FlickGestureEventArgs(Orientation.Horizontal, -800, 0));
            Assert.Equal(2, albums.SelectedAlbumIndex);
            Assert.Same(albums.Albums[2], albums.SelectedAlbum);

            // A rightward flick steps back to index 1 and the previous-album command to 0, where
            // that command can no longer run.
            listener.RaiseFlick(page.Content, new FlickGestureEventArgs(Orientation.Horizontal, 800, 0));
            albums.GotoPreviousAlbumCommand.Execute(null);
            Assert.Same(albums.Albums[0], albums.SelectedAlbum);
            Assert.False(albums.GotoPreviousAlbumCommand.CanExecute(null));
        }
    }
}
