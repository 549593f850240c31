/*
 * Popup code-behind that does nothing except load its markup.
 */
namespace braleTo.QuestionAction.UserControls
{
    using System.Windows.Controls;

    public partial class NotEnoughTasksPopupControl : UserControl
    {
        public NotEnoughTasksPopupControl()
        {
            InitializeComponent();
        }
    }
}
