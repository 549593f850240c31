// Stand-in for MvvmLight's EventToCommand (GalaSoft.MvvmLight.Command), written from the app's
// EventToCommandWrapper: the trigger action that, when its event fires, executes Command with
// CommandParameter, or with the event's arguments when PassEventArgsToCommand is set.
using System.Windows;
using System.Windows.Input;

namespace GalaSoft.MvvmLight.Command
{
    public class EventToCommand : DependencyObject
    {
        public ICommand Command { get; set; }

        public object CommandParameter { get; set; }

        public bool PassEventArgsToCommand { get; set; }

        public void Invoke(object parameter)
        {
            var command = Command;
            // With PassEventArgsToCommand set, the event's arguments win here even over a
            // CommandParameter that is set. MvvmLight passes them only when CommandParameter is
            // null.
            var argument = PassEventArgsToCommand ? parameter : CommandParameter;
            if (command != null && command.CanExecute(argument))
            {
                command.Execute(argument);
            }
        }
    }
}
