/*
 * Polls every three seconds for a default Bluetooth radio and raises RadioUp or RadioDown only
 * when its presence differs from the last recorded state. The constructor wires the timer to the
 * check. Start runs one check at once and then starts polling. Stop halts the timer and, if the
 * radio was last seen up, raises RadioDown, so subscribers are left seeing the radio as down.
 */
using System.Timers;
using InTheHand.Net.Bluetooth;

namespace Evmetix.Live.PenDriver
{
    public class BluetoothEventsListener
    {
        private Timer _timer;
        /// <summary>
        /// Starts true, so a first check that finds a radio raises RadioUp, and a first check that
        /// finds none raises nothing.
        /// </summary>
        private bool _bluetoothDown = true;

        public event BluetoothEventHandler RadioUp;
        public event BluetoothEventHandler RadioDown;

        public BluetoothEventsListener()
        {
            _timer = new Timer(3000);
            _timer.Elapsed += CheckDongleState;
        }

        ~BluetoothEventsListener()
        {
            _timer.Elapsed -= CheckDongleState;
        }

        public void Start()
        {
            // Runs the check synchronously with null arguments, so subscribers learn the current
            // state before the first 3000 ms tick.
            CheckDongleState(null, null);
            _timer.Start();
        }

        public void Stop()
        {
            try
            {
                if (_timer != null)
                {
                    _timer.Stop();
                }

                if (!_bluetoothDown && RadioDown != null)
                {
                    _bluetoothDown = true;
                    RadioDown();
                }
            }
            catch
            {
            }
        }

        public bool State
        {
            get { return !_bluetoothDown; }
        }

        /// <summary>
        /// Exceptions from the radio query or from a subscriber's handler are swallowed, so a
        /// failing check does not stop later ticks.
        /// </summary>
        void CheckDongleState(object sender, ElapsedEventArgs e)
        {
            try
            {
                bool isBluetoothSupported = (BluetoothRadio.Default != null);
                // Equal values mean the recorded state is stale. For example, a radio is present
                // (true) while the state is recorded as down (true), so the state is updated and
                // RadioUp fires.
                if (isBluetoothSupported == _bluetoothDown)
                {
                    _bluetoothDown = !(BluetoothRadio.Default != null);
                    if (_bluetoothDown)
                    {
                        if (RadioDown != null)
                        {
                            RadioDown();
                        }
                    }
                    else
                    {
                        if (RadioUp != null)
                        {
                            RadioUp();
                        }
                    }
                }
            }
            catch
            {
            }
        }
    }
}
