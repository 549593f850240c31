/*
 * Bindable task package entry holding its code and flags. Only IsSelected notifies bindings of
 * changes; the other flags are plain auto-properties.
 */
using braleTo.QuestionAction.Contracts.Entities;

namespace braleTo.QuestionAction.Entities
{
    public class TaskPackageNPC : NPCBase
    {
        private bool _isSelected;

        public string Code { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        public bool OpenedIfRated { get; set; }

        public bool IsPremium { get; set; }

        public bool IsLocked { get; set; }

        public bool IsEditable { get; set; }
    }
}
