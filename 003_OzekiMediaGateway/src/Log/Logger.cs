using System;

namespace Ozeki.MediaGateway.Log
{
    /// <summary>
    /// Writes the library's events, with their codes, to the error output.
    /// </summary>
    internal class Logger
    {
        public static readonly Logger Instance = new Logger();

        public void LogEvent(LogCodes code, string message)
        {
            Console.Error.WriteLine("{0} ({1}): {2}", code, (int)code, message);
        }
    }
}
