/*
 * Declares a parameterless Refresh that the pages call on their view model after navigation.
 */
namespace braleTo.QuestionAction.ViewModels
{
    public interface IRefreshableViewModel
    {
        void Refresh();
    }
}
