/*
 * Gathers pens from emulator, Bluetooth and USB sources, plus an optional remote server source,
 * behind one lazily created singleton. The constructor subscribes to each source's connect event
 * and then enumerates it. Connect events are sent through EventSynchronizer to listeners. Pens
 * merges all sources, and DisconnectPen asks every source to drop the id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Evmetix.Live.Common;
using Evmetix.Live.Common.Ape.Exceptions;
using Evmetix.Live.PenDriver.Exceptions;
using UnexpectedException = Evmetix.Live.PenDriver.Exceptions.UnexpectedException;

using Evmetix.Logging;

namespace Evmetix.Live.PenDriver
{
	public class PenController
	{
		public delegate void ConnectedEventHandler(object sender, Pen pen);

		/// <summary> List of PenSources which handles updates of the connected pens. </summary>
		private readonly List<IPenSource> _penSources;
		private static PenController _instance;

		public static PenController Instance
		{
			// If the constructor throws, _instance stays null, so the next access tries again.
			get { return _instance ?? (_instance = new PenController()); }
		}

		private PenController()
		{
			try
			{
				CitrixPenSource citrixPenSource = null;
				// A failure here is only logged and the source is left out; any other failure goes
				// to the outer catches.
				try
				{
					citrixPenSource = new CitrixPenSource();
				}
				catch (Exception exc)
				{
					Logger.Info("Cannot create system pen source. Probably not a citrix server... Exception: ", exc.Message);
				}

				Logger.Info("A new instance of the Evmetix Live PenDriver was created.");
				var tempPenSource = new EmulatorPenSource();
				var penSourceList = new List<IPenSource>
				{
					tempPenSource,
					new BluetoothPenSources(),
					new UsbPenSource()
				};
				// Special case to allow system sources
				if (citrixPenSource != null)
					penSourceList.Add(citrixPenSource);

				_penSources = penSourceList;
				foreach (var penSource in _penSources)
				{
					// Subscribing before Enumerate ensures connects raised during enumeration
					// reach OnPenConnected.
					penSource.FireConnectEvent += OnPenConnected;
					penSource.Enumerate();
				}
			}
			catch (ApeException e)
			{
				Logger.Warn("PenController initialization failed. ApeException exception: ", e);
				throw new PenException("PenController initialization failed.");
			}
			catch (Exception e)
			{
				Logger.Error("PenController initialization failed. unknown exception", e);
				throw new UnexpectedException("PenController initialization failed becauses of an unexpected exception.");
			}
		}

		public IEnumerable<Pen> Pens
		{
			// The query is lazy, so each enumeration reads the sources' current pens.
			get { return _penSources.SelectMany(penSource => penSource.Pens); }
		}

		private void OnPenConnected(object sender, Pen pen)
		{
			EventSynchronizer.Send(() => InvokeConnectEvent(pen));
		}

		internal void InvokeConnectEvent(Pen pen)
		{
			var connectedEvent = ConnectedEvent;
			if (connectedEvent != null)
			{
				Logger.Info("Sending connect event to listener(s)");
				connectedEvent(this, pen);
				// The pen is marked and its cached notification sent only when a listener exists.
				pen.ConnectionNotified = true;
				pen.SendCachedNotificationEvent(); 
			}
		}
		public event ConnectedEventHandler ConnectedEvent;

		#region Methods for manually connecting and disconnecting pens

		internal void DisconnectPen(PenId id)
		{
			foreach (var penSource in _penSources)
				penSource.DisconnectPen(id);
		}

		#endregion Methods for manually connecting and disconnecting pens
	}
}
