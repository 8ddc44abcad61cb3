using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using Xunit;

// The gateway stand-in listens on the phones' fixed port, so one test runs at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>A program of the build run under mono, with its standard output collected.</summary>
    class Program : IDisposable
    {
        public static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        readonly Process process;
        readonly StringBuilder output = new StringBuilder();

        public Program(string exe, string arguments)
        {
            process = Process.Start(new ProcessStartInfo("mono", Path.Combine(Folder, exe) + " " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        public string Output { get { lock (output) return output.ToString(); } }

        public void Send(params string[] commands)
        {
            foreach (string command in commands) process.StandardInput.WriteLine(command);
        }

        /// <summary>Waits until the output holds the text.</summary>
        public void WaitFor(string text, int milliseconds = 15000)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!Output.Contains(text) && clock.ElapsedMilliseconds < milliseconds) Thread.Sleep(50);
            Assert.True(Output.Contains(text), "'" + text + "' not in:\n" + Output);
        }

        public void Dispose()
        {
            try { process.Kill(); process.WaitForExit(5000); } catch (InvalidOperationException) { }
        }
    }

    class Gateway : Program
    {
        public Gateway() : base("Gateway.exe", "") { WaitFor("Gateway listening"); }
    }

    /// <summary>A phone in the host: 001 (Webphone.dll) or 002 (SilverlightSIPClient.dll).</summary>
    class Phone : Program
    {
        public Phone(string app, string options = "") : base("SilverlightHost.exe", Path.Combine(Folder, app) + " " + options) { }

        /// <summary>Starts a phone and dismisses the trial notice with OK, as a user does.</summary>
        public static Phone Start(string app, string options = "")
        {
            Phone phone = new Phone(app, options);
            phone.WaitFor("ChildWindow opened: ");
            phone.Send("click OK");
            phone.WaitFor("ChildWindow closed");
            return phone;
        }

        /// <summary>The element's text on the screen (with " disabled" where it is), once it reads as expected or the time is up.</summary>
        public void Expect(string name, string expected, int milliseconds = 15000)
        {
            Stopwatch clock = Stopwatch.StartNew();
            string text;
            while ((text = Text(name)) != expected && clock.ElapsedMilliseconds < milliseconds) Thread.Sleep(200);
            Assert.Equal(expected, text);
        }

        public string Text(string name)
        {
            int start = Output.Length;
            Send("show");
            string prefix = "\n" + name + " ", shown = "";
            for (int i = 0; i < 200 && !shown.Contains(prefix); i++)
            {
                Thread.Sleep(25);
                shown = "\n" + Output.Substring(start);
            }
            Assert.Contains(prefix, shown);
            string line = shown.Substring(shown.IndexOf(prefix) + prefix.Length).Split('\r', '\n')[0];
            return line.Substring(line.IndexOf(' ') + 1);
        }
    }

    static class UI
    {
        /// <summary>Waits until the UI thread has run all that is queued.</summary>
        public static void Drain()
        {
            ManualResetEventSlim done = new ManualResetEventSlim();
            Deployment.Current.Dispatcher.BeginInvoke(done.Set);
            Assert.True(done.Wait(5000));
        }

        /// <summary>What the app reports of an exception that escapes an action on the UI thread; the UI thread goes on.</summary>
        public static string ReportOfUnhandledException(Action createApp)
        {
            return Capture(() =>
            {
                createApp();
                Deployment.Current.Dispatcher.BeginInvoke(() => { throw new InvalidOperationException("Broken \"quote\""); });
                Drain();
            });
        }

        /// <summary>What the action writes to the standard output and error.</summary>
        public static string Capture(Action action)
        {
            TextWriter output = Console.Out, error = Console.Error;
            StringWriter captured = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(captured));
            Console.SetError(TextWriter.Synchronized(captured));
            try { action(); Drain(); }
            finally { Console.SetOut(output); Console.SetError(error); }
            return captured.ToString();
        }
    }
}
