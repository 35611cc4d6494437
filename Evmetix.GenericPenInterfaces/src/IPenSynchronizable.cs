namespace Evmetix.GenericPenInterfaces
{
    /// <summary>
    /// Interface representing properties of synchronizing data.
    /// </summary>
    public interface IPenSynchronizable
    {
        /// <summary>
        /// Removes a specific page in the pen memory.
        /// The method removePage() and removeAllStrokes() will overwrite deleted data in the pen in accordance with HMG Infosec -Impact Level 3, 2009. This process can take considerable amount of time.
        /// </summary>
        /// <param name="PageAddress">An address representing a page or an empty string</param>
        void RemovePage(string PageAddress);

        /// <summary>
        /// Removes all strokes in the pen.
        /// The method removePage() and removeAllStrokes() will overwrite deleted data in the pen in accordance with HMG Infosec -Impact Level 3, 2009. This process can take considerable amount of time.
        /// </summary>
        void RemoveAllStrokes();

        /// <summary>
        /// Gets a list of all pages present in the memory of the pen.
        /// </summary>
        /// <param name="TotalPageDataSize">representing the total amount of bytes consumed in the pen by the page data.</param>
        /// <returns>A list of all page addresses present in the memory of the pen</returns>
        string[] GetPageList(out int TotalPageDataSize);
    }

    /// <summary>
    /// Interface represents Stroke file format synchronization.
    /// </summary>
    public interface IPenSynchronizableSTF : IPenSynchronizable
    {
        /// <summary>
        /// Gets get GetDasDiff value stored in the pen (Only DAV1 format).
        /// </summary>
        /// <returns>A diff value compared to system time (millisec epoch).</returns>
        long GetDasDiff();

        /// <summary>
        /// Gets the data for a specified list of addresses.
        /// </summary>
        /// <param name="addresses">An array of addresses as returned by <code>GetPageList()</code>. To receive all data send an empty array.</param>
        /// <returns>An array of byte[] representing the binary data for a specified page</returns>
        byte[][] GetPages(string[] addresses);
    }

    /// <summary>
    /// Interface represents the PGC synchronization.
    /// </summary>
    public interface IPenSynchronizablePGC : IPenSynchronizable
    {
        /// <summary>
        /// Gets the data for a specified list of addresses.
        /// </summary>
        /// <param name="addresses">Address is a unique string per Data instance.</param>
        /// <returns>binary data for a specified page</returns>
        byte[] GetPages(string[] addresses);

        /// <summary>
        /// Gets the pages for all the addresses. 
        /// </summary>
        /// <returns>binary data for a specified page</returns>
        byte[] GetAllPages();
    }
    
    /// <summary>
    /// Interface represents streams synchronization in binary format.
    /// </summary>
    public interface IPenSynchronizableBinary
    {
        /// <summary>
        /// Receives the addresses on streams stored on the pen
        /// </summary>
        /// <returns>An array containing all stored streams identified as strings</returns>
        string[] GetBinaryPages();

        /// <summary>
        /// Gets the data of the streams with the given IDs from the pen.
        /// An empty list will download all data on the pen. After the download operation
        /// has been performed, data for those streams can be removed from the pen using
        /// method removeBinaryData.
        /// </summary>
        /// <param name="addresses">List of identifiers for the streams to receive</param>
        /// <param name="folder">the target folder to store the received data.
        /// If null or empty string the data will be returned in the return parameter.
        /// If applicable <code>addresses[x]</code> will be returned as <code>"folder\\pageaddress.addr", "folder\\pageaddress32.catr"</code></param>
        /// <returns>A single large byte array containing all gathered data where each file have its own header. 
        /// The number of bytes that can be received from the pen in one method call is limited which is why
        /// the list of identifiers cannot be too comprehensive nor are they necessarily
        /// returned sorted on date. When using empty parameter list, the byte array will either contain
        /// all data on the pen or the maximum amount of data that can be returned in
        /// one method call. The host will have to perform further downloading if all
        /// data is not received with one method call.</returns>
        string[] GetBinaryData(string[] addresses, string folder);

        /// <summary>
        /// Removes the data of the streams with the given IDs from the pen.
        /// An empty list will erase all data on the pen.
        /// The method removePage() and removeAllStrokes() will overwrite deleted data in the pen in accordance with HMG Infosec -Impact Level 3, 2009. This process can take considerable amount of time.
        /// </summary>
        /// <param name="addresses">List of identifiers for the streams to remove</param>
        void RemoveBinaryData(string[] addresses);
    }

    /// <summary>
    /// Interface that represents encrypted data synchronization.
    /// </summary>
    public interface IPenSynchronizableEncrypted
    {
        /// <summary>
        /// Indicates whether there is encrypted data to download from the pen.
        /// </summary>
        /// <returns>The total amount of bytes the pen has encrypted data available to receive</returns>
        int HasEncryptedData();

        /// <summary>
        /// Gets all currently available encrypted data from the pen.
        /// </summary>
        /// <returns>Encrypted data</returns>
        byte[] GetEncryptedData();

        /// <summary>
        /// Clears the encrypted data on the pen (penbuffer.catb).
        /// </summary>
        void ClearEncryptedData();
    }
}
