/*
 * Declares the state and commands of a pre-game lobby: a new player's name and gender, the player
 * list, the chosen game type, task packages and an error message, with commands to add, remove or
 * re-gender players, pick or explain a game type, start a game, reuse last-played players, buy,
 * return to a game, and include or exclude albums.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using braleTo.QuestionAction.Contracts.Entities.Games;
using braleTo.QuestionAction.Contracts.Entities.Players;
using braleTo.QuestionAction.Entities;

namespace braleTo.QuestionAction.ViewModels
{
    public interface ILobbyViewModel : IRefreshableViewModel
    {
        String NewPlayerName { get; set; }

        Gender NewPlayerGender { get; set; }

        ObservableCollection<PlayerNPC> Players { get; set; }

        GameType SelectedGameType { get; set; }

        ObservableCollection<TaskPackageNPC> TaskPackages { get; set; }

        /// <summary>
        /// LoadGameTypeData is the only method this interface declares itself; every other member
        /// is a property.
        /// </summary>
        void LoadGameTypeData();

        Boolean IsLoadLastPlayedPlayersVisible { get; set; }

        String ErrorMessage { get; set; }

        ICommand AddNewPlayerCommand { get; set; }

        ICommand RemovePlayerCommand { get; set; }

        ICommand StartNewGameCommand { get; set; }

        ICommand ToggleGenderCommand { get; set; }

        ICommand PickGameTypeCommand { get; set; }

        ICommand ShowGameTypeInformationCommand { get; set; }

        ICommand TogglePlayerGenderCommand { get; set; }

        ICommand LoadLastPlayedPlayersCommand { get; set; }

        ICommand BuyCommand { get; set; }

        ICommand ReturnToGameCommand { get; set; }

        ICommand IncludeAlbumCommand { get; set; }

        ICommand ExcludeAlbumCommand { get; set; }
    }
}
