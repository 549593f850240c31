/*
 * Tests the repositories over isolated storage: the task albums shipped with the app, how later
 * uploads keep or discard the user's changes, task selection by album code, hand-made tasks,
 * settings defaults, the rated flag, and saving, loading and finishing a game. Every test starts
 * and ends with empty storage. The constructor clears it by calling Dispose before building the
 * TaskRepository over the same accessor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using braleTo.Common.Exceptions;
using braleTo.Common.Serialization;
using braleTo.QuestionAction.Contracts.Entities.Games;
using braleTo.QuestionAction.Contracts.Entities.Players;
using braleTo.QuestionAction.Contracts.Entities.Settings;
using braleTo.QuestionAction.Contracts.Entities.Tasks;
using braleTo.QuestionAction.Core.Repositories;
using Xunit;
using Task = braleTo.QuestionAction.Contracts.Entities.Tasks.Task;

namespace QuestionAction.Tests
{
    /// <summary>
    /// Shares the "Storage" collection with the ad and game tests. xUnit runs tests of one
    /// collection one at a time, which keeps them from clearing each other's storage.
    /// </summary>
    [Collection("Storage")]
    public class CoreTests : IDisposable
    {
        readonly IsolatedStorageAccessor _storage = new IsolatedStorageAccessor(new CommonSerializer());
        readonly TaskRepository _tasks;

        public CoreTests()
        {
            // Clears whatever an earlier test or an aborted run left before the repository is
            // built.
            Dispose();
            _tasks = new TaskRepository(_storage);
        }

        public void Dispose()
        {
            TestStorage.Clear(_storage);
        }

        static List<string> Codes(params string[] codes) => codes.ToList();

        [Fact]
        public void LaunchUpload_ShipsDefaultPackages_AndLaterUploadsKeepUserChanges()
        {
            // On empty storage, UploadIfNotExists writes every shipped album.
            _tasks.UploadDefaultTasks(TaskAddAction.UploadIfNotExists);
            var serializer = new CommonSerializer(); // the upload action is a data contract too
            Assert.Equal(TaskAddAction.AddToExisting, serializer.Deserialize<TaskAddAction>(serializer.Serialize(TaskAddAction.AddToExisting)));

            var packages = _tasks.GetTaskPackages(false);
            // Five albums in this order, HandMade last. Only the first four are shipped with
            // tasks, so the size check takes those four.
            Assert.Equal(new[] { "Light", "Medium", "Hardcore", "ForTwo", "HandMade" }, packages.Select(p => p.Code));
            Assert.All(packages.Take(4), p => Assert.InRange(p.Tasks.Count, 8, 12));
            Assert.False(packages[0].IsLocked || packages[1].IsLocked);
            // Hardcore is locked but opened by rating the app and is not a paid album, while
            // ForTwo below is locked and paid.
            Assert.True(packages[2].IsLocked && packages[2].OpenedIfRated && !packages[2].IsPremium);
            Assert.True(packages[3].IsLocked && packages[3].IsPremium);
            var all = packages.Take(4).SelectMany(p => p.Tasks).ToList();
            // A task with an object must have a %s in its description; GameTests expects a
            // player's name substituted there.
            Assert.All(all.Where(t => t.TaskObject != null), t => Assert.Contains("%s", t.Description));
            Assert.Contains(all, t => t.TaskObject == TaskObject.OppositeGender);
            Assert.Contains(all, t => t.TaskObject == TaskObject.SameGender);
            Assert.Contains(all, t => t.TaskObject == TaskObject.Dynamic);
            Assert.Contains(all, t => t.OnlyFor == Gender.Male && t.TaskType == TaskType.Question);
            // The shipped data must cover each case the game logic branches on: object kinds,
            // gender-only questions, a minimum of three players and severity 3.
            Assert.Contains(all, t => t.MinimalPlayersNeeded == 3);
            Assert.Contains(all, t => t.Severity == 3);

            // the user hides a task and unlocks Hardcore; the next launch keeps both
            var hidden = packages[0].Tasks[0].Id;
            // Hides the first Light task.
            _tasks.ToggleTaskVisibility(hidden, false);
            var hardcore = _tasks.GetTaskPackage("Hardcore");
            hardcore.IsLocked = false;
            _tasks.SaveTaskPackage(hardcore);
            _tasks.UploadDefaultTasks(TaskAddAction.UploadIfNotExists);
            Assert.False(_tasks.GetTaskPackage("Light").Tasks.Single(t => t.Id == hidden).IsVisible);
            Assert.False(_tasks.GetTaskPackage("Hardcore").IsLocked);

            // a newer shipped version replaces the stored one but keeps what was hidden
            var light = _tasks.GetTaskPackage("Light");
            // Marks the stored Light album as version 0, below the shipped 1, and drops a task.
            // The next upload must replace it and bring the count back.
            light.Version = 0;
            light.Tasks.RemoveAt(1);
            _tasks.SaveTaskPackage(light);
            _tasks.UploadDefaultTasks(TaskAddAction.UploadIfNotExists);
            light = _tasks.GetTaskPackage("Light");
            Assert.Equal(1, light.Version);
            Assert.Equal(packages[0].Tasks.Count, light.Tasks.Count);
            // The hidden flag survives even though the album was replaced by the shipped one.
            Assert.False(light.Tasks.Single(t => t.Id == hidden).IsVisible);

            // a re-upload starts over
            _tasks.UploadDefaultTasks(TaskAddAction.ReUpload);
            // ReUpload discards both the hidden task and the Hardcore unlock.
            Assert.True(_tasks.GetTaskPackage("Light").Tasks.All(t => t.IsVisible));
            Assert.True(_tasks.GetTaskPackage("Hardcore").IsLocked);
        }

        [Fact]
        public void GetAllTasks_TakesSelectedUnlockedPackagesAndHandMade_EnoughForTwoMenAndTwoWomen()
        {
            _tasks.UploadDefaultTasks(TaskAddAction.UploadIfNotExists);
            var handMade = new Task { Id = Guid.NewGuid(), Description = "Hop", TaskType = TaskType.Action, IsVisible = true };
            _tasks.AddTask(handMade);
            int light = _tasks.GetTaskPackage("Light").Tasks.Count;

            // Hardcore is still locked and adds nothing. HandMade adds the one new task, so the
            // total is Light's count + 1.
            var tasks = _tasks.GetAllTasks(false, Codes("Light", "Hardcore", "HandMade"));
            Assert.Equal(light + 1, tasks.Count);
            Assert.Contains(tasks, t => t.Id == handMade.Id);
            // ForTwo is locked as shipped, so only the Light tasks come back.
            Assert.Equal(light, _tasks.GetAllTasks(false, Codes("Light", "ForTwo")).Count);

            // GameBuilder's rule for two men and two women over the free packages
            var free = _tasks.GetAllTasks(false, Codes("Light", "Medium")).Where(t => (t.MinimalPlayersNeeded ?? 0) <= 4).ToList();
            // Each of the four gender and type pairs needs at least one visible task. A task with
            // OnlyFor null counts for either gender.
            foreach (var gender in new[] { Gender.Male, Gender.Female })
            foreach (var type in new[] { TaskType.Question, TaskType.Action })
                Assert.Contains(free, t => t.IsVisible && t.TaskType == type && (t.OnlyFor == null || t.OnlyFor == gender));
        }

        [Fact]
        public void HandMadeTasks_AddedUpdatedRemoved_AndVisibilityToggledAndRestored()
        {
            _tasks.UploadDefaultTasks(TaskAddAction.UploadIfNotExists);
            var first = new Task { Id = Guid.NewGuid(), Description = "Sing", TaskType = TaskType.Action, IsVisible = true };
            var second = new Task { Id = Guid.NewGuid(), Description = "Why?", TaskType = TaskType.Question, IsVisible = true };
            _tasks.AddTask(first);
            _tasks.AddTask(second);
            first.Description = "Sing louder";
            _tasks.UpdateTask(first);
            // Hand-made tasks keep the order they were added in, and UpdateTask changes the stored
            // description in place.
            Assert.Equal(new[] { "Sing louder", "Why?" }, _tasks.GetTaskPackage("HandMade").Tasks.Select(t => t.Description));

            // A shipped task is hidden and shown again alongside a hand-made one, so toggling
            // works in every album.
            var packaged = _tasks.GetTaskPackage("Medium").Tasks[2].Id;
            _tasks.ToggleTaskVisibility(second.Id, false);
            _tasks.ToggleTaskVisibility(packaged, false);
            Assert.False(_tasks.GetTaskPackage("HandMade").Tasks[1].IsVisible);
            Assert.False(_tasks.GetTaskPackage("Medium").Tasks[2].IsVisible);
            _tasks.ToggleTaskVisibility(packaged, true);
            Assert.True(_tasks.GetTaskPackage("Medium").Tasks[2].IsVisible);

            _tasks.ToggleTaskVisibility(packaged, false);
            // Shows every hidden task again, shipped and hand-made alike.
            _tasks.RestoreTasksVisibility();
            Assert.True(_tasks.GetAllTasks(false, Codes("Medium", "HandMade")).All(t => t.IsVisible));

            _tasks.RemoveTask(first.Id);
            Assert.Equal(second.Id, _tasks.GetTaskPackage("HandMade").Tasks.Single().Id);
            // An unknown album code throws rather than returning null.
            Assert.Throws<DataNotFoundException>(() => _tasks.GetTaskPackage("Nope"));
        }

        [Fact]
        public void SettingsDefaults_AreWrittenOnceAndKeptAfterward_AndRatedFlag()
        {
            var app = new AppSettingRepository(_storage);
            // Reading app settings before defaults are written throws.
            Assert.Throws<DataNotFoundException>(() => app.GetSettings());
            app.SetDefaultSettings();
            Assert.True(app.GetSettings().AutoLoadLastPlayers && app.GetSettings().ShowToggleTaskVisibilityConfirm);
            app.UpdateCommonSetting(s => s.AutoLoadLastPlayers = false);
            // A second SetDefaultSettings must not overwrite the changed value.
            app.SetDefaultSettings();
            Assert.False(app.GetSettings().AutoLoadLastPlayers);

            var game = new GameGameSettingRepository(_storage);
            // Game settings, unlike app settings, come back null when none are stored.
            Assert.Null(game.LoadSettings());
            game.SetDefaultSettings();
            var settings = game.LoadSettings();
            Assert.Equal(NextTurnType.Random, settings.NextTurnType);
            // Defaults checked: a 30-minute time limit and 3 skips per player in Survival.
            Assert.Equal(30, settings.PointsWithTimeLimitSettings.GameTimeLimitMinutes);
            Assert.Equal(3, settings.SurvivalGameTypeSettings.MaxSkipsPerPlayer);
            Assert.NotNull(settings.InfiniteGameTypeSettings);
            game.SaveLastPlayedGameSettings(new LastPlayedGameSettings { GameType = GameType.Survival, GameSettings = settings });
            Assert.Equal(GameType.Survival, game.GetLastPlayedGameSettings().GameType);

            var rate = new RateRepository(_storage);
            Assert.False(rate.HasRated());
            rate.MarkAsRated();
            // A new repository over the same storage sees the flag, so it was stored and not only
            // held in memory.
            Assert.True(new RateRepository(_storage).HasRated());
        }

        [Fact]
        public void Game_SavedLoadedAndFinished_WithLastPlayersAndResult()
        {
            var repository = new GameRepository(_storage);
            Assert.False(repository.GameExists());
            Assert.Null(repository.GetLastPlayedPlayers());

            // Ann has a seen-task list while Bob's is left unset; both must survive the round
            // trip.
            var ann = new Player { Id = Guid.NewGuid(), Name = "Ann", Gender = Gender.Female, SeenTaskIds = new List<Guid>() };
            var bob = new Player { Id = Guid.NewGuid(), Name = "Bob", Gender = Gender.Male };
            var task = new Task { Id = Guid.NewGuid(), Description = "Hug %s", TaskType = TaskType.Action, IsVisible = true, TaskObject = TaskObject.OppositeGender };
            repository.SaveGame(new Game
            {
                Id = Guid.NewGuid(), Players = new List<Player> { ann, bob }, GameTasks = new List<Task> { task },
                GameType = GameType.PointsWithTimeLimit, CurrentPlayerId = ann.Id, CurrentTaskId = task.Id,
                CurrentGameViewName = GameViewName.DoIt, PickedTaskType = TaskType.Action,
                TimeSpentPlaying = TimeSpan.FromMinutes(5), CurrentRoundSeenPlayerIds = new List<Guid> { ann.Id }
            });

            Assert.True(repository.GameExists());
            var loaded = repository.LoadGame();
            // CurrentPlayer and CurrentTask are looked up from the saved ids, and IsDoItView
            // follows from the saved view name.
            Assert.Equal("Ann", loaded.CurrentPlayer.Name);
            Assert.Equal(task.Id, loaded.CurrentTask.Id);
            Assert.True(loaded.IsDoItView);
            Assert.Equal(TimeSpan.FromMinutes(5), loaded.TimeSpentPlaying);
            Assert.Equal(task.Id, loaded.FilteredGameTasks.Single().Id);
            loaded.GameTasks.Add(new Task()); // [OnDeserialized] leaves growable lists
            loaded.CurrentRoundSeenPlayerIds.Add(bob.Id);
            loaded.Players[0].SeenTaskIds.Add(task.Id);

            repository.FinishGame();
            // Finishing removes the saved game.
            Assert.False(repository.GameExists());

            repository.SaveLastPlayedPlayers(new LastPlayedPlayersInfo { Players = new List<Player> { ann, bob } });
            var last = repository.GetLastPlayedPlayers();
            Assert.Equal(new[] { "Ann", "Bob" }, last.Players.Select(p => p.Name));
            // Like the lists above, this deserialized list must accept new items.
            last.Players.Add(new Player());

            repository.SaveGameResult(new GameResult
            {
                GameId = loaded.Id, GameType = GameType.Survival,
                GameStandings = new GameStandings { Places = new List<Place> { new Place { PlaceNumber = 1, PlayerId = bob.Id, Points = 7 } } }
            });
            var result = repository.GetGameResult();
            Assert.Equal(7, result.GameStandings.Places.Single().Points);
            // The deserialized places list must also accept new items.
            result.GameStandings.Places.Add(new Place());
        }
    }
}
