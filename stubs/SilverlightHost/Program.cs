// Stand-in of the Silverlight browser plug-in: loads an app's assembly, starts its Application on
// the UI thread and lets a person use it from a terminal (show, click, sleep on standard input).
// MessageBox, Eval, Navigate and ChildWindow lines are printed by the runtime stand-in as they happen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace SilverlightHost
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: SilverlightHost.exe <app .dll> [--mic in.wav] [--speaker out.raw] [--camera picture] [--deny-mic]");
                return 2;
            }
            for (int i = 1; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--mic": Silverlight.Devices.Microphone = args[++i]; break;
                    case "--speaker": Silverlight.Devices.Speaker = args[++i]; break;
                    case "--camera": Silverlight.Devices.Camera = args[++i]; break;
                    case "--deny-mic": Silverlight.Devices.DenyAccess = true; break;
                }
            }
            Type appType = Assembly.LoadFrom(args[0]).GetTypes().First(t => t.IsSubclassOf(typeof(Application)));
            Application app = null;
            Deployment.Current.Dispatcher.Invoke(() =>
            {
                app = (Application)Activator.CreateInstance(appType);
                app.RaiseStartup();
            });
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] command = line.Trim().Split(new[] { ' ' }, 2);
                switch (command[0])
                {
                    case "show":
                        Deployment.Current.Dispatcher.Invoke(() => Show(app));
                        break;
                    case "click":
                        Deployment.Current.Dispatcher.Invoke(() => Click(app, command.Length > 1 ? command[1] : ""));
                        break;
                    case "sleep":
                        Thread.Sleep(int.Parse(command[1]));
                        break;
                    case "":
                        break;
                    default:
                        Console.WriteLine("Unknown command: " + line + " (show, click <name or content>, sleep <ms>)");
                        break;
                }
            }
            Deployment.Current.Dispatcher.Invoke(() => app.RaiseExit());
            // The app's connections may still hold threads open, and Mono's Environment.Exit can
            // spin on one that waits for a service call in flight, so the process ends at once.
            Console.Out.Flush();
            _exit(0);
            return 0;
        }

        [DllImport("libc")]
        static extern void _exit(int status);

        /// <summary>The open ChildWindow's elements first, then the page's.</summary>
        static IEnumerable<FrameworkElement> Screen(Application app)
        {
            return ChildWindow.OpenWindows.SelectMany(Tree).Concat(Tree(app.RootVisual as FrameworkElement));
        }

        static IEnumerable<FrameworkElement> Tree(FrameworkElement element)
        {
            if (element == null) return Enumerable.Empty<FrameworkElement>();
            return new[] { element }.Concat(element.LogicalChildren.SelectMany(Tree));
        }

        static void Show(Application app)
        {
            foreach (FrameworkElement element in Screen(app))
            {
                object content = (element as ContentControl)?.Content as string ?? (element as ChildWindow)?.Title;
                string text = ((element as TextBlock)?.Text ?? content as string)?.Replace("\n", " ");
                if (element.Name == null && text == null) continue;
                string state = element is Control control && !control.IsEnabled ? " disabled" : "";
                Console.WriteLine((element.Name ?? text) + " " + element.GetType().Name + " " + text + state);
            }
        }

        /// <summary>While a ChildWindow is open, only its own buttons can be pressed.</summary>
        static void Click(Application app, string target)
        {
            IEnumerable<FrameworkElement> scope = ChildWindow.OpenWindows.Count > 0 ? Tree(ChildWindow.OpenWindows.Last()) : Screen(app);
            ButtonBase button = scope.OfType<ButtonBase>().FirstOrDefault(b => b.Name == target || (b.Content as string) == target);
            if (button == null)
                Console.WriteLine("No button: " + target);
            else
                button.Press();
        }
    }
}
