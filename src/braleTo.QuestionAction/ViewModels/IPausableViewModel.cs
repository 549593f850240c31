/*
 * Declares an IsPaused flag plus back-key, return-to-game and main-menu commands.
 */
using System.Windows.Input;

namespace braleTo.QuestionAction.ViewModels
{
    public interface IPausableViewModel
    {
        ICommand BackKeyPressCommand { get; set; }
        
        ICommand NavigateToMainMenuCommand { get;  set; }

        ICommand ReturnToGameCommand { get;  set; }

        bool IsPaused { get; set; }
    }
}
