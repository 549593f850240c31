/*
 * Body of the toggle-visibility prompt. Its checkbox handler copies the checked state into the
 * view model's DoNotShowMessageAgain, treating an unchecked or indeterminate box as false.
 */
namespace braleTo.QuestionAction.UserControls
{
    using System.Windows.Controls;
    using braleTo.QuestionAction.ViewModels;

    public partial class ToggleTaskVisibilityPopupControl : UserControl
    {
        public ToggleTaskVisibilityPopupControl()
        {
            InitializeComponent();
        }

        private void OnDoNotShowMessageAgainChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            ((IToggleTaskVisibilityPopupViewModel)DataContext).DoNotShowMessageAgain = ((CheckBox)sender).IsChecked == true;
        }
    }
}
