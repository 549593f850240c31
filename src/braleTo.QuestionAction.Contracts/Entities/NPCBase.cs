/*
 * Base class for bindable entities. Subclasses raise PropertyChanged by passing a lambda such as
 * () => Gender, and the name is read from the member expression. Any other lambda shape makes the
 * cast throw.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace braleTo.QuestionAction.Contracts.Entities
{
    [DataContract]
    public abstract class NPCBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(((MemberExpression)propertyExpression.Body).Member.Name));
            }
        }
    }
}
