/*
 * Declares the settings screen's bindable data: common and game settings and a task collection,
 * with commands to save each kind of settings, restore default tasks, buy, open a task package,
 * return to the game and rate. HasRated has no setter here.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using braleTo.QuestionAction.Contracts.Entities.Settings;
using braleTo.QuestionAction.Contracts.Entities.Tasks;


namespace braleTo.QuestionAction.ViewModels
{
    public interface ISettingsViewModel : IRefreshableViewModel
    {
        CommonSettings CommonSettings { get; set; }

        GameSettings GameSettings { get; set; }

        ObservableCollection<Task> Tasks { get; set; }

        ICommand SaveCommonSettingsCommand { get; set; }

        ICommand SaveGameSettingsCommand { get; set; }

        ICommand RestoreDefaultTasksCommand { get; set; }

        ICommand BuyMeCommand { get; set; }

        ICommand NavigateToTaskPackageCommand { get; set; }

        ICommand ReturnToGameCommand { get; set; }

        ICommand RateGameCommand { get; set; }

        bool HasRated { get; }
    }
}
