using System;
using System.Collections.Generic;
using Caliburn.Micro;
using IxleDex.Utilities;

namespace IxleDex.Model
{
    // The errors Database caught, kept until the next check reports them
    public static class DatabaseError
    {
        private static readonly List<string> Errors = new List<string>();

        internal static void Add(string job, Exception exception)
        {
            Log.Error("Database Error In {0}: {1}", job, exception);
            lock (Errors)
            {
                Errors.Add(String.Format("{0}: {1}", job, exception.Message));
            }
        }

        // Logs what was caught since the last check and tells the shell, which shows it
        public static void CheckForErrors()
        {
            List<string> errors;
            lock (Errors)
            {
                if (Errors.Count == 0)
                {
                    return;
                }
                errors = new List<string>(Errors);
                Errors.Clear();
            }
            Log.Error("Database Errors Since Last Check:{0}{1}", Environment.NewLine, String.Join(Environment.NewLine, errors));
            Events.Manager.PublishOnUIThread(Events.Messages.DatabaseError);
        }
    }
}
