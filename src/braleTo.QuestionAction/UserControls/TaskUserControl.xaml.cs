/*
 * User control code-behind that only loads its markup.
 */
namespace braleTo.QuestionAction.UserControls
{
    using System.Windows.Controls;

    public partial class TaskUserControl : UserControl
    {
        public TaskUserControl()
        {
            InitializeComponent();
        }
    }
}
