using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Evmetix.Live.Common
{
    /// <summary>
    /// Raises events one at a time, in order, on a worker of its own, so that the sender's
    /// thread and locks are not held while a handler runs.
    /// </summary>
    internal static class EventSynchronizer
    {
        private static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();

        static EventSynchronizer()
        {
            Task.Factory.StartNew(Work, TaskCreationOptions.LongRunning);
        }

        internal static void Send(Action eventToSend)
        {
            Queue.Add(eventToSend);
        }

        private static void Work()
        {
            foreach (Action action in Queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Logger.Error("EventSynchronizer has caught an exception from an event handler", e);
                }
            }
        }
    }
}
