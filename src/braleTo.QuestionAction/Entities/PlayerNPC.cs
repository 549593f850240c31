/*
 * Bindable player entry with an id, a name and a gender. Only Gender raises PropertyChanged, so
 * changes to Id or Name are not pushed to bindings.
 */
using System;
using braleTo.QuestionAction.Contracts.Entities;
using braleTo.QuestionAction.Contracts.Entities.Players;

namespace braleTo.QuestionAction.Entities
{
    public class PlayerNPC : NPCBase
    {
        private Gender _gender;

        public Guid Id { get; set; }

        public string Name { get; set; }

        public Gender Gender
        {
            get { return _gender; }
            set
            {
                _gender = value;
                RaisePropertyChanged(() => Gender);
            }
        }
    }
}
