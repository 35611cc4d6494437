namespace Evmetix.GenericPenInterfaces
{
    /// <summary>
    /// Interface that represents the security features of a pen.
    /// </summary>
    public interface IPenSecurity
    {
        /// <summary>
        /// Gets a value indicating whether the pen requires that data is securely deleted from the pen.
        /// The method removePage() and removeAllStrokes() will overwrite deleted data in the pen in accordance with HMG Infosec -Impact Level 3, 2009. This process can take considerable amount of time
        /// </summary>
        /// <returns>True indicates that pen requires that data must be securely deleted, otherwise false</returns>
        bool GetSecureDeleteEnabled();
    }
}
