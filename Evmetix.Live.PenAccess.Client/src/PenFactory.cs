/*
 * Looks up pen-creating factories in a two-dimensional table indexed by pen type and pen mode. It
 * also defines four small factories, each of which builds a new pen object for a given URL.
 */
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.Client
{
    /// <summary>
    /// Pen Factory the propouse of which is to instansiate IPen objects of different types depending on the user passed parameter. The IPen created object can support two different 
    /// communication mechanisms - either online or dfu. According to the parameter passed by the user the proper mechanism is chosen.
    /// </summary>
    internal class PenFactory<PenTypeToOperate>
    {
        #region Public Methods


        /// <summary>
        /// Gets a pen factory according to the pen type and mode specified
        /// </summary>
        /// <param name="penType">Identifies the type of pen that will be supported by the created factory.</param>
        /// <param name="mode">Identifies the mode of work of the created pen. For example DTU or OFFLINE</param>
        /// <returns>IPenFactory based object</returns>
        public IFactory<PenTypeToOperate> GetPenFactory(PenType penType, PenMode mode)
        {
            // Both enums are used as raw indexes; for example, pen type 2 with mode 1 reads cell
            // [2, 1]. SetFactories must have been called first. A value outside the table bounds
            // throws IndexOutOfRangeException, and a cell that was never filled returns null.
            return this._penFactories[(int)penType, (int)mode];
        }

        #endregion

        #region Private and protected members
        protected IFactory<PenTypeToOperate>[,] _penFactories;

        internal void SetFactories(IFactory<PenTypeToOperate>[,] factories)
        {
            // The caller's array itself is stored, not a copy, so later changes to that array show
            // up in lookups.
            _penFactories = factories;
        }
        #endregion
    }


    #region Internal, not public static factories per type of pen
    internal class ApcPenFactory : IFactory<IPen>
    {
        /// <summary>
        /// Each call constructs a fresh pen for the URL; nothing is cached or shared between calls.
        /// </summary>
        public IPen CreatePen(string url)
        {
            return new ApcPenImpl(url);
        }
    }

    internal class ApcDfuPenFactory : IFactory<IPen>
    {
        public IPen CreatePen(string url)
        {
            return new ApcDfuPenImpl(url);
        }
    }

    internal class AthenaPenFactory : IFactory<IPen>
    {
        public IPen CreatePen(string url)
        {
            return new AthenaPenImpl(url);
        }
    }

    internal class TigerPenFactory : IFactory<IPen>
    {
        public IPen CreatePen(string url)
        {
            return new TigerPenImpl(url);
        }
    }
    #endregion
}
