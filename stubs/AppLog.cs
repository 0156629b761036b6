/*
 * Stands in for the device-management server's logging: the IAppLog a plug-in writes to, and one
 * implementation that writes each line to the console (for the example and the tests).
 */
using System;

namespace QuaveVio.Framework.Contracts
{
    public interface IAppLog
    {
        void LogVerbose(string message);

        void LogInformation(string format, params object[] args);

        void LogError(string format, params object[] args);

        void LogError(string message, Exception exception);
    }

    public class ConsoleAppLog : IAppLog
    {
        public void LogVerbose(string message)
        {
            Console.WriteLine("VERBOSE " + message);
        }

        public void LogInformation(string format, params object[] args)
        {
            Console.WriteLine("INFO    " + (args.Length > 0 ? string.Format(format, args) : format));
        }

        public void LogError(string format, params object[] args)
        {
            Console.WriteLine("ERROR   " + (args.Length > 0 ? string.Format(format, args) : format));
        }

        public void LogError(string message, Exception exception)
        {
            Console.WriteLine("ERROR   " + message + " " + exception.Message);
        }
    }
}
