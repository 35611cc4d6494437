namespace Evmetix.GenericPenInterfaces
{
     /// <summary>
    /// Interface that represents the ProLink activation of pen.
    /// </summary>
    public interface IProLinkActivation
    {
        /// <summary>
        /// Activate the pen with the activation code
        /// </summary>
        /// <param name="code">12 byte code</param>
        void ActivatePen(byte[] code);
    }
}
