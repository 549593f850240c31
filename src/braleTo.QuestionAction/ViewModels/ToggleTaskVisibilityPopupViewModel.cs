/*
 * Holds the task shown by a visibility popup together with the user's choice not to see the
 * message again. Both setters raise change notifications so that bound controls update.
 */
namespace braleTo.QuestionAction.ViewModels
{
    using braleTo.QuestionAction.Contracts.Entities.Tasks;

    public class ToggleTaskVisibilityPopupViewModel : QuestionActionViewModelBase, IToggleTaskVisibilityPopupViewModel
    {
        private Task _task;

        /// <summary>
        /// Bound flag that this class only stores and never reads.
        /// </summary>
        private bool _doNotShowMessageAgain;

        public Task Task
        {
            get
            {
                return this._task;
            }

            set
            {
                this._task = value;
                RaisePropertyChanged(() => this.Task);
            }
        }

        public bool DoNotShowMessageAgain
        {
            get
            {
                return this._doNotShowMessageAgain;
            }

            set
            {
                this._doNotShowMessageAgain = value;
                RaisePropertyChanged(() => this.DoNotShowMessageAgain);
            }
        }
    }
}
