/*
 * Lets callers obtain a WCF binding together with the matching URL scheme prefix.
 */
using System.ServiceModel.Channels;

namespace Evmetix.Live.PenAccess.Common
{
    public interface IBindingFactory
    {
        Binding CreateBinding();
        string GetUrlHead();
    }
}
