/*
 * Presents the game's task packages as a browsable list of albums with a current selection.
 * Refresh asks the rate repository whether the game has been rated, loads packages from the task
 * repository with that flag, keeps the non-premium ones (all of them when GameConstants.WP8 is
 * set), and resets the selection to the first. The previous and next commands, also driven by
 * horizontal flicks, find the selected album by its Code and move SelectedAlbumIndex to a
 * neighbour; after each move the commands' can-execute state is raised again so bound controls
 * update. Other commands rate the app, unlock the selected album or open it for editing.
 */
namespace braleTo.QuestionAction.ViewModels
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Windows.Input;
	using braleTo.QuestionAction.Controllers;
	using braleTo.QuestionAction.Core.Repositories;
	using braleTo.QuestionAction.Entities;
	using braleTo.QuestionAction.Contracts.Entities.Views;
	using GalaSoft.MvvmLight.Command;
	using GalaSoft.MvvmLight.Threading;
	using Microsoft.Phone.Controls;
	using CommonServiceLocator;

	#endregion

	public class AlbumsViewModel : QuestionActionViewModelBase, IAlbumsViewModel, IRefreshableViewModel
	{
		#region Fields

		private readonly ITaskRepository _taskRepository;
		private readonly IGameController _gameController;
		private readonly IMarketplaceController _marketplaceController;
		private readonly INavigationController _navigationController;

		/// <summary>
		/// Replaced by a new collection on every Refresh rather than edited in place.
		/// </summary>
		private ObservableCollection<TaskPackageNPC> _albums;
		private TaskPackageNPC _selectedAlbum;
		private int _selectedAlbumIndex;

		#endregion

		public AlbumsViewModel(ITaskRepository taskRepository, IGameController gameController, IMarketplaceController marketplaceController, INavigationController navigationController)
		{
			this._taskRepository = taskRepository;
			this._gameController = gameController;
			this._marketplaceController = marketplaceController;
			this._navigationController = navigationController;

			// Commands are created here so they exist before the view binds to them.
			InitializeCommands();
		}

		private void InitializeCommands()
		{
			OnFlickCommand = new RelayCommand<FlickGestureEventArgs>(
				OnFlick);
			GotoNextAlbumCommand = new RelayCommand(
				GotoNextAlbum,
				CanGotoNextAlbum);
			GotoPreviousAlbumCommand = new RelayCommand(
				GotoPreviousAlbum,
				CanGotoPreviousAlbum);
			RateGameCommand = new RelayCommand(RateGame);
			UnlockAlbumCommand = new RelayCommand(UnlockAlbum);
			EditAlbumCommand = new RelayCommand(EditAlbum);
		}

		private void EditAlbum()
		{
			if (SelectedAlbum != null && !string.IsNullOrEmpty(SelectedAlbum.Code))
			{
				// The package view model gets the code before navigation, so the TaskPackage view
				// opens on this album; an album with an empty code does nothing.
				ServiceLocator.Current.GetInstance<ITaskPackageViewModel>().PackageCode = SelectedAlbum.Code;
				_navigationController.NavigateTo(ViewName.TaskPackage);
			}
		}

		private void UnlockAlbum()
		{
			if (SelectedAlbum != null)
			{
				_marketplaceController.UnlockAlbum(SelectedAlbum.Code);
			}
		}

		private void RateGame()
		{
			_marketplaceController.RateApp();
			// Only albums that open after rating and are still locked get unlocked, and this is
			// checked once RateApp returns.
			if (SelectedAlbum != null && SelectedAlbum.OpenedIfRated && SelectedAlbum.IsLocked)
			{
				_gameController.UnlockTaskPackage(SelectedAlbum.Code);
			}
			// Refresh reads HasRated again and rebuilds the list, so the selection goes back to
			// the first album.
			Refresh();
		}

		private void GotoPreviousAlbum()
		{
			for (int i = 0; i < Albums.Count; i++)
			{
				// Expects SelectedAlbum and Albums to be set, because the null guard is only in
				// CanGotoPreviousAlbum; with albums A, B, C and B selected, the index becomes 0.
				if (SelectedAlbum.Code.Equals(Albums[i].Code, StringComparison.OrdinalIgnoreCase))
				{
					SelectedAlbumIndex = i - 1;
					break;
				}
			}
			RaiseCanExecuteChanged();
		}

		/// <summary>
		/// The casts assume the command properties still hold the instances made in
		/// InitializeCommands; another ICommand assigned through the public setters would throw
		/// InvalidCastException here.
		/// </summary>
		private void RaiseCanExecuteChanged()
		{
			((RelayCommand<FlickGestureEventArgs>)OnFlickCommand).RaiseCanExecuteChanged();
			((RelayCommand)GotoNextAlbumCommand).RaiseCanExecuteChanged();
			((RelayCommand)GotoPreviousAlbumCommand).RaiseCanExecuteChanged();
		}

		private bool CanGotoPreviousAlbum()
		{
			bool result = false;
			if (SelectedAlbum != null && Albums != null)
			{
				for (int i = 0; i < Albums.Count; i++)
				{
					if (SelectedAlbum.Code.Equals(Albums[i].Code, StringComparison.OrdinalIgnoreCase))
					{
						// True unless the selected album is first; the result stays false when
						// nothing is selected or its Code is not in the list.
						result = i > 0;
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Go to next album.
		/// </summary>
		private void GotoNextAlbum()
		{
			for (int i = 0; i < Albums.Count; i++)
			{
				if (SelectedAlbum.Code.Equals(Albums[i].Code, StringComparison.OrdinalIgnoreCase))
				{
					SelectedAlbumIndex = i + 1;
					break;
				}
			}
			RaiseCanExecuteChanged();
		}

		/// <summary>
		/// Return flag of the ability to go to the next album.
		/// </summary>
		/// <returns>True if have next album.</returns>
		private bool CanGotoNextAlbum()
		{
			bool result = false;
			if (SelectedAlbum != null && Albums != null)
			{
				for (int i = 0; i < Albums.Count; i++)
				{
					if (SelectedAlbum.Code.Equals(Albums[i].Code, StringComparison.OrdinalIgnoreCase))
					{
						// With three albums, index 2 gives 2 < 2, which is false, so the last
						// album disables next.
						result = i < Albums.Count - 1;
						break;
					}
				}
			}
			return result;
		}

		private void OnFlick(FlickGestureEventArgs flickEventArgs)
		{
			// Only horizontal flicks count: positive velocity goes back, negative goes forward,
			// and zero does nothing.
			if (flickEventArgs.Direction == System.Windows.Controls.Orientation.Horizontal)
			{
				if (flickEventArgs.HorizontalVelocity > 0)
				{
					GotoPreviousAlbumCommand.Execute(null);
				}
				else if (flickEventArgs.HorizontalVelocity < 0)
				{
					GotoNextAlbumCommand.Execute(null);
				}
			}
		}

		#region Implementation of IRefreshableViewModel

		public void Refresh()
		{
			var rateRepository = ServiceLocator.Current.GetInstance<IRateRepository>();
			bool ratedGame = rateRepository.HasRated();
			Albums = FillPackages(_taskRepository.GetTaskPackages(ratedGame));
			// First throws InvalidOperationException when no package is left after FillPackages,
			// so at least one album must be available.
			SelectedAlbum = Albums.First();
			SelectedAlbumIndex = 0;
			RaiseCanExecuteChanged();
		}

		#endregion

		private ObservableCollection<TaskPackageNPC> FillPackages(IEnumerable<Contracts.Entities.Tasks.TaskPackage> taskPackages)
		{
			var albumsList = new List<TaskPackageNPC>();
			foreach (Contracts.Entities.Tasks.TaskPackage taskPackage in taskPackages)
			{
				// Premium packages are kept only when GameConstants.WP8 is true, and every kept
				// entry is marked IsSelected.
				if (!taskPackage.IsPremium || GameConstants.WP8)
				{
					TaskPackageNPC albumNPC = new TaskPackageNPC
					{
						Code = taskPackage.Code, 
						IsSelected = true, 
						OpenedIfRated = taskPackage.OpenedIfRated, 
						IsPremium = taskPackage.IsPremium, 
						IsLocked = taskPackage.IsLocked, 
						IsEditable = taskPackage.IsEditable
					};
					
					albumsList.Add(albumNPC);
				}
			}
			return new ObservableCollection<TaskPackageNPC>(albumsList);
		}

		#region Albums property

		/// <summary>
		/// Gets or sets the Albums.
		/// </summary>
		public ObservableCollection<TaskPackageNPC> Albums
		{
			get
			{
				return _albums;
			}

			set
			{
				if (_albums != value)
				{
					// CheckBeginInvokeOnUI assigns at once on the UI thread and otherwise queues
					// the work to the dispatcher, so from a background thread the field can still
					// hold the old collection when the setter returns.
					DispatcherHelper.CheckBeginInvokeOnUI(
					() =>
					{
						_albums = value;
						RaisePropertyChanged(() => Albums);
					});
				}
			}
		}

		#endregion

		#region SelectedAlbum property

		/// <summary>
		/// Gets or sets the SelectedAlbum.
		/// </summary>
		public TaskPackageNPC SelectedAlbum
		{
			get
			{
				return _selectedAlbum;
			}
			set
			{
				// Raises PropertyChanged even for an unchanged value and leaves SelectedAlbumIndex
				// alone; callers set the two separately.
				_selectedAlbum = value;
				RaisePropertyChanged(() => SelectedAlbum);
			}
		}

		#endregion

		#region SelectedAlbumIndex property

		/// <summary>
		/// Gets or sets the SelectedAlbumIndex.
		/// </summary>
		public int SelectedAlbumIndex
		{
			get
			{
				return _selectedAlbumIndex;
			}

			set
			{
				_selectedAlbumIndex = value;
				RaisePropertyChanged(() => SelectedAlbumIndex);
			}
		}

		#endregion

		#region OnFlickCommand property

		/// <summary>
		/// Gets or sets the OnFlickCommand.
		/// </summary>
		public ICommand OnFlickCommand
		{
			get;
			set;
		}

		#endregion

		#region GotoPreviousAlbumCommand property

		/// <summary>
		/// Gets or sets the GotoPreviousAlbumCommand.
		/// </summary>
		public ICommand GotoPreviousAlbumCommand
		{
			get;
			set;
		}

		#endregion

		#region GotoNextAlbumCommand property

		/// <summary>
		/// Gets or sets the GotoNextAlbumCommand.
		/// </summary>
		public ICommand GotoNextAlbumCommand
		{
			get;
			set;
		}

		#endregion

		#region RateGameCommand property

		/// <summary>
		/// Gets or sets the RateGameCommand.
		/// </summary>
		public ICommand RateGameCommand
		{
			get;
			set;
		}

		#endregion

		#region UnlockAlbumCommand property

		/// <summary>
		/// Gets or sets the UnlockAlbumCommand.
		/// </summary>
		public ICommand UnlockAlbumCommand
		{
			get;
			set;
		}

		#endregion

		#region EditAlbumCommand property

		/// <summary>
		/// Gets or sets the EditAlbumCommand.
		/// </summary>
		public ICommand EditAlbumCommand
		{
			get;
			set;
		}

		#endregion

	}
}
