/*
 * Plain page base that only loads its markup; GamePage derives from it.
 */
namespace braleTo.QuestionAction.Views
{
    using Microsoft.Phone.Controls;

    public partial class GamePageBase : PhoneApplicationPage
    {
        public GamePageBase()
        {
            InitializeComponent();
        }
    }
}
