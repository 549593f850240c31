/*
 * Tests the game flow through the controllers the service locator hands out: starting games,
 * picking questions or actions, completing, skipping and surrendering, turn order, the game timer,
 * hiding tasks, and unlocking albums through the store or by rating. The static constructor
 * registers the locators once and hooks a shared frame that records each navigation target in
 * Pages. Each test then builds an Application on that frame, resets storage to its defaults and
 * resolves the controllers. Dispose clears the game and its result, drains the dispatcher, and
 * then empties Pages and storage, in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using braleTo.QuestionAction.Contracts.Entities.Games;
using braleTo.QuestionAction.Contracts.Entities.Players;
using braleTo.QuestionAction.Contracts.Entities.Settings;
using braleTo.QuestionAction.Contracts.Entities.Tasks;
using braleTo.QuestionAction.Contracts.Exceptions;
using braleTo.QuestionAction.Controllers;
using braleTo.QuestionAction.Core.Repositories;
using braleTo.QuestionAction.IoC;
using braleTo.QuestionAction.ViewModels;
using CommonServiceLocator;
using Microsoft.Phone.Controls;
using Windows.ApplicationModel.Store;
using Xunit;
using Task = braleTo.QuestionAction.Contracts.Entities.Tasks.Task;

namespace QuestionAction.Tests
{
    [Collection("Storage")]
    public class GameTests : IDisposable
    {
        /// <summary>
        /// One frame for every test; each test's Application uses it as RootVisual.
        /// </summary>
        static readonly PhoneApplicationFrame Frame = new PhoneApplicationFrame();
        /// <summary>
        /// Navigation targets in the order they were requested. Tests read the latest with Last().
        /// </summary>
        static readonly List<string> Pages = new List<string>();

        readonly IGameController _game;
        readonly IGamePropertiesController _props;
        readonly ITaskRepository _tasks;

        static GameTests()
        {
            // Repositories, controllers and game logic are registered once per test process,
            // before the view models that rely on them.
            RepositoryLocator.InitializeLocator();
            ControllerLocator.InitializeLocator();
            GameLogicsLocator.InitializeLocator();
            new ViewModelLocator(); // registers the view models, the game page's among them

            // Records the target before navigation proceeds, so it is kept even when the page
            // fails to load.
            Frame.Navigating += (s, e) => Pages.Add(e.Uri.OriginalString);
            // Marks the failure handled so it is not raised as an unhandled error.
            Frame.NavigationFailed += (s, e) => e.Handled = true; // the pages themselves come with the view-model issue
        }

        public GameTests()
        {
            new Application { RootVisual = Frame };
            // Storage holds the defaults (albums and settings) before the controllers are
            // resolved.
            TestStorage.ClearAndStoreDefaults();

            _game = Get<IGameController>();
            _props = Get<IGamePropertiesController>();
            _tasks = Get<ITaskRepository>();
        }

        public void Dispose()
        {
            _game.ClearExistingGame();
            _game.GameResult = null;
            // Runs navigations the game queued while ending, so they land in Pages before it is
            // cleared.
            Dispatcher.Run();
            Pages.Clear();
            TestStorage.Clear();
        }

        static T Get<T>() => ServiceLocator.Current.GetInstance<T>();

        /// <summary>
        /// SeenTaskIds starts empty because the game adds each picked task to it.
        /// </summary>
        static Player P(string name, Gender gender) =>
            new Player { Id = Guid.NewGuid(), Name = name, Gender = gender, SeenTaskIds = new List<Guid>() };

        /// <summary>
        /// Two men and one woman: Ann has no other woman to name, and the men can be paired with
        /// each other or with her.
        /// </summary>
        static List<Player> Men2Woman1() => new List<Player> { P("Bob", Gender.Male), P("Tom", Gender.Male), P("Ann", Gender.Female) };

        /// <summary>
        /// Album codes are comma-separated. An empty string gives the single code "", which names
        /// no album.
        /// </summary>
        void Start(GameType type, string albums, IList<Player> players) =>
            _game.StartNewGame(new StartNewGameRequest { GameType = type, SelectedPlayers = players, TaskPackageCodes = albums.Split(',').ToList() });

        /// <summary>
        /// Adds a visible hand-made task to storage and returns it, so a test controls exactly
        /// which tasks a game can pick.
        /// </summary>
        Task Own(TaskType type, string description, TaskObject? taskObject = null, Gender? onlyFor = null)
        {
            var task = new Task { Id = Guid.NewGuid(), TaskType = type, Description = description, IsVisible = true, CanBeRemoved = true, TaskObject = taskObject, OnlyFor = onlyFor };
            _tasks.AddTask(task);
            return task;
        }

        static void SetSettings(Action<GameSettings> change)
        {
            var settings = Get<IGameSettingRepository>().LoadSettings();
            change(settings);
            Get<IGameSettingRepository>().SaveSettings(settings);
        }

        // %s stands for another player still in, of the gender the task's object asks for
        static void AssertObjectNamed(Game game, Player player, Task task)
        {
            var text = game.CurrentTaskFilteredDescription;
            // Without %s the shown text must be the description unchanged.
            if (!task.Description.Contains("%s"))
            {
                Assert.Equal(task.Description, text);
                return;
            }
            // Candidates are every other player still in. SameGender keeps the same gender,
            // OppositeGender the other one, and any other object allows everyone. For Bob with an
            // OppositeGender task, that leaves only Ann.
            var allowed = game.Players.Where(p => p.Id != player.Id && !p.IsRetired
                && (task.TaskObject == TaskObject.SameGender ? p.Gender == player.Gender
                    : task.TaskObject != TaskObject.OppositeGender || p.Gender != player.Gender));
            // The text must be the description with %s replaced by one allowed name.
            Assert.Contains(allowed, p => text == task.Description.Replace("%s", p.Name));
        }

        [Theory]
        [InlineData(GameType.Infinite)]
        [InlineData(GameType.Survival)]
        [InlineData(GameType.PointsWithTimeLimit)]
        public void Game_PlayedTurnByTurn_ToItsEnd(GameType type)
        {
            var players = Men2Woman1();
            Start(type, "Light,Medium", players);
            var game = _game.CurrentGame;
            var timed = type == GameType.PointsWithTimeLimit;
            Assert.True(_props.HasPendingGame());
            Assert.Equal(type, _props.GetLastPlayedGameSettings().GameType);

            Player last = null;
            // Seven turns alternate Question and Action, starting with a question.
            for (var turn = 0; turn < 7; turn++)
            {
                var player = last = _props.GetCurrentPlayer();
                var taskType = turn % 2 == 0 ? TaskType.Question : TaskType.Action;
                // The seen list is copied before the pick so the new task can be shown not to be
                // in it yet.
                var seen = player.SeenTaskIds.ToList();

                _game.PickQuestionOrAction(taskType);
                var task = _props.GetCurrentTask();
                Assert.True(task.IsVisible && task.TaskType == taskType && (task.OnlyFor == null || task.OnlyFor == player.Gender));
                Assert.DoesNotContain(task.Id, seen);
                Assert.Contains(task.Id, player.SeenTaskIds);
                Assert.Equal(GameViewName.DoIt, game.CurrentGameViewName);
                AssertObjectNamed(game, player, task);

                var points = player.Points;
                // False means the game goes on. Only the timed game gives a point for a completed
                // task.
                Assert.False(_game.CompleteCurrentTask());
                Assert.Equal(points + (timed ? 1 : 0), player.Points);
                Assert.Equal(GameViewName.PickQuestionAction, game.CurrentGameViewName);
                // The turn passes to someone else after each completion.
                Assert.NotEqual(player.Id, game.CurrentPlayerId);
            }

            if (type == GameType.Infinite)
            {
                // Infinite games offer no skip, no surrender and no standings, so the test ends
                // here.
                Assert.False(_props.IsSkipVisible || _props.IsRetireVisible || _props.StandingsVisible());
                return;
            }

            // skips are counted, add no points, and stop at the Survival limit (3)
            var total = players.Sum(p => p.Points);
            // Skips until the button is disabled. Every skip must leave the game running.
            while (_props.IsSkipEnabled)
            {
                _game.PickQuestionOrAction(TaskType.Action);
                Assert.False(_game.SkipCurrentTask());
            }
            Assert.Equal(3, _props.GetCurrentPlayer().Skips);
            Assert.Equal(0, _game.GetAvailableSkipsNumber());
            Assert.Equal(total, players.Sum(p => p.Points));

            // surrender retires; with one player left the game ends, its result saved
            var first = _props.GetCurrentPlayer();
            // With three players the first surrender retires one and play goes on.
            Assert.False(_game.Surrender());
            Assert.True(first.IsRetired);
            Assert.NotEqual(first.Id, game.CurrentPlayerId);
            var second = _props.GetCurrentPlayer();
            // The second surrender leaves one player, so it returns true and the game is cleared
            // and no longer pending.
            Assert.True(_game.Surrender());
            Assert.Null(_game.CurrentGame);
            Assert.False(_props.HasPendingGame());
            // Lets the queued navigation run before checking that it went to the result page.
            Dispatcher.Run();
            Assert.Equal("/Views/ResultPage.xaml", Pages.Last());

            // Dropping the in-memory result makes GetGameResult return the one saved when the game
            // ended.
            _game.GameResult = null;
            var result = _game.GetGameResult();
            Assert.Equal(type, result.GameType);
            var places = result.GameStandings.Places;
            var winner = players.Single(p => !p.IsRetired);
            // Every player's points appear in the standings, compared as sorted lists.
            Assert.Equal(players.Select(p => p.Points).OrderByDescending(x => x), places.Select(x => x.Points.Value).OrderByDescending(x => x));
            // Both surrendered players are marked retired.
            Assert.Equal(new[] { first.Id, second.Id }.OrderBy(id => id), places.Where(x => x.IsRetired).Select(x => x.PlayerId).OrderBy(id => id));
            if (timed)
            {
                // by points: the one who played the seventh turn has 3, the others tie at 2
                Assert.Equal(new[] { 3, 2, 2 }, places.Select(x => x.Points.Value));
                // The two players tied at 2 share place 2, and no place 3 follows.
                Assert.Equal(new[] { 1, 2, 2 }, places.Select(x => x.PlaceNumber));
                Assert.Equal(last.Id, places[0].PlayerId);
            }
            else
            {
                // the player still in, then the later retired before the earlier
                Assert.Equal(new[] { winner.Id, second.Id, first.Id }, places.Select(x => x.PlayerId));
                // Places are numbered 1, 2, 3 without ties.
                Assert.Equal(new[] { 1, 2, 3 }, places.Select(x => x.PlaceNumber));
            }
        }

        [Fact]
        public void PickedTask_NamesAnotherPlayerOfTheGenderItsObjectAsks()
        {
            Own(TaskType.Question, "Ask %s a riddle.", TaskObject.SameGender);
            Own(TaskType.Question, "Tell %s a secret.", TaskObject.OppositeGender);
            Own(TaskType.Action, "Hug %s.", TaskObject.OppositeGender);
            Start(GameType.Infinite, "HandMade", Men2Woman1());

            // Twelve turns with every third one an action. HandMade holds only the three tasks
            // above, so each turn's task has one of those objects.
            for (var turn = 0; turn < 12; turn++)
            {
                var player = _props.GetCurrentPlayer();
                _game.PickQuestionOrAction(turn % 3 == 2 ? TaskType.Action : TaskType.Question);
                var task = _props.GetCurrentTask();
                // Ann has no other woman to name: the same-gender question is never hers
                Assert.False(player.Gender == Gender.Female && task.TaskObject == TaskObject.SameGender);
                AssertObjectNamed(_game.CurrentGame, player, task);
                _game.CompleteCurrentTask();
            }
        }

        [Fact]
        public void PickedTask_DynamicOrNotDynamicObject_OfferedToEveryone()
        {
            // HandMade holds one action and one question, so each pick below can only return this
            // task or the next.
            var dance = Own(TaskType.Action, "Dance with %s.", TaskObject.Dynamic);
            var song = Own(TaskType.Question, "Which song do you sing in the shower?", TaskObject.NotDynamic);
            Start(GameType.Infinite, "HandMade", Men2Woman1());

            var player = _props.GetCurrentPlayer();
            _game.PickQuestionOrAction(TaskType.Action);
            Assert.Equal(dance.Id, _props.GetCurrentTask().Id);
            AssertObjectNamed(_game.CurrentGame, player, dance);
            _game.CompleteCurrentTask();
            _game.PickQuestionOrAction(TaskType.Question);
            // A NotDynamic question is offered as well and needs no name substituted.
            Assert.Equal(song.Id, _props.GetCurrentTask().Id);
        }

        [Fact]
        public void StartNewGame_NotEnoughTasks_ForNoAlbumOrForAGenderWithoutTasks()
        {
            // An empty album list yields the code "", no tasks and an exception, and no game is
            // left pending.
            Assert.Throws<NotEnoughTasksToPlayException>(() => Start(GameType.Survival, "", Men2Woman1()));
            Assert.False(_props.HasPendingGame());

            Own(TaskType.Question, "Who shaves twice a day?", onlyFor: Gender.Male);
            Own(TaskType.Action, "Grow a moustache.", onlyFor: Gender.Male);
            // Only male tasks exist, so Ann could not play and the start is refused.
            Assert.Throws<NotEnoughTasksToPlayException>(() => Start(GameType.Survival, "HandMade", Men2Woman1()));

            // The same tasks are enough when every player is male.
            Start(GameType.Survival, "HandMade", new List<Player> { P("Bob", Gender.Male), P("Tom", Gender.Male) });
            Assert.True(_props.HasPendingGame());
        }

        [Fact]
        public void HidingTasks_KeptForLaterGames_ButNotTheLastVisibleOfAType()
        {
            Own(TaskType.Question, "First question?");
            Own(TaskType.Question, "Second question?");
            Own(TaskType.Action, "The only action.");
            Start(GameType.Infinite, "HandMade", Men2Woman1());

            _game.PickQuestionOrAction(TaskType.Action);
            // The only visible action cannot be hidden.
            Assert.Throws<CannotMakeInvisibleAllTasksException>(() => _game.ToggleTaskVisibility());

            _game.PickQuestionOrAction(TaskType.Question);
            var hidden = _props.GetCurrentTask();
            _game.ToggleTaskVisibility();
            Assert.False(hidden.IsVisible);
            // Hiding during a game is written to the stored album, so later games keep it.
            Assert.False(_tasks.GetTaskPackage("HandMade").Tasks.Single(t => t.Id == hidden.Id).IsVisible);

            _game.PickQuestionOrAction(TaskType.Question);
            // With one question hidden, the next pick must be the other question.
            Assert.NotEqual(hidden.Id, _props.GetCurrentTask().Id);
            // That question is now the last visible one, so hiding it is refused.
            Assert.Throws<CannotMakeInvisibleAllTasksException>(() => _game.ToggleTaskVisibility());
        }

        [Fact]
        public void Turns_OrderedGoRoundPastTheRetired_RandomGiveEveryoneOneTurnARound()
        {
            var players = new List<Player> { P("Bob", Gender.Male), P("Tom", Gender.Male), P("Ann", Gender.Female), P("Eve", Gender.Female) };
            SetSettings(s => s.NextTurnType = NextTurnType.Ordered);
            Start(GameType.Survival, "Light,Medium", players);
            var order = new List<Guid> { _game.CurrentGame.CurrentPlayerId.Value };
            // Trace: Bob (0) completes and Tom (1) plays. Tom surrenders and Ann (2) plays, Ann
            // completes to Eve (3), Eve completes to Bob (0). Bob completes and Tom is skipped as
            // retired, so Ann (2) plays.
            foreach (var surrender in new[] { false, true, false, false, false })
            {
                _game.PickQuestionOrAction(TaskType.Question);
                if (surrender) _game.Surrender(); else _game.CompleteCurrentTask();
                order.Add(_game.CurrentGame.CurrentPlayerId.Value);
            }
            Assert.Equal(new[] { 0, 1, 2, 3, 0, 2 }.Select(i => players[i].Id), order);

            _game.ClearExistingGame();
            SetSettings(s => s.NextTurnType = NextTurnType.Random);
            // New players, since the first game marked Tom retired and filled seen lists.
            players = players.Select(p => P(p.Name, p.Gender)).ToList();
            Start(GameType.Survival, "Light,Medium", players);
            order = new List<Guid> { _game.CurrentGame.CurrentPlayerId.Value };
            while (order.Count < 12)
            {
                _game.PickQuestionOrAction(TaskType.Action);
                _game.CompleteCurrentTask();
                order.Add(_game.CurrentGame.CurrentPlayerId.Value);
            }
            for (var round = 0; round < 3; round++)
            {
                // Each block of four turns must be the four players in some order.
                Assert.Equal(players.Select(p => p.Id).OrderBy(id => id), order.Skip(round * 4).Take(4).OrderBy(id => id));
            }
            // Pairs each turn with the one before it. Nobody plays twice in a row, not even where
            // one round meets the next.
            Assert.All(order.Skip(1).Zip(order), pair => Assert.NotEqual(pair.First, pair.Second));
        }

        [Fact]
        public void TimedGame_TimerTicks_PauseStopsIt_UnpauseAndAwakeGoOnFromTheSavedTime()
        {
            Start(GameType.PointsWithTimeLimit, "Light", new List<Player> { P("Bob", Gender.Male), P("Ann", Gender.Female) });
            Dispatcher.Wait(TimeSpan.FromSeconds(2.5));
            var played = _game.CurrentGame.TimeSpentPlaying;
            // After 2.5 seconds of waiting the timer must show roughly 2 seconds played, with room
            // for slow ticks.
            Assert.InRange(played.TotalSeconds, 1.9, 4);
            Assert.Equal("00:30", Get<IGameViewModel>().FormattedRemainingTime);

            _game.PauseGame();
            Dispatcher.Wait(TimeSpan.FromSeconds(1.5));
            Assert.Equal(played, _game.CurrentGame.TimeSpentPlaying);
            // Pausing stops the timer and saves the game with the same played time.
            Assert.Equal(played, Get<IGameRepository>().LoadGame().TimeSpentPlaying);

            _game.UnpauseGame(); // the paused time is not counted
            Assert.InRange((_game.CurrentGame.TimeSpentPlaying - played).TotalSeconds, 0, 0.5);
            Dispatcher.Run();
            // Unpausing navigates to the game page.
            Assert.Equal("/Views/GamePage.xaml", Pages.Last());

            // the app is left and its memory lost; on return the saved game is awoken with its time
            _game.PauseGame();
            played = _game.CurrentGame.TimeSpentPlaying;
            var current = _game.CurrentGame.CurrentPlayerId;
            // Dropping the in-memory game, as if the app's memory were lost.
            _game.CurrentGame = null;
            Dispatcher.Wait(TimeSpan.FromSeconds(1));
            _game.AwakeGameIfNeeded();
            Assert.Equal(current, _game.CurrentGame.CurrentPlayerId);
            // AwakeGameIfNeeded reloads the saved game. The second spent away is not counted.
            Assert.InRange((_game.CurrentGame.TimeSpentPlaying - played).TotalSeconds, 0, 0.5);
            Dispatcher.Wait(TimeSpan.FromSeconds(1.5));
            // After waking, the timer ticks again.
            Assert.InRange((_game.CurrentGame.TimeSpentPlaying - played).TotalSeconds, 0.9, 3);
        }

        [Fact]
        public void PremiumAlbum_LockedWhileTheStoreAnswersUnpaid_UnlockedWithItsLicence()
        {
            var market = Get<IMarketplaceController>();
            try
            {
                Deployment.Current.Dispatcher.BeginInvoke(() => market.UnlockAlbum("ForTwo")); // the store answers on the UI thread
                Dispatcher.Run();
                _game.UnlockTaskPackages();
                // While the store reports the album unpaid it stays locked, and a game from it is
                // refused.
                Assert.True(_tasks.GetTaskPackage("ForTwo").IsLocked);
                Assert.Throws<NotEnoughTasksToPlayException>(() => Start(GameType.Infinite, "ForTwo", Men2Woman1()));

                // Grants the licence that the next UnlockTaskPackages reads.
                CurrentApp.SetProduct("ForTwo", ProductType.Durable, true);
                _game.UnlockTaskPackages(); // on launch
                Assert.False(_tasks.GetTaskPackage("ForTwo").IsLocked);
                Start(GameType.Infinite, "ForTwo", Men2Woman1());

                var album = _tasks.GetTaskPackage("ForTwo");
                // Locked again by hand, so the Buy path below has to unlock it.
                album.IsLocked = true;
                _tasks.SaveTaskPackage(album);
                Deployment.Current.Dispatcher.BeginInvoke(() => market.UnlockAlbum("ForTwo")); // Buy
                Dispatcher.Run();
                Assert.False(_tasks.GetTaskPackage("ForTwo").IsLocked);
            }
            finally
            {
                // The licence is withdrawn even if an assert failed, so other tests see ForTwo
                // unpaid.
                CurrentApp.SetProduct("ForTwo", ProductType.Durable, false);
            }
        }

        [Fact]
        public void Rating_OpensTheOpenedIfRatedAlbum()
        {
            // Hardcore is locked as shipped, so a game from it is refused.
            Assert.Throws<NotEnoughTasksToPlayException>(() => Start(GameType.Infinite, "Hardcore", Men2Woman1()));

            Get<IMarketplaceController>().RateApp();
            Assert.True(Get<IRateRepository>().HasRated());
            var album = _tasks.GetTaskPackages(true).Single(x => x.Code == "Hardcore");
            // Rating sets the flag but does not unlock the album.
            Assert.True(album.OpenedIfRated && album.IsLocked);
            _game.UnlockTaskPackage(album.Code); // as the albums page does once rated

            Start(GameType.Infinite, "Hardcore", Men2Woman1());
            Assert.True(_props.HasPendingGame());
        }
    }
}
