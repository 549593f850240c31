/*
 * Declares page navigation by ViewName, going back, and clearing the back stack.
 */
using braleTo.QuestionAction.Contracts.Entities.Views;

namespace braleTo.QuestionAction.Controllers
{
    public interface INavigationController
    {
        void NavigateTo(ViewName viewName);

        void GoBack();
        
        void ClearBackStack();
    }
}
