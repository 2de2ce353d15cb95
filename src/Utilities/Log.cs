/*
 * Appends lines with a timestamp and a level to a log file under the local application data
 * folder. Every public method goes through Write, which creates the folder before each append and
 * drops IO errors so that they do not reach the caller.
 */
using System;
using System.IO;

namespace IxleDex.Utilities
{
    public static class Log
    {
        public static readonly string LogFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IxleDex", "IxleDex.log");

        public static void Info(string format, params object[] args)
        {
            Write("INFO", format, args);
        }

        public static void Error(string format, params object[] args)
        {
            Write("ERROR", format, args);
        }

        public static void Error(Exception exception)
        {
            // The exception is the only argument, so its ToString text, with message and stack
            // trace, is what gets written.
            Write("ERROR", "{0}", new object[] { exception });
        }

        private static void Write(string level, string format, object[] args)
        {
            // With no arguments the text is kept as it is, so a message holding braces is not
            // passed through String.Format.
            string message = args.Length == 0 ? format : String.Format(format, args);
            try
            {
                // LogFile is one static string instance, so locking on it makes threads in this
                // process append one at a time.
                lock (LogFile)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                    File.AppendAllText(LogFile, String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}{3}", DateTime.Now, level, message, Environment.NewLine));
                }
            }
            catch (IOException)
            {
            }
        }
    }
}
