/*
 * Owns the native pen session. The constructor calls apcInitialize with static callbacks, and
 * Dispose disconnects every cached EvmetixPen before calling apcExit. Native connect
 * notifications become EvmetixDiscovery objects, which are kept in a static list and passed to
 * PenConnected. Disconnect notifications look up the same object, pass it to PenDisconnected and
 * then drop it. Power-down and clock-sync notifications pass the raw pen handle to their events,
 * and because every list and event is static, all instances share them.
 */
using System;
using System.Collections.Generic;

namespace Evmetix.nApcApi
{
    /// <summary>
    /// Collection of pens
    /// </summary>
    /// ----------------------------------------------------------------------------
    public class EvmetixPens : IDisposable
    {
        #region Private fields

        //Discovery/cards
        private static List<EvmetixDiscovery> _evmetixDiscoveries = new List<EvmetixDiscovery>();

        //pens that are currently known by the api
        private static List<EvmetixPen> _evmetixPens = new List<EvmetixPen>();

        /// <summary>
        /// Static backing events behind the public PenConnected, PenDisconnected, PenPoweredDown
        /// and PenClockSynchronized accessors; each stays null until a handler subscribes.
        /// </summary>
        static private event EvmetixDiscoveryHandler _evmetixPenConnected = null;
        static private event EvmetixDiscoveryHandler _evmetixPenDisconnected = null;
        static private event EvmetixResourceHandler _evmetixPenPoweredDown = null;
        static private event EvmetixResourceHandler _evmetixPenClockSynchronized = null;

        private static void PenConnectedFunction(IntPtr discovery, IntPtr param)
        {
            // A new wrapper is created for every notification. It is stored before handlers run,
            // so GetDiscoveries already includes it inside a PenConnected handler.
            EvmetixDiscovery evmetixDiscovery = new EvmetixDiscovery(discovery);
            _evmetixDiscoveries.Add(evmetixDiscovery);

            if (_evmetixPenConnected != null)
            {
                _evmetixPenConnected(evmetixDiscovery);
            }

        }

        private static void PenDisconnectedFunction(IntPtr discovery, IntPtr param)
        {
            EvmetixDiscovery evmetixDiscovery = null;
            // Looks up the discovery by handle value. If none matches, handlers receive null, and
            // the Remove(null) below changes nothing.
            foreach (var curDiscovery in _evmetixDiscoveries)
            {
                if (curDiscovery.ResourceHandle == discovery)
                {
                    evmetixDiscovery = curDiscovery;
                    break;
                }
            }
            if (_evmetixPenDisconnected != null)
            {
                _evmetixPenDisconnected(evmetixDiscovery);
            }

            // Removal happens after the handlers run, so they can still find the discovery through
            // GetDiscoveries.
            _evmetixDiscoveries.Remove(evmetixDiscovery);
        }

        private static void PenPoweredDownFunction(IntPtr pen, IntPtr param)
        {
            if (pen == null)
            {
                return;
            }

            if (_evmetixPenPoweredDown != null)
            {
                // Handlers receive the raw native handle rather than a EvmetixPen or
                // EvmetixDiscovery object.
                _evmetixPenPoweredDown(pen);
            }
        }

        private static void PenClockSynchronisedFunction(IntPtr pen, IntPtr param)
        {
            if (pen == null)
            {
                return;
            }

            if (_evmetixPenClockSynchronized != null)
            {
                // Like power-down, this passes the raw handle; param is ignored.
                _evmetixPenClockSynchronized(pen);
            }
        }

        internal static void AddPenToCache(EvmetixPen pen)
        {
            // Locks the list itself; Dispose takes the same lock while it empties the cache.
            lock (_evmetixPens)
            {
                _evmetixPens.Add(pen);
            }
        }

        internal static void RemovePenFromCache(EvmetixPen pen)
        {
            lock (_evmetixPens)
            {
                _evmetixPens.Remove(pen);
            }
        }



        /// <summary>
        /// Static fields keep these delegates reachable for as long as the type is loaded. Native
        /// code holds their function pointers after apcInitialize returns, and the garbage
        /// collector would otherwise be free to reclaim them.
        /// </summary>
        private static ApcApiInternalCAPI.PenCallback ptrPenConnected = new ApcApiInternalCAPI.PenCallback(PenConnectedFunction);
        private static ApcApiInternalCAPI.PenCallback ptrPenDisconnected = new ApcApiInternalCAPI.PenCallback(PenDisconnectedFunction);
        private static ApcApiInternalCAPI.PenCallback ptrPenPoweredDown = new ApcApiInternalCAPI.PenCallback(PenPoweredDownFunction);
        /// <summary>
        /// No delegate is supplied for memory-full notifications; the null marshals as a null
        /// function pointer.
        /// </summary>
        private static ApcApiInternalCAPI.PenCallback ptrPenMemoryFull = null;
        private static ApcApiInternalCAPI.PenCallback ptrPenClockSynchronised = new ApcApiInternalCAPI.PenCallback(PenClockSynchronisedFunction);

        #endregion
        /// <summary>
        /// EvmetixPens constructor
        /// </summary>
        /// ----------------------------------------------------------------------------
        public EvmetixPens()
        {
            // Replaces the static lists, which also drops any discoveries and cached pens left
            // from an earlier instance.
            _evmetixDiscoveries = new List<EvmetixDiscovery>();
            _evmetixPens = new List<EvmetixPen>();
            // Static initializers have run by the time the constructor does, so every callback
            // delegate already exists when it is handed to native code here.
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcInitialize(ptrPenConnected, ptrPenDisconnected, ptrPenPoweredDown, ptrPenMemoryFull, ptrPenClockSynchronised, IntPtr.Zero));
        }

        /// <summary>
        /// EvmetixPens destructor
        /// </summary>
        /// ----------------------------------------------------------------------------
        ~EvmetixPens()
        {
            Dispose(false);
        }

        #region IDisposable Members

        /// <summary>
        /// Releases all resources used by the EvmetixPen
        /// </summary>
        /// ----------------------------------------------------------------------------
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Gets a list of recently discovered pens
        /// </summary>
        /// ----------------------------------------------------------------------------
        public List<EvmetixDiscovery> GetDiscoveries()
        {
            // Returns a snapshot copy, so later connects and disconnects do not change the list
            // the caller holds.
            return (new List<EvmetixDiscovery>(_evmetixDiscoveries));
        }

        /// <summary>
        /// Releases all functionality of the EvmetixPens
        /// </summary>
        /// ----------------------------------------------------------------------------
        protected virtual void Dispose(bool disposing)
        {
            if (_evmetixPens != null)
            {
                lock (_evmetixPens)
                {
                    // Walks from the end so that RemoveAt does not shift unvisited entries. Each
                    // pen leaves the cache before Dispose disconnects it, and a failure on one pen
                    // is swallowed so the others are still processed.
                    for (int i = _evmetixPens.Count; i > 0; i--) 
                    {
                        try 
                        { 
                            EvmetixPen pen = _evmetixPens[i - 1];
                            _evmetixPens.RemoveAt(i - 1);
                            
                            pen.Dispose(); 
                        } 
                        catch {}
                    }

                    _evmetixPens.Clear();
                }
            }
     
            try
            {
                // apcExit runs even when no pens were cached. Its failure is swallowed so that
                // disposal and finalization do not throw.
                APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcExit());
            }
            catch
            {
                //Do nothing
            }
        }

        #region API Methods

        /// <summary>
        /// Registers the callback function to handle pen connected events 
        /// </summary>
        /// <remarks>
        /// Callback void ApcPenCallback(IntPtr resourceHandle, IntPtr param)
        /// resourceHandle: The discovered pen
        /// param: Callback uses NULL as param
        /// </remarks>
        /// ----------------------------------------------------------------------------
        public static event EvmetixDiscoveryHandler PenConnected
        {
            add
            {
                // Static events have no instance to lock on, so all four accessors lock on the
                // type object.
                lock (typeof(EvmetixPens))
                {
                    EvmetixPens._evmetixPenConnected += value;
                }
            }
            remove
            {
                lock (typeof(EvmetixPens))
                {
                    EvmetixPens._evmetixPenConnected -= value;
                }
            }
        }

        /// <summary>
        /// Registers the callback function to handle pen disconnected events 
        /// </summary>
        /// <remarks>
        /// Callback void ApcPenCallback(IntPtr resourceHandle, IntPtr param)
        /// resourceHandle: The discovered pen 
        /// param: Callback uses NULL as param
        /// </remarks>
        /// ----------------------------------------------------------------------------
        public static event EvmetixDiscoveryHandler PenDisconnected
        {
            add
            {
                lock (typeof(EvmetixPens))
                {
                    EvmetixPens._evmetixPenDisconnected += value;
                }
            }
            remove
            {
                lock (typeof(EvmetixPens))
                {
                    EvmetixPens._evmetixPenDisconnected -= value;
                }
            }
        }

        /// <summary>
        /// Registers the callback function to handle pen powered down  events 
        /// </summary>
        /// <remarks>
        /// Callback void ApcPenCallback(IntPtr resourceHandle, IntPtr param)
        /// resourceHandle: The discovered pen 
        /// param: Callback uses NULL as param
        /// </remarks>
        /// ----------------------------------------------------------------------------
        public static event EvmetixResourceHandler PenPoweredDown
        {
            add
            {
                lock (typeof(EvmetixPens))
                {
                    EvmetixPens._evmetixPenPoweredDown += value;
                }
            }
            remove
            {
                lock (typeof(EvmetixPens))
                {
                    EvmetixPens._evmetixPenPoweredDown -= value;
                }
            }
        }

        /// <summary>
        /// Registers the callback function to handle pen clock synchronized events 
        /// </summary>
        /// <remarks>
        /// Callback void ApcPenCallback(IntPtr resourceHandle, IntPtr param)
        /// resourceHandle: The discovered pen 
        /// param: Callback uses NULL as param
        /// </remarks>
        /// ----------------------------------------------------------------------------
        public static event EvmetixResourceHandler PenClockSynchronized
        {
            add
            {
                lock (typeof(EvmetixPens))
                {
                    EvmetixPens._evmetixPenClockSynchronized += value;
                }
            }
            remove
            {
                lock (typeof(EvmetixPens))
                {
                    EvmetixPens._evmetixPenClockSynchronized -= value;
                }
            }
        }
        #endregion API Methods
    }
}
