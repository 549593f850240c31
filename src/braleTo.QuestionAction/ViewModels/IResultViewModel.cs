/*
 * Declares the top three PlaceDescription entries plus commands to start a new game, go to the
 * main menu, or handle the back key.
 */
using System.Windows.Input;

namespace braleTo.QuestionAction.ViewModels
{
    public interface IResultViewModel : IRefreshableViewModel
    {
        PlaceDescription FirstPlace { get; set; }

        PlaceDescription SecondPlace { get; set; }

        PlaceDescription ThirdPlace { get; set; }

        ICommand StartNewGameCommand { get; set; }

        ICommand GoToMainMenuCommand { get; set; }

        ICommand BackKeyPressCommand { get; set; }
    }
}
