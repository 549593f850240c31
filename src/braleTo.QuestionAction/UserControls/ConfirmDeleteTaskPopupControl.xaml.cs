/*
 * Code-behind for a popup that only loads its markup.
 */
namespace braleTo.QuestionAction.UserControls
{
    using System.Windows.Controls;

    public partial class ConfirmDeleteTaskPopupControl : UserControl
    {
        public ConfirmDeleteTaskPopupControl()
        {
            InitializeComponent();
        }
    }
}
