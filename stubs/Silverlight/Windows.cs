// Stand-in of the Silverlight runtime (System.Windows): the application, the element tree with
// names, DataContext and Loaded, and the message box. Nothing is laid out or drawn.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Markup;
using System.Windows.Threading;

namespace System.Windows
{
    public class DependencyObject
    {
        public Dispatcher Dispatcher { get { return Dispatcher.UI; } }
    }

    public class UIElement : DependencyObject
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
    }

    public class FrameworkElement : UIElement
    {
        object dataContext;
        internal Dictionary<string, object> Names;
        internal readonly List<XamlBinding> Bindings = new List<XamlBinding>();

        public string Name { get; set; }
        public object Tag { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public FrameworkElement Parent { get; internal set; }
        public event RoutedEventHandler Loaded;

        /// <summary>Inherited from the parent unless set here; setting it refreshes the bindings below.</summary>
        public object DataContext
        {
            get { return dataContext ?? (Parent == null ? null : Parent.DataContext); }
            set { dataContext = value; RefreshBindings(); }
        }

        public object FindName(string name)
        {
            for (FrameworkElement e = this; e != null; e = e.Parent)
                if (e.Names != null)
                    return e.Names.TryGetValue(name, out object found) ? found : null;
            return null;
        }

        internal virtual IEnumerable<FrameworkElement> LogicalChildren { get { return Enumerable.Empty<FrameworkElement>(); } }

        internal void RefreshBindings()
        {
            foreach (XamlBinding binding in Bindings)
                binding.Refresh();
            foreach (FrameworkElement child in LogicalChildren)
                child.RefreshBindings();
        }

        internal void RaiseLoaded()
        {
            foreach (FrameworkElement child in LogicalChildren.ToList())
                child.RaiseLoaded();
            Loaded?.Invoke(this, new RoutedEventArgs());
        }

        internal void Adopt(object child)
        {
            if (child is FrameworkElement element)
            {
                element.Parent = this;
                element.RefreshBindings();
            }
        }
    }

    public class StartupEventArgs : EventArgs
    {
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception exception, bool handled)
        {
            ExceptionObject = exception;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class Application
    {
        UIElement rootVisual;

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public event EventHandler<StartupEventArgs> Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>The page on screen; it is loaded as soon as it is set.</summary>
        public UIElement RootVisual
        {
            get { return rootVisual; }
            set
            {
                // Here Loaded is raised at once inside this setter, children before their parent.
                // Silverlight raises Loaded later, after layout.
                rootVisual = value;
                (value as FrameworkElement)?.RaiseLoaded();
            }
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            // "/Assembly;component/Path.xaml": the XAML is embedded in the component's assembly under Path.
            string path = resourceLocator.OriginalString;
            path = path.Substring(path.IndexOf(";component/", StringComparison.Ordinal) + 11);
            using (IO.Stream stream = component.GetType().Assembly.GetManifestResourceStream(path))
            using (IO.StreamReader reader = new IO.StreamReader(stream))
                XamlReader.Load(reader.ReadToEnd(), component);
        }

        internal void RaiseStartup() { Startup?.Invoke(this, new StartupEventArgs()); }

        internal void RaiseExit() { Exit?.Invoke(this, EventArgs.Empty); }

        internal static void RaiseUnhandledException(Exception exception)
        {
            ApplicationUnhandledExceptionEventArgs args = new ApplicationUnhandledExceptionEventArgs(exception, false);
            Current?.UnhandledException?.Invoke(Current, args);
            if (!args.Handled)
                Console.Error.WriteLine("Unhandled exception: " + exception);
        }
    }

    public sealed class Deployment : DependencyObject
    {
        public static Deployment Current { get; } = new Deployment();
    }

    public static class MessageBox
    {
        public static void Show(string messageBoxText)
        {
            // Only writes the text to the console and returns at once. Silverlight shows a modal
            // dialog that blocks until it is closed.
            Console.WriteLine("MessageBox: " + messageBoxText);
        }
    }
}

namespace System.Windows.Threading
{
    /// <summary>The one UI thread: queued actions run there in order.</summary>
    public sealed class Dispatcher
    {
        internal static readonly Dispatcher UI = new Dispatcher();
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;

        Dispatcher()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        public bool CheckAccess() { return Thread.CurrentThread == thread; }

        /// <summary>
        /// Returns nothing in this stub, whereas Silverlight's BeginInvoke returns a
        /// DispatcherOperation.
        /// </summary>
        public void BeginInvoke(Action action) { queue.Add(action); }

        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        internal void Invoke(Action action)
        {
            ManualResetEventSlim done = new ManualResetEventSlim();
            BeginInvoke(() => { try { action(); } finally { done.Set(); } });
            done.Wait();
        }

        void Run()
        {
            foreach (Action action in queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception e) { Application.RaiseUnhandledException(e); }
            }
        }
    }
}

namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        public static HtmlWindow Window { get; } = new HtmlWindow();
    }

    public sealed class HtmlWindow
    {
        public object Eval(string code)
        {
            // Prints the code and always returns null. Silverlight runs the script in the page and
            // returns its result.
            Console.WriteLine("Eval: " + code);
            return null;
        }

        public void Navigate(Uri navigateToUri, string target)
        {
            // Only prints the address and target. Silverlight's Navigate opens the address in the
            // browser.
            Console.WriteLine("Navigate: " + navigateToUri + " " + target);
        }
    }
}
