using System;
using System.Collections.Generic;
using System.Linq;
using nICAServiceSide;
using Evmetix.Live.Common;
using System.IO;
using Evmetix.Live.Common.Ape;

namespace Evmetix.Live.PenDriver
{
    class CitrixPenSource : IPenSource
    {
        #region Private members
        private Pen _managedPen;
        private CitrixEventManager _citrixEventManager = CitrixEventManager.Instance;
        private CitrixEventListener _citrixEventListner;
        #endregion

        public CitrixPenSource()
        {
            ReadWriteTimeout = 60000;
            _citrixEventManager.CitrixEvent += new CitrixEventHandler(CitrixEventManagerEventHadler);
            _citrixEventListner = new CitrixEventListener();

            _citrixEventListner.PenConnected += new CitrixEventListener.CitrixPenConnectedHandler(CitrixPenConnected);
            _citrixEventListner.PenDisconnected += new CitrixEventListener.CitrixPenDisconnectedHandler(CitrixPenDisconnected);
            StartCitrixListen();
        }

        #region Citrix event handling
        private void CitrixEventManagerEventHadler(CitrixEventType citrixevent)
        {
            try
            {
                Logger.Info("Citrix event was received: " + citrixevent.ToString());
                // On citrix session connect event is sent after log off actually happens and all processes have been stopped. 
                // When Trackman is run from Citrix login script there will be no connect/session events, only logon/log off, 
                // because Citrix Addin will be activated after Evmetix Pen Control main application starts. 
                // So here we need to handle not only session events, but also application events from Citrix 
                if (citrixevent.HasFlag(CitrixEventType.SessionConnect) ||
                    citrixevent.HasFlag(CitrixEventType.ApplicationStarted))
                {
                    Logger.Info("connect or log on event was received."); 
                    StartCitrixListen();
                }
                else if (citrixevent.HasFlag(CitrixEventType.SessionDisconnect) || 
                    citrixevent.HasFlag(CitrixEventType.ApplicationStopped))
                {
                    Logger.Info("disconnect or log off event was received.");                    
                    StopCitrixListen();
                }
                
            }
            catch (Exception e)
            {
                Logger.Error("Failed to handle citrix event.", e);
            }
        }
        #endregion
        /// <summary>
        /// Starts to listen for a connections
        /// </summary>
        private void StartCitrixListen()
        {
            Logger.Info("Start citrix listening.");
            _citrixEventListner.StartListen();
        }

        /// <summary>
        /// Stops listenning for connections
        /// </summary>
        private void StopCitrixListen()
        {            
            Logger.Info("Stop citrix listening.");
			_citrixEventListner.StopListen();
        }
        #region IPenSource Members

        public IEnumerable<Pen> Pens
        {
            get
            {
                // Copyy the list of pens to another list so that it can be modified
                // from within the resultign enumeration.  Something to do with existing pens
                // Maybe another thread is disconnecting a pen. 
                List<Pen> res = new List<Pen>();
                if (_managedPen != null)
                {
                    res.Add(_managedPen);
                }
                return res;
            }
        }

        public int ReadWriteTimeout { get; set; }

        public event FireConnectEventDelegate FireConnectEvent;

        public void Enumerate()
        {
            Logger.Info("Enumerate()");
            // Currently CitrixPenSouce is not used to enumerate all exesting pen. Here we just
            // get one connected pen and create a pen for it. A session can has matium one pen 
            // avaiable. 
        }

        #region Private methods
        private Pen CreatePen()
        {
            CitrixStream stream = null;
            Pen pen = null;

            for (int i = 0; i < 3; i++)
            {
                try
                {
                    // This is to make sure Citrix CancelIO cannot break the stream
                    stream = new CitrixStream();
                    stream.ReadTimeout = ReadWriteTimeout;
                    stream.WriteTimeout = ReadWriteTimeout;

                    FactoryPen factory = new FactoryPen(this, new ClientCommandsFactory());
                    factory.Connect(stream);
                    pen = factory.CreatePen();
                }
                catch (Exception e)
                {
                    Logger.Error("Exception happens while trying to  create a pen object. " + e.Message);
                    pen = null;
                    if (stream != null)
                        stream.Close();
                }
                if (pen != null)
                    break;
            }

            return pen;
        }
        #endregion

        public Stream Reconnect(Pen pen)
        {
            try
            {
                CitrixStream stream = new CitrixStream();
                return stream;
            }
            catch (Exception e)
            {
                Logger.Error("Excepttion while reconnecting pen" + e.Message);
            }
            return null;
        }

        public void ForceCloseStream(Stream stream)
        {
            try
            {
                stream.Close();
            }
            catch (Exception e)
            {
                Logger.Error("Cannot close virtual chanell to pen. " + e.Message);
            }
        }

        #endregion
        /// <summary>
        /// Called when Citrix pal sends us a citrix message saying that a Citrix pen has 
        /// been connected. PenDriver pens is a asynchrounis operation. Citrix connection works
        /// assynchrinously so both concepts fitt togther. 
        /// </summary>
        private void CitrixPenConnected()
        {
            Logger.Info(string.Format("Detected that a Citirx pen has been connected"));            
            try
            {
                _managedPen = CreatePen();
                FireConnectEventDelegate fece = FireConnectEvent;
                if( _managedPen != null && fece != null  )
                {                    
                    fece(this, _managedPen);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Exception happens while trying to  create a pen object. " + e.Message);
            }
        }

        /// <summary>
        /// Called when Citrix pal sends us a citrix message saying that a Citrix pen has 
        /// been disconnected
        /// </summary>
        private void CitrixPenDisconnected()
        {
            try
            {
                Logger.Info(string.Format("Detected that a Citrix pen has been disconnected"));
                _managedPen.Disconnect();
                _managedPen.SendDisconnectEvent();
            }
            catch (Exception e)
            {
                Logger.Error("Cannot disconnect pen. " + e.Message);
            }
        }

        #region DisconnectPen
        /// <summary>
        /// DisconnectPen should never be called by the device driver. In the case of Citrix
        /// the connection and disconnection of Pen's is ansychronous which means that no
        /// unspolicted disconnect message will be sent by the device driver. 
        /// </summary>
        /// <param name="id"></param>
        public void DisconnectPen(PenId id)
        {
        }
        # endregion
    }
}
