using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using Evmetix.Live.Common.Json;
using Evmetix.Live.Common.Json.Ares;
using Evmetix.Live.Common;
using Evmetix.Live.FirmwareUtil;



namespace Evmetix.Live.PenDriver.Emulator
{
    /// <summary>
    /// Class represent the paper pen to user. Contain all content/info belonging to the pen.
    /// </summary>
    public class Pen
    {
        private const int EvmetixVid = 7777;
        private const int AresPid = 1792;
        private const string FwVersion = "1.0.0.0";

        private const UInt64 BtAddress = 33544203976;

        private const int _bitmapHeight = 16;
        private const int _bitmapWidth = 69;

        private const double totalMem = 4128768;

        private const UInt64 objRev = 0;
        private const UInt64 error = 0;
        private const Boolean penLocked = false;

        /// <summary>
        /// Refers to the thread that is used for network communication with one Ape service client.
        /// There is always an Ape service client (I.e. Ape Client Library) that uses an Ape service. 
        /// Each Ape service client can only communicate with one Ape service at a time. 
        /// </summary>
        private readonly ApeServerThread _apeServerThread;

        /// <summary>
        /// File name and path to the file that represent a stroke file.
        /// </summary>
        private string _savedStrokesFileName;

        /// <summary>
        /// Stream to the file that represent a stroke file.
        /// </summary>
        FileStream _fileStream;

        /// <summary>
        /// Lock object that use to lock read/write access to stroke file in Strokes property.
        /// </summary>
        private readonly object _lockEmulatorPen = new object();

        /// <summary>
        /// Keeps track on object used on penDriver client side to update info about pen. Each Pen keep its own state about objects.
        /// </summary>
        private MemoryStream _traceBinData;

        /// <summary>
        /// Give off a structured representation of different properties. The information are updated when a pen has changes that refer to the client.
        /// This is mimic what is done in the Ares pen. 
        /// </summary>

        private string _InfoJson;
        private string _StatusJson;
        private string _SettingJson;
        private string _EncrypKeyJson;
        private string _CaJson;
        private string _PwdJson;

        private Dictionary<string, MemoryStream> _customObjectData { get; set; }

        private MemoryStream _fwBinary;

        /// <summary>
        /// Pen constructor
        /// Create a pen.
        /// </summary>
        public Pen()
        {
            string _strokesPath = Path.GetTempPath();
            _savedStrokesFileName = Path.GetTempFileName();
            _fileStream = null;

            _customObjectData = new Dictionary<string, MemoryStream>();
            KeepCustomObjectIdOnDelete = true;

            SetFactoryReset(false, false); 

            _apeServerThread = new ApeServerThread(this);

            Logger.Info("New emulated pen has been created and started.");
        }

        ~Pen()
        {
            if (_fileStream != null)
                _fileStream.Close();
            
            if (File.Exists(_savedStrokesFileName))
                File.Delete(_savedStrokesFileName);

            PenManager.Instance.FreeTakenPenId(this);

            Logger.Info("Emulated pen destroyed (removed).");
        }

        public void SetFactoryReset(Boolean keepPenId = true, Boolean keepPID = true)
        {
            // Values that don't have "default" value.
            Evmetix.Live.Common.PenId penId = null;
            Int32 pid = 0;
            

            if (keepPenId)
                penId = GetAndCheckPenId(this.InfoJson);
            if (keepPID)
                pid = GetPID(this.InfoJson);
            
            /* Default values except those that may have been set*/
            Info infoJson = new Info
            {
                id = keepPenId ? penId.ToNumber() : PenManager.NextFreePenId(),
                vid = EvmetixVid,
                pid = keepPID ? pid : AresPid,
                fwVersion = FwVersion,
                objRev = 0,
                totalMem = totalMem,
                btAddr = BtAddress,
                error = 0,
                penLocked = false
            };

            this._InfoJson = createInfoJsonString(infoJson);

            /* Default values. */
            Status statusJson = new Status();

            using (MemoryStream memStream = JsonSerializer.CreateStatusStream(statusJson))
            {
                memStream.Position = 0;
                StreamReader reader = new StreamReader(memStream);
                this.StatusJson = reader.ReadToEnd();
                StatusJsonExists = true;
            }

            Settings defaultSettingsJson = new Settings
            {
                time = this.GetTime(SettingsJson),                
                btOn = false,
                leftHand = false,
                name = ""
            };

            using (MemoryStream memStream = JsonSerializer.CreateSettingsStream(defaultSettingsJson))
            {
                memStream.Position = 0;
                StreamReader reader = new StreamReader(memStream);
                this.SettingsJson = reader.ReadToEnd();
            }

            /* default values. */
            MemoryStream traceBinData = new MemoryStream();            
            StreamWriter writer = new StreamWriter(traceBinData);
            writer.WriteLine("Some text corresponding to data in a trace bin file");
            writer.Flush();
            traceBinData.Position = 0;
            this.TraceBinData = traceBinData;
            this.SetStrokes(null);
            
            /* Default values. */            
            EncryptionKey defaultEncrKey = new EncryptionKey
            {
                name = "",
                serial = 0,
                exp = "",
                mod = "",
                signature = ""
            };

            using (MemoryStream memStream = JsonSerializer.CreateEncryptionKeyStream(defaultEncrKey))
            {
                memStream.Position = 0;
                StreamReader reader = new StreamReader(memStream);
                this.EncrypKeyJson = reader.ReadToEnd();
            }


            /* Default values. */
            Ca defCaJson = new Ca
            {
                oldCA = "",
                newCA = ""
            };

            using (MemoryStream memStream = JsonSerializer.CreateCAStream(defCaJson))
            {
                memStream.Position = 0;
                StreamReader reader = new StreamReader(memStream);
                this.CaJson = reader.ReadToEnd();
            }

            /* Default values. */
            Pwd defPwdJson = new Pwd
            {
                pwd = "",
                newPwd = "",
                hint = ""
            };

            

            using (MemoryStream memStream = JsonSerializer.CreatePwdStream(defPwdJson))
            {
                memStream.Position = 0;
                StreamReader reader = new StreamReader(memStream);
                this.PwdJson = reader.ReadToEnd();
            }

            Logger.Info("Default values in emulated pen has been set.");
        }

        public void SetShipmentMode(Boolean shipmentMode)
        {
            // Read current statusJson and set shipmentMode.
            MemoryStream memStream = new MemoryStream(Encoding.UTF8.GetBytes(this._StatusJson));
            Status statusJson = JsonDeserializer.ReadStatusStream(memStream);
            statusJson.shipmentMode = shipmentMode;

            memStream = JsonSerializer.CreateStatusStream(statusJson);
            memStream.Position = 0;
            StreamReader reader = new StreamReader(memStream);
            this.StatusJson = reader.ReadToEnd();
        }

        public void SetBtDisc(Boolean btDisc)
        {
            // Read current statusJson and set btDisc.
            MemoryStream memStream = new MemoryStream(Encoding.UTF8.GetBytes(this._StatusJson));
            Status statusJson = JsonDeserializer.ReadStatusStream(memStream);
            statusJson.btDisc = btDisc;

            memStream = JsonSerializer.CreateStatusStream(statusJson);
            memStream.Position = 0;
            StreamReader reader = new StreamReader(memStream);
            this.StatusJson = reader.ReadToEnd();

            if (btDisc)
                SetBtOn(true);
        }

        public void SetBtOn(Boolean btOn)
        {
            // Read current settingsJson and set btOn.
            MemoryStream memStream = new MemoryStream(Encoding.UTF8.GetBytes(this.SettingsJson));
            Settings settingsJson = JsonDeserializer.ReadSettingsStream(memStream);
            settingsJson.btOn = btOn;

            memStream = JsonSerializer.CreateSettingsStream(settingsJson);
            memStream.Position = 0;
            StreamReader reader = new StreamReader(memStream);
            this.SettingsJson = reader.ReadToEnd();
        }

        

        /// <summary>
        /// Delegate used to define signature for content changed event.
        /// </summary>
        /// <param name="sender">The object sending the delegate</param>
        public delegate void ContentChangedEventHandler(Pen sender);

        /// <summary>
        /// Event that notify registered subscribers about pen content event. Content events refer to strokes handling.
        /// </summary>
        public event ContentChangedEventHandler ContentChangedEvent;

        /// <summary>
        /// Add a custom object id to the pen. Set initial data to null.
        /// </summary>
        /// <param name="objectId">Object id identifying the custom object.</param>
        public void AddCustomObjectId(string objectId)
        {
            try
            {
                Logger.Info("Adds a custom object id: " + objectId);
                _customObjectData.Remove(objectId);
                _customObjectData.Add(objectId, null);
            }
            catch (Exception)
            {
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Put a new custom object data to an custom object.Value is overwritten if the objectId exist.
        /// </summary>
        /// <param name="objectId">Object id identifying the custom object.</param>
        /// <param name="objectData">Custom object data in raw form.</param>
        public void PutCustomObjectData(string objectId, MemoryStream objectData)
        {
            if (objectId == null)
                throw new ArgumentException();

            Logger.Info("Puts object data to a custom id: " + objectId);
            MemoryStream oldValue = _customObjectData[objectId];

            _customObjectData.Remove(objectId);
            
            _customObjectData.Add(objectId, objectData);
        }

        /// <summary>
        /// Get custom object data from a custom object.
        /// </summary>
        /// <param name="objectId">Object id identifying the custom object.</param>
        public MemoryStream GetCustomObjectData(string objectId)
        {
            if (objectId == null)
                throw new ArgumentException();
            Logger.Info("Gets object data from a custom id: " + objectId);

            // Key could be not found/byte array empty
            return _customObjectData[objectId];
        }

        /// <summary>
        /// Delete a custom object given by custom object id.
        /// The actual Id will be removed too unless KeepCustomObjectIdOnDelete is set.
        /// </summary>
        /// <param name="objectId">Object id identifying the custom object.</param>
        public void DeleteCustomObject(string objectId)
        {
            Logger.Info("Deletes object with a custom id: " + objectId);
            if (ContainsCustomId(objectId))
            {
                this._customObjectData.Remove(objectId);
                if (this.KeepCustomObjectIdOnDelete)
                    this._customObjectData.Add(objectId, null);
            }
        }

        /// <summary>
        /// A command can be configured to keep object id or remove it.
        /// </summary>
        public Boolean KeepCustomObjectIdOnDelete { get; set; }

        /// <summary>
        /// Check if objectId key exist.
        /// </summary>
        /// <param name="objectId">Object id identifying the custom object.</param>
        public Boolean ContainsCustomId(string objectId)
        {
            return objectId == null ? false : _customObjectData.ContainsKey(objectId);
        }

        /// <summary>
        /// The pen id as seen from external source (utils).          
        /// </summary>
        public Evmetix.Live.Common.PenId Id
        {
            get
            {
                PenId id = null;
                try
                {
                    id = GetAndCheckPenId(this.InfoJson);
                }
                catch (Exception)
                {
                    id = PenId.Invalid;
                }

                return id;
            }
        }        

        /// <summary>
        /// Read penId from infoJson and check allowed pen range.
        /// </summary>
        /// <param name="theInfoJson">The info json to read out the pen id.</param>
        /// <returns>The allowed penId.</returns>
        private PenId GetAndCheckPenId(string theInfoJson)
        {
            MemoryStream memStream = new MemoryStream(Encoding.UTF8.GetBytes(theInfoJson));
            Info infoJson = JsonDeserializer.ReadInfoStream(memStream);

            // Check if pen id in info json is a valid pen id.
            if (infoJson.id < PenManager.StartPenIdEmulatedPens || infoJson.id > PenManager.StopPenIdEmulatedPens)
            {
                Logger.Warn("Pen id in infoJson outside emulator pen id range.");
                return PenId.Invalid;
            }

            return new PenId(infoJson.id);
        }

        private Int32 GetPID(string theInfoJson)
        {
            MemoryStream memStream = new MemoryStream(Encoding.UTF8.GetBytes(theInfoJson));
            Info infoJson = JsonDeserializer.ReadInfoStream(memStream);

            return infoJson.pid;
        }

        private void CheckErrorCode(string theInfoJson)
        {
            MemoryStream memStream = new MemoryStream(Encoding.UTF8.GetBytes(theInfoJson));
            Info infoJson = JsonDeserializer.ReadInfoStream(memStream);

            // Check if error code in info json is a valid value.
            if (infoJson.error < 0)
            {
                Logger.Error("Pen error in infoJson outside emulator pen id range.");
                throw new ArgumentException(string.Format("Parsing JSON throw exception.Error is set to wrong value."));
            }
        }

        /// <summary>
        /// Method try to read info JSON with JSON deserializer. ArgumentException thrown if exception is thrown by deserializer.
        /// </summary>
        /// <param name="newJSON"></param>
        private void CheckInfoJson(string newJSON)
        {
            try
            {
                MemoryStream memStream = new MemoryStream(Encoding.UTF8.GetBytes(newJSON));
                // Below call is there to deserialize the information and throw exception if error is discovered.
                JsonDeserializer.ReadInfoStream(memStream);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Parsing JSON throw exception {0} - Stack trace: {1}", ex.Message, ex.StackTrace));
                throw new ArgumentException(string.Format("Parsing JSON throw exception."));
            }
        }
        /// <summary>
        /// Method try to read status JSON with JSON deserializer. ArgumentException thrown if exception is thrown by deserializer.
        /// </summary>
        /// <param name="newStatus"></param>
        private void CheckStatusJson(string newStatus)
        {
            try
            {
                MemoryStream memStream = new MemoryStream(Encoding.UTF8.GetBytes(newStatus));
                // Below call is there to deserialize the settings and throw exception if error is discovered.
                Status theStatus = JsonDeserializer.ReadStatusStream(memStream);
                if ((theStatus.usedMem < 0))
                    throw new ArgumentException("Memory status value is wrong");
                if ((theStatus.battery < 0) || (theStatus.battery > 100))
                    throw new ArgumentException("Battery status value is wrong");
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Parsing JSON throw exception {0} - Stack trace: {1}", ex.Message, ex.StackTrace));
                throw new ArgumentException(string.Format("Parsing Status JSON throw exception."));
            }
        }

        /// <summary>
        /// Method try to read settings JSON with JSON deserializer. ArgumentException thrown if exception is thrown by deserializer.
        /// </summary>
        /// <param name="newValue"></param>
        private void CheckSettingsJson(string newValue)
        {
            try
            {
                MemoryStream memStream = new MemoryStream(Encoding.UTF8.GetBytes(newValue));
                Settings theSettings = JsonDeserializer.ReadSettingsStream(memStream);
                if ((theSettings.time < 0) && (theSettings.time != null))
                    throw new ArgumentException("Time has to be positive value");

            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Parsing JSON throw exception {0} - Stack trace: {1}", ex.Message, ex.StackTrace));
                throw new ArgumentException(string.Format("Parsing Settings JSON throw exception."));
            }
        }
        /// <summary>
        /// Method try to read encr JSON with JSON deserializer. ArgumentException thrown if exception is thrown by deserializer.
        /// </summary>
        /// <param name="newJSON"></param>
        private void CheckEncrypJson(string newJSON)
        {
            try
            {
                MemoryStream memStream = new MemoryStream(Encoding.UTF8.GetBytes(newJSON));
                JsonDeserializer.ReadEncryptionKeyStream(memStream);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Parsing JSON throw exception {0} - Stack trace: {1}", ex.Message, ex.StackTrace));
                throw new ArgumentException(string.Format("Parsing JSON throw exception."));
            }
        }
        /// <summary>
        /// Method try to read ca JSON with JSON deserializer. ArgumentException thrown if exception is thrown by deserializer.
        /// </summary>
        /// <param name="newJSON"></param>
        private void CheckCaJson(string newJSON)
        {
            try
            {
                MemoryStream memStream = new MemoryStream(Encoding.UTF8.GetBytes(newJSON));
                JsonDeserializer.ReadCaStream(memStream);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Parsing JSON throw exception {0} - Stack trace: {1}", ex.Message, ex.StackTrace));
                throw new ArgumentException(string.Format("Parsing JSON throw exception."));
            }
        }
        /// <summary>
        /// Method try to read pwd JSON with JSON deserializer. ArgumentException thrown if exception is thrown by deserializer.
        /// </summary>
        /// <param name="newJSON"></param>
        private void CheckPwdJson(string newJSON)
        {
            try
            {
                MemoryStream memStream = new MemoryStream(Encoding.UTF8.GetBytes(newJSON));
                JsonDeserializer.ReadPwdStream(memStream);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Parsing JSON throw exception {0} - Stack trace: {1}", ex.Message, ex.StackTrace));
                throw new ArgumentException(string.Format("Parsing JSON throw exception."));
            }
        }

        internal double GetTime(string theSettingsJson)
        {
            if (theSettingsJson != null)
            {
                MemoryStream memStream = new MemoryStream(Encoding.UTF8.GetBytes(theSettingsJson));
                Settings settingsJson = JsonDeserializer.ReadSettingsStream(memStream);

                if (settingsJson.time != null)
                    return (Double)settingsJson.time;
            }

            return 0;
        }

        /// <summary>
        /// Geta and set full information about the pen according to protocol Note that this gives full control to the tester.(Information in JSON format)
        /// </summary>
        public string InfoJson
        {
            get { return _InfoJson; }
            set
            {
                Logger.Info("Setting new JSON to emulated pen");
                PenId penId = null;

                CheckInfoJson(value);
                CheckErrorCode(value);
                try
                {
                    penId = GetAndCheckPenId(value);
                }
                catch (Exception)
                {
                    penId = null;
                    throw new ArgumentException(string.Format("Pen info (InfoJson) have incorrect format."));
                }

                // Check invalid pen id.
                if (penId == PenId.Invalid)
                {
                    Logger.Warn("Pen id out of emulator pen id range or incorrect.");
                    throw new ArgumentException("Pen id out of emulator pen id range or incorrect.");
                }

                // Everything ok, remove this pen id and take new one.
                PenManager.Instance.FreeTakenPenId(this);
                _InfoJson = value;
                PenManager.Instance.AddTakenPenId(this);
            }
        }

        /// <summary>
        /// Geta and set the CURRENT pen status infomration according to protocol Note that this gives full control to the tester.Usually this is set/update in the pen Function refer to and SIL emulates a pen within ARES.(Information in JSON format)
        /// </summary>
        public string StatusJson
        {
            get { return _StatusJson; }
            set
            {
                CheckStatusJson(value); _StatusJson = value;
            }
        }

        /// <summary>
        /// Geta and set the CURRENT pen settings according to protocol Note that this gives full control to the tester.Usually this is set/update in the pen. Function name refer to and SIL emulates a pen within ARES.(Information in JSON format)
        /// </summary>
        public string SettingsJson
        {
            get { return _SettingJson; }
            set { CheckSettingsJson(value); _SettingJson = value; }
        }

        /// <summary>
        /// Geta and set the CURRENT pen encryption key according to protocol Note that this gives full control to the tester.Usually this is set/update in the pen. Function name refer to and SIL emulates a pen within ARES.(Information in JSON format)
        /// </summary>
        public string EncrypKeyJson
        {
            get { return _EncrypKeyJson; }
            set { CheckEncrypJson(value); _EncrypKeyJson = value; UpdateEncryptionStatus(); }
        }

        /// <summary>
        /// Geta and set the CURRENT pen CA according to protocol Note that this gives full control to the tester.Usually this is set/update in the pen. Function name refer to and SIL emulates a pen within ARES.(Information in JSON format)
        /// </summary>
        public string CaJson
        {
            get { return _CaJson; }
            set { CheckCaJson(value); _CaJson = value; UpdateEncryptionStatus(); }
        }

        /// <summary>
        /// Geta and set the CURRENT pen pwd according to protocol Note that this gives full control to the tester.Usually this is set/update in the pen. Function name refer to and SIL emulates a pen within ARES.(Information in JSON format)
        /// </summary>
        public string PwdJson
        {
            get { return _PwdJson; }
            set { CheckPwdJson(value); _PwdJson = value; }
        }

        /// <summary>
        /// Check if the a status json exist or if it is created with default values.
        /// </summary>
        public Boolean StatusJsonExists
        {
            get;
            set;
        }

        /// <summary>
        /// Save strokes data (raw data) to pen.
        /// </summary>        
        /// <param name="strokesFileName">File (Path and file name) handle to the strokes. The file content to be copied to the pen.</param>
        public Boolean SetStrokes(string strokesFileName)
        {
            Boolean success = false;

            lock (this._lockEmulatorPen)
            {
                try
                {
                    if (_fileStream != null)
                    {
                        _fileStream.Close();
                        _fileStream = null;
                    }

                    if (strokesFileName == null)
                    {
                        if (File.Exists(this._savedStrokesFileName))
                            File.Delete(this._savedStrokesFileName);
                        success = true;
                    }
                    else if (File.Exists(strokesFileName))
                    {
                        FileInfo file = new FileInfo(strokesFileName);

                        file.CopyTo(this._savedStrokesFileName, true);
                        File.SetAttributes(this._savedStrokesFileName, FileAttributes.Temporary);

                        if (File.Exists(this._savedStrokesFileName))
                        {
                            try
                            {
                                this._fileStream = File.OpenRead(this._savedStrokesFileName);
                                _fileStream.Position = 0;

                                success = true;
                            }
                            catch (Exception)
                            {
                                // If an error occours, we still return success as true, as we want to be able to set a null value in the strokes
                                // Otherwise we leave this._savedStrokesFile to null (set at the beginning of the try clause)
                                _fileStream = null;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // We do nothing, so that the test still have the ability to set this Strokes property to a null value in the case of an error
                }

                // Only update if a new strokes is set. We can not update only in case null is set, because when pen is connected with a client
                // it will get strokes size but then it is to late to set strokes size in status json
                if (success)
                {
                    this.UpdateStatusJsonStrokeSize();
                    Logger.Info("New strokes has been set in emulator pen");
                }
            }
            return success;
        }

        /// <summary>
        /// Get strokes data (raw data) from pen.
        /// </summary>          
        public Stream Strokes
        {
            get { return _fileStream; }
        }

        /// <summary>
        /// Get and set trace bin data.
        /// </summary>
        public MemoryStream TraceBinData
        {
            get { return _traceBinData; }
            set { _traceBinData = value; }
        }

        /// <summary>
        /// Get and set fw binary data.
        /// </summary>
        public MemoryStream FwBinary
        {
            get { return _fwBinary; }
            internal set
            {
                _fwBinary = value;

                FirmwarePackage fwPackage = new FirmwarePackage(_fwBinary); 

                MemoryStream memStream = new MemoryStream(Encoding.UTF8.GetBytes(InfoJson));
                Info infoJson = JsonDeserializer.ReadInfoStream(memStream);
                infoJson.fwVersion = fwPackage.Version;
                infoJson.vid = fwPackage.VendorId;
                infoJson.pid = fwPackage.ProductId;

                InfoJson = createInfoJsonString(infoJson); // Update info json with new values.
            }
        }

        /// <summary>
        /// Get socket connection state.
        /// </summary>
        /// <returns>True is returned if socket connection exist.</returns>
        public Boolean Connected
        {
            get { return _apeServerThread.IsAlive; }
        }

        /// <summary>
        /// Get pen (ape server) pipe name.
        /// </summary>
        /// <returns>The pipe name used for ape connections.</returns>
        public String PipeName
        {
            get { return _apeServerThread.PipeName; }
        }

        /// <summary>
        /// Connect to Ape Client, i.e. start the Ape service.
        /// </summary>        
        public void Connect()
        {
            if (_apeServerThread.IsAlive)
            {
                Logger.Info("The pen is already connected: " + _apeServerThread.PipeName);
                throw new InvalidOperationException("The pen is already connected.");
            }

            _apeServerThread.Start();

            Logger.Info("The pen is connected: " + _apeServerThread.PipeName);
            RefreshPwdInfoState(true);
            PenManager.Instance.SendConnectEvent(this); // Send a connect event
        }

        /// <summary>
        /// Disconnect from Ape Client, i.e. stop the Ape service.
        /// </summary>        
        public void Disconnect()
        {
            if (_apeServerThread.IsAlive)
            {
                _apeServerThread.Stop();

                PenManager.Instance.SendDisconnectEvent(this);

                this.SetShipmentMode(false); // Clear shipmentMode after disconnect.
                this.SetBtDisc(false);       // Clear btDisc after disconnect.
            }
        }

        /// <summary>
        /// Method called from ape server thread to notify that content has changed i.e. notify to other clients. In this case we send
        /// event to emulator client.
        /// </summary>
        public void NotifyEmulatorClientAboutChangedContent()
        {
            ContentChangedEventHandler handler = ContentChangedEvent;
            if (handler != null)
            {
                handler(this);
            }
        }

        private void UpdateStatusJsonStrokeSize()
        {
            MemoryStream memStream = new MemoryStream(Encoding.UTF8.GetBytes(this.StatusJson));
            Status statusJson = JsonDeserializer.ReadStatusStream(memStream);

            Status status = new Status()
            {
                memFull = statusJson.memFull,
                usedMem = (this._fileStream != null) ? Strokes.Length : 0,
                battery = statusJson.battery,
                charging = statusJson.charging,
                hasCA = statusJson.hasCA,
                encrOn = statusJson.encrOn,
                shipmentMode = statusJson.shipmentMode,
                btDisc = statusJson.btDisc
            };

            using (MemoryStream memStream1 = JsonSerializer.CreateStatusStream(status))
            {
                memStream1.Position = 0;
                StreamReader reader = new StreamReader(memStream1);
                this.StatusJson = reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Update encryption related values in status Json.
        /// </summary>
        private void UpdateEncryptionStatus()
        {
            // Update encrKey values.
            MemoryStream memStream;
            Ca ca = null;
            if (this.CaJson != null)
            {
                memStream = new MemoryStream(Encoding.UTF8.GetBytes(this.CaJson));
                ca = JsonDeserializer.ReadCaStream(memStream);
            }

            EncryptionKey encrKey = null;
            if (this.EncrypKeyJson != null)
            {
                memStream = new MemoryStream(Encoding.UTF8.GetBytes(this.EncrypKeyJson));
                encrKey = JsonDeserializer.ReadEncryptionKeyStream(memStream);
            }

            // Update encrOn and hasCA in Status Json.            
            memStream = new MemoryStream(Encoding.UTF8.GetBytes(this.StatusJson));
            Status statusJson = JsonDeserializer.ReadStatusStream(memStream);

            Status status = new Status()
            {
                memFull = statusJson.memFull,
                usedMem = (this._fileStream != null) ? Strokes.Length : 0,
                battery = statusJson.battery,
                charging = statusJson.charging,
                hasCA = (ca != null) && (ca.newCA.Length > 0),
                encrOn = (encrKey != null) && (encrKey.name.Length != 0) && (encrKey.serial != 0) && (encrKey.mod.Length != 0) && (encrKey.exp.Length != 0) && (encrKey.signature.Length != 0),
                shipmentMode = statusJson.shipmentMode,
                btDisc = statusJson.btDisc
            };

            using (MemoryStream memStream1 = JsonSerializer.CreateStatusStream(status))
            {
                memStream1.Position = 0;
                StreamReader reader = new StreamReader(memStream1);
                this.StatusJson = reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Get and set raw bitmap data.
        /// </summary>
        public byte[] RawBitmap
        {
            get;
            set;
        }        

        /// <summary>
        /// Get encripted translated bitmap from raw data. Translation of the previously set raw data member.
        /// </summary>    
        public Bitmap Bitmap
        {
            get
            {
                Bitmap newBitmap = null;
                newBitmap = new Bitmap(_bitmapWidth, _bitmapHeight);
                Graphics g = Graphics.FromImage(newBitmap);
                g.FillRectangle(Brushes.Black, 0, 0, newBitmap.Width, newBitmap.Height);
                g.Dispose();

                if (this.RawBitmap == null)
                {
                    Logger.Warn("RawBitmap binary is null.");
                    return newBitmap;
                }                    

                //raw data is 69*16
                //raw binary for bitmap is organized after columns
                Int32 bitmapSize = 138;
                if (this.RawBitmap.Length != bitmapSize)
                {
                    Logger.Warn("RawBitmap binary is of incorrect length.");
                    return newBitmap;
                }
                
                try
                {                
                    Int32 bitmapByte = 0;
                    Int32 x = 0;
                    Int32 y = 0;
                    Int32 bitByteLocation = 0;
                    Int32 bitLocation = 0;
                    byte onebyte;

                    for (Int32 i = 0; i < (newBitmap.Width * newBitmap.Height); i++)
                    {
                        onebyte = RawBitmap[bitByteLocation];
                        if ((onebyte & (1 << bitLocation)) != 0) //pixel is set if bit is 1
                            newBitmap.SetPixel(x, y, Color.White);

                        if (y < (newBitmap.Height - 1))
                            y++;
                        else // once you reach the end of the column, move to next, and start from the top
                        {
                            y = 0;
                            if (x < newBitmap.Width)
                                x++;
                        }

                        bitLocation++;
                        if (bitLocation == 8) // one byte is fully read, go to next byte in binary. Start from 1st bit ('0')
                        {
                            bitLocation = 0;
                            bitByteLocation++;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Unexpected error reading bitmap binary.", ex);
                    throw new Evmetix.Live.Common.Ape.Exceptions.UnexpectedException("Unexpected error reading bitmap binary.");
                }
                return newBitmap;
            }
        }

        /// <summary>
        /// Create a JSON string for Info JSON
        /// </summary>
        /// <param name="defaultInfoJson">The default information that should be part of the JSON.</param>
        /// <returns></returns>
        private string createInfoJsonString(Info defaultInfoJson)
        {
            /* Default values. */
            using (MemoryStream memStream = JsonSerializer.CreateInfoStream(defaultInfoJson))
            {
                memStream.Position = 0;
                StreamReader reader = new StreamReader(memStream);
                return reader.ReadToEnd();
            }
        }

        public void RefreshPwdInfoState(Boolean setLocked)
        {
            MemoryStream memStream = new MemoryStream(Encoding.UTF8.GetBytes(this._PwdJson));
            Pwd pwdJson = JsonDeserializer.ReadPwdStream(memStream);

            Boolean pwdSet = (pwdJson.pwd != null && pwdJson.pwd.Length > 0);

            memStream = new MemoryStream(Encoding.UTF8.GetBytes(this.InfoJson));
            Info infoJson = JsonDeserializer.ReadInfoStream(memStream);
            if (setLocked)
                infoJson.penLocked = pwdSet;

            infoJson.pwdSet = pwdSet;

            this.InfoJson = createInfoJsonString(infoJson);
        }
    }

    
}
