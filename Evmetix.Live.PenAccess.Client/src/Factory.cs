/*
 * Two factories implement IFactory<IPen>, each turning a service URL into a new pen of its own
 * implementation type.
 */
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.Client
{
    internal class QuabenorPenFactory : IFactory<IPen>
    {
        public IPen CreatePen(string url) => new QuabenorPenImpl(url);
    }

    internal class ProfessionalPenFactory : IFactory<IPen>
    {
        public IPen CreatePen(string url) => new ProfessionalPenImpl(url);
    }
}
