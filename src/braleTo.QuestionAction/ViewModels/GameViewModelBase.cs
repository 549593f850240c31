/*
 * Handles pausing for game screens through a popup. A back-key press is always cancelled and
 * toggles the state: it resumes a paused game and hides the popup, or it pauses the game and shows
 * a new MessagePrompt holding the paused control. The popup's commands either resume play or go to
 * the main menu, and the Completed handler resumes on any result other than Ok. Every handler
 * locks the static CriticalSection, so that lock is shared by all instances of all derived view
 * models.
 */
namespace braleTo.QuestionAction.ViewModels
{
	#region Using Directives

	using System.ComponentModel;
	using System.Windows.Controls;
	using System.Windows.Input;
	using braleTo.QuestionAction.Controllers;
	using braleTo.QuestionAction.Contracts.Entities.Views;
	using braleTo.QuestionAction.Resources;
	using braleTo.QuestionAction.UserControls;
	using Coding4Fun.Toolkit.Controls;
	using GalaSoft.MvvmLight.Command;

	#endregion

	/// <summary>
	/// Base viewmodel for ViewModels that contains game.
	/// </summary>
	public class GameViewModelBase : QuestionActionViewModelBase, IPausableViewModel
	{
		protected readonly IGameController GameController;
		protected readonly IGamePropertiesController GamePropertiesController;
		protected readonly INavigationController NavigationController;
		protected readonly ISettingsController CommonSettingsController;

		public ICommand BackKeyPressCommand { get; set; }
		public ICommand NavigateToMainMenuCommand { get; set; }
		public ICommand ReturnToGameCommand { get; set; }
		public bool IsPaused { get; set; }

		protected MessagePrompt MessagePrompt { get; set; }

		public GameViewModelBase(IGameController gameController, IGamePropertiesController gamePropertiesController, INavigationController navigationController, ISettingsController commonSettingsController)
		{
			GameController = gameController;
			GamePropertiesController = gamePropertiesController;
			NavigationController = navigationController;
			CommonSettingsController = commonSettingsController;

			InitializeCommands();
		}

		public void RefreshPause()
		{
			// Issues PauseGame again when the flag says the game is paused, without touching the
			// popup.
			if (IsPaused)
			{
				GameController.PauseGame();
			}
		}

		private void InitializeCommands()
		{
			BackKeyPressCommand = new RelayCommand<CancelEventArgs>(OnBackKeyPressCommand);
			NavigateToMainMenuCommand = new RelayCommand(OnNavigateToMainMenuCommand);
			ReturnToGameCommand = new RelayCommand(OnReturnToGameCommand);
		}

		private void OnNavigateToMainMenuCommand()
		{
			lock (CriticalSection)
			{
				GameController.PauseGame();

				IsPaused = false;
				// With an Ok result MessagePromptOnCompleted does not unpause, so the game stays
				// paused while navigating away; this and OnReturnToGameCommand expect a prompt
				// already created by a back-key press.
				MessagePrompt.OnCompleted(new PopUpEventArgs<string, PopUpResult>{PopUpResult = PopUpResult.Ok});

				NavigationController.NavigateTo(ViewName.MainMenu);
			}
		}

		private void OnReturnToGameCommand()
		{
			lock (CriticalSection)
			{
				IsPaused = false;
				GameController.UnpauseGame();
				MessagePrompt.Hide();
			}
		}

		private void OnBackKeyPressCommand(CancelEventArgs e)
		{
			lock (CriticalSection)
			{
				e.Cancel = true;

				if (IsPaused)
				{
					IsPaused = false;
					GameController.UnpauseGame();
					MessagePrompt.Hide();
				}
				else if (MessagePrompt == null || !MessagePrompt.IsOpen)
				{
					// A new prompt is built only when none is open, so repeated presses while one
					// shows do not stack popups.
					IsPaused = true;
					GameController.PauseGame();

					MessagePrompt = new MessagePrompt();
					MessagePrompt.Body = new PausedUserControl();

					// The template is applied only if the resource is found; otherwise the prompt
					// keeps its default template.
					var resourceFromMergedDictionaries = XamlResourceHelper.GetResourceFromMergedDictionaries<ControlTemplate>("MsgPromptNoOkButton");
					if (resourceFromMergedDictionaries != null)
					{
						MessagePrompt.Template = resourceFromMergedDictionaries;
					}

					MessagePrompt.Completed += MessagePromptOnCompleted;
					MessagePrompt.Show();
				}
			}
		}

		private void MessagePromptOnCompleted(object sender, PopUpEventArgs<string, PopUpResult> popUpEventArgs)
		{
			lock (CriticalSection)
			{
				// Any result except Ok resumes play and clears the flag.
				if (popUpEventArgs.PopUpResult != PopUpResult.Ok)
				{
					GameController.UnpauseGame();
					IsPaused = false;
				}
			}
		}

		/// <summary>
		/// Static, so one lock serializes these handlers across every instance.
		/// </summary>
		public static object CriticalSection = new object();
	}
}
