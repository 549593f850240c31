/*
 * User control whose code-behind only loads its markup.
 */
namespace braleTo.QuestionAction.UserControls
{
    using System.Windows.Controls;

    public partial class PausedUserControl : UserControl
    {
        public PausedUserControl()
        {
            InitializeComponent();
        }
    }
}
