/*
 * Popup code-behind with no logic beyond loading its markup.
 */
namespace braleTo.QuestionAction.UserControls
{
    using System.Windows.Controls;

    public partial class GameTypeInfoPopupControl : UserControl
    {
        public GameTypeInfoPopupControl()
        {
            InitializeComponent();
        }
    }
}
