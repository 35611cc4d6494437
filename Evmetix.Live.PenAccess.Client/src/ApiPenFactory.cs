/*
 * Supplies one shared table of IPen factories. The constructor fills an 8-by-2 grid that is held
 * in _penFactories, a field the PenFactory<IPen> base class provides. Instance builds that table
 * the first time it is read and hands back the same object after that.
 */
using Evmetix.Live.PenAccess.Common;
using Evmetix.Logging;

namespace Evmetix.Live.PenAccess.Client
{
    /// <summary>
    /// Class responsible for managing classes responsible to create IPen object depending on specialDeviceId. Implemented using Singleton pattern.
    /// </summary>
    internal class ApiPenFactory : PenFactory<IPen>
    {
        private static ApiPenFactory _instance;

        public ApiPenFactory()
        {
            // Eight rows of two factories each. A null cell means no factory is registered there,
            // and only the first row has a factory in its second column.
            _penFactories = new IFactory<IPen>[8, 2] 
                                                    { 
                                                        { new ApcPenFactory(), new ApcDfuPenFactory() },
                                                        { new QuabenorPenFactory(), null },
                                                        { null, null },
                                                        { new AthenaPenFactory(), null },
                                                        { new TigerPenFactory(), null },
                                                        { null, null },
                                                        { null, null },
                                                        { new ProfessionalPenFactory(), null }
                                                    };
        }

        /// <summary>
        /// Singleton instance of PenFactory.
        /// </summary>
        public static ApiPenFactory Instance
        {
            get
            {
                // Creates the factory on the first read and returns that same object on every
                // later read.
                return _instance ?? (_instance = new ApiPenFactory());
            }
        }
    }
}
