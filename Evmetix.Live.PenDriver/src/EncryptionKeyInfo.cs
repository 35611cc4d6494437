namespace Evmetix.Live.PenDriver
{
    /// <summary>
    /// Encryption key information
    /// </summary>
    public class EncryptionKeyInfo
    {
        /// <summary>
        /// Encryption key information for a specified key
        /// </summary>        
        public EncryptionKeyInfo(string name, ulong serial)
        {
            Name = name;
            Serial = serial;
        }

        public EncryptionKeyInfo()
        {

        }


        /// <summary>
        /// Encryption key name
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Encryption key serial number
        /// </summary>
        public ulong Serial
        {
            get;
            set;
        }
    }
}
