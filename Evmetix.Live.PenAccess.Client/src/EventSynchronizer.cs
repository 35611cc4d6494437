/*
 * Runs queued event handlers on two background loops, one for progress events and one for all
 * others. Handlers of each kind run one at a time in the order they were queued, and a slow
 * handler of one kind does not hold up the other kind.
 */
using Evmetix.Live.PenAccess.Common;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

namespace Evmetix.Live.PenAccess.Client
{
    class EventSynchronizer
    {
        static BlockingCollection<Action> _otherEventsQueue;
        static BlockingCollection<Action> _progressEventsQueue;
        static Task _progressTask;
        static Task _otherTask;

        /// <summary>
        /// The static constructor starts both loops the first time the class is touched, before any
        /// event can be queued.
        /// </summary>
        static EventSynchronizer() 
        {
            _otherEventsQueue = new BlockingCollection<Action>();
            _progressEventsQueue = new BlockingCollection<Action>();
            _progressTask = Task.Run(() => DoProgressEventsWork());
            _otherTask = Task.Run(() => DoOtherEventsWork());
            
        }

        internal static void SendOtherEvent(Action eventToSend)
        {
            _otherEventsQueue.Add(eventToSend);            
        }

        internal static void SendProgressEvent(Action eventToSend)
        {
            _progressEventsQueue.Add(eventToSend);            
        }

        private static void DoOtherEventsWork()
        {            
            // Take blocks while the queue is empty. A handler's exception is logged and the loop
            // goes on to the next handler, so the loop never ends.
            while (true)
            {
                try
                {
                    _otherEventsQueue.Take()();
                }
                catch (Exception e)
                {
                    PAFLogger.Error("EventSynchronizer.DoOtherEventsWork() has thrown an exception", e);
                }
            }
        }

        private static void DoProgressEventsWork()
        {            
            while (true)
            {
                try
                {
                    _progressEventsQueue.Take()();
                }
                catch (Exception e)
                {
                    PAFLogger.Error("EventSynchronizer.DoProgressEventsWork() has thrown an exception", e);
                }
            }
        }
    }
}
