namespace braleTo.QuestionAction.ViewModels
{
	#region Using Directives

	using GalaSoft.MvvmLight;

	#endregion

	/// <summary>
	/// Base viewmodel for the application's ViewModels.
	/// </summary>
	public class QuestionActionViewModelBase : ViewModelBase
	{
	}
}
