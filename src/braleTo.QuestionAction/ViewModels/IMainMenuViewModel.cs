/*
 * Declares main-menu commands for continuing or starting a game, opening the add-ins, settings,
 * albums and how-to-play pages, rating, and the app, rate and VK navigation targets, plus a
 * read-only HasPendingGame flag.
 */
using System.Windows.Input;

namespace braleTo.QuestionAction.ViewModels
{
    public interface IMainMenuViewModel : IRefreshableViewModel
    {
        ICommand NavigateContinueGameCommand { get; set; }

        ICommand NavigateStartGameCommand { get; set; }

        ICommand NavigateAddinsCommand { get; set; }

        ICommand NavigateSettingsCommand { get; set; }

        ICommand NavigateAlbumsCommand { get; set; }

        ICommand NavigateHowToPlayCommand { get; set; }

        ICommand RateCommand { get; set; }

        ICommand NavigateToRateCommand { get; set; }

        ICommand NavigateToAppCommand { get; set; }

        ICommand NavigateToVKCommand { get; set; }

        bool HasPendingGame { get; }
    }
}
