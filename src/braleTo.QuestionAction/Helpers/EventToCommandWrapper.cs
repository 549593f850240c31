/*
 * Derives from EventToCommand without adding or overriding anything, so it behaves exactly like
 * its base behavior.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using GalaSoft.MvvmLight.Command;


namespace braleTo.QuestionAction.Helpers
{
    public class EventToCommandWrapper : EventToCommand
    {
    }
}
