namespace Evmetix.Live.PenDriver
{
    /// <summary>
    /// Interface for pen's encryption setting
    /// </summary>
    public interface IPenEncryption
    {
        /// <summary>
        /// Returns the EncryptionKeyInfo
        /// </summary>
        /// <returns></returns>
        EncryptionKeyInfo GetEncryptionKeyInfo();

        /// <summary>
        /// Install encryption key
        /// </summary>
        /// <param name="keyName">key name.</param>
        /// <param name="serialNumber">serial number</param>
        /// <param name="keyExp">key exponent</param>
        /// <param name="keyMod">key modulus.</param>
        /// <param name="signature">key signature.</param>
        void InstallEncryptionKey(string keyName, ulong serialNumber, byte[] keyExp, byte[] keyMod, byte[] signature);

        /// <summary>
        /// Delete the encryption key
        /// </summary>
        void RemoveEncryptionKey();
    }
}
