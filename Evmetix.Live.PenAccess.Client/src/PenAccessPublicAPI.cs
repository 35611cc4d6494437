using System;
using System.IO;
using Evmetix.Live.PenAccess.Common;
using System.Security.Cryptography;

namespace Evmetix.Live.PenAccess.Client
{
    #region Events
    /// <summary>
    ///    A handler class for handling pen connected events.
    /// </summary>
    /// <param name="pen">The connected pen.</param>
    public delegate void PenConnectedDelegate(IPen pen);

    /// <summary>
    ///   A handler class for handling pen disconnected events.
    /// </summary>
    /// <param name="pen">The disconnected pen.</param>
    public delegate void PenDisconnectedDelegate(IPen pen);

    /// <summary>
    ///     A handler class for handling pen notification events.
    /// </summary>
    /// <param name="pen">The identifier of the notifying pen</param>
    /// <param name="type">The notification type returned from the pen</param>
    /// <param name="customData">The notification custom data</param>
    public delegate void PenNotificationDelegate(IPen pen, NotifyType type, string customData);

    /// <summary>
    ///     A handler class for handling pen notification events carrying binary data.
    /// </summary>
    /// <param name="pen">The identifier of the notifying pen</param>
    /// <param name="data">The data returned from the pen</param>
    public delegate void PenNotificationBinaryDelegate(IPen pen, Byte[] data);

    /// <summary>
    ///     A handler class for handling malfunctioned pen events.
    /// </summary>
    /// <param name="pen">The connected pen.</param>
    public delegate void MalfunctionedPenConnectedDelegate(IErrorPen pen);

    /// <summary>
    ///     A handler class for handling pen updated events.
    /// </summary>
    /// <param name="pen">The updated pen.</param>
    public delegate void PenUpdatedDelegate(IPen pen);

    /// <summary>
    ///     A handler class for handling unlock events.
    /// </summary>
    /// <param name="pen">The pen that becomes unlocked.</param>
    public delegate void PenUnlockedDelegate(IPen pen);
    #endregion

    /// <summary>
    /// The delegate for progress handlers of all long running actions which can support progress notification mechanism.
    /// The progress ranges from 0 to 100
    /// </summary>
    /// <param name="pen">The pen object</param>
    /// <param name="percentage">The progress percentage</param>
    public delegate void ApiProgressDelegate(IPen pen, int percentage);

    /// <summary>
    ///   A delegate class for encapsulating an asynchronous
    ///   method that gets the pen's strokes.
    /// </summary>
    /// <param name="result">The Result object returned by GetStrokes() call.</param>
    /// <param name="pen">The pen whose strokes are retrieved.</param>
    /// <param name="penStrokes">Array of pen data</param>
    /// <param name="customObject">The reference to a custom object.</param>
    public delegate void EndGetStrokes(CallbackResult result, IPen pen, IPenData[] penStrokes, object customObject);

    /// <summary>
    ///   A delegate class for encapsulating an asynchronous
    ///   method that gets the strokes from the pages specified.
    /// </summary>
    /// <param name="result">The Result object returned by GetStrokes() overloaded call.</param>
    /// <param name="pen">The pen whose pages are to be retrieved.</param>
    /// <param name="penStrokes">The array of returned strokes.</param>
    /// <param name="customObject">The reference to a custom object.</param>
    public delegate void EndGetPagesStrokes( CallbackResult result, IPen pen, IPenData[] penStrokes, object customObject );

    /// <summary>
    ///   A delegate class for encapsulating an asynchronous pen upgrade.
    /// </summary>
    /// <param name="result">The Result object returned by the Upgrade() call.</param>
    /// <param name="upgradedPen">The upgraded pen.</param>
    /// <param name="upgrader">The upgrader that performed the upgrade.</param>
    ///<param name="customObject">The reference to a custom object.</param>
    public delegate void EndUpgrade( CallbackResult result, IPen upgradedPen, IPenUpgrader upgrader, object customObject );

    /// <summary>
    ///   A delegate class for encapsulating an asynchronous
    ///   method that gets the pen's low level features.
    /// </summary>
    /// <param name="result">The Result object returned by Get() call.</param>
    /// <param name="pen">The pen which makes the asynchronous call.</param>
    /// <param name="data">A Stream instance returned from the pen.</param>
    /// <param name="customObject">The reference to a custom object.</param>
    public delegate void EndGet( CallbackResult result, IPen pen, Stream data, object customObject );

    /// <summary>
    ///   A delegate class for encapsulating an asynchronous
    ///   method that sets the pen's low level features.
    /// </summary>
    /// <param name="result">The Result object returned by Set() call.</param>
    /// <param name="pen">The pen which makes the asynchronous call.</param>
    /// <param name="customObject">The reference to a custom object.</param>
    public delegate void EndSet( CallbackResult result, IPen pen, object customObject);

  /// <summary>
  ///   Pen interface.
  /// </summary>
  public interface IPen
  {
    #region Events

      /// <summary>
      /// The handler for progress long running actions.
      /// </summary>
      event ApiProgressDelegate Progress;

    #endregion

    #region Properties

      IPenMemory PenMemory { get; }

      IPenAutoPower PenAutoPower { get; }

      IPenBluetooth PenBluetooth { get; }

      IPenEncryption PenEncryption { get; }

      IPenMaintenance PenMaintenance { get; }

      IPenStrokes PenStrokes { get; }

      /// <summary>
      /// Access to IPenStrokesPages interface.
      /// </summary>
      IPenStrokesPages PenStrokesPages { get; }

      /// <summary>
      /// Access to IPenProperties interface.
      /// </summary>
      IPenProperties PenProperties { get; }

      /// <summary>
      /// Access to IPenSecurity interface.
      /// </summary>
      IPenSecurity PenSecurity { get; }

      /// <summary>
      /// Access to IPenUpgradeable interface.
      /// </summary>
      IPenUpgradeable PenUpgradeable { get; }

      /// <summary>
      /// Access to IErrorPen interface.
      /// </summary>
      IErrorPen ErrorPen { get; }

      /// <summary>
      /// Access to IPenConnection interface.
      /// </summary>
      IPenConnection PenConnection { get; }

      /// <summary>
      /// Access to IPenButtonConfiguration interface.
      /// </summary>
      IPenButtonConfiguration PenButtonConfiguration { get; }

      /// <summary>
      /// Access to IScreenCalibrationData interface.
      /// </summary>
      IScreenCalibrationData ScreenCalibrationData { get; }

      /// <summary>
      /// Access to IPenPairing interface.
      /// </summary>
      IPenPairing PenPairing { get; }
              
      /// <summary>
      /// Access to IPenHidMode interface.
      /// </summary>
      IPenHidMode PenHidMode { get; }

      /// <summary>
      /// Access to IPenStreaming interface.
      /// </summary>
      IPenStreaming PenStreaming { get; }

      /// <summary>
      /// Access to IPenNotifications interface.
      /// </summary>
      IPenNotifications PenNotifications { get; }

      /// <summary>
      /// Access to IPenAudio interface.
      /// </summary>
      IPenAudio PenAudio { get; }

      /// <summary>
      /// Access to IPenStrokesSync interface.
      /// </summary>
      IPenStrokesSync PenStrokesSync { get; }

      /// <summary>
      /// Access to IPenSessions interface.
      /// </summary>
      IPenSessions PenSessions { get; }

    #endregion

    #region Methods

    /// <summary>
    /// Gets the unique identifier which identifies the pen.
    /// </summary>
    /// <returns>The pen identifier.</returns>
    string GetId();

    /// <summary>
    /// Gets the type of the pen.
    /// </summary>
    PenType GetPenType();

    /// <summary>
    /// Returns the charge indicator for the pen's battery.
    /// </summary>
    int GetBatteryStatus();

    /// <summary>
    /// Returns the VID of the pen.
    /// </summary>
    long GetVID();

    /// <summary>
    /// Returns the PID of the pen.
    /// </summary>
    long GetPID();

    /// <summary>
    /// Returns the firmware version of the pen.
    /// </summary>
    string GetFirmareVersion();

    /// <summary>
    /// Returns the Object version of the pen.
    /// </summary>
    ushort GetObjectVersion();


    /// <summary>
    /// Indicates whether the pen is a emulated pen or an hardware pen.
    /// </summary>
    /// <returns>True if the pen is emulated pen, else false.</returns>
    bool IsEmulated();
        #endregion
    }

  /// <summary>
  /// IPen interface to perform stroke handling.
  /// </summary>
  public interface IPenStrokes
  {
    #region Methods (new)

    IPenData[] GetStrokes();

    /// <summary>
    ///   Retrieves all strokes from the pen asynchronously.
    /// </summary>
    /// <remarks>
    /// The strokes are handed to the supplied callback once they are downloaded.
    /// </remarks>
      void GetStrokes(EndGetStrokes endStrokesCallback, object customObject);

    /// <summary>
    ///   Remove all strokes from the pen.
    /// </summary>
    void RemoveStrokes();
        
    #endregion
  }  

  /// <summary>
  /// IPen interface to retrieve and remove strokes page by page.
  /// </summary>
  public interface IPenStrokesPages
  {
    #region Methods

    /// <summary>
    ///   Gets the addresses of the pages stored on the pen.
    /// </summary>
    PageAddress[] GetPageList();

    /// <summary>
    ///   Removes the specified pages from the pen.
    /// </summary>
    void RemovePage(PageAddress[] addresses);

    /// <summary>
    ///   Retrieves the strokes of the specified pages.
    /// </summary>
    IPenData[] GetStrokes(PageAddress[] addresses);

    /// <summary>
    ///   Retrieves the strokes of the specified pages asynchronously.
    /// </summary>
    void GetStrokes(PageAddress[] addresses, EndGetPagesStrokes endStrokesCallback, object customObject);

    #endregion
  }

  /// <summary>
  /// IPen interface to perform Annot Stroke handling.
  /// </summary>
  public interface IPenAnnotStrokes
  {
      #region Methods

      /// <summary>
      ///   Retrieves all Annot strokes.
      /// </summary>
      /// <returns>Return the PenData representing pen data. </returns>
      IPenData[] GetAnnotStrokes();

      /// <summary>
      ///   Retrieves all Annot strokes in asynchronous way.
      /// </summary>
      /// <remarks>
      /// The strokes are handed to the supplied callback once they are downloaded.
      /// </remarks>
      void GetAnnotStrokes(EndGetStrokes endStrokesCallback, object customObject);
      
      /// <summary>
      ///   Remove all Annot strokes.
      /// </summary>
      void RemoveAnnotStrokes();
      #endregion
  }  


  /// <summary>
  ///   Abstraction layer to access the pens low level methods
  /// </summary>
  public interface ILowLevelPen
  {
    #region Low Level Methods
    /// <summary>
    /// Lower command which will retrieve the value with the specified id from the pen.
    /// </summary>
    /// <param name="id">
    /// Name of the command from PEN_COMMANDS
    /// </param>
    /// <returns>
    /// memory stream containing the specified content
    /// </returns>
    /// <remarks>
    /// API user MUST know the PEN COMMANDS AND THE VALUES TO BE USED WITH THESE COMMANDS.
    /// 
    /// This a synchronous call and so will block until the command is completed successfully, 
    /// or by an exception is thrown.
    /// </remarks>
    /// <exception cref="System.Exception">
    /// If an error occurs.
    /// </exception>
    Stream Get(string id);

    /// <summary>
    /// Lower command which will retrieve the value with the specified id from the pen.
    /// </summary>
    /// <param name="id">
    /// Name of the command from PEN_COMMANDS
    /// </param>
    /// <remarks>
    /// API user MUST know the PEN COMMANDS AND THE VALUES TO BE USED WITH THESE COMMANDS.
    /// 
    /// This an asynchronous call using callback 
    /// <see cref="EndGet"/>
    /// </remarks>
    void Get(string id, EndGet callback, object customObject);

    /// <summary>
    /// Sets a property on the pen.
    /// </summary>
    /// <param name="id">
    /// NAme of the command from PEN_COMMANDS
    /// </param>
    /// <param name="data">
    /// New value for desired key
    /// </param>
    /// <remarks>
    /// API user MUST know the PEN COMMANDS AND THE VALUES TO BE USED WITH THESE COMMANDS.
    /// 
    /// This a synchronous call and so will block until the command is completed successfully, 
    /// or by an exception is thrown.
    /// </remarks>
    /// <exception cref="System.Exception">
    /// If an error occurs.
    /// </exception>
    void Set(string id, Stream data);

    /// <summary>
    /// Sets a property on the pen.
    /// </summary>
    /// <param name="id">
    /// NAme of the command from PEN_COMMANDS
    /// </param>
    /// <param name="data">
    /// New value for desired key
    /// </param>
    /// <remarks>
    /// API user MUST know the PEN COMMANDS AND THE VALUES TO BE USED WITH THESE COMMANDS.
    /// This an asynchronous call using callback <see cref="EndSet"/>
    /// </remarks>
    void Set(string id, Stream data, EndSet callback, object customObject);

    /// <summary>
    /// Removes a value from the pen.
    /// </summary>
    /// <param name="id">
    /// Name of the command from PEN_COMMANDS
    /// </param>
    /// <remarks>
    /// API user MUST know the PEN COMMANDS AND THE VALUES TO BE USED WITH THESE COMMANDS.
    /// This a synchronous call and so will block until the command is completed successfully, 
    /// or by an exception is thrown.
    /// </remarks>
    /// <exception cref="System.Exception">
    /// If an error occurs.
    /// </exception>
    void Remove(string id);

    #endregion
  }

  /// <summary>
  /// IPen interface to perform Memory Management.
  /// </summary>
  public interface IPenMemory
  {
    /// <summary>
    /// Gets the total memory of the pen.
    /// </summary>
    /// <returns>
    /// Returns the total size of the memory of the pen as a long.
    /// </returns>    
    /// <exception cref="System.Exception">
    /// If an error occurs.
    /// </exception>
    long GetTotalMemory();

    /// <summary>
    /// Gets the total amount of memory in use by the pen.
    /// </summary>
    /// <returns>
    /// Returns the total amount of memory in use by the pen.
    /// </returns>
    /// <exception cref="System.Exception">
    /// If an error occurs.
    /// </exception>
    long GetUsedMemory();
  }

  /// <summary>
  /// IPen interface to manage the automatic power off of the pen.
  /// </summary>
  public interface IPenAutoPower
  {
    #region Methods

    int GetOffInterval();

    void SetOffInterval(int seconds);

    int[] GetOffSupportedValues();

    #endregion
  }

  /// <summary>
  /// IPen interface to manage the Bluetooth pin code of the pen.
  /// </summary>
  public interface IPenBluetooth
  {
    #region Methods

    string GetPin();

    void SetPin(string pinCode);

    #endregion
  }

  /// <summary>
  /// IPen interface to configure the pen buttons.
  /// </summary>
  public interface IPenButtonConfiguration
  {
    #region Properties

    PenButton[] PenButtons { get; }

    #endregion

    #region Methods

    ButtonConfiguration GetButtonConfiguration(PenButton penButton);

    void SetButtonConfiguration(PenButton button, ButtonConfiguration configuration);

    bool HasButton(PenButton penButton);

    #endregion
  }

  /// <summary>
  /// IPen interface to manage fingerprints on the pen.
  /// </summary>
  public interface IPenFingerPrint
  {
    #region Methods

    string FingerGet();

    void FingerPut(ulong userID);

    void FingerDel(ulong userID);

    void FingerCancel();

    #endregion
  }
    
  /// <summary>
  ///   Pen Identity interface.
  /// </summary>
  /// <remarks>
  ///   This is an internal interface for local use only.
  /// </remarks>
  internal interface IPenIdentity
  {
    #region Methods

    /// <summary>
    /// Gets the unique identifier of the pen.
    /// </summary>
    /// <returns>The identifier, or null if it is not known.</returns>
    string GetIdentity();

    /// <summary>
    /// Gets the native handle of the pen.
    /// </summary>
    int GetNativeHandle();

    #endregion
  }

  /// <summary>
  ///   Receives progress notifications of long running pen operations.
  /// </summary>
  internal interface IProgressCallback
  {
    #region Methods

    void PenProgressing(int progressPercents);

    #endregion
  }

  /// <summary>
  ///   Pen data interface.
  /// </summary>
  /// <remarks>
  ///   Source and destination for data of different types.
  /// </remarks>
  public interface IPenData : IDisposable
  {
    #region Methods

    /// <summary>
    /// Get stream data type.
    /// </summary>
    /// <returns>Data type.</returns>
    PenDataType GetDataType();

    /// <summary>
    /// Returns the Stream object representing the content of this PenData instance.
    /// </summary>
    Stream GetAsStream();

    /// <summary>
    /// Returns the size of the data.
    /// </summary>    
    long GetDataSize();

    /// <summary>
    /// Gets the list of pen pages contained in the held data.
    /// </summary>
    /// <returns>An array of the PageAddress structures denoting the pages</returns>
    PageAddress[] GetPageAddresses();
    
    /// <summary>
    /// Writes the date contained to the specified localtion
    /// as a file.
    /// </summary>
    /// <param name="filePath">Path to the destination file.</param>
    string SaveToFile(string filePath);

    #endregion
  }

  /// <summary>
  /// Properties of a pen. Commonly used properties are defined
  /// in PropertyID structure. When the properties are predefined with
  /// common names, the type is taken care in the interface, and
  /// one can directly call the get/set methods. When the properties
  /// are not defined with common names, one has to cast the
  /// value of properties to the appropriate type(unsigned short
  /// unsigned long etc).
  /// </summary>
  public interface IPenProperties
  {
    #region Methods

    /// <summary>
    /// Gets a property on the pen.
    /// </summary>
    /// <param name="propertyId">
    /// Uses the Property ID to pull back the value.
    /// </param>
    /// <returns>The value of the property.</returns>    
    /// <exception cref="System.Exception">
    /// If an error occurs.
    /// </exception>
    object GetProperty(PropertyID propertyId);

    /// <summary>
    /// Sets the pen property with a user defined value.
    /// </summary>
    /// <param name="propertyId">
    /// User defined property id.
    /// </param>
    /// <param name="value">
    /// New value of the property.
    /// </param>
    /// <exception cref="System.Exception">
    /// If an error occurs.
    /// </exception>
    void SetProperty(PropertyID propertyId, object value);

    /// <summary>
    /// Returns whether the pen has the specified property.
    /// </summary>
    /// <param name="propertyId">
    /// User defined property id.
    /// </param>
    /// <returns>
    /// true or false
    /// </returns>
    bool HasProperty(PropertyID propertyId);

    /// <summary>
    /// Returns the list of property identifiers supported by the pen.
    /// </summary>
    /// <returns>An array of PropertyIDs</returns>
    PropertyID[] GetSupportedProperties();

    #endregion
  }

  /// <summary>
  /// IPen interface to upgrade the pen.
  /// </summary>
  public interface IPenUpgradeable
  {
    #region Methods

    /// <summary>
    ///   Create IPenUpgrader associated with this instance. IPenUpgrader interface has methods
    ///   to perform the actual upgrade. 
    /// </summary>
    /// <param name="firmwareData">
    ///   Byte array of the firmware package.
    /// </param>
    IPenUpgrader CreateUpgrader(Byte[] firmwareData);

    #endregion
  }

  /// <summary>
  /// Interface that allows PAF API user to upgrade a pen and get progress notifications during the upgrade
  /// </summary>
  public interface IPenUpgrader
  {
    #region Properties

    /// <summary>
    /// The handler for progress long running actions.
    /// </summary>
    event ApiProgressDelegate Progress;

    Int32 PackageVID { get; }

    Int32 PackagePID { get; }

    String PackageVersion { get; }

    #endregion

    #region Upgrade Methods


    /// <returns>
    /// The upgraded pen…
    /// </returns>
    IPen Upgrade();


    /// <param name="removal">
    /// True if data should be removed. 
    /// </param>
    /// <returns>
    /// The upgraded pen…
    /// </returns>
    IPen Upgrade(bool removal);

    /// <param name="upgradeCallback">The callback called when the upgrade completes.</param>
    /// <param name="customObject">The reference to a custom object.</param>
    void Upgrade(EndUpgrade upgradeCallback, object customObject);

    /// <param name="upgradeCallback">The callback called when the upgrade completes.</param>
    ///<param name="customObject">The reference to a custom object.</param>
    /// <param name="removal">
    /// True if data should be removed.
    /// </param>
    void Upgrade(EndUpgrade upgradeCallback, object customObject, bool removal);

    #endregion
  }

  /// <summary>
  /// Upgrader that allows for PAFAPI user to abort a Upgrade in progress
  /// </summary>
  /// <see cref="IPenUpgrader"/>
  public interface IPenUpgraderAbortable : IPenUpgrader
  {
    #region Methods

    void Abort();

    #endregion
  }

  /// <summary>
  /// IPen interface to perform pen maintenance and system (low-level) operations.
  /// </summary>
  public interface IPenMaintenance
  {
    #region Methods

    /// <summary>
    ///   Reset the Pen to Factory default settings. It does not do a firmware upgrade.
    /// </summary>
    void FactoryReset();

    /// <summary>
    ///   Get Log files from pen.
    /// </summary>
    byte[][] GetPenLogs();

    void ClearMemory();

    #endregion
  }

  /// <summary>
  /// IPen interface to perform Print/PG mode operations.
  /// </summary>
  public interface IPenPGMode
  {
    #region Methods

    void EnablePGMode();
        
    #endregion
  }

  /// <summary>
  /// IPen interface to get errors from a malfunctioned pen.
  /// </summary>
  public interface IErrorPen
  {
    #region Methods

    /// <summary>
    /// Returns type of the pen's error.
    /// </summary>
    /// <returns>The pen error type.</returns>
    PEN_ERROR GetError();

    /// <summary>
    /// Returns the pen's error.
    /// </summary>
    /// <returns>The pen specific error.</returns>
    ulong GetPenSpecificError();

    /// <summary>
    /// Tries to recover the pen from malfunction.
    /// </summary>
    /// <returns>The pen error type.</returns>
    PEN_ERROR Recover();

    #endregion
  }

  /// <summary>
  /// IPen interface to get pen's port number.
  /// </summary>
  public interface IPenHardwareLocation
  {
    #region Methods

    /// <summary>
    /// Gets the port number of the pen.
    /// </summary>
    /// <returns>Pen's port.</returns>
    uint GetPort();

    /// <summary>
    /// Gets the Hub number of the pen.
    /// </summary>
    /// <returns>Pen's hub.</returns>
    uint GetHub();

    #endregion
  }  
  
  /// <summary>
  /// IPen interface to get information about the pen connection.
  /// </summary>
  public interface IPenConnection
  {
    #region Methods

    /// <summary>
    /// Returns the pen connection.
    /// </summary>
    /// <returns>Pen connection type.</returns>
    ConnectionType GetConnection();

    #endregion
  }

  /// <summary>
  /// IPen interface to manage encryption.
  /// </summary>
  public interface IPenEncryption
  {
    #region Methods
    void InstallCertificate(CertificateInformation info, byte[] rsaExponentBuffer, byte[] rsaModulusBuffer, byte[] digitalSignature);

    void InstallCertificate(EvmetixEncryptionCertificate evmetixCertificate);

    CertificateInformation GetCertificateInfo();

    void ClearCertificate();

    bool HasSigningKey();

    void InstallSigningKey(RSAParameters key);

    void ClearSigningKey();

    bool HasCertificateAuthenticator();

    void InstallCertificateAuthenticator(byte[] oldCertificateAuthenticator, byte[] newCertificateAuthenticator);

    void InstallCertificateAuthenticator(CertificateAuthenticator oldCertificateAuthenticator, CertificateAuthenticator newCertificateAuthenticator);
    
    #endregion
  }

  /// <summary>
  /// IPen interface to unlock the pen.
  /// </summary>
  public interface IPenSecurity
  {
    #region Methods

    /// <summary>
    ///   Check whether pen is locked; Unlock() must be called to unlock the pen.
    /// </summary>
    /// <returns>true or false</returns>
    bool IsLocked();

    /// <summary>
    ///   Check whether pen has password.
    /// </summary>
    /// <returns>true or false</returns>
    bool IsPasswordSet();

    /// <summary>
    ///   Unlocks the pen with the given password if the pen is locked.
    /// </summary>
    /// <param name="password">The parameter password.</param>
    void Unlock(string password);

    /// <summary>
    ///   Gets the password hint on pen.
    /// </summary>
    /// <returns>The password hint as a string.</returns>
    string GetPasswordHint();

    /// <summary>
    ///   Sets the pen password with the specified old password and new password.
    /// </summary>
    /// <param name="oldPassword">Old password.</param>
    /// <param name="newPassword">New password.</param>
    /// <param name="newPasswordHint">New password hint.</param>
    void SetPassword(string oldPassword, string newPassword, string newPasswordHint);

    /// <summary>
    ///   Removes the pen password with the specified password.
    /// </summary>
    /// <param name="password">Current password.</param>
    void RemovePassword(string password);

    #endregion

    #region Events

    event PenUnlockedDelegate Unlocked;

    #endregion
  }

  /// <summary>
  /// IPen interface to stream real-time stroke information from the pen.
  /// </summary>
  public interface IPenStreaming
  {
      #region Methods

      void SetStreamingEnabled(bool enabled);          
  
      bool IsStreamingEnabled(); 
      
      #endregion       
  }

  /// <summary>
  /// IPen interface to configure the features of the streamed strokes.
  /// </summary>
  public interface IPenStreamWithFeature
  {
      #region Methods

      /// <param name="settings">The stream feature settings.</param>
      void SetStreamFeaturesSettings(PenStreamWithFeatureInfo settings);
      
      /// <remarks>
      /// This method is an improved version of the original SetStreamFeaturesSettings(PenStreamWithFeatureInfo settings)
      /// </remarks>
      /// <param name="settings">The stream feature settings.</param>
      void SetStreamFeaturesSettings(PenStreamWithFeatureInfo2 settings);

      #endregion
  }

  /// <summary>
  /// IPen interface to send custom messages back to application.
  /// </summary>
  public interface IPenNotifications
  {
      #region Methods

      void SetNotificationsFilter(PenNotificationType type);

      void SetNotificationsEnabled(bool enabled);
      #endregion
  }

  /// <summary>
  /// IPen interface to playback/record internal pen audio.
  /// </summary>
  public interface IPenAudio
  {
      #region Methods

      void StartAudioRecording(string filename);

      void StopAudioRecording();

      bool IsAudioRecordingStarted();

      void StartAudioPlayback(string filename, uint offset);

      void StopAudioPlayback();

      bool IsAudioPlaybackStarted();

      #endregion
  }
  
  /// <summary>
  /// IPen interface to set and discover advertisement information.
  /// </summary>
  public interface IPenPairing
    {
        #region Methods

        void SetDiscoverable(DiscoveryInfo discoveryInfo);

        void DeleteDiscoveryInfo(string associatedBtAddress);

        #endregion

    }

  /// <summary>
  /// IPen interface to enable backward compatibility with legacy BT devices.
  /// </summary>
    public interface IPenHidMode
    {
        #region Methods

        PenHidMode GetMode(string associatedBtAddress);

        void SetMode(PenHidMode mode, string associatedBtAddress);

        #endregion
    }
    /// <summary>
    /// IPen interface to do physical calibration between screen surface real dimension and the pen
    /// </summary>
    public interface IScreenCalibrationData
    {
        #region Methods
        void SetScreenCalibrationData(ScreenCalibrationData screenCalibrationData);
        #endregion
    }

    /// <summary>
  /// IPen interface to Synchronize strokes with supplied time range
  /// </summary>
    public interface IPenStrokesSync
    {
        #region Methods
        void GetStrokesSyncRange(out long rangeStart, out long rangeEnd);
        IPenData SyncStrokes(long rangeStart, long rangeEnd);
        #endregion
    }

    /// <summary>
    /// IPen interface to handle local sessions.
    /// </summary>
    public interface IPenSessions
    {
        #region Methods
        string[] GetSessionNames();
        byte[] GetSessionBytes(string sessionName);
        void RemoveSession(string sessionName);
        #endregion
    }

    /// <summary>
    /// interface to perform pattern license.
    /// </summary>
    public interface IPenPatternLicense
    {
        #region Methods

        string GetPatternLicense();

        ulong GetPenId();

        ulong GetExpiration();

        ulong GetDuration();

        string GetSignature();

        #endregion
    }

    /// <summary>
    /// IPen interface to perform archive information.
    /// </summary>
    public interface IPenArchiveInfo
    {
        #region Methods

        String GetItems();

        String GetItems(ulong startTime);

        int PutItem(String docID, uint copy);

        #endregion
    }

}
