/*
 * Builds a one-shot countdown that, when it runs out, raises IdleElapsed with the PenServices
 * owner and the service URL it was given, so a listener can close that service. Both constructors
 * go through Initailize, which sets the interval and wires the Elapsed handler.
 */
using Evmetix.Live.PenAccess.LibraryLogic;
using Evmetix.Live.PenAccess.Common.Logging;
using System.Timers;

namespace Evmetix.Live.PenAccess.PenService
{
    internal class IdleTimer : System.Timers.Timer
    {
        /// <summary>
        /// In milliseconds: 1000 * 60 * 60 = 3,600,000.
        /// </summary>
        protected static readonly double IdleTime = 1000 * 60 * 60; // 1 hour
        private double _idleTime = IdleTime;
        public IdleTimer(PenServices serviceContainer, string penServiceUrl)
        {
            Initailize(serviceContainer, penServiceUrl);
        }
        public IdleTimer(PenServices serviceContainer, string penServiceUrl, double time)
        {
            // Set before Initailize runs, because Initailize copies it into Interval.
            _idleTime = time;
            Initailize(serviceContainer, penServiceUrl);
        }

        private PenServices _serviceContainer;
        private string _penServiceUrl;

        public event ServiceIdleElapsedDelegate IdleElapsed;
        private void Initailize(PenServices serviceContainer, string penServiceUrl)
        {
            _serviceContainer = serviceContainer;
            _penServiceUrl = penServiceUrl;
            this.Interval = _idleTime;
            // Fires once per Start instead of repeating.
            this.AutoReset = false;
            this.Elapsed += new ElapsedEventHandler(IdleTimer_Elapsed);
        }
        private void IdleTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (IdleElapsed != null)
                IdleElapsed(_serviceContainer, _penServiceUrl);
        }
    }
}
