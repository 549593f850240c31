using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using braleTo.QuestionAction.Contracts.Entities.Games;
using braleTo.QuestionAction.Contracts.Entities.Tasks;
using braleTo.QuestionAction.UserControls;
using Coding4Fun.Toolkit.Controls;
using Microsoft.Phone.Controls;
using Xunit;

namespace QuestionAction.Tests
{
    [Collection("Storage")]
    public class PopupTests
    {
        private sealed class Command : ICommand
        {
            public int Runs;
            public event EventHandler CanExecuteChanged;
            public bool CanExecute(object parameter) { return true; }
            public void Execute(object parameter) { Runs++; }
        }

        /// <summary>The members of the task page's view model that the task editor binds to.</summary>
        private sealed class TaskPage : INotifyPropertyChanged
        {
            private bool _hasEditErrors;
            public event PropertyChangedEventHandler PropertyChanged;
            public Task CurrentTask { get; set; }
            public Command EditTaskOkCommand { get; } = new Command();
            public Command EditTaskCancelCommand { get; } = new Command();
            public bool HasEditErrors
            {
                get { return _hasEditErrors; }
                set { _hasEditErrors = value; PropertyChanged(this, new PropertyChangedEventArgs("HasEditErrors")); }
            }
        }

        private static T[] Elements<T>(UIElement root)
        {
            var panel = root as Panel;
            var content = root as ContentControl;
            var children = panel != null ? panel.Children.ToArray() : content != null && content.Content is UIElement ? new[] { (UIElement)content.Content } : new UIElement[0];
            return new[] { root }.OfType<T>().Concat(children.SelectMany(Elements<T>)).ToArray();
        }

        [Fact]
        public void PromptBodiesBindToThePageShownOrTheirOwnDataContext()
        {
            new Application();
            var frame = new PhoneApplicationFrame();
            Application.Current.RootVisual = frame;
            var viewModel = new TaskPage { CurrentTask = new Task { Description = "Sing a song" } };
            frame.Content = new PhoneApplicationPage { DataContext = viewModel, Content = new Grid() };

            var prompt = new MessagePrompt { IsCancelVisible = true, Body = new TaskUserControl() };
            prompt.Show();
            Dispatcher.Run();
            Assert.Same(prompt, MessagePrompt.Current);
            var body = (TaskUserControl)prompt.Body;
            Assert.Equal("Sing a song", Elements<TextBox>(body).Single().Text);
            var error = Elements<TextBlock>(body).Single(t => t.Text.Contains("10 to 100"));
            Assert.Equal(Visibility.Collapsed, error.Visibility);
            viewModel.HasEditErrors = true;
            Assert.Equal(Visibility.Visible, error.Visibility);
            Elements<Button>(body).Single(b => (string)b.Content == "OK").RaiseTap();
            Assert.Equal(1, viewModel.EditTaskOkCommand.Runs);

            PopUpResult? result = null;
            prompt.Completed += (s, e) => result = e.PopUpResult;
            prompt.OnCompleted(new PopUpEventArgs<string, PopUpResult> { PopUpResult = PopUpResult.Cancelled });
            Assert.Equal(PopUpResult.Cancelled, result);
            Assert.False(prompt.IsOpen);
            Assert.Null(MessagePrompt.Current);

            var info = new MessagePrompt { Body = new GameTypeInfoPopupControl { DataContext = GameType.Survival } };
            info.Show();
            Assert.StartsWith("Survival:", Elements<TextBlock>((UIElement)info.Body).Single().Text);
            info.Hide();
        }
    }
}
