/*
 * Declares bindable state for browsing albums: the collection, the selected album and its index,
 * plus commands to flick or step between albums and to rate, unlock or edit one.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using braleTo.QuestionAction.Entities;

namespace braleTo.QuestionAction.ViewModels
{
    public interface IAlbumsViewModel : IRefreshableViewModel
    {
        ObservableCollection<TaskPackageNPC> Albums { get; set; }
        TaskPackageNPC SelectedAlbum { get; set; }
        int SelectedAlbumIndex { get; set; }

        ICommand OnFlickCommand { get; set; }
        ICommand GotoPreviousAlbumCommand { get; set; }
        ICommand GotoNextAlbumCommand { get; set; }
        ICommand RateGameCommand { get; set; }
        ICommand UnlockAlbumCommand { get; set; }
        ICommand EditAlbumCommand { get; set; }
    }
}
