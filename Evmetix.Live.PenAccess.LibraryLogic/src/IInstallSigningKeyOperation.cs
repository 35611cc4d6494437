using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Pen is capable of signing key installation.
    /// </summary>
    internal interface IInstallSigningKeyOperation 
    {
        /// <summary>
        /// Installs signing key.
        /// </summary>
        /// <param name="key">signing key</param>        
        void InstallSigningKey(RSAParametersHolder key);
    }
}
