using System;
using System.Collections.Generic;
using System.Threading;
using Caliburn.Micro;
using IxleDex.Utilities;

namespace IxleDex.Tests
{
    // Records the messages published on Events.Manager once subscribed there. Handlers are called in the order they
    // subscribed, and the manager keeps weak references: hold the recorder for the test's life.
    public class MessageRecorder : IHandle<Events.Messages>
    {
        private readonly List<Events.Messages> received = new List<Events.Messages>();

        /// <summary>
        /// Handlers may run on other threads; PulseAll wakes every WaitFor blocked on the list.
        /// </summary>
        void IHandle<Events.Messages>.Handle(Events.Messages message)
        {
            lock (received)
            {
                received.Add(message);
                Monitor.PulseAll(received);
            }
        }

        public bool Saw(Events.Messages message)
        {
            lock (received)
            {
                return received.Contains(message);
            }
        }

        public void Clear()
        {
            lock (received)
            {
                received.Clear();
            }
        }

        // Takes the first such message received, waiting for it up to the timeout (30 seconds)
        public bool WaitFor(Events.Messages message, TimeSpan? timeout = null)
        {
            // The end is fixed once, so repeated wake-ups never stretch the wait.
            DateTime end = DateTime.UtcNow + (timeout ?? TimeSpan.FromSeconds(30));
            lock (received)
            {
                // Remove takes one occurrence, so two of the same message need two WaitFor calls.
                while (!received.Remove(message))
                {
                    TimeSpan left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                    {
                        return false;
                    }
                    // Wait releases the lock while waiting, so Handle can add the message.
                    Monitor.Wait(received, left);
                }
                return true;
            }
        }
    }
}
