/*
 * Shows a message box from any thread by queuing it on the UI dispatcher. It returns before the
 * box appears, and failures both in queuing and in showing are swallowed.
 */
using System.Windows;


namespace braleTo.QuestionAction.Helpers
{
    public static class MessageBoxHelper
    {
        public static void Show(string messageBoxText)
        {
            try
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    try
                    {
                        MessageBox.Show(messageBoxText);
                    }
                    catch
                    {

                    }
                });

            }
            catch
            {

            }
        }
    }
}
