/*
 * Backs a task-package page. Refresh loads the package named by PackageCode from the task
 * repository and looks up its localized title. Commands let the user add, edit, remove and toggle
 * the visibility of tasks. Add and edit open a MessagePrompt, kept in EditTaskPrompt, whose body
 * edits CurrentTask; the OK and Cancel commands close that prompt through OnCompleted. Each
 * prompt's Completed handler writes the result to the repository and, for the hand-made package,
 * mirrors it in TaskPackage.Tasks before raising a change on TaskPackage.
 */
namespace braleTo.QuestionAction.ViewModels
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using Coding4Fun.Toolkit.Controls;

    using GalaSoft.MvvmLight.Command;

    using braleTo.QuestionAction.Contracts.Entities.Tasks;
    using braleTo.QuestionAction.Core.Repositories;
    using braleTo.QuestionAction.Resources;
    using braleTo.QuestionAction.UserControls;

    public class TaskPackageViewModel : QuestionActionViewModelBase, ITaskPackageViewModel, IRefreshableViewModel
    {
        /// <summary>
        /// Every change the commands make to packages or tasks goes through this repository.
        /// </summary>
        private readonly ITaskRepository _taskRepository;

        private TaskPackage _taskPackage;

        /// <summary>
        /// Task that the open prompt edits: the new task itself on add, a copy of the chosen task
        /// on edit.
        /// </summary>
        private Task _currentTask;

        /// <summary>
        /// Set when OK is pressed with an invalid description, and reset each time an add or edit
        /// prompt opens.
        /// </summary>
        private bool _hasEditErrors;

        private string _taskPackageName;

        /// <summary>
        /// Code that Refresh uses to load the package, so it must be set before Refresh is called.
        /// </summary>
        private string _packageCode;

        public TaskPackageViewModel(ITaskRepository taskRepository)
        {
            _taskRepository = taskRepository;
            InitializeCommands();
        }

        /// <summary>
        /// Add takes a task type name, toggle and edit take the task itself, and remove takes only
        /// the task id.
        /// </summary>
        private void InitializeCommands()
        {
            AddTaskCommand = new RelayCommand<string>(OnAddTaskCommand);
            ToggleTaskVisibilityCommand = new RelayCommand<Task>(OnToggleTaskVisibilityCommand);
            EditTaskCommand = new RelayCommand<Task>(OnEditTaskCommand);
            RemoveTaskCommand = new RelayCommand<Guid>(OnRemoveTaskCommand);
            // OK can only execute while CanEdit holds.
            EditTaskOkCommand = new RelayCommand(OnEditTaskOkCommand, () => CanEdit);
            EditTaskCancelCommand = new RelayCommand(OnEditTaskCancelCommand);
        }

        /// <summary>
        /// Closes the open prompt with Cancelled, so its Completed handler makes no change.
        /// </summary>
        private void OnEditTaskCancelCommand()
        {
            EditTaskPrompt.OnCompleted(new PopUpEventArgs<string, PopUpResult>
            {
                PopUpResult = PopUpResult.Cancelled,
            });
        }

        /// <summary>
        /// Accepts only descriptions of 10 to 100 characters. A 9-character text sets HasEditErrors
        /// and leaves the prompt open, while a 10-character one completes it with Ok, which runs
        /// the Completed handler wired by add or edit.
        /// </summary>
        private void OnEditTaskOkCommand()
        {
            if (CurrentTask.Description == null 
                || CurrentTask.Description.Length < 10
                || CurrentTask.Description.Length > 100)
            {
                HasEditErrors = true;
                return;
            }

            EditTaskPrompt.OnCompleted(new PopUpEventArgs<string, PopUpResult>
            {
                PopUpResult = PopUpResult.Ok,
            });
        }

        /// <summary>
        /// Does nothing when PackageCode is null or empty. Otherwise it replaces TaskPackage and
        /// reads the title by key, so code "HandMade" reads resource "TaskPackage_HandMade_Title".
        /// </summary>
        public void Refresh()
        {
            if (!string.IsNullOrEmpty(PackageCode))
            {
                TaskPackage = _taskRepository.GetTaskPackage(PackageCode);
                TaskPackageName = AppResources.ResourceManager.GetString(string.Format("TaskPackage_{0}_Title", TaskPackage.Code));
            }
        }

        public string PackageCode
        {
            get
            {
                return _packageCode;
            }

            set
            {
                _packageCode = value;
            }
        }

        /// <summary>
        /// The comparison ignores case, so "handmade" also counts; IsEditablePackage instead checks
        /// TaskPackage.Code with exact case.
        /// </summary>
        public bool CanEdit
        {
            get
            {
                return this.PackageCode.Equals("HandMade", StringComparison.InvariantCultureIgnoreCase);
            }
        }

        public Task CurrentTask
        {
            get
            {
                return this._currentTask;
            }

            set
            {
                this._currentTask = value;
                RaisePropertyChanged(() => this.CurrentTask);
            }
        }

        public bool HasEditErrors
        {
            get
            {
                return this._hasEditErrors;
            }

            set
            {
                this._hasEditErrors = value;
                RaisePropertyChanged(() => this.HasEditErrors);
            }
        }

        public string TaskPackageName
        {
            get
            {
                return _taskPackageName;
            }
            set
            {
                _taskPackageName = value;
                RaisePropertyChanged(() => TaskPackageName);
            }
        }

        public TaskPackage TaskPackage
        {
            get
            {
                return _taskPackage;
            }
            set
            {
                _taskPackage = value;
                RaisePropertyChanged(() => TaskPackage);
            }
        }

        public ICommand AddTaskCommand { get; set; }

        public ICommand EditTaskCommand { get; set; }

        public ICommand RemoveTaskCommand { get; set; }

        public ICommand EditTaskOkCommand { get; set; }

        public ICommand EditTaskCancelCommand { get; set; }

        public ICommand ToggleTaskVisibilityCommand { get; set; }

        /// <summary>
        /// A new prompt is created by each add or edit, and the OK and Cancel commands complete
        /// whichever one was opened last.
        /// </summary>
        public MessagePrompt EditTaskPrompt { get; set; }

        /// <summary>
        /// Flips the flag before calling the repository so that the stored value matches it. If the
        /// repository refuses because no visible task would be left, the flag is flipped back and
        /// an error prompt is shown. Other exceptions are not caught here.
        /// </summary>
        private void OnToggleTaskVisibilityCommand(Task task)
        {
            task.IsVisible = !task.IsVisible;

            try
            {
                _taskRepository.ToggleTaskVisibility(task.Id, task.IsVisible);
            }
            catch (Contracts.Exceptions.CannotMakeInvisibleAllTasksException)
            {
                task.IsVisible = !task.IsVisible;

                var messagePrompt =  new MessagePrompt
                {
                    Message = AppResources.Error_CannotToggleTaskVisibilityNoMoreTasks,
                    VerticalAlignment = VerticalAlignment.Center
                };

                // When the resource is not found, the prompt keeps its default template.
                var controlTemplate = XamlResourceHelper.GetResourceFromMergedDictionaries<ControlTemplate>("MsgPromptNoBorderWithOkButton");
                if (controlTemplate != null)
                {
                    messagePrompt.Template = controlTemplate;
                }

                messagePrompt.Show();
            }

            // Raised in both outcomes so the view re-reads the visibility.
            RaisePropertyChanged(() => TaskPackage);
        }

        /// <summary>
        /// Ignored unless CanEdit holds; otherwise it asks for confirmation and removes the task
        /// only on Ok.
        /// </summary>
        private void OnRemoveTaskCommand(Guid taskId)
        {
            if (!CanEdit)
            {
                return;
            }

            var messagePrompt = new MessagePrompt
            {
                IsCancelVisible = true,
                VerticalAlignment = VerticalAlignment.Center,
                Body = new ConfirmDeleteTaskPopupControl(),
            };

            var controlTemplate = XamlResourceHelper.GetResourceFromMergedDictionaries<ControlTemplate>("MsgPromptNoBorderWithOkButton");
            if (controlTemplate != null)
            {
                messagePrompt.Template = controlTemplate;
            }

            // Wire event
            messagePrompt.Completed += (sender, args) =>
                {
                    if (args.PopUpResult == PopUpResult.Ok)
                    {
                        _taskRepository.RemoveTask(taskId);
                        // On Ok the repository removal always happens, but the in-memory list is
                        // updated only for the hand-made package. Single expects exactly one task
                        // with this id in that list.
                        if (IsEditablePackage)
                        {
                            Task taskToRemove = TaskPackage.Tasks.Single(x => x.Id == taskId);
                            TaskPackage.Tasks.Remove(taskToRemove);
                            RaisePropertyChanged(() => TaskPackage);
                        }
                    }
                };

            // Show
            messagePrompt.Show();
        }

        /// <summary>
        /// Edits a copy that holds only Description and TaskType, so Cancel leaves the original
        /// untouched. On Ok only the description is copied back before the repository update.
        /// </summary>
        private void OnEditTaskCommand(Task task)
        {
            HasEditErrors = false;

            EditTaskPrompt = new MessagePrompt
            {
                IsCancelVisible = true,
                VerticalAlignment = VerticalAlignment.Center,
                Body = new TaskUserControl(),
            };

            CurrentTask = new Task
                              {
                                  Description = task.Description,
                                  TaskType = task.TaskType,
                              };


            // Uses a different template from remove; this prompt is closed through
            // EditTaskOkCommand and EditTaskCancelCommand, so the length check applies.
            var controlTemplate = XamlResourceHelper.GetResourceFromMergedDictionaries<ControlTemplate>("MsgPromptNoOkButton");
            if (controlTemplate != null)
            {
                EditTaskPrompt.Template = controlTemplate;
            }

            EditTaskPrompt.Completed += (sender, args) =>
                {
                    if (args.PopUpResult == PopUpResult.Ok)
                    {
                        task.Description = CurrentTask.Description;
                        _taskRepository.UpdateTask(task);
                        RaisePropertyChanged(() => TaskPackage);
                    }
                };

            EditTaskPrompt.Show();
        }

        /// <summary>
        /// Exact, case-sensitive match on the loaded package's code, so TaskPackage must already be
        /// loaded.
        /// </summary>
        private bool IsEditablePackage
        {
            get
            {
                return TaskPackage.Code == "HandMade";
            }
        }
        /// <summary>
        /// The type name is parsed without regard to case, so any casing of a member name works; an
        /// unknown name makes Enum.Parse throw.
        /// </summary>
        private void OnAddTaskCommand(string taskTypeString)
        {
            TaskType taskType = (TaskType)Enum.Parse(typeof(TaskType), taskTypeString, true);

            HasEditErrors = false;

            var newTask = new Task
            {
                Id = Guid.NewGuid(),
                TaskType = taskType,
                CanBeRemoved = true,
                AdultsOnly = false,
                IsVisible = true
            };

            // CurrentTask is the new task itself, so text typed in the prompt is already on
            // newTask when Ok arrives.
            CurrentTask = newTask;

            EditTaskPrompt = new MessagePrompt
            {
                IsCancelVisible = true,
                VerticalAlignment = VerticalAlignment.Center,
                Body = new TaskUserControl(),
            };

            var controlTemplate = XamlResourceHelper.GetResourceFromMergedDictionaries<ControlTemplate>("MsgPromptNoOkButton");
            if (controlTemplate != null)
            {
                EditTaskPrompt.Template = controlTemplate;
            }

            EditTaskPrompt.Completed += (sender, args) =>
                {
                    if (args.PopUpResult == PopUpResult.Ok)
                    {
                        // Stored in the repository on Ok, and added to the in-memory list only for
                        // the hand-made package.
                        _taskRepository.AddTask(newTask);

                        if (IsEditablePackage)
                        {
                            TaskPackage.Tasks.Add(newTask);
                            RaisePropertyChanged(() => TaskPackage);
                        }
                    }
                };

            EditTaskPrompt.Show();
        }
    }
}
