/*
 * Drives page navigation through the application's root frame, which it reads from RootVisual on
 * every call.
 */
using System;
using System.Linq;
using System.Windows;
using braleTo.QuestionAction.Contracts.Entities.Views;
using Microsoft.Phone.Controls;

namespace braleTo.QuestionAction.Controllers
{
    public class NavigationController : INavigationController
    {
        private static PhoneApplicationFrame RootFrame
        {
            get { return (PhoneApplicationFrame)Application.Current.RootVisual; }
        }

        public void NavigateTo(ViewName viewName)
        {
            // The page URI is built from the view name: a view named X gives /Views/XPage.xaml.
            RootFrame.Navigate(new Uri(string.Format("/Views/{0}Page.xaml", viewName), UriKind.Relative));
        }

        public void GoBack()
        {
            RootFrame.GoBack();
        }

        public void ClearBackStack()
        {
            // Removes entries one at a time until the back stack is empty, so back navigation has
            // no earlier page to return to.
            while (RootFrame.BackStack.Any())
            {
                RootFrame.RemoveBackEntry();
            }
        }
    }
}
