/*
 * Drives the app's view models through whole user flows, such as starting, playing and finishing
 * games, editing settings, albums and hand-made tasks, and checks what ends up in the repositories
 * and which page was asked for. The static constructor sets up the service locators and a shared
 * frame once, and that frame records each requested page URI in a static list. Each test's
 * constructor resets storage to the launch defaults, and Dispose clears the game, prompts,
 * message-box answer, page list and storage, so no test sees another's state. The helpers stand in
 * for the user: they add players, answer prompts, start a game or store hand-made tasks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using braleTo.QuestionAction.Contracts.Entities.Games;
using braleTo.QuestionAction.Contracts.Entities.Players;
using braleTo.QuestionAction.Contracts.Entities.Settings;
using braleTo.QuestionAction.Contracts.Entities.Tasks;
using braleTo.QuestionAction.Controllers;
using braleTo.QuestionAction.Core.Repositories;
using braleTo.QuestionAction.IoC;
using braleTo.QuestionAction.Resources;
using braleTo.QuestionAction.UserControls;
using braleTo.QuestionAction.ViewModels;
using Coding4Fun.Toolkit.Controls;
using CommonServiceLocator;
using Microsoft.Phone.Controls;
using Windows.ApplicationModel.Store;
using Xunit;
using Task = braleTo.QuestionAction.Contracts.Entities.Tasks.Task;

namespace QuestionAction.Tests
{
    // The view models as the pages get them: from the Locator, over the locators' controllers and repositories.
    // A test calls Refresh where the page's OnNavigatedTo does, and answers message boxes and prompts as the user.
    [Collection("Storage")]
    public class ViewModelTests : IDisposable
    {
        /// <summary>
        /// Static because its event handlers are attached once in the static constructor, while
        /// every test builds a new Application around this same frame.
        /// </summary>
        static readonly PhoneApplicationFrame Frame = new PhoneApplicationFrame();
        /// <summary>
        /// Every URI the frame starts navigating to, in order; Shown reads the last one, and
        /// Dispose empties it so each test sees only its own navigations.
        /// </summary>
        static readonly List<string> Pages = new List<string>();
        static readonly ViewModelLocator Locator;

        /// <summary>
        /// Runs once for the class, before the first test, so the navigation handlers are attached
        /// exactly once however many tests run.
        /// </summary>
        static ViewModelTests()
        {
            RepositoryLocator.InitializeLocator();
            ControllerLocator.InitializeLocator();
            GameLogicsLocator.InitializeLocator();
            Locator = new ViewModelLocator();
            // Recorded on Navigating, before the page loads, so the list holds the requested URI
            // even when that navigation then fails.
            Frame.Navigating += (s, e) => Pages.Add(e.Uri.OriginalString);
            // Marking the failure handled keeps it from being raised as an exception, so the test
            // goes on and still asserts on the recorded URI.
            Frame.NavigationFailed += (s, e) => e.Handled = true; // the pages come with the start issue
        }

        /// <summary>
        /// xUnit creates a new instance for every test, so this setup runs before each one.
        /// </summary>
        public ViewModelTests()
        {
            // The instance is not kept; only its construction with the shared frame as root visual
            // matters here.
            new Application { RootVisual = Frame };
            Dispatcher.Run(); // the test's thread is the UI thread
            // Every test starts from what a fresh launch stores: default albums and tasks, game
            // settings and app settings.
            TestStorage.ClearAndStoreDefaults();
        }

        public void Dispose()
        {
            // The game is cleared before storage below, so whatever the controller still writes is
            // removed along with the rest.
            Get<IGameController>().ClearExistingGame();
            Get<IGameController>().GameResult = null;
            while (MessagePrompt.Current != null) MessagePrompt.Current.Hide();
            // Dropping the test's handler means that in the next test an unexpected message box is
            // not answered silently; the main-menu test relies on that.
            MessageBox.Answer = null;
            // Flushes work queued by the steps above before Pages is cleared, so none of it is
            // recorded into the next test's list.
            Dispatcher.Run();
            Pages.Clear();
            TestStorage.Clear();
        }

        static T Get<T>() => ServiceLocator.Current.GetInstance<T>();

        /// <summary>
        /// Running the dispatcher first lets queued navigations raise Navigating; the result is
        /// null when the test has not navigated yet, as in the settings test.
        /// </summary>
        static string Shown()
        {
            Dispatcher.Run();
            return Pages.LastOrDefault();
        }

        /// <summary>
        /// Fails the test if no prompt is open, then completes the current prompt as if the user
        /// had tapped, handing the given result to whatever handles its completion.
        /// </summary>
        static void Answer(PopUpResult result)
        {
            Assert.NotNull(MessagePrompt.Current);
            MessagePrompt.Current.OnCompleted(new PopUpEventArgs<string, PopUpResult> { PopUpResult = result });
        }

        /// <summary>
        /// The gender command is run at most once, so this relies on one toggle moving the new
        /// player to the other gender; the name is set only after that.
        /// </summary>
        static void Add(ILobbyViewModel lobby, string name, Gender gender)
        {
            if (lobby.NewPlayerGender != gender) lobby.ToggleGenderCommand.Execute(null);
            lobby.NewPlayerName = name;
            lobby.AddNewPlayerCommand.Execute(null);
        }

        /// <summary>
        /// Names starting with A or E become female and the rest male, so Ann and Eve are female
        /// and Bob and Tom male. Albums is a comma-separated list of codes: every listed album is
        /// included and every other lobby album excluded, so "Light" includes Light and excludes
        /// Medium and HandMade.
        /// </summary>
        static void StartGame(GameType type, string albums, params string[] names)
        {
            var lobby = Locator.Lobby;
            lobby.Refresh();
            foreach (var name in names) Add(lobby, name, name.StartsWith("A") || name.StartsWith("E") ? Gender.Female : Gender.Male);
            lobby.PickGameTypeCommand.Execute(type.ToString());
            foreach (var album in lobby.TaskPackages.ToList())
            {
                (albums.Split(',').Contains(album.Code) ? lobby.IncludeAlbumCommand : lobby.ExcludeAlbumCommand).Execute(album);
            }
            lobby.StartNewGameCommand.Execute(null);
            Assert.Equal("/Views/GamePage.xaml", Shown());
        }

        /// <summary>
        /// Stores a visible, removable task through the repository; the tests then find it in the
        /// HandMade album.
        /// </summary>
        static Task Own(TaskType type, string description)
        {
            var task = new Task { Id = Guid.NewGuid(), TaskType = type, Description = description, IsVisible = true, CanBeRemoved = true };
            Get<ITaskRepository>().AddTask(task);
            return task;
        }

        [Fact]
        public void MainMenu_ContinueOnlyWithASavedGame_StartAsksBeforeOverwriting_RateAsksFirst()
        {
            var menu = Locator.MainMenu;
            menu.Refresh();
            Assert.False(menu.HasPendingGame);
            menu.NavigateStartGameCommand.Execute(null); // no saved game: nothing is asked (an unanswered box would throw)
            Assert.Equal("/Views/LobbyPage.xaml", Shown());

            StartGame(GameType.Survival, "Light", "Bob", "Ann");
            menu.Refresh();
            Assert.True(menu.HasPendingGame);
            menu.NavigateContinueGameCommand.Execute(null);
            Assert.Equal("/Views/GamePage.xaml", Shown());

            // The lambda captures answer, so setting answer later changes the reply to the next
            // box, and asked collects every text shown.
            var asked = new List<string>();
            var answer = MessageBoxResult.Cancel;
            MessageBox.Answer = (text, caption, button) => { asked.Add(text); return answer; };
            menu.NavigateStartGameCommand.Execute("overwrite");
            // With a game pending, starting a new one asks exactly one question; Cancel keeps the
            // game and leaves the game page as the last shown.
            Assert.Equal(AppResources.MainMenu_OverwriteExistingQuestion, asked.Single());
            Assert.True(Get<IGamePropertiesController>().HasPendingGame());
            Assert.Equal("/Views/GamePage.xaml", Shown());
            answer = MessageBoxResult.OK;
            menu.NavigateStartGameCommand.Execute("overwrite");
            Assert.False(Get<IGamePropertiesController>().HasPendingGame());
            Assert.Equal("/Views/LobbyPage.xaml", Shown());

            // Rating asks first: Cancel leaves the app unrated, and OK marks it rated after
            // showing the rate text.
            answer = MessageBoxResult.Cancel;
            menu.RateCommand.Execute(null);
            Assert.False(Get<IRateRepository>().HasRated());
            answer = MessageBoxResult.OK;
            menu.RateCommand.Execute(null);
            Assert.Equal(AppResources.Rate_Text, asked.Last());
            Assert.True(Get<IRateRepository>().HasRated());
        }

        [Fact]
        public void Lobby_Players_AddedToggledRemoved_LastPlayedLoadedAgain_GameTypePicked()
        {
            var lobby = Locator.Lobby;
            lobby.Refresh();
            // An empty name adds no player.
            lobby.NewPlayerName = "";
            lobby.AddNewPlayerCommand.Execute(null);
            Assert.Empty(lobby.Players);

            Add(lobby, "Bob", Gender.Male);
            Add(lobby, "Ann", Gender.Female);
            Add(lobby, "Eve", Gender.Female);
            Assert.Equal("", lobby.NewPlayerName);
            // Bob's gender is flipped to female and Eve is removed, leaving the two players
            // checked below.
            lobby.TogglePlayerGenderCommand.Execute(lobby.Players[0]);
            lobby.RemovePlayerCommand.Execute(lobby.Players[2]);
            Func<string> players = () => string.Join(",", lobby.Players.Select(p => p.Name + ":" + p.Gender));
            Assert.Equal("Bob:Female,Ann:Female", players());

            // back in the lobby later: the last played players as they were left
            lobby.Refresh();
            Assert.Equal("Bob:Female,Ann:Female", players());
            // After Ann is removed, loading the last played players brings back both stored
            // players, not just the one still listed.
            lobby.RemovePlayerCommand.Execute(lobby.Players[1]);
            lobby.LoadLastPlayedPlayersCommand.Execute(null);
            Assert.Equal("Bob:Female,Ann:Female", players());

            // The lower-case argument still selects PointsWithTimeLimit.
            lobby.PickGameTypeCommand.Execute("pointswithtimelimit");
            Assert.Equal(GameType.PointsWithTimeLimit, lobby.SelectedGameType);
            // The information prompt's body carries the chosen game type as its DataContext.
            lobby.ShowGameTypeInformationCommand.Execute(GameType.Survival);
            Assert.Equal(GameType.Survival, ((GameTypeInfoPopupControl)MessagePrompt.Current.Body).DataContext);
        }

        [Fact]
        public void Lobby_Start_NeedsTwoPlayersAnAlbumAndEnoughTasks()
        {
            var lobby = Locator.Lobby;
            lobby.Refresh();
            lobby.StartNewGameCommand.Execute(null);
            // With no players the error is the no-players message; with one it is the
            // need-more-players message, and it is emptied once a second player is added.
            Assert.Equal(AppResources.Lobby_NoPlayersSelected, lobby.ErrorMessage);
            Add(lobby, "Bob", Gender.Male);
            lobby.StartNewGameCommand.Execute(null);
            Assert.Equal(AppResources.Lobby_NeedMorePlayers, lobby.ErrorMessage);
            Add(lobby, "Ann", Gender.Female);
            Assert.Equal("", lobby.ErrorMessage);

            // Unlike the album page's five albums, the lobby lists these three.
            Assert.Equal(new[] { "Light", "Medium", "HandMade" }, lobby.TaskPackages.Select(x => x.Code));
            foreach (var album in lobby.TaskPackages) lobby.ExcludeAlbumCommand.Execute(album);
            // With every album excluded the start command cannot run at all.
            Assert.False(lobby.StartNewGameCommand.CanExecute(null));

            lobby.IncludeAlbumCommand.Execute(lobby.TaskPackages[2]); // the hand-made album has no tasks yet
            lobby.StartNewGameCommand.Execute(null);
            Assert.IsType<NotEnoughTasksPopupControl>(MessagePrompt.Current.Body);
            // No game is stored while the not-enough-tasks prompt is shown.
            Assert.False(Get<IGamePropertiesController>().HasPendingGame());
            Answer(PopUpResult.Ok);

            lobby.IncludeAlbumCommand.Execute(lobby.TaskPackages[0]);
            lobby.PickGameTypeCommand.Execute("Survival");
            lobby.StartNewGameCommand.Execute(null);
            Assert.Equal("/Views/GamePage.xaml", Shown());
            var game = Get<IGameController>().CurrentGame;
            Assert.Equal(GameType.Survival, game.GameType);
            // Players keep the order and genders they were added with.
            Assert.Equal(new[] { "Bob:Male", "Ann:Female" }, game.Players.Select(p => p.Name + ":" + p.Gender));
        }

        [Fact]
        public void Game_PickComplete_SkipsCountedDown_BackKeyPausesAndReturns()
        {
            StartGame(GameType.Survival, "Light", "Bob", "Ann");
            var game = Locator.Game;
            game.Refresh();
            var first = game.CurrentPlayerName;
            Assert.Equal(Get<IGamePropertiesController>().GetCurrentPlayer().Name, first);
            // A new Survival game opens on the pick view with skip, retire and standings shown and
            // no timer.
            Assert.True(game.CurrentGame.IsPickView && game.IsSkipVisible && game.IsRetireVisible && game.StandingsVisible);
            Assert.False(game.IsTimerAvailable);

            game.PickQuestionCommand.Execute(null);
            Assert.True(game.CurrentGame.IsDoItView);
            Assert.Equal(TaskType.Question, game.CurrentGame.CurrentTask.TaskType);
            Assert.False(string.IsNullOrEmpty(game.CurrentGame.CurrentTaskFilteredDescription));
            game.CompleteTaskCommand.Execute(null);
            Assert.True(game.CurrentGame.IsPickView);
            // Completing a task returns to the pick view and passes the turn to the other player.
            Assert.NotEqual(first, game.CurrentPlayerName);

            // three skips each in Survival, the text showing the current player's skips left
            Assert.Equal(string.Format(AppResources.Game_SkipText, 3), game.SkipText);
            var skips = 0;
            // The cap of 9 ends the loop even if skipping never became disabled; each skip follows
            // a fresh pick.
            while (skips < 9 && game.SkipTaskCommand.CanExecute(null))
            {
                game.PickActionCommand.Execute(null);
                game.SkipTaskCommand.Execute(null);
                skips++;
            }
            // Two players with three skips each give 6.
            Assert.Equal(6, skips);
            Assert.False(game.IsSkipEnabled);
            Assert.Equal(string.Format(AppResources.Game_SkipText, 0), game.SkipText);

            game.ShowCurrentStandingsCommand.Execute(null);
            Assert.Equal(2, game.GameStandings.Places.Count);

            var back = new CancelEventArgs();
            // The back key in a game is cancelled and pauses it behind the paused prompt;
            // returning closes that prompt.
            game.BackKeyPressCommand.Execute(back);
            Assert.True(back.Cancel && game.IsPaused);
            Assert.IsType<PausedUserControl>(MessagePrompt.Current.Body);
            game.ReturnToGameCommand.Execute(null);
            Assert.False(game.IsPaused);
            Assert.Null(MessagePrompt.Current);

            // Pressing back again and going to the main menu closes the prompt but keeps the game
            // saved for Continue.
            game.BackKeyPressCommand.Execute(new CancelEventArgs());
            game.NavigateToMainMenuCommand.Execute(null);
            Assert.Equal("/Views/MainMenuPage.xaml", Shown());
            Assert.Null(MessagePrompt.Current);
            Assert.True(Get<IGamePropertiesController>().HasPendingGame());
        }

        [Fact]
        public void Game_RemoveAd_AdHiddenOnceTheStoreHasAnswered_OnlyWithItsLicence()
        {
            StartGame(GameType.Infinite, "Light", "Bob", "Ann");
            var game = Locator.Game;
            var shown = new List<bool>();
            // Records ShowAd each time it is reported as changed, so the order of reports can be
            // checked.
            PropertyChangedEventHandler changed = (s, e) => { if (e.PropertyName == "ShowAd") shown.Add(game.ShowAd); };
            ((INotifyPropertyChanged)game).PropertyChanged += changed;
            // The finally block detaches the handler and withdraws the licence even when an
            // assertion fails, so later tests find the store as before.
            try
            {
                // tapped on the UI thread, where the store's answer comes back
                Deployment.Current.Dispatcher.BeginInvoke(() => game.RemoveAdCommand.Execute(null)); // unpaid
                // Runs the queued tap and anything queued in turn before the licence is given.
                Dispatcher.Run();
                // From here the RemoveAd durable product counts as licensed, so the second tap can
                // succeed.
                CurrentApp.SetProduct("RemoveAd", ProductType.Durable, true);
                Deployment.Current.Dispatcher.BeginInvoke(() => game.RemoveAdCommand.Execute(null));
                Dispatcher.Run();

                // ShowAd is reported twice: true after the unpaid tap, false once the licence
                // exists.
                Assert.Equal(new[] { true, false }, shown);
                Assert.False(game.RemoveAdVisible);
            }
            finally
            {
                ((INotifyPropertyChanged)game).PropertyChanged -= changed;
                CurrentApp.SetProduct("RemoveAd", ProductType.Durable, false);
                Get<IMarketplaceController>().UnlockAd();
            }
        }

        [Fact]
        public void Game_SurrenderedToTheEnd_ResultShowsThePlaces()
        {
            // With three players, the first to surrender takes third place and the second to
            // surrender takes second place; after two surrenders the game ends and the result page
            // is requested.
            StartGame(GameType.Survival, "Light", "Bob", "Tom", "Ann");
            var game = Locator.Game;
            game.Refresh();
            var third = game.CurrentPlayerName;
            game.SurrenderCommand.Execute(null);
            var second = game.CurrentPlayerName;
            game.SurrenderCommand.Execute(null);
            Assert.Equal("/Views/ResultPage.xaml", Shown());

            var result = Locator.Result;
            result.Refresh();
            // The one name that never surrendered is first: the three names minus the two
            // surrendered ones.
            Assert.Equal(new[] { "Bob", "Tom", "Ann" }.Except(new[] { second, third }).Single(), result.FirstPlace.PlayerNames);
            Assert.Equal(second, result.SecondPlace.PlayerNames);
            Assert.Equal(third, result.ThirdPlace.PlayerNames);

            result.StartNewGameCommand.Execute(null);
            Assert.Equal("/Views/LobbyPage.xaml", Shown());
            var back = new CancelEventArgs();
            // The back key on the result page is cancelled and leads to the main menu instead.
            result.BackKeyPressCommand.Execute(back);
            Assert.True(back.Cancel);
            Assert.Equal("/Views/MainMenuPage.xaml", Shown());
        }

        [Fact]
        public void Game_HideTask_AsksUntilToldNotTo_LastOfATypeRefused()
        {
            // Two questions and one action, all in the hand-made album that the game below draws
            // from.
            Own(TaskType.Question, "First question?");
            Own(TaskType.Question, "Second question?");
            Own(TaskType.Action, "The only action.");
            StartGame(GameType.Infinite, "HandMade", "Bob", "Ann");
            var game = Locator.Game;
            game.Refresh();

            game.PickQuestionCommand.Execute(null);
            var task = game.CurrentGame.CurrentTask;
            game.ToggleTaskVisibilityCommand.Execute(null);
            // The prompt's DataContext is kept so its don't-ask-again flag can be set before the
            // second answer.
            var question = (IToggleTaskVisibilityPopupViewModel)((FrameworkElement)MessagePrompt.Current.Body).DataContext;
            Assert.Equal(task.Id, question.Task.Id);
            // Cancel leaves the task visible.
            Answer(PopUpResult.Cancelled);
            Assert.True(task.IsVisible);

            game.ToggleTaskVisibilityCommand.Execute(null);
            question.DoNotShowMessageAgain = true;
            // OK with the flag set hides the task in the stored album too and turns off the
            // confirmation in the common settings.
            Answer(PopUpResult.Ok);
            Assert.False(task.IsVisible);
            Assert.False(Get<ITaskRepository>().GetTaskPackage("HandMade").Tasks.Single(x => x.Id == task.Id).IsVisible);
            Assert.False(Get<ISettingsController>().GetCommonSettings().ShowToggleTaskVisibilityConfirm);

            // not asked any more; the only action cannot be hidden, and the player is told so
            game.CompleteTaskCommand.Execute(null);
            game.PickActionCommand.Execute(null);
            game.ToggleTaskVisibilityCommand.Execute(null);
            // Hiding is refused because this action is the only visible one of its type, and the
            // message says so.
            Assert.Equal(AppResources.Error_CannotToggleTaskVisibilityNoMoreTasks, MessagePrompt.Current.Message);
            Assert.True(game.CurrentGame.CurrentTask.IsVisible);
        }

        [Fact]
        public void Settings_Saved_HiddenTasksRestoredOnlyAfterOk()
        {
            var settings = Locator.Settings;
            settings.Refresh();
            // Both saves are read back after Refresh, so they outlive the view model's own state.
            settings.CommonSettings.AutoLoadLastPlayers = false;
            settings.SaveCommonSettingsCommand.Execute(null);
            settings.GameSettings.NextTurnType = NextTurnType.Ordered;
            settings.SaveGameSettingsCommand.Execute(null);
            settings.Refresh();
            Assert.False(settings.CommonSettings.AutoLoadLastPlayers);
            Assert.Equal(NextTurnType.Ordered, settings.GameSettings.NextTurnType);

            var tasks = Get<ITaskRepository>();
            var hidden = tasks.GetTaskPackage("Light").Tasks[0];
            tasks.ToggleTaskVisibility(hidden.Id, false);
            settings.RestoreDefaultTasksCommand.Execute(null);
            Assert.Equal(AppResources.Settings_RestoreDefaultTasks_Question, MessagePrompt.Current.Message);
            // Cancel leaves the hidden task hidden; only OK restores it.
            Answer(PopUpResult.Cancelled);
            Assert.False(tasks.GetTaskPackage("Light").Tasks[0].IsVisible);
            settings.RestoreDefaultTasksCommand.Execute(null);
            Answer(PopUpResult.Ok);
            Assert.True(tasks.GetTaskPackage("Light").Tasks[0].IsVisible);

            settings.NavigateToTaskPackageCommand.Execute("Light"); // only the hand-made album has a page
            // Null because this test has navigated nowhere before and the Light request adds no
            // page.
            Assert.Null(Shown());
            settings.NavigateToTaskPackageCommand.Execute("HandMade");
            Assert.Equal("/Views/TaskPackagePage.xaml", Shown());
        }

        [Fact]
        public void Albums_LockState_PreviousNextAndFlickBounded_RateOpensItsAlbum_UnpaidPremiumStaysLocked()
        {
            var albums = Locator.Albums;
            albums.Refresh();
            Func<string> locks = () => string.Join(",", albums.Albums.Select(x => x.Code + (x.IsLocked ? ":locked" : "")));
            // Five albums, of which Hardcore and ForTwo start locked.
            Assert.Equal("Light,Medium,Hardcore:locked,ForTwo:locked,HandMade", locks());
            Action shown = () => albums.SelectedAlbum = albums.Albums[albums.SelectedAlbumIndex]; // the page's selection follows the index

            // At the first album there is no previous one.
            Assert.False(albums.GotoPreviousAlbumCommand.CanExecute(null));
            var moves = 0;
            for (; albums.GotoNextAlbumCommand.CanExecute(null); moves++)
            {
                albums.GotoNextAlbumCommand.Execute(null);
                shown();
            }
            // From index 0 the next command runs 4 times, ending on index 4, the last of five,
            // where it is disabled.
            Assert.Equal(4, moves);
            // A positive horizontal velocity moves back one album, from 4 to 3, and a negative one
            // moves forward again, from 3 to 4.
            albums.OnFlickCommand.Execute(new FlickGestureEventArgs(Orientation.Horizontal, 500, 0));
            shown();
            Assert.Equal(3, albums.SelectedAlbumIndex);
            albums.OnFlickCommand.Execute(new FlickGestureEventArgs(Orientation.Horizontal, -500, 0));
            shown();
            Assert.Equal(4, albums.SelectedAlbumIndex);

            albums.SelectedAlbum = albums.Albums.Single(x => x.Code == "ForTwo");
            // Unlocking ForTwo without a licence leaves it locked.
            Deployment.Current.Dispatcher.BeginInvoke(() => albums.UnlockAlbumCommand.Execute(null)); // the store answers on the UI thread
            Dispatcher.Run();
            albums.SelectedAlbum = albums.Albums.Single(x => x.Code == "Hardcore");
            // Rating with Hardcore selected unlocks Hardcore and no other album.
            albums.RateGameCommand.Execute(null);
            Assert.Equal("Light,Medium,Hardcore,ForTwo:locked,HandMade", locks());

            albums.SelectedAlbum = albums.Albums.Single(x => x.Code == "Hardcore");
            // Editing navigates to the task package page and hands the selected album's code to
            // its view model.
            albums.EditAlbumCommand.Execute(null);
            Assert.Equal("/Views/TaskPackagePage.xaml", Shown());
            Assert.Equal("Hardcore", Locator.TaskPackage.PackageCode);
        }

        [Fact]
        public void TaskPackage_OwnTasks_AddedAndEditedWith10To100Chars_HiddenShown_RemovedAfterConfirm()
        {
            var page = Locator.TaskPackage;
            page.PackageCode = "HandMade";
            page.Refresh();
            // The hand-made album starts with the launch defaults: its own title and no tasks.
            Assert.Equal(AppResources.TaskPackage_HandMade_Title, page.TaskPackageName);
            Assert.Empty(page.TaskPackage.Tasks);
            Func<Task> stored = () => Get<ITaskRepository>().GetTaskPackage("HandMade").Tasks.SingleOrDefault();

            // The argument sets the new task's type; the edit form opens as a prompt.
            page.AddTaskCommand.Execute("question");
            Assert.IsType<TaskUserControl>(MessagePrompt.Current.Body);
            // "Too short" has 9 characters and is refused, so the prompt stays open; "Ten chars!"
            // has 10 and is stored.
            page.CurrentTask.Description = "Too short";
            page.EditTaskOkCommand.Execute(null);
            Assert.True(page.HasEditErrors);
            Assert.NotNull(MessagePrompt.Current);
            page.CurrentTask.Description = "Ten chars!";
            page.EditTaskOkCommand.Execute(null);
            Assert.Null(MessagePrompt.Current);
            var task = page.TaskPackage.Tasks.Single();
            Assert.Equal("Ten chars!", stored().Description);
            Assert.Equal(TaskType.Question, stored().TaskType);

            page.EditTaskCommand.Execute(task);
            Assert.False(page.HasEditErrors);
            // 101 characters are refused and 100 accepted, so descriptions must be 10 to 100
            // characters long, both ends included.
            page.CurrentTask.Description = new string('x', 101);
            page.EditTaskOkCommand.Execute(null);
            Assert.True(page.HasEditErrors);
            page.CurrentTask.Description = new string('x', 100);
            page.EditTaskOkCommand.Execute(null);
            Assert.Equal(100, stored().Description.Length);
            page.EditTaskCommand.Execute(task);
            page.CurrentTask.Description = "Never kept, cancelled.";
            // Cancelling discards the edit; the stored description keeps its 100 characters.
            page.EditTaskCancelCommand.Execute(null);
            Assert.Equal(100, stored().Description.Length);

            // Each toggle flips the stored visibility, so two toggles bring it back.
            page.ToggleTaskVisibilityCommand.Execute(task);
            Assert.False(stored().IsVisible);
            page.ToggleTaskVisibilityCommand.Execute(task);
            Assert.True(stored().IsVisible);

            // Removal waits for confirmation: Cancel keeps the task, and OK deletes it from
            // storage and from the page's list.
            page.RemoveTaskCommand.Execute(task.Id);
            Assert.IsType<ConfirmDeleteTaskPopupControl>(MessagePrompt.Current.Body);
            Answer(PopUpResult.Cancelled);
            Assert.NotNull(stored());
            page.RemoveTaskCommand.Execute(task.Id);
            Answer(PopUpResult.Ok);
            Assert.Null(stored());
            Assert.Empty(page.TaskPackage.Tasks);
        }
    }
}
