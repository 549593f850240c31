/*
 * Declares a popup's Task and a flag to stop showing the message again.
 */
using System;
using braleTo.QuestionAction.Contracts.Entities.Tasks;

namespace braleTo.QuestionAction.ViewModels
{
    public interface IToggleTaskVisibilityPopupViewModel
    {
        Task Task { get; set; }

        Boolean DoNotShowMessageAgain { get; set; }
    }
}
