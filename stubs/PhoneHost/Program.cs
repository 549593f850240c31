// Stand-in for the phone that runs the app (the start program, see DESIGN.md "The start: the phone host").
// It reads the app's manifest, constructs App, raises Launching and navigates to the start page; then it
// stands in for the screen and the touch: after each input line it prints the page shown, its DataContext's
// public properties (as "Path = value" lines; while the same page stays shown, the lines that changed) and
// any open prompt or message box. Input lines (stdin):
//   CommandName [argument]  executes that ICommand of the DataContext (argument: a path such as Players[1],
//                           or a literal for string, enum and Guid parameters), or taps the open prompt's
//                           button of that label
//   Path=value              sets a property (a text box, a check box, a list picker)
//                           (of the open prompt's body where it has a DataContext of its own)
//   ok | cancel             answers the open message box or prompt
//   back                    the hardware back key
//   deactivate | activate   leaves and resumes the app
//   wait N                  lets N seconds pass on the UI thread
// End of input closes the app.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using braleTo.QuestionAction;
using Coding4Fun.Toolkit.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace PhoneHost
{
    /// <summary>
    /// Drives the app from standard input in place of a phone's screen and keys. Main finds the
    /// start page in the manifest, then loops: it reads a line, acts on it through Input, drains
    /// the dispatcher with Dispatcher.Run and prints with Print, which compares against _shownPage
    /// and _shownLines. Commands and property sets reach the page's DataContext, or the open
    /// prompt's, by reflection and run on the UI thread through OnUiThread.
    /// </summary>
    internal static class Program
    {
        private static App _app;
        private static PhoneApplicationService _service;
        private static bool _closed;
        private static object _shownPage;
        private static HashSet<string> _shownLines = new HashSet<string>();

        private static int Main()
        {
            // Every culture is fixed to invariant, so numbers and dates are printed and parsed the
            // same on any machine, whereas a phone runs with its user's culture.
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
            MessageBox.Answer = AnswerMessageBox;
            var manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "WMAppManifest.xml"));
            var startPage = (string)manifest.Descendants().First(e => e.Name.LocalName == "DefaultTask").Attribute("NavigationPage");
            try
            {
                _app = new App();
                _service = _app.ApplicationLifetimeObjects.OfType<PhoneApplicationService>().Single();
                _service.Closing += (sender, e) => _closed = true;
                _service.RaiseLaunching();
                _app.RootFrame.Navigate(new Uri("/" + startPage, UriKind.Relative));
                Dispatcher.Run();
                Print();
                string line;
                while (!_closed && (line = ReadLine()) != null)
                {
                    if (line.Length == 0 || line.StartsWith("#")) continue;
                    Input(line);
                    Dispatcher.Run();
                    if (!_closed) Print();
                }
                // When input ends with the app still open, Closing is raised as on a normal exit,
                // so the app's closing handlers run even though no back key was pressed.
                if (!_closed) _service.RaiseClosing();
                Dispatcher.Run();
            }
            catch (Exception e)
            {
                Console.WriteLine("the app stopped: " + e);
                return 1;
            }
            Console.WriteLine("app closed");
            return 0;
        }

        private static string ReadLine()
        {
            var line = Console.In.ReadLine();
            if (line != null) Console.WriteLine("> " + line);
            return line == null ? null : line.Trim();
        }

        private static object DataContext
        {
            get { var page = _app.RootFrame.Content as FrameworkElement; return page == null ? null : page.DataContext; }
        }

        /// <summary>The DataContext of the open prompt's body where it has one of its own (the hide-task question's).</summary>
        private static object PromptContext
        {
            get
            {
                var body = MessagePrompt.Current == null ? null : MessagePrompt.Current.Body as FrameworkElement;
                return body != null && body.DataContext != null && body.DataContext != DataContext ? body.DataContext : null;
            }
        }

        private static void Input(string line)
        {
            try
            {
                var words = line.Split(new[] { ' ' }, 2);
                int eq = line.IndexOf('=');
                if (line == "ok" || line == "cancel") AnswerPrompt(line == "ok");
                else if (line == "back") OnUiThread(_app.RootFrame.PressBackKey);
                else if (line == "deactivate") OnUiThread(_service.RaiseDeactivated);
                else if (line == "activate") OnUiThread(_service.RaiseActivated);
                else if (words[0] == "wait" && words.Length == 2) Dispatcher.Wait(TimeSpan.FromSeconds(double.Parse(words[1], CultureInfo.InvariantCulture)));
                else if (eq > 0) SetPath(line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim());
                else if (PromptButton(line) != null) OnUiThread(PromptButton(line).RaiseTap);
                else ExecuteCommand(words[0], words.Length > 1 ? words[1].Trim() : null);
            }
            catch (HostInputException e)
            {
                Console.WriteLine("? " + e.Message);
            }
        }

        /// <summary>Runs a tap's work on the UI thread, as the phone does: its exceptions go to the app's UnhandledException.</summary>
        private static void OnUiThread(Action action)
        {
            // The work is queued and Dispatcher.Run then processes it before the next input line
            // is read, so each input's effects are in place when the page is printed.
            Deployment.Current.Dispatcher.BeginInvoke(action);
            Dispatcher.Run();
        }

        #region Commands and paths

        private static void ExecuteCommand(string name, string argument)
        {
            var context = DataContext ?? throw new HostInputException("the page has no DataContext");
            var property = context.GetType().GetProperty(name);
            var command = property == null ? null : property.GetValue(context) as ICommand;
            if (command == null) throw new HostInputException("no command " + name + " on " + context.GetType().Name);
            var type = command.GetType();
            var parameterType = type.IsGenericType ? type.GetGenericArguments()[0] : null;
            object parameter = argument;
            if (parameterType != null && argument != null)
            {
                object value;
                parameter = TryResolve(context, argument, out value) && (value == null || parameterType.IsInstanceOfType(value))
                    ? value : ConvertText(argument, parameterType);
            }
            if (!command.CanExecute(parameter))
            {
                Console.WriteLine(name + " is disabled");
                return;
            }
            OnUiThread(() => command.Execute(parameter));
        }

        private static void SetPath(string path, string text)
        {
            var context = PromptContext ?? DataContext ?? throw new HostInputException("the page has no DataContext");
            int dot = path.LastIndexOf('.');
            var owner = dot < 0 ? context : Resolve(context, path.Substring(0, dot));
            var name = path.Substring(dot + 1);
            var property = owner == null ? null : owner.GetType().GetProperty(name);
            if (property == null || !property.CanWrite) throw new HostInputException("no settable property " + path);
            var value = ConvertText(text, property.PropertyType);
            OnUiThread(() => property.SetValue(owner, value));
        }

        private static bool TryResolve(object root, string path, out object value)
        {
            try { value = Resolve(root, path); return true; }
            catch (HostInputException) { value = null; return false; }
        }

        /// <summary>A path such as "TaskPackage.Tasks[0]" into the object.</summary>
        private static object Resolve(object root, string path)
        {
            var value = root;
            foreach (var part in path.Split('.'))
            {
                var m = Regex.Match(part, @"^(\w*)((?:\[\d+\])*)$");
                if (!m.Success || value == null) throw new HostInputException("no path " + path);
                if (m.Groups[1].Length > 0)
                {
                    var property = value.GetType().GetProperty(m.Groups[1].Value);
                    if (property == null || property.GetIndexParameters().Length > 0) throw new HostInputException("no path " + path);
                    value = property.GetValue(value);
                }
                foreach (Match index in Regex.Matches(m.Groups[2].Value, @"\d+"))
                {
                    var items = (value as IEnumerable)?.Cast<object>().ToList();
                    int i = int.Parse(index.Value);
                    if (items == null || i >= items.Count) throw new HostInputException("no item " + path);
                    value = items[i];
                }
            }
            return value;
        }

        private static object ConvertText(string text, Type type)
        {
            try
            {
                type = Nullable.GetUnderlyingType(type) ?? type;
                if (type == typeof(string) || type == typeof(object)) return text;
                if (type.IsEnum) return Enum.Parse(type, text, true);
                if (type == typeof(Guid)) return Guid.Parse(text);
                if (type == typeof(TimeSpan)) return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException || e is OverflowException)
            {
                throw new HostInputException("'" + text + "' is not a " + type.Name + (type.IsEnum ? " (" + string.Join(", ", Enum.GetNames(type)) + ")" : ""));
            }
        }

        #endregion

        #region Message boxes and prompts

        /// <summary>MessageBox.Show blocks the app's code until the user answers: the next input line answers it.</summary>
        private static MessageBoxResult AnswerMessageBox(string text, string caption, MessageBoxButton button)
        {
            Console.WriteLine("message box: " + (string.IsNullOrEmpty(caption) ? "" : "[" + caption + "] ") + text
                              + (button == MessageBoxButton.OKCancel ? "  (ok / cancel)" : "  (ok)"));
            while (true)
            {
                var line = ReadLine();
                if (line == null) return MessageBoxResult.None;
                if (line == "ok") return MessageBoxResult.OK;
                if (line == "cancel" && button == MessageBoxButton.OKCancel) return MessageBoxResult.Cancel;
                Console.WriteLine("? the message box waits: " + (button == MessageBoxButton.OKCancel ? "ok or cancel" : "ok"));
            }
        }

        private static void AnswerPrompt(bool ok)
        {
            var prompt = MessagePrompt.Current;
            if (prompt == null) throw new HostInputException("no message box or prompt is open");
            if (ok ? !HasOkButton(prompt) : !prompt.IsCancelVisible)
                throw new HostInputException("this prompt has no " + (ok ? "ok" : "cancel") + " button: use the commands of its body");
            OnUiThread(() => prompt.OnCompleted(new PopUpEventArgs<string, PopUpResult> { PopUpResult = ok ? PopUpResult.Ok : PopUpResult.Cancelled }));
        }

        /// <summary>A prompt given the theme's MsgPromptNoOkButton template has its buttons in its body.</summary>
        private static bool HasOkButton(MessagePrompt prompt)
        {
            return prompt.Template == null || prompt.Template != Application.Current.Resources["MsgPromptNoOkButton"];
        }

        #endregion

        #region Printing

        /// <summary>The page and its DataContext's properties, one "Path = value" line each; while the same page stays, only the lines that changed.</summary>
        private static void Print()
        {
            var page = _app.RootFrame.Content;
            if (page == null)
            {
                Console.WriteLine("(no page)");
                return;
            }
            var context = DataContext;
            var lines = ContextLines(context);
            bool samePage = page == _shownPage;
            Console.WriteLine("== " + page.GetType().Name + "  " + _app.RootFrame.CurrentSource + (samePage ? "  (what changed)" : ""));
            foreach (var line in samePage ? lines.Where(l => !_shownLines.Contains(l)) : lines) Console.WriteLine("  " + line);
            if (context == null && !samePage) // a page of text only, such as how to play
                foreach (var text in Elements(((ContentControl)page).Content).OfType<TextBlock>()) Console.WriteLine("  | " + text.Text);
            var paths = new HashSet<string>(lines.Select(l => l.Substring(0, l.IndexOf(" = "))));
            if (samePage) foreach (var gone in _shownLines.Where(l => !paths.Contains(l.Substring(0, l.IndexOf(" = "))))) Console.WriteLine("  (gone) " + gone);
            if (context != null && !samePage)
            {
                var commands = Properties(context.GetType())
                    .Where(p => typeof(ICommand).IsAssignableFrom(p.PropertyType))
                    .Select(p => new { p.Name, Command = p.GetValue(context) as ICommand })
                    .Where(c => c.Command != null)
                    .Select(c => c.Name + (c.Command.GetType().IsGenericType ? " <" + c.Command.GetType().GetGenericArguments()[0].Name + ">" : ""));
                Console.WriteLine("  commands: " + string.Join(", ", commands));
            }
            _shownPage = page;
            _shownLines = new HashSet<string>(lines);
            var prompt = MessagePrompt.Current;
            if (prompt != null)
            {
                var buttons = string.Join(" / ", new[] { HasOkButton(prompt) ? "ok" : null, prompt.IsCancelVisible ? "cancel" : null }.Where(b => b != null));
                Console.WriteLine("prompt: " + (prompt.Message ?? "") + (prompt.Body == null ? "" : "[" + prompt.Body.GetType().Name + "]")
                                  + (buttons.Length > 0 ? "  (" + buttons + ")" : "  (its body's commands)"));
                foreach (var text in Elements(prompt.Body).OfType<TextBlock>().Where(t => !string.IsNullOrEmpty(t.Text))) Console.WriteLine("  | " + text.Text);
                foreach (var button in PromptButtons) Console.WriteLine("  [" + button.Content + "]");
                foreach (var line in ContextLines(PromptContext)) Console.WriteLine("  " + line);
            }
        }

        private static List<string> ContextLines(object context)
        {
            var lines = new List<string>();
            if (context != null)
                foreach (var property in Properties(context.GetType()).Where(p => !typeof(ICommand).IsAssignableFrom(p.PropertyType)))
                    Lines(lines, property.Name, Get(property, context), 0);
            return lines;
        }

        /// <summary>An element and its children, as far as they are visible.</summary>
        private static IEnumerable<object> Elements(object element)
        {
            var ui = element as UIElement;
            if (ui != null && ui.Visibility != Visibility.Visible) return new object[0];
            var children = element is Panel ? ((Panel)element).Children.Cast<object>()
                : element is ContentControl ? new[] { ((ContentControl)element).Content }
                : element is Border ? new object[] { ((Border)element).Child } : new object[0];
            return new[] { element }.Concat(children.SelectMany(Elements));
        }

        /// <summary>The buttons of the open prompt's body.</summary>
        private static IEnumerable<Button> PromptButtons
        {
            get { return MessagePrompt.Current == null ? new Button[0] : Elements(MessagePrompt.Current.Body).OfType<Button>(); }
        }

        private static Button PromptButton(string label)
        {
            return PromptButtons.FirstOrDefault(b => label.Equals(b.Content as string, StringComparison.OrdinalIgnoreCase));
        }

        private static PropertyInfo[] Properties(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0 && p.CanRead).ToArray();
        }

        private static object Get(PropertyInfo property, object owner)
        {
            try { return property.GetValue(owner); }
            catch (TargetInvocationException e) { return "(" + e.InnerException.GetType().Name + ")"; }
        }

        private static bool IsScalar(object value)
        {
            var type = value.GetType();
            return value is string || type.IsPrimitive || type.IsEnum || value is Guid || value is DateTime || value is TimeSpan || value is decimal;
        }

        private static string Scalar(object value)
        {
            return value == null ? "null" : value is IFormattable ? ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture) : value.ToString();
        }

        /// <summary>Scalars as "Path = value"; collections item by item with their index, each item on one line;
        /// objects member by member, on one line from the third level on.</summary>
        private static void Lines(List<string> lines, string path, object value, int depth)
        {
            if (value == null || IsScalar(value) || value is DependencyObject)
            {
                lines.Add(path + " = " + (value is DependencyObject ? value.GetType().Name : Scalar(value)));
            }
            else if (value is IEnumerable)
            {
                var items = ((IEnumerable)value).Cast<object>().ToList();
                lines.Add(path + ".Count = " + items.Count);
                for (int i = 0; i < items.Count; i++) lines.Add(path + "[" + i + "] = " + Brief(items[i]));
            }
            else if (depth >= 2)
            {
                lines.Add(path + " = " + Brief(value));
            }
            else
            {
                foreach (var property in Properties(value.GetType())) Lines(lines, path + "." + property.Name, Get(property, value), depth + 1);
            }
        }

        private static string Brief(object value)
        {
            if (value == null || IsScalar(value)) return Scalar(value);
            return "{ " + string.Join(", ", Properties(value.GetType()).Select(p =>
            {
                var v = Get(p, value);
                return p.Name + "=" + (v == null || IsScalar(v) ? Scalar(v) : v is IEnumerable ? "(" + ((IEnumerable)v).Cast<object>().Count() + " items)" : v.GetType().Name);
            })) + " }";
        }

        #endregion

        private sealed class HostInputException : Exception
        {
            public HostInputException(string message) : base(message) { }
        }
    }
}
