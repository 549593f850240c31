/*
 * Declares state for one task package chosen by PackageCode: the package, its name, the task under
 * edit, an error flag and read-only CanEdit, with commands to add, edit, remove or toggle tasks
 * and to confirm or cancel edits.
 */
using System.Windows.Input;
using braleTo.QuestionAction.Contracts.Entities.Tasks;

namespace braleTo.QuestionAction.ViewModels
{
    public interface ITaskPackageViewModel : IRefreshableViewModel
    {
        string PackageCode { get; set; }
        bool CanEdit { get; }
        Task CurrentTask { get; set; }
        bool HasEditErrors { get; set; }
        string TaskPackageName { get; set; }
        TaskPackage TaskPackage { get; set; }

        ICommand ToggleTaskVisibilityCommand { get; set; }
        ICommand AddTaskCommand { get; set; }
        ICommand EditTaskCommand { get; set; }
        ICommand RemoveTaskCommand { get; set; }
        ICommand EditTaskOkCommand { get; set; }
        ICommand EditTaskCancelCommand { get; set; }
    }
}
