/*
 * Backs the game page. Each command asks the game controller to change the game, then RefreshGame
 * re-reads the current game, settings and flags and raises notifications for the computed
 * properties, keeping bindings in step with the controller. Ad visibility comes from the
 * marketplace controller and is notified again after an ad-removal purchase. Toggling a task's
 * visibility may first show a confirmation prompt whose opt-out is saved to the common settings.
 * An error prompt appears when the controller refuses the toggle.
 */
namespace braleTo.QuestionAction.ViewModels
{
	#region Using Directives

	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using braleTo.QuestionAction.Contracts.Entities.Games;
	using braleTo.QuestionAction.Contracts.Entities.Settings;
	using braleTo.QuestionAction.Contracts.Entities.Tasks;
	using braleTo.QuestionAction.Contracts.Exceptions;
	using braleTo.QuestionAction.Controllers;
	using braleTo.QuestionAction.Resources;
	using braleTo.QuestionAction.UserControls;
	using Coding4Fun.Toolkit.Controls;
	using CommonServiceLocator;
	using GalaSoft.MvvmLight.Command;

	#endregion

	/// <summary>
	/// Viewmodel of the game page.
	/// </summary>
	public class GameViewModel : GameViewModelBase, IGameViewModel
	{
		#region Fields

		/// <summary>
		/// Used only for the ad flags and the ad-removal purchase.
		/// </summary>
		private readonly IMarketplaceController _marketplaceController;

		private Game _currentGame;
		private CommonSettings _commonSettings;
		private GameStandings _gameStandings;
		private bool _standingsVisible;
		private bool _isTimerAvailable;
		private string _formattedRemainingTime;

		#endregion

		public GameViewModel(IGameController gameController, IGamePropertiesController gamePropertiesController, INavigationController navigationController, ISettingsController commonSettingsController, IMarketplaceController marketplaceController)
			: base(gameController, gamePropertiesController, navigationController, commonSettingsController)
		{
			_marketplaceController = marketplaceController;

			InitializeCommands();
		}

		#region Properties

		/// <summary>
		/// Computed from the controller on every read; it has no setter, so RefreshGame must raise
		/// its notification.
		/// </summary>
		public String CurrentPlayerName
		{
			get
			{
				var currentPlayer = GamePropertiesController.GetCurrentPlayer();
				return currentPlayer != null ? currentPlayer.Name : null;
			}
		}

		public Game CurrentGame
		{
			get { return _currentGame; }
			set
			{
				_currentGame = value;
				RaisePropertyChanged(() => CurrentGame);
			}
		}

		public CommonSettings CommonSettings
		{
			get { return _commonSettings; }
			set
			{
				_commonSettings = value;
				RaisePropertyChanged(() => CommonSettings);
			}
		}

		public Boolean StandingsVisible
		{
			get { return _standingsVisible; }
			set
			{
				_standingsVisible = value;
				RaisePropertyChanged(() => StandingsVisible);
			}
		}

		public GameStandings GameStandings
		{
			get { return _gameStandings; }
			set
			{
				_gameStandings = value;
				RaisePropertyChanged(() => GameStandings);
			}
		}

		public bool IsTimerAvailable
		{
			get { return _isTimerAvailable; }
			set
			{
				_isTimerAvailable = value;
				RaisePropertyChanged(() => IsTimerAvailable);
			}
		}

		public string FormattedRemainingTime
		{
			get { return _formattedRemainingTime; }
			set
			{
				_formattedRemainingTime = value;
				RaisePropertyChanged(() => FormattedRemainingTime);
			}
		}

		/// <summary>
		/// Puts the skip count reported by the controller into the localized text, recomputed on
		/// every read.
		/// </summary>
		public String SkipText
		{
			get { return string.Format(AppResources.Game_SkipText, GameController.GetAvailableSkipsNumber()); }
		}

		public Boolean IsSkipVisible
		{
			get { return GamePropertiesController.IsSkipVisible; }
		}

		public Boolean IsSkipEnabled
		{
			get { return GamePropertiesController.IsSkipEnabled; }
		}

		public Boolean IsRetireVisible
		{
			get { return GamePropertiesController.IsRetireVisible; }
		}

		/// <summary>
		/// ShowAd and RemoveAdVisible return the same value; both stay true until ad removal is
		/// licensed.
		/// </summary>
		public bool ShowAd
		{
			get { return _marketplaceController.ShouldShowAd(); }
		}

		public bool RemoveAdVisible
		{
			get { return _marketplaceController.ShouldShowAd(); }
		}

		#endregion

		#region Commands

		public ICommand PickQuestionCommand { get; set; }
		public ICommand PickActionCommand { get; set; }
		public ICommand ShowCurrentStandingsCommand { get; set; }
		public ICommand CompleteTaskCommand { get; set; }
		public ICommand SkipTaskCommand { get; set; }
		public ICommand SurrenderCommand { get; set; }
		public ICommand ToggleTaskVisibilityCommand { get; set; }
		public ICommand RemoveAdCommand { get; set; }

		#endregion

		#region Public methods

		/// <summary>
		/// Lets the controller wake the game if needed, then pulls its state into this view model.
		/// </summary>
		public void Refresh()
		{
			GameController.AwakeGameIfNeeded();
			RefreshGame();
		}

		/// <summary>
		/// Receives text that is already formatted; this view model does not compute the remaining
		/// time itself.
		/// </summary>
		public void SetFormattedRemainingTime(string formattedRemainingTime)
		{
			FormattedRemainingTime = formattedRemainingTime;
		}

		#endregion

		#region Private methods

		private void InitializeCommands()
		{
			PickQuestionCommand = new RelayCommand(() => PickQuestionOrAction(TaskType.Question));
			PickActionCommand = new RelayCommand(() => PickQuestionOrAction(TaskType.Action));
			// Only loads the standings into GameStandings; no RefreshGame follows.
			ShowCurrentStandingsCommand = new RelayCommand(() => GameStandings = GameController.GetGameStandings());
			CompleteTaskCommand = new RelayCommand(OnCompleteTaskCommand);
			// Can execute only while the controller reports skipping as enabled; RefreshGame
			// raises CanExecuteChanged so the button follows that state.
			SkipTaskCommand = new RelayCommand(OnSkipTaskCommand, () => IsSkipEnabled);
			SurrenderCommand = new RelayCommand(OnSurrenderCommand);
			ToggleTaskVisibilityCommand = new RelayCommand(OnToggleTaskVisibilityCommand);
			RemoveAdCommand = new RelayCommand(OnRemoveAdCommand);
		}

		/// <summary>
		/// Stored properties are reassigned so their setters notify. Computed properties have no
		/// setters, so notifications are raised for them by hand.
		/// </summary>
		private void RefreshGame()
		{
			CurrentGame = GameController.CurrentGame;
			CommonSettings = CommonSettingsController.GetCommonSettings();
			IsTimerAvailable = GamePropertiesController.IsTimerAvailable();
			StandingsVisible = GamePropertiesController.StandingsVisible();
			RaisePropertyChanged(() => CurrentPlayerName);
			RaisePropertyChanged(() => SkipText);
			RaisePropertyChanged(() => IsSkipVisible);
			RaisePropertyChanged(() => IsSkipEnabled);
			RaisePropertyChanged(() => IsRetireVisible);
			RaisePropertyChanged(() => ShowAd);
			RaisePropertyChanged(() => RemoveAdVisible);
			((RelayCommand)SkipTaskCommand).RaiseCanExecuteChanged();
		}

		private void PickQuestionOrAction(TaskType taskType)
		{
			GameController.PickQuestionOrAction(taskType);
			RefreshGame();
		}

		private void OnCompleteTaskCommand()
		{
			GameController.CompleteCurrentTask();
			RefreshGame();
		}

		private void OnSkipTaskCommand()
		{
			GameController.SkipCurrentTask();
			RefreshGame();
		}

		private void OnSurrenderCommand()
		{
			GameController.Surrender();
			RefreshGame();
		}

		/// <summary>
		/// async void because the command cannot await. The notifications run only after the
		/// purchase flow and license check finish, so the ad disappears once the flag has changed.
		/// </summary>
		private async void OnRemoveAdCommand()
		{
			await _marketplaceController.RemoveAd();
			RaisePropertyChanged(() => ShowAd);
			RaisePropertyChanged(() => RemoveAdVisible);
		}

		private void OnToggleTaskVisibilityCommand()
		{
			// When the confirmation is turned off, the toggle happens immediately.
			if (!CommonSettings.ShowToggleTaskVisibilityConfirm)
			{
				ToggleTaskVisibility();
				return;
			}

			// The popup view model's checkbox state is reset so an earlier choice does not carry
			// over.
			var popupViewModel = ServiceLocator.Current.GetInstance<IToggleTaskVisibilityPopupViewModel>();
			popupViewModel.Task = GamePropertiesController.GetCurrentTask();
			popupViewModel.DoNotShowMessageAgain = false;

			var messagePrompt = new MessagePrompt
			{
				IsCancelVisible = true,
				VerticalAlignment = VerticalAlignment.Center,
				Body = new ToggleTaskVisibilityPopupControl { DataContext = popupViewModel }
			};

			// The custom template is applied only if that resource exists; otherwise the prompt
			// keeps its default look.
			var controlTemplate = XamlResourceHelper.GetResourceFromMergedDictionaries<ControlTemplate>("MsgPromptNoBorderWithOkButton");
			if (controlTemplate != null)
			{
				messagePrompt.Template = controlTemplate;
			}

			// Only the OK result toggles the task, and the opt-out is saved before the toggle.
			// Cancel leaves both the task and the setting unchanged.
			messagePrompt.Completed += (sender, args) =>
				{
					if (args.PopUpResult == PopUpResult.Ok)
					{
						if (popupViewModel.DoNotShowMessageAgain)
						{
							CommonSettingsController.UpdateCommonSetting(x => x.ShowToggleTaskVisibilityConfirm = false);
						}

						ToggleTaskVisibility();
					}
				};

			messagePrompt.Show();
		}

		/// <summary>
		/// If the controller throws CannotMakeInvisibleAllTasksException, an error prompt is shown
		/// instead of the toggle. The page is refreshed in either case.
		/// </summary>
		private void ToggleTaskVisibility()
		{
			try
			{
				GameController.ToggleTaskVisibility();
			}
			catch (CannotMakeInvisibleAllTasksException)
			{
				var messagePrompt = new MessagePrompt
				{
					Message = AppResources.Error_CannotToggleTaskVisibilityNoMoreTasks,
					VerticalAlignment = VerticalAlignment.Center
				};

				var controlTemplate = XamlResourceHelper.GetResourceFromMergedDictionaries<ControlTemplate>("MsgPromptNoBorderWithOkButton");
				if (controlTemplate != null)
				{
					messagePrompt.Template = controlTemplate;
				}

				messagePrompt.Show();
			}

			RefreshGame();
		}

		#endregion
	}
}
