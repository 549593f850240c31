/*
 * Shows the final podium after a game. On construction and on each Refresh it fetches the
 * GameResult from the game controller and condenses the standings into first, second and third
 * PlaceDescription objects, joining the names of tied players. Its commands lead either to the
 * lobby for a new game or to the main menu. The hardware back key is redirected to the main menu
 * instead of doing the normal back navigation.
 */
namespace braleTo.QuestionAction.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using braleTo.QuestionAction.Contracts.Entities.Games;
    using braleTo.QuestionAction.Contracts.Entities.Views;
    using braleTo.QuestionAction.Controllers;

    public class ResultViewModel : QuestionActionViewModelBase, IResultViewModel, IRefreshableViewModel
    {
        #region Private fields declaration
        private readonly INavigationController _navigationController;
        private readonly IGameController _gameController;
       
        /// <summary>
        /// Second and third are set to null when nobody holds those places. The view binds to these
        /// fields through the notifying properties below.
        /// </summary>
        private PlaceDescription _firstPlace;
        private PlaceDescription _secondPlace;
        private PlaceDescription _thirdPlace;
        #endregion

        #region Constructors
        public ResultViewModel(INavigationController navigationController, IGameController gameController)
        {
            _navigationController = navigationController;
            _gameController = gameController;
            InitializeCommands();
            // Runs at once so the place properties are filled before the view first binds. This
            // needs GetGameResult to return a result with standings, because Refresh dereferences
            // them without checks.
            Refresh();
        }
        #endregion

        #region Properties

        #region Commands
        public System.Windows.Input.ICommand StartNewGameCommand { get; set; }
        public System.Windows.Input.ICommand GoToMainMenuCommand { get; set; }
        public System.Windows.Input.ICommand BackKeyPressCommand { get; set; }
       
        #endregion
        /// <summary>
        /// Replaced on every Refresh. Setting it raises no change notification, so only the place
        /// properties update the view.
        /// </summary>
        public GameResult GameResult { get; set; }
       
        public PlaceDescription FirstPlace
        {
            get { return _firstPlace; }
            set
            {
                _firstPlace = value;
                RaisePropertyChanged(() => FirstPlace);
            }
        }

        public PlaceDescription SecondPlace
        {
            get { return _secondPlace; }
            set
            {
                _secondPlace = value;
                RaisePropertyChanged(() => SecondPlace);
            }
        }

        public PlaceDescription ThirdPlace
        {
            get { return _thirdPlace; }
            set
            {
                _thirdPlace = value;
                RaisePropertyChanged(() => ThirdPlace);
            }
        }
        #endregion


        #region Public methods
        public void Refresh()
        {
            LoadGameStandings();

            // Places are grouped by PlaceNumber so that ties share a place. For example, with
            // entries (P1, place 1, 30), (P2, place 1, 30) and (P3, place 2, 10), FirstPlace gets
            // the names "P1,P2" with 30 points and ThirdPlace becomes null.
            var firstPlaces = GameResult.GameStandings.Places.Where(x => x.PlaceNumber == 1);
            var secondPlaces = GameResult.GameStandings.Places.Where(x => x.PlaceNumber == 2);
            var thirdPlaces = GameResult.GameStandings.Places.Where(x => x.PlaceNumber == 3);
            if (firstPlaces.Any())
            {
                // Points comes from the first matching entry only, which assumes that tied players
                // hold equal points.
                FirstPlace = new PlaceDescription
                    {
                        PlayerNames = String.Join(",", firstPlaces.Select(x => x.PlayerName).ToList()), 
                        Points = firstPlaces.First().Points
                    };
            }
            if (secondPlaces.Any())
            {
                SecondPlace = new PlaceDescription
                {
                    PlayerNames = String.Join(",", secondPlaces.Select(x => x.PlayerName).ToList()),
                    Points = secondPlaces.First().Points
                };
            }
            else
            {
                // Cleared so that a previous game's second place does not remain after a Refresh
                // with fewer places.
                SecondPlace = null;
            }

            if (thirdPlaces.Any())
            {
                ThirdPlace = new PlaceDescription
                {
                    PlayerNames = String.Join(",", thirdPlaces.Select(x => x.PlayerName).ToList()),
                    Points = thirdPlaces.First().Points
                };
            }
            else
            {
                ThirdPlace = null;
            }
        }

        /// <summary>
        /// Only stores the controller's result. Refresh must call it before reading GameStandings.
        /// </summary>
        private void LoadGameStandings()
        {
            GameResult = _gameController.GetGameResult();
        }

        #endregion

        #region Private methods
        private void InitializeCommands()
        {
            // The back-key command receives the page's CancelEventArgs so that it can stop the
            // default back navigation.
            BackKeyPressCommand = new RelayCommand<CancelEventArgs>(OnBackKeyPressCommand);
            GoToMainMenuCommand = new RelayCommand(OnGoToMainMenuCommand);
            StartNewGameCommand = new RelayCommand(OnStartNewGameCommand);
        }

        private void OnStartNewGameCommand()
        {
            _navigationController.NavigateTo(ViewName.Lobby);
        }

        private void OnGoToMainMenuCommand()
        {
            _navigationController.NavigateTo(ViewName.MainMenu);
        }

        private void OnBackKeyPressCommand(CancelEventArgs args)
        {
            // Cancelling stops the system from going back to the previous page, and the main menu
            // is then opened explicitly instead.
            args.Cancel = true;
            OnGoToMainMenuCommand();
        }
        #endregion

    }
}
