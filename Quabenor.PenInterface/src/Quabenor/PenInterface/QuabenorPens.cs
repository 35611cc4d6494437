/*
 * Adapts the Smartpens SDK to the generic IPenSDK interface. Attach and detach callbacks from the
 * SDK are queued and replayed on one background worker thread, which wraps each pen in an
 * LSPenDiscoverable, checks its firmware revision and raises PenConnected, UnsupportedPenConnected
 * or PenDisconnected. Listeners for connect and disconnect must be subscribed before Initialize,
 * which starts the SDK and the worker. The queue and the keepRunning flag are shared by the SDK
 * callbacks, the worker, and Exit or Dispose, all under the queue's monitor; Exit and Dispose stop
 * the worker and destroy the SDK.
 */
using System;
using System.Collections.Generic;
using Quabenor.DesktopSDK.PenComm;
using Evmetix.GenericPenInterfaces;
using Quabenor.DesktopSDK.PenComm.Interop;

namespace Quabenor.PenInterface
{
    public class QuabenorPens : IPenSDK, IDisposable
    {
        lanmeRel.Logger log;
        Smartpens m_Smartpens;
        /// <summary>
        /// Signature for the queued per-pen work items; handle_attach and handle_detach match it.
        /// </summary>
        delegate void PenEventHandler(Smartpen pen);

        DiscoveryHandler onPenConnected = null;
        DiscoveryHandler onPenDisconnected = null;
        DiscoveryHandler onUnsupportedPenConnected = null;

        /// <summary>
        /// Maps each attached pen to the wrapper given to listeners, so detach reports the same
        /// object that attach did; in the code shown only the worker thread reads or changes it.
        /// </summary>
        Dictionary<Smartpen, LSPenDiscoverable> connectedPens = new Dictionary<Smartpen, LSPenDiscoverable>();

        /// <summary>
        /// Filled by the SDK callbacks through AddEvent and drained by EventProcessor; every access
        /// holds this queue's monitor, and keepRunning is read and written under the same lock.
        /// </summary>
        Queue<PenEvent> pendingEvents = new Queue<PenEvent>();
        bool keepRunning = true;

        public QuabenorPens()
        {
            // The default logger writes to the shared log file, but only after Initialize
            // configures it; until then WriteLine does nothing because Enabled starts false.
            log = new lanmeRel.FileLogger(this);
        }

        public QuabenorPens(lanmeRel.Logger log)
        {
            // A caller-supplied logger is used as is; Initialize skips file configuration for any
            // logger that is not a FileLogger.
            this.log = log;
        }

        private void Initialize(bool EnableLogging)
        {
            // UnsupportedPenConnected is optional; missing connect or disconnect listeners abort
            // here before any SDK state is created.
            if (onPenConnected == null || onPenDisconnected == null)
                throw new InvalidOperationException("PenConnected and PenDisconnected events have to be set before calling Initialize");

            if (log is lanmeRel.FileLogger)
            {
                // Configure sets static state shared by every FileLogger, so this call turns file
                // logging on or off for the whole process.
                lanmeRel.FileLogger.Configure(EnableLogging, null);
            }

            m_Smartpens = new Smartpens(false, null, true); // (false, null, true) used for Pen selection optimization
            // Both SDK callbacks only enqueue work, so they return quickly whatever the listeners
            // later do.
            m_Smartpens.SmartpenAttachNormalEvent += new Smartpens.SmartpenChangeCallback(m_Smartpens_SmartpenAttachNormalEvent);
            m_Smartpens.SmartpenDetachNormalEvent += new Smartpens.SmartpenChangeCallback(m_Smartpens_SmartpenDetachNormalEvent);

            // Initialize the Pen Comm Service. This is a required call
            // It is recommended this be called early in your application 
            m_Smartpens.Initialize();

            // Initialize Smartpens with your application's information
            DesktopMetaInfo metainfo = new DesktopMetaInfo();
            
            metainfo.name = "lanmeRel";
            metainfo.version = "1.0";
            metainfo.systemInfo = "x86 Windows";

            m_Smartpens.Initialize(metainfo);


            string version;
            // One string is reused for both queries; each value is logged before the next query
            // overwrites it.
            m_Smartpens.Version(out version);
            log.WriteLine("PenCommLibrary: " + version);

            m_Smartpens.VersionService(out version);
            log.WriteLine("PenCommService: " + version);

            // A single worker consumes the queue, so listeners receive pen events one at a time in
            // the order the SDK reported them; IsBackground keeps a waiting worker from holding
            // the process open at exit.
            System.Threading.Thread workerThread = new System.Threading.Thread(new System.Threading.ThreadStart(EventProcessor));
            workerThread.IsBackground = true;
            workerThread.Start();
        }

        #region IPenSDK Members

        public void Initialize()
        {
            // The public entry point always passes false, so a default FileLogger stays disabled.
            Initialize(false);
        }

        public void EnumeratePens()
        {
            // Pens are reported only through attach events, never by explicit enumeration.
            throw new NotSupportedException();
        }

        public string GetName()
        {
            return "Quabenor penDirector interface";
        }

        public string GetVersion()
        {
            return "0.9";
        }

        public event DiscoveryHandler PenConnected
        {
            add
            {
                // The accessors swap the delegate field with a compare-and-exchange loop instead
                // of a lock: if another thread changed the field between the read and the
                // exchange, the exchange fails and the combine is retried on the fresh value.
                DiscoveryHandler originalHandler;
                DiscoveryHandler newHandler;
                do
                {
                    originalHandler = this.onPenConnected;
                    newHandler = (DiscoveryHandler)Delegate.Combine(originalHandler, value);
                }
                while (originalHandler != 
                       System.Threading.Interlocked.CompareExchange<DiscoveryHandler>(ref this.onPenConnected, newHandler, originalHandler));

            }
            remove
            {
                DiscoveryHandler originalHandler;
                DiscoveryHandler newHandler;
                do
                {
                    originalHandler = this.onPenConnected;
                    // Removing a handler that was never added yields the same delegate, so the
                    // loop ends after one pass with no change.
                    newHandler = (DiscoveryHandler)Delegate.Remove(originalHandler, value);
                }
                while (originalHandler != 
                       System.Threading.Interlocked.CompareExchange<DiscoveryHandler>(ref this.onPenConnected, newHandler, originalHandler));
            }
        }

        /// <summary>
        /// Same lock-free pattern as PenConnected, applied to the disconnect listeners.
        /// </summary>
        public event DiscoveryHandler PenDisconnected
        {
            add
            {
                DiscoveryHandler originalHandler;
                DiscoveryHandler newHandler;
                do
                {
                    originalHandler = this.onPenDisconnected;
                    newHandler = (DiscoveryHandler)Delegate.Combine(originalHandler, value);
                }
                while (originalHandler != 
                       System.Threading.Interlocked.CompareExchange<DiscoveryHandler>(ref this.onPenDisconnected, newHandler, originalHandler));

            }
            remove
            {
                DiscoveryHandler originalHandler;
                DiscoveryHandler newHandler;
                do
                {
                    originalHandler = this.onPenDisconnected;
                    newHandler = (DiscoveryHandler)Delegate.Remove(originalHandler, value);
                }
                while (originalHandler != 
                    System.Threading.Interlocked.CompareExchange<DiscoveryHandler>(ref this.onPenDisconnected, newHandler, originalHandler));
            }                
        }

        /// <summary>
        /// Same pattern again, for listeners told about pens that fail CheckVersion.
        /// </summary>
        public event DiscoveryHandler UnsupportedPenConnected
        {
            add
            {
                DiscoveryHandler originalHandler;
                DiscoveryHandler newHandler;
                do
                {
                    originalHandler = this.onUnsupportedPenConnected;
                    newHandler = (DiscoveryHandler)Delegate.Combine(originalHandler, value);
                }
                while (originalHandler != 
                    System.Threading.Interlocked.CompareExchange<DiscoveryHandler>(ref this.onUnsupportedPenConnected, newHandler, originalHandler));

            }
            remove
            {
                DiscoveryHandler originalHandler;
                DiscoveryHandler newHandler;
                do
                {
                    originalHandler = this.onUnsupportedPenConnected;
                    newHandler = (DiscoveryHandler)Delegate.Remove(originalHandler, value);
                }
                while (originalHandler != 
                    System.Threading.Interlocked.CompareExchange<DiscoveryHandler>(ref this.onUnsupportedPenConnected, newHandler, originalHandler));
            }
        }
                    
        #endregion

        /// <summary>
        /// Checks the pen's software revision.  
        /// Pens with a software version below 133376 are reported as unsupported.
        /// </summary>
        private bool CheckVersion(Smartpen pen)
        {
            try
            {
                // Hardware data is refreshed before it is read, so the revision belongs to the pen
                // now docked.
                pen.Hardware.Update();

                // The revision is split on dashes and its third part parsed as hexadecimal: for
                // "a-b-20900" the value is 0x20900 = 133376, exactly the threshold, so the pen
                // passes, while "a-b-208FF" gives 133375 and is reported unsupported.
                string[] rev = pen.Hardware.Version.SoftwareRev.Split('-');
                int revVal = int.Parse(rev[2], System.Globalization.NumberStyles.HexNumber);
                log.WriteLine("Docked pen has version: " + rev[2]);
                if (revVal < 133376)
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                // Any failure, such as fewer than three parts, a non-hex third part or an error
                // from the hardware query, counts as unsupported.
                log.WriteLine("Failed to get version information from pen");
                return false;
            }
        }

        /// <summary>
        /// Pairs a pen with the handler to run for it, so SDK callbacks can defer the work to the
        /// worker thread.
        /// </summary>
        private class PenEvent
        {
            PenEventHandler handler;
            Smartpen pen;

            public PenEvent(Smartpen pen, PenEventHandler handler)
            {
                this.pen = pen;
                this.handler = handler;
            }

            public void Execute()
            {
                handler(pen);
            }
        }

        private void EventProcessor()
        {
            while (true)
            {
                PenEvent currentEvent;
                lock (pendingEvents)
                {
                    // The loop re-checks after each wake so the worker never dequeues from an
                    // empty queue; Wait releases the lock so producers can enqueue meanwhile.
                    while (pendingEvents.Count == 0 && keepRunning)
                    {
                        System.Threading.Monitor.Wait(pendingEvents);
                    }

                    // Shutdown takes priority over queued work: once keepRunning is false the
                    // thread exits even if events remain.
                    if (!keepRunning)
                        break;

                    currentEvent = pendingEvents.Dequeue();
                }

                // Runs outside the lock so a slow listener does not block SDK callbacks from
                // enqueuing.
                currentEvent.Execute();
            }
        }

        private void handle_attach(Smartpen pen)
        {
            try
            {
                LSPenDiscoverable penDiscoverable = new LSPenDiscoverable(this, pen, log);
                // Dictionary.Add throws for a pen already present; the catch below logs it and no
                // event is raised for that attach. The pen is recorded even when unsupported, so
                // its later detach still raises PenDisconnected.
                connectedPens.Add(pen, penDiscoverable);
                if (CheckVersion(pen))
                {
                    // A null field means no listener is subscribed and the event is skipped.
                    if (onPenConnected != null)
                    {
                        onPenConnected(penDiscoverable);
                    }
                }
                else
                {
                    if (onUnsupportedPenConnected != null)
                    {
                        onUnsupportedPenConnected(penDiscoverable);
                    }
                }
            }
            catch (Exception E)
            {
                log.WriteLine(String.Format("Error on handle_attach, message {0}", E.Message));
            }
        }

        private void AddEvent(Smartpen pen, PenEventHandler handler)
        {
            lock (pendingEvents)
            {
                pendingEvents.Enqueue(new PenEvent(pen, handler));
                // Pulse wakes the worker if it is blocked in Wait.
                System.Threading.Monitor.Pulse(pendingEvents);
            }
        }

        void m_Smartpens_SmartpenAttachNormalEvent(Smartpen pen)
        {
            AddEvent(pen, new PenEventHandler(handle_attach));
        }

        private void handle_detach(Smartpen pen)
        {
            try
            {
                // A detach for a pen never recorded, such as one whose attach threw before Add, is
                // ignored.
                if (connectedPens.ContainsKey(pen))
                {
                    LSPenDiscoverable penDiscoverable = connectedPens[pen];
                    if (penDiscoverable != null)
                    {
                        connectedPens.Remove(pen);
                        // Raised without a null check; Initialize required a listener, and any
                        // exception here, including one thrown by the listener, is caught and
                        // logged below.
                        onPenDisconnected(penDiscoverable);
                    }
                }
            }
            catch (Exception E)
            {
                log.WriteLine(String.Format("Error on pen_detach, message {0}", E.Message));
            }

        }

        public void m_Smartpens_SmartpenDetachNormalEvent(Smartpen pen)
        {
             AddEvent(pen, new PenEventHandler(handle_detach));
        }



        public void Exit()
        {
            // The flag is set under the lock and pulsed so a worker blocked in Wait wakes, sees it
            // and exits.
            lock (pendingEvents)
            {
                keepRunning = false;
                System.Threading.Monitor.Pulse(pendingEvents);
            }

            // Exit neither unsubscribes the SDK callbacks nor clears m_Smartpens; Dispose does
            // both.
            m_Smartpens.Destroy();
        }

        #region IDisposable Members

        public void Dispose()
        {
            lock (pendingEvents)
            {
                keepRunning = false;
                System.Threading.Monitor.Pulse(pendingEvents);
            }

            // m_Smartpens is null before Initialize and after a first Dispose, so in those cases
            // Dispose only signals the worker.
            if (m_Smartpens != null)
            {
                m_Smartpens.SmartpenAttachNormalEvent -= new Smartpens.SmartpenChangeCallback(m_Smartpens_SmartpenAttachNormalEvent);
                m_Smartpens.SmartpenDetachNormalEvent -= new Smartpens.SmartpenChangeCallback(m_Smartpens_SmartpenDetachNormalEvent);
                m_Smartpens.Destroy();
                m_Smartpens = null;
            }
        }

        #endregion
    }
}
