/*
 * Holds the service's pen drivers, brings them up on a background thread, and turns the pens they
 * report into per-pen service URLs and forwarded events. The constructor fills the pending driver
 * dictionary, subscribes to each driver's events and starts a thread that retries initialization
 * every five seconds. Each driver that succeeds moves into the ready dictionary. Enumeration,
 * emulator handling and transfer speed work only on ready drivers. Driver connect, disconnect and
 * notify callbacks get or create a service URL through PenServiceManager and re-raise the event
 * with that URL.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Evmetix.Live.PenAccess.Common.Logging;
using Evmetix.Live.PenAccess.LibraryLogic;
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.PenService
{
	/// <summary>
	/// A single shared instance, built on first access to Instance; the private constructor allows
	/// no other way to create one.
	/// </summary>
	internal class GenericPenManager : IDisposable
	{
		#region Private fields

		/// <summary>
		/// Set only by the Instance getter.
		/// </summary>
		private static GenericPenManager _instance = null;
		private static readonly object _instanceLock = new object();

		/// <summary>
		/// Drivers still waiting to initialize; each entry is removed once its driver reports
		/// success.
		/// </summary>
		private Dictionary<InternalPenType, IPenDriver> _dumbPenDrivers;
		/// <summary>
		/// Drivers that have initialized; every public operation looks drivers up or iterates only
		/// here.
		/// </summary>
		private Dictionary<InternalPenType, IPenDriver> _penDrivers;
		/// <summary>
		/// Last value passed to SetTransferSpeed; it stays Double.MaxValue until that method is
		/// called.
		/// </summary>
		private double _transferSpeed = Double.MaxValue;
		private Thread _initThread;
		/// <summary>
		/// Becomes true after the first initialization pass, whether or not any driver succeeded in
		/// it.
		/// </summary>
		private volatile bool _penDriversFirstInit;

		#endregion

		#region Events

		// Event fired when a new pen is found
		public event PenEventDelegate PenConnected;
		// Event fired when a pen disappears from the system
		public event PenEventDelegate PenDisconnected;
		// Event fired when something of interest about a pen has been discovered
		public event PenSpecificEventDelegate PenNotify;

		#endregion

		#region Constructor and dispose
		
		/// <summary>
		/// Event subscription happens before the init thread starts, so connect events raised while
		/// a driver initializes are already routed to this manager.
		/// </summary>
		private GenericPenManager()
		{
			// Initialize the dictionaries
			_penDrivers = new Dictionary<InternalPenType, IPenDriver>();
			_dumbPenDrivers = new Dictionary<InternalPenType, IPenDriver>();

			_dumbPenDrivers.Add(InternalPenType.LivePen2, new AthenaPenDriver());
		    _dumbPenDrivers.Add(InternalPenType.ApcPen, new PafApcPenDriver());
		    _dumbPenDrivers.Add(InternalPenType.QuabenorPen, new QuabenorPenDriver());

			// Subscribe to the pen drivers
			foreach (IPenDriver d in _dumbPenDrivers.Values)
			{
				// Subscribe to each driver event
				d.PenConnected += new PenConnectedDelegate(DriverPenConnected);
				d.PenDisconnected += new PenConnectedDelegate(DriverPenDisconnected);
				d.PenNotify += new SpecificPenNotifyDelegate(DriverPenNotify);
			}

			// Start initializing the drivers
			_initThread = new Thread(InitializerThread);
			// A background thread does not keep the process alive, so a retry loop that never
			// finishes will not block shutdown.
			_initThread.IsBackground = true;
			_initThread.Start();

			PAFLogger.Info(string.Format("GenericPenManager.Constructor initialization thread started..."));
		}
	    

	    /// <summary>
	    /// Ready and pending drivers are unsubscribed and disposed here, and the init thread stops
	    /// retrying. The first exception ends the loop and is only logged.
	    /// </summary>
	    public void Dispose()
		{
			lock (_initLock)
			{
				_disposed = true;
			}
			try
			{
				List<IPenDriver> drivers = new List<IPenDriver>(_penDrivers.Values);
				drivers.AddRange(_dumbPenDrivers.Values);
				// Iterate through the driver list
				foreach (IPenDriver d in drivers)
				{
					// Unsubscribe to each driver event
					d.PenConnected			-= new PenConnectedDelegate(DriverPenConnected);
					d.PenDisconnected		-= new PenConnectedDelegate(DriverPenDisconnected);
					d.PenNotify				-= new SpecificPenNotifyDelegate(DriverPenNotify);

					// Check if the driver is disposable and clean up
					IDisposable disposable = d as IDisposable;
					if(disposable != null)
					{
						disposable.Dispose();
					}
				}
			}
			catch (Exception exc)
			{
				PAFLogger.Info(string.Format("GenericPenManager.Dispose() failed."), exc);
			}
		}

		#endregion

		#region Public properties

		/// <summary>
		/// The first read constructs the manager, which also starts driver initialization.
		/// </summary>
		public static GenericPenManager Instance
		{
			get
			{
				lock (_instanceLock)
				{
					if(_instance == null)
					{
						_instance = new GenericPenManager();
					}
				}
				return _instance;
			}
		}

        /// <summary>
        /// Lets callers tell whether at least one initialization round has run, for example before
        /// relying on EnumeratePens.
        /// </summary>
        public bool PenDriversFirstInit
        {
            get 
            {
                lock (_lock)
                {
                    return _penDriversFirstInit;
                }
            }
            private set
            {
                lock (_lock)
                {
                    _penDriversFirstInit = value;                    
                }
            }
        }

        #endregion
        
        #region Public methods

		// Enumerate pens
		public string[] EnumeratePens()
		{
			// Create web-services from whats returned from the drivers
			List<string> newServices	= new List<string>();
			
			// Loop over base pen instances and create service instances
			IEnumerable<BasicPen> BasicPens = EnumerateBasicPens();
			// Every enumeration calls CreateService for each pen. The returned URLs follow the
			// order of the drivers in _penDrivers.
			foreach (BasicPen Pen in BasicPens)
			{
				//Create new service
				string serviceUrl = PenServiceManager.Instance.GenericPenServices.CreateService(Pen);
				// Add the service url
				newServices.Add(serviceUrl);
			}

			return newServices.ToArray();
		} // EnumeratePens
	
		// Enumerate pen emulator instances
		public string[] EnumerateEmulatorPens()
		{
			List<string> newEmulatorServices	= new List<string>();

			BasicPen[] emulatorBasicPens		= EnumerateBasicEmulatorPens();
			foreach(BasicPen pen in emulatorBasicPens )
			{
				string emulatorServiceUrl	= PenServiceManager.Instance.EmulatedPenServices.CreateService(pen);
				// Add the service url
				newEmulatorServices.Add(emulatorServiceUrl);
			}				
			
			return newEmulatorServices.ToArray();
			
		} // EnumerateEmulatorPens


		/// <summary>
		/// Uses GetPenDriver, so a virtual pen type is served by its real driver, and an unknown or
		/// not-yet-ready type throws.
		/// </summary>
		public string CreateEmulatorPen(InternalPenType type)
		{
			string emulatorServiceUrl = null;

			IPenDriver Driver	= GetPenDriver(type);
			
			if(Driver != null)
			{
				BasicPen basicPen	= Driver.CreateEmulatorPen(type);
				// Create a new service for the emulated pen
				emulatorServiceUrl	= PenServiceManager.Instance.EmulatedPenServices.CreateService(basicPen);
			}

			return emulatorServiceUrl;
		}

		/// <summary>
		/// An unknown URL is ignored. A known pen is removed from its driver before its emulated
		/// service is closed.
		/// </summary>
		public void RemoveEmulatorPen(string penService)
		{
			BasicPen pen = PenServiceManager.Instance.EmulatedPenServices.GetPenByUrl(penService);
			if(pen == null)
			{
				return;
			}

			InternalPenType t = pen.GetPenType();
			IPenDriver d = GetPenDriver(t);

			if (d == null)
			{
				// Could not find correct driver
				PAFLogger.Error(string.Format("No driver present for pen {0}", t));
				throw new Exception("No pen driver found");
			}

			// Get the driver to remove the emulator pen
			d.RemoveEmulatorPen(pen);
			// Remove the service
			PenServiceManager.Instance.EmulatedPenServices.CloseService(pen.ServiceUrl);
		}

		/// <summary>
		/// Stores the speed, then pushes it to each driver that is ready at the time of the call.
		/// </summary>
		public void SetTransferSpeed(double value)
		{
			lock (_lock)
			{
				_transferSpeed = value;
				foreach (IPenDriver PenDriver in _penDrivers.Values)
				{
					PenDriver.SetTransferSpeed(_transferSpeed);
				}
			}
		}

		public double GetTransferSpeed()
		{
			return _transferSpeed;
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Loops until InitializePenDrivers reports that no driver is pending or the manager is
		/// disposed, sleeping 5000 ms between rounds.
		/// </summary>
		private void InitializerThread()
		{
			// The initializer thread will call the driver until initialization is complete
			// Then the thread will shut down
			while (true)
			{
				lock (_initLock)
				{
					if (_disposed || InitializePenDrivers())
					{
						// Pen Drivers initialized or manager disposed, quit thread
						return;
					}
				}

				// Wait 5 seconds...
				Thread.Sleep(5000);
			}
		}

		/// <summary>
		/// Runs one round over all pending drivers and returns true when none remain. Example: in
		/// round one Athena and Quabenor succeed and PafApc fails, so an error is logged for
		/// PafApc and the method returns false. Five seconds later PafApc succeeds, an info line is
		/// logged, the count reaches 0 and the thread ends.
		/// </summary>
		private bool InitializePenDrivers()
		{
			List<InternalPenType> succeedList = new List<InternalPenType>();
			
			// Loop over all unfinished pen drivers
			foreach (KeyValuePair<InternalPenType, IPenDriver> driverItem in _dumbPenDrivers)
			{
				Exception error = null;
				bool driverInitializeStatus = false;

				try
				{
					// A driver that is already initialized counts as a success without calling
					// Initialize again.
					if (driverItem.Value.Initialized)
					{
						driverInitializeStatus = true;						
					} else
					{
						// Initialize the driver
						driverInitializeStatus = driverItem.Value.Initialize(out error);
					}					
				}
				catch (Exception exc)
				{
					// A thrown exception is treated like a false result and kept for the log.
					error = exc;
				}

				if (driverInitializeStatus)
				{
					// Driver initialized okay, move to list of complete drivers
					lock (_lock)
					{
						_penDrivers.Add(driverItem.Key, driverItem.Value);
						if (_transferSpeed != Double.MaxValue)
						{
							driverItem.Value.SetTransferSpeed(_transferSpeed);
						}
					}
					succeedList.Add(driverItem.Key);

					// tryCount is 0 only in the first round. Failures are logged only then, and
					// late successes only afterwards, so a driver that keeps failing does not log
					// every five seconds.
					if (tryCount > 0)
					{
						PAFLogger.Info(string.Format("Pen driver {0} is now successfully initialized", driverItem.Key));
					}
				}
				else if (tryCount == 0)
				{
					PAFLogger.Error(string.Format("GenericPenManager.InitializePenDrivers: Failed to initialize driver {0}", driverItem.Key), error);
				}
			}

			// Remove drivers from unfinished list after iteration
			foreach (InternalPenType penType in succeedList)
			{
				// Removal waits until the loop ends because a Dictionary cannot be changed while
				// it is being enumerated.
				_dumbPenDrivers.Remove(penType);
			}

			tryCount++;

			// tryCount only grows, so this flag is set exactly once, after the first round.
			if (tryCount == 1)
			{
			    // Must be first round of  init driver 
			    PenDriversFirstInit = true;
			}

			// Exits the retry loop only when every driver has moved to _penDrivers.
			return (_dumbPenDrivers.Count == 0);
		}

		/// <summary>
		/// Exceptions are logged and swallowed so that a failing service step does not propagate
		/// into the driver that raised the event.
		/// </summary>
		private void DriverPenConnected(BasicPen pen)
		{
			try
			{
				PAFLogger.Info(string.Format("GenericPenManager.DriverPenConnected: pen {0} connected event", pen.GetID()));

				// Create the new per web-service, upon new connectio of the pen 
				string serviceUrl = PenServiceManager.Instance.GenericPenServices.CreateService(pen);
				// Notify all properties on the pen
				PenServiceManager.Instance.GenericPenServices.NotifyPenconnected(serviceUrl, pen);


				// Must notify the PenService client (only) about the pen that has been connected before
				// notifing the pen-service listeners (=pen-managers etc)
				
				// Fire PenConnected to the PenManager
				if(this.PenConnected != null)
				{
					this.PenConnected(serviceUrl);
				}

				PAFLogger.Info(string.Format("GenericPenManager.DriverPenConnected: All clients notified, pen {0}", pen.GetID()));
			}
			catch (Exception exc)
			{
				PAFLogger.Error("penLibraryContract.driver_PenConnected", exc);
			}
		}
		
		/// <summary>
		/// Subscribers are told of the disconnect before the pen's service is notified and closed,
		/// so they still receive a valid URL.
		/// </summary>
		private void DriverPenDisconnected(BasicPen pen)
		{
			try
			{
				PAFLogger.Info(string.Format("GenericPenManager.DriverPenDisconnected: pen {0} dissconnected event", pen.GetID()));

				// The Pen-Service valid until the pen is disconnected, the pentype is unknown for Emulated pens
				// thats why the check
				if(pen.ServiceUrl == null)
				{
					// A pen without a URL gets a service created here so the disconnect can be
					// reported under some URL.
					pen.ServiceUrl = PenServiceManager.Instance.GenericPenServices.CreateService(pen);
				}				
				
				// Fire PenDisconnected to the PenManager
				if(this.PenDisconnected != null)
				{
					this.PenDisconnected(pen.ServiceUrl);
				}
				
				PAFLogger.Info(string.Format("GenericPenManager.DriverPenDisconnected: About to close pen {0} service,  clients notified", pen.GetID()));
				// Notify all subscribers that the pen has disconnected and close the pen
				PenServiceManager.Instance.GenericPenServices.NotifyPenDisconnected(pen.ServiceUrl);
				// Remembe to close all other services to ( like the for the Pen upgrade W/C)
				if(! PenServiceManager.Instance.IsOnUpgrade(pen))
				{
					// The upgrader service is closed only when the pen is not in the middle of an
					// upgrade.
					PenServiceManager.Instance.PenUpgraderServices.CloseService(pen.ServiceUrl);	
				} 
			}
			catch (Exception exc)
			{
				PAFLogger.Error("penLibraryContract.driver_PenDisconnected", exc);
			}
		}

		/// <summary>
		/// Forwards driver notifications under the pen's service URL, creating the service first if
		/// the pen has none.
		/// </summary>
		private void DriverPenNotify(NotifyType type, BasicPen pen, string notifyData)
		{
			try
			{
				// The Pen-Service valid until the pen is disconnected, the pentype is unknown for Emulated pens
				// thats why the check
				if(pen.ServiceUrl == null)
				{
					// The new URL is stored on the pen, so later notify and disconnect events
					// reuse it.
					pen.ServiceUrl	= PenServiceManager.Instance.GenericPenServices.CreateService(pen);
				}

				// Need to re-suse the Pen-Services, since there may be an exsiting connected pen
				string penServiceUrl = pen.ServiceUrl;

				// Notify this special pen-property notification on all subscribers
				if(this.PenNotify != null)
				{
					this.PenNotify(type, penServiceUrl, notifyData);
				}
			
			}
			catch (Exception exc)
			{
				PAFLogger.Error("penLibraryContract.driver_PenNotify", exc);
			}
		}
		#endregion
		

		#region Help methods

		/// <summary>
		/// Example: a virtual type is first mapped to its real equivalent and that real type is
		/// looked up. The logged error names the type originally requested. The method never
		/// returns null; it throws instead.
		/// </summary>
		private IPenDriver GetPenDriver(InternalPenType type)
		{
			IPenDriver d	= null;
			InternalPenType driverType	= type;

			// Map the virtual pens to it's real equivalent
			if (VirtualPens.Instance.IsVirtual(type))
			{
				driverType = VirtualPens.Instance.GetRealEquivalent(type);
			}

			// Try to find driver
			lock (_lock)
			{
				if(_penDrivers.ContainsKey(driverType))
				{
					d = _penDrivers[driverType];
				}
			}
			
			if(d == null)
			{
				// Could not find correct driver
				PAFLogger.Error(string.Format("No driver present for pen {0}", type));
				throw new Exception("No pen driver found");
			}
			return d;
		}

		/// <summary>
		/// Collects pens from every ready driver. A driver that is still pending contributes
		/// nothing.
		/// </summary>
		private IEnumerable<BasicPen> EnumerateBasicPens()
		{
			List<BasicPen> basicPens	= new List<BasicPen>();

			// Loop over active pen drivers
			lock (_lock)
			{
				foreach (IPenDriver driver in _penDrivers.Values)
				{
					// Retrieve pens from driver
					basicPens.AddRange(driver.EnumeratePens());
				}
			}

			PAFLogger.Info(string.Format("GenericPenManager.EnumerateBasicPens: Pens number {0}", basicPens.Count));

			return basicPens.ToArray();
		}

		/// <summary>
		/// Same collection as EnumerateBasicPens but over each driver's emulator pens.
		/// </summary>
		private BasicPen[] EnumerateBasicEmulatorPens()
		{
			List<BasicPen> basicPens	= new List<BasicPen>();

			// Loop over active pen drivers
			lock (_lock)
			{
				foreach (IPenDriver driver in _penDrivers.Values)
				{
					basicPens.AddRange(driver.EnumerateEmulatorPens());
				}
			}

			PAFLogger.Info(string.Format("GenericPenManager.EnumerateBasicEmulatorPens:  pens number {0}", basicPens.Count));

			return basicPens.ToArray();
		}
		#endregion

		#region variables
        /// <summary>
        /// Counts finished initialization rounds. It is static, so it is shared by every instance.
        /// </summary>
        static int tryCount = 0;
	    /// <summary>
	    /// Guards PenDriversFirstInit, the ready driver dictionary and the transfer speed between
	    /// the init thread and callers.
	    /// </summary>
	    private object _lock = new object();
	    private readonly object _initLock = new object();
	    private bool _disposed;
		#endregion
	}
}
