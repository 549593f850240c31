// Stand-in for Microsoft.Phone.Controls.WebBrowser. It does no network work: Navigate(Uri) prints
// the address it would open; NavigateToString keeps the document. It runs no JavaScript engine, only
// the two script forms the project's own documents use: a body onload of window.external.notify(…)
// (string literals and navigator.userAgent joined by +) raises ScriptNotify, and InvokeScript of a
// document function of the form "function Name() { return <literal>; }" answers that literal. Any
// other script fails as the phone's browser fails on a script error (error 80020006).
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace Microsoft.Phone.Controls
{
    public class NavigatingEventArgs : System.ComponentModel.CancelEventArgs
    {
        internal NavigatingEventArgs(Uri uri) { Uri = uri; }
        public Uri Uri { get; private set; }
    }

    public class NotifyEventArgs : EventArgs
    {
        internal NotifyEventArgs(string value) { Value = value; }
        public string Value { get; private set; }
    }

    public class WebBrowser : Control
    {
        /// <summary>navigator.userAgent of this browser.</summary>
        public const string UserAgent = "Mozilla/5.0 (compatible; MSIE 10.0; Windows Phone 8.0; Trident/6.0; IEMobile/10.0; ARM; Touch; stand-in)";

        private string _document;

        public bool IsScriptEnabled { get; set; }
        public Uri Source { get; private set; }

        /// <summary>The document shown (given to NavigateToString), or null.</summary>
        public string Document { get { return _document; } }

        public event EventHandler<NavigatingEventArgs> Navigating;
        public event LoadCompletedEventHandler LoadCompleted;
        public event EventHandler<NotifyEventArgs> ScriptNotify;

        public void Navigate(Uri uri)
        {
            var args = new NavigatingEventArgs(uri);
            if (Navigating != null) Navigating(this, args);
            if (args.Cancel) return;
            Source = uri;
            _document = null;
            Console.WriteLine("WebBrowser: would open {0}", uri);
        }

        public void NavigateToString(string html)
        {
            _document = html;
            Source = null;
            Dispatcher.Post(() =>
            {
                if (_document != html) return;
                var onload = Regex.Match(html, "<body[^>]*\\sonload\\s*=\\s*\"([^\"]*)\"", RegexOptions.IgnoreCase);
                var notify = Regex.Match(WebUtility.HtmlDecode(onload.Groups[1].Value), @"window\.external\.notify\((.*)\)");
                if (IsScriptEnabled && notify.Success && ScriptNotify != null) ScriptNotify(this, new NotifyEventArgs(Evaluate(notify.Groups[1].Value)));
                if (LoadCompleted != null) LoadCompleted(this, new NavigationEventArgs(null, null));
            });
        }

        public object InvokeScript(string scriptName, params string[] args)
        {
            var function = _document == null || !IsScriptEnabled ? Match.Empty : Regex.Match(_document,
                @"function\s+" + Regex.Escape(scriptName) + @"\s*\(\s*\)\s*\{\s*return\s+(""[^""]*""|'[^']*'|[-\w.]+)\s*;?\s*\}");
            if (!function.Success) throw new SystemException("An unknown error has occurred. Error: 80020006.");
            return Evaluate(function.Groups[1].Value);
        }

        private static string Evaluate(string expression)
        {
            return string.Concat(expression.Split('+').Select(t => t.Trim()).Select(t =>
                t == "navigator.userAgent" ? UserAgent
                : t.Length > 1 && (t[0] == '\'' || t[0] == '"') ? t.Substring(1, t.Length - 2)
                : Regex.IsMatch(t, @"^-?[\d.]+$") ? t
                : throw new SystemException("An unknown error has occurred. Error: 80020006.")));
        }
    }
}
