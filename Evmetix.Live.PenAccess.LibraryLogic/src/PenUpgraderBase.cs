/*
 * Common base for pen upgraders: it keeps the driver passed in, finds a pen by ID among the
 * driver's enumerated pens, and raises the Progressing event for subclasses.
 */
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    internal abstract class PenUpgraderBase : IPenUpgrader
    {
        protected IPenDriver _penDriver;

        public event ProgressDelegate Progressing;

        public abstract bool ValidateFirmaware(byte[] firmwareData, ref FwPackageInfo packageInfo);

        public abstract BasicPen Upgrade(BasicPen penToUpgrade, byte[] firmwareData);

        public abstract void Abort();

        public PenUpgraderBase(IPenDriver penDriver)
        {
            _penDriver = penDriver;
        }

        /// <summary>
        /// Linear search using ordinal string equality; returns the first match, or null.
        /// </summary>
        protected BasicPen GetBasicPen(string penId)
        {
            BasicPen[] pens = _penDriver.EnumeratePens();

            foreach (var pen in pens)
            {
                if (pen.GetID() == penId)
                    return pen;
            }

            return null;
        }

        /// <summary>
        /// Does nothing when no handler is subscribed.
        /// </summary>
        protected void NotifyProgress(int percentageCompleted)
        {
            if (Progressing != null)
            {
                Progressing(percentageCompleted);
            }
        }
    }
}
