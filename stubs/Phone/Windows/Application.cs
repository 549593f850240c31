// Stand-in for Silverlight's System.Windows.Application and ResourceDictionary: the current
// application, its resources (with the phone's theme resource that the code reads: the dark theme's
// background colour), its root visual, the UI thread's unhandled exceptions, and
// LoadComponent (the XAML stand-in's run-time loader, see Markup/XamlLoader.cs).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Interop;
using System.Windows.Markup;

namespace System.Windows
{
    public class Application
    {
        public Application()
        {
            Current = this;
            Resources = new ResourceDictionary();
            Resources["PhoneBackgroundColor"] = Media.Colors.Black;
            Host = new SilverlightHost();
        }

        public static Application Current { get; private set; }

        public ResourceDictionary Resources { get; set; }

        public SilverlightHost Host { get; private set; }

        /// <summary>The objects App.xaml lists there (its PhoneApplicationService).</summary>
        public System.Collections.IList ApplicationLifetimeObjects { get; } = new List<object>();

        public UIElement RootVisual { get; set; }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>Builds the element tree of the markup at the given component URI onto the component.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, resourceLocator);
        }

        /// <summary>Hands an exception of the UI thread to UnhandledException; true if a handler marked it handled.</summary>
        internal static bool RaiseUnhandled(Exception e)
        {
            var app = Current;
            if (app == null || app.UnhandledException == null) return false;
            var args = new ApplicationUnhandledExceptionEventArgs(e, false);
            app.UnhandledException(app, args);
            return args.Handled;
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class ResourceDictionary : DependencyObject
    {
        private readonly Dictionary<object, object> _items = new Dictionary<object, object>();
        private Uri _source;

        public ResourceDictionary() { MergedDictionaries = new Collection<ResourceDictionary>(); }

        public Collection<ResourceDictionary> MergedDictionaries { get; private set; }

        /// <summary>Setting it loads the resources of that markup into this dictionary.</summary>
        public Uri Source
        {
            get { return _source; }
            set { _source = value; XamlLoader.Load(this, value); }
        }

        public int Count { get { return _items.Count; } }

        public object this[object key]
        {
            get
            {
                object value;
                if (_items.TryGetValue(key, out value)) return value;
                for (int i = MergedDictionaries.Count - 1; i >= 0; i--)
                    if (MergedDictionaries[i].Contains(key)) return MergedDictionaries[i][key];
                return null;
            }
            set { _items[key] = value; }
        }

        public void Add(object key, object value) { _items.Add(key, value); }

        public bool Contains(object key)
        {
            if (_items.ContainsKey(key)) return true;
            foreach (var d in MergedDictionaries) if (d.Contains(key)) return true;
            return false;
        }

        public bool Remove(object key) { return _items.Remove(key); }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public SilverlightHost() { Content = new Content(); }
        public Content Content { get; private set; }
    }

    /// <summary>The screen: WVGA (480x800) unless a test or the host sets the scale factor.</summary>
    public class Content
    {
        public int ScaleFactor { get; set; } = 100;
        public double ActualWidth { get { return 480; } }
        public double ActualHeight { get { return 800; } }
    }
}
