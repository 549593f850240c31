/*
 * Declares timer display: an availability flag and the remaining time as preformatted text.
 */
namespace braleTo.QuestionAction.ViewModels
{
    public interface ITimerViewModel
    {
        void SetFormattedRemainingTime(string formattedRemainingTime);

        bool IsTimerAvailable { get; set; }

        string FormattedRemainingTime { get; set; }
    }
}
