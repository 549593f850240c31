/*
 * Declares what a game screen binds to: the current player's name, standings, the game and common
 * settings, skip and retire visibility, ad state, and commands to pick a question or action,
 * complete, skip or surrender a task, toggle task visibility and remove ads. Refresh, timer
 * display and pause behaviour come from the three inherited interfaces rather than being declared
 * here.
 */
using System;
using System.Windows.Input;
using braleTo.QuestionAction.Contracts.Entities.Games;
using braleTo.QuestionAction.Contracts.Entities.Settings;

namespace braleTo.QuestionAction.ViewModels
{
    public interface IGameViewModel : IRefreshableViewModel, ITimerViewModel, IPausableViewModel
    {
        String CurrentPlayerName { get; }

        Boolean StandingsVisible { get; set; }

        GameStandings GameStandings { get; set; }

        ICommand PickQuestionCommand { get; set; }

        ICommand PickActionCommand { get; set; }

        ICommand ShowCurrentStandingsCommand { get; set; }

        Game CurrentGame { get; set; }

        CommonSettings CommonSettings { get; set; }

        String SkipText { get; }

        Boolean IsSkipVisible { get; }

        Boolean IsSkipEnabled { get; }

        Boolean IsRetireVisible { get; }

        bool ShowAd { get; }

        bool RemoveAdVisible { get; }

        ICommand CompleteTaskCommand { get; set; }

        ICommand SkipTaskCommand { get; set; }

        ICommand SurrenderCommand { get; set; }

        ICommand ToggleTaskVisibilityCommand { get; set; }
        
        ICommand RemoveAdCommand { get; set; }
    }
}
