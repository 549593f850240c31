/*
 * Holds the serializable state of one game in progress and derives, on each read, the lists the
 * rest of the program reads. Players, GameTasks, CurrentPlayerId and CurrentTaskId are stored.
 * CurrentPlayer and CurrentTask are looked up from those ids, FilteredPlayers drops retired
 * players, and the other filtered player lists build on FilteredPlayers and CurrentPlayer.
 * FilteredGameTasks combines these with PickedTaskType to select the tasks the current player can
 * get. Two setters raise changes for the computed properties that depend on them, and
 * OnDeserializedMethod normalises collections after loading.
 */
using braleTo.QuestionAction.Contracts.Entities.Players;
using braleTo.QuestionAction.Contracts.Entities.Settings;
using braleTo.QuestionAction.Contracts.Entities.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace braleTo.QuestionAction.Contracts.Entities.Games
{
    [DataContract]
    public class Game : NPCBase
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public IList<Player> Players { get; set; }

        [DataMember]
        public IList<Task> GameTasks { get; set; }

        [DataMember]
        public GameType GameType { get; set; }

        [DataMember]
        public GameSettings GameSettings { get; set; }

        GameViewName _currentGameViewName;

        [DataMember]
        public GameViewName CurrentGameViewName
        {
            get
            {
                return _currentGameViewName;
            }
            set
            {
                _currentGameViewName = value;
                // IsPickView and IsDoItView are computed from this value and have no setters of
                // their own, so their changes are raised here as well.
                RaisePropertyChanged(() => CurrentGameViewName);
                RaisePropertyChanged(() => IsPickView);
                RaisePropertyChanged(() => IsDoItView);
            }
        }


        Guid? _currentPlayerId;

        [DataMember]
        public Guid? CurrentPlayerId
        {
            get
            {
                return _currentPlayerId;
            }
            set
            {
                _currentPlayerId = value;
                // CurrentPlayer is looked up from this id, so a change for it is raised whenever
                // the id is set.
                RaisePropertyChanged(() => CurrentPlayer);
            }
        }

        [DataMember]
        public Guid? CurrentTaskId { get; set; }

        [DataMember]
        public string CurrentTaskFilteredDescription { get; set; }

        [DataMember]
        public TaskType? PickedTaskType { get; set; }

        [DataMember]
        public TimeSpan TimeSpentPlaying { get; set; }

        [DataMember]
        public DateTime CheckpointTimeSpent { get; set; }

        [DataMember]
        public IList<Guid> CurrentRoundSeenPlayerIds { get; set; }

        /// <summary>
        /// These flags are recomputed from CurrentGameViewName, so they are left out of both
        /// data-contract and XML serialization.
        /// </summary>
        [IgnoreDataMember][XmlIgnore]
        public bool IsPickView { get { return CurrentGameViewName == GameViewName.PickQuestionAction; } }
        [IgnoreDataMember][XmlIgnore]
        public bool IsDoItView { get { return CurrentGameViewName == GameViewName.DoIt; } }

        [IgnoreDataMember]
        public IList<Task> FilteredGameTasks
        {
            get
            {
                var filteredGameTasks = new List<Task>();

                // With no GameTasks the result is an empty list, never null.
                if (GameTasks != null)
                {
                    // These checks cover active players other than the current one. Their gender
                    // comparisons read CurrentPlayer.Gender, so they rely on CurrentPlayerId
                    // naming a player in Players.
                    var hasOppositeGenderPlayers = FilteredPlayers.Any(x => x.Gender != CurrentPlayer.Gender && x.Id != CurrentPlayerId);
                    var hasSameGenderPlayers = FilteredPlayers.Any(x => x.Gender == CurrentPlayer.Gender && x.Id != CurrentPlayerId);

                    // A task is kept only if every condition holds. Its type matches
                    // PickedTaskType, or PickedTaskType is null. It is visible. OnlyFor is absent
                    // or equals the current player's gender. MinimalPlayersNeeded is absent or at
                    // most Players.Count, which counts retired players. TaskObject is absent,
                    // Dynamic, NotDynamic, or a gender target with an active other player.
                    // Example: the current player is female, there is one retired male and one
                    // active female. OppositeGender tasks are dropped, SameGender tasks are kept,
                    // and a task needing 3 players passes because Players.Count is 3.
                    filteredGameTasks = GameTasks.Where(task =>
                        (!PickedTaskType.HasValue || task.TaskType == PickedTaskType.Value)
                        && task.IsVisible
                        && (!task.OnlyFor.HasValue || (task.OnlyFor.Value == CurrentPlayer.Gender))
                        && (!task.MinimalPlayersNeeded.HasValue || task.MinimalPlayersNeeded.Value <= Players.Count)
                        && ((!task.TaskObject.HasValue || task.TaskObject.Value == TaskObject.Dynamic || task.TaskObject.Value == TaskObject.NotDynamic
                        || (task.TaskObject.HasValue && task.TaskObject.Value == TaskObject.OppositeGender && hasOppositeGenderPlayers))
                        || (task.TaskObject.Value == TaskObject.SameGender && hasSameGenderPlayers)))
                        .ToList();
                }

                return filteredGameTasks;
            }
        }

        [IgnoreDataMember]
        public IList<Player> FilteredPlayers
        {
            get
            {
                // A new list is built on every read, and it is empty when Players is null.
                var filteredPlayers = new List<Player>();

                if (Players != null)
                {
                    filteredPlayers = Players.Where(x => !x.IsRetired).ToList();
                }

                return filteredPlayers;
            }
        }

        [IgnoreDataMember]
        public IList<Player> FilteredOtherPlayers
        {
            get
            {
                // The comparison is against the nullable CurrentPlayerId, so when no current
                // player is set, every active player is returned.
                return FilteredPlayers.Where(x => x.Id != CurrentPlayerId).ToList();
            }
        }

        [IgnoreDataMember]
        public IList<Player> FilteredSameGenderOtherPlayers
        {
            get
            {
                // This list reads CurrentPlayer.Gender directly, so it needs a current player that
                // resolves whenever active players exist.
                return FilteredPlayers.Where(x => x.Gender == CurrentPlayer.Gender && x.Id != CurrentPlayerId).ToList();
            }
        }

        [IgnoreDataMember]
        public IList<Player> FilteredOppositeGenderOtherPlayers
        {
            get
            {
                return FilteredPlayers.Where(x => x.Gender != CurrentPlayer.Gender && x.Id != CurrentPlayerId).ToList();
            }
        }

        [IgnoreDataMember]
        public Player CurrentPlayer
        {
            get
            {
                Player currentPlayer = null;

                // A null id, Guid.Empty or a missing Players list returns null without searching.
                if (CurrentPlayerId != null && CurrentPlayerId != Guid.Empty && Players != null)
                {
                    // SingleOrDefault gives null when nothing matches and throws when two players
                    // share the id, so player ids must be unique.
                    currentPlayer = Players.SingleOrDefault(player => player.Id == CurrentPlayerId);
                }

                return currentPlayer;
            }
        }

        [IgnoreDataMember]
        public Task CurrentTask
        {
            get
            {
                Task currentTask = null;

                if (CurrentTaskId != null && CurrentTaskId != Guid.Empty && GameTasks != null)
                {
                    // The same rules as CurrentPlayer apply: no match gives null, and a duplicate
                    // task id throws.
                    currentTask = GameTasks.SingleOrDefault(task => task.Id == CurrentTaskId);
                }

                return currentTask;
            }
        }

        /// <summary>
        /// Replaces the collections the serializer filled with List instances so later code can add
        /// and remove items. A fixed-size array, as a serializer may produce for an IList member,
        /// would reject Add.
        /// </summary>
        [OnDeserialized]
        public void OnDeserializedMethod(StreamingContext context)
        {
            if (GameTasks != null)
            {
                GameTasks = GameTasks.ToList();
            }

            if (CurrentRoundSeenPlayerIds != null)
            {
                CurrentRoundSeenPlayerIds = CurrentRoundSeenPlayerIds.ToList();
            }
        }
    }
}
