/*
 * Slows data transfer to a rate of NormalSpeedBps bits per second scaled by SpeedMultiplier.
 * TimeLeftToNextDataPackage turns the multiplier into a delay for each 1024-byte package.
 * LightSleep waits that long in abortable slices of at most 100 ms, and stops early once the
 * shared multiplier moves by more than 0.01.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Evmetix.Live.Common.Ape.Exceptions;
using Evmetix.Live.Common.Ape.Message;

namespace Evmetix.Live.Common.Ape {
    internal class TransferSpeedEmulation {
        internal const int NormalSpeedBps = 1048576;
        #region Member Variables
        /// <summary>
        /// Public and static, so every instance reads the same value and it can change during a
        /// sleep; the default value gives no delay.
        /// </summary>
        public static double SpeedMultiplier = Double.MaxValue;
        readonly WaitHandle _abortEvent;
        #endregion

        #region Construction

        internal TransferSpeedEmulation(WaitHandle abortEvent) {
            _abortEvent = abortEvent;
        }

        #endregion

        #region Public methods
        internal int TimeLeftToNextDataPackage(long lastLoopTime) {
            int milliseconds = 0;
            // Multipliers above Int32.MaxValue - 1 give 0 ms. Zero or negative ones give -1, which
            // LightSleep treats as waiting until the speed changes or an abort comes.
            if (SpeedMultiplier > Int32.MaxValue - 1)
            {
                milliseconds = 0;
            }
                
            else if (SpeedMultiplier < double.Epsilon)
                milliseconds = -1;
            else {
                // At a multiplier of 1, 1000 * (1024 * 8 / 1048576) = 7.8125, which rounds to 8
                // ms. A last loop of 10 ms gives 8 - 2 = 6, and one of 20 ms gives -4, which is
                // clamped to 0.
                int desiredMilliseconds = Convert.ToInt32(1000.0D * ((double)DataPackage.MaximumPackageSize * 8 / (double)NormalSpeedBps / SpeedMultiplier));
                if (lastLoopTime > desiredMilliseconds)
                    milliseconds = desiredMilliseconds - ((int)lastLoopTime - desiredMilliseconds);
                else
                    milliseconds = desiredMilliseconds;
                if (milliseconds < 0)
                    milliseconds = 0;
            }
            return milliseconds;
        }
        #endregion

        #region Private methods
        internal void LightSleep(int totalMilliseconds) {
            double originalSpeed = SpeedMultiplier;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            int timeLeft = TimeLeft(totalMilliseconds, stopwatch.ElapsedMilliseconds);
            while (timeLeft > 0 && !SpeedChanged(originalSpeed)) {
                AbortableSleep(Math.Min(timeLeft, 100));
                timeLeft = TimeLeft(totalMilliseconds, stopwatch.ElapsedMilliseconds);
            }
        }

        private int TimeLeft(int totalMilliseconds, long elapsedMilliseconds) {
            if (totalMilliseconds == -1)
                return Int32.MaxValue;
            return totalMilliseconds - (int)elapsedMilliseconds;
        }

        private bool SpeedChanged(double originalSpeed) {
            double difference = Math.Abs(originalSpeed - SpeedMultiplier);
            return difference > 0.01;
        }

        private void AbortableSleep(int milliseconds) {
            if (_abortEvent != null)
            {
                // WaitOne returns true only when the abort handle is signalled, and that ends the
                // sleep with AbortedException.
                if (_abortEvent.WaitOne(milliseconds))
                    throw new AbortedException("The operation was aborted.");
            }
            else
                Thread.Sleep(milliseconds);
        }
        #endregion
    }
}
