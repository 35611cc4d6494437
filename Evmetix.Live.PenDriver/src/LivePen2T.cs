/*
 * Drives a second pen model using the same resource names and JSON types as LivePen2P, but
 * declares no encryption, certificate authenticator or password interfaces. Identity data is read
 * by UpdatePenInfo, which GetInfo, the Error getter and the FactoryPen constructor all go through.
 * It copies info.json fields into properties and always stores the error code in _error. Setters
 * serialize a Settings or Command object with one field assigned and send it with Put or
 * RunCommand. The commands that change status.json values then mark that cache not valid.
 */
using System;
using System.IO;
using System.Text;
using Evmetix.Live.Common.Json.Ares;
using Evmetix.Live.Common.Json;
using System.Globalization;
using Evmetix.Live.Common;
using Evmetix.Live.PenDriver.Exceptions;
using UnexpectedException = Evmetix.Live.PenDriver.Exceptions.UnexpectedException;
using Evmetix.Live.Common.Ape.Exceptions;
using Evmetix.Live.PenDriver.Emulator;

namespace Evmetix.Live.PenDriver
{
    public class LivePen2T : Pen, IPenInfo, IPenFwBin, IPenSettings, IPenStatus,
        IPenTraceBin, IPenRunCommands, IPenStrokes
    {
        string _hwRev = "";
        /// <summary>
        /// Only wires up the communication source and command factory. Unlike the FactoryPen
        /// overload it does not read info.json, so identity properties stay unset until GetInfo or
        /// Error is used.
        /// </summary>
        internal LivePen2T(IPenSource communicationSource, ICommandFactory factory) : base(communicationSource, factory) { }

        /// <summary>
        /// Reads identity once at construction. Any failure is swallowed, so construction still
        /// succeeds with the properties unset.
        /// </summary>
        internal LivePen2T(FactoryPen pen) : base(pen) 
        {
            try { GetInfo(); }
            catch { }
        }

        public int TotalMem { get; private set; }

        public string BtAddress { get; private set; }
        public string HwRev
        {
            get { return _hwRev; }
            private set { _hwRev = value; }
        }        

        /// <summary>
        /// Fetches trace.bin and rewinds it to position 0 so the caller reads the trace from its
        /// start.
        /// </summary>
        public MemoryStream GetTraceBinData()
        {
            Logger.Info(_debugId, "Getting trace data from pen with ID " + this.Id);
            MemoryStream traceBinData;
            try
            {
                traceBinData = Get("trace.bin");
                traceBinData.Position = 0;
            }
            catch (Exception)
            {
                throw;
            }
            Logger.Info(_debugId, "Trace data received successfully.");
            return traceBinData;
        }

        public MemoryStream GetStrokes()
        {
            return Get("strokes.stf2");
        }

        public void RemoveStrokes()
        {
            Delete("strokes.stf2");
        }

        /// <summary>
        /// Public entry point to the internal UpdatePenInfo, which the Error getter also calls.
        /// </summary>
        public Info GetInfo()
        {
            return UpdatePenInfo();
        }
    
        /// <summary>
        /// Declared virtual, so a derived class can override it. Otherwise it reads status.json
        /// into a PenStatus, casting battery and usedMem to int, and raises UnexpectedException if
        /// the resource is missing.
        /// </summary>
        public virtual PenStatus GetStatus()
        {
            try
            {
                MemoryStream jsonStream = Get("status.json");

                if (jsonStream != null)
                {
                    Status jsonResponse = JsonDeserializer.ReadStatusStream(jsonStream);

                    Logger.Info(_debugId, "Pen status parameters read. memFull = "
                               + jsonResponse.memFull
                               + " usedMem = " + jsonResponse.usedMem
                               + " battery = " + jsonResponse.battery
                               + " charging = " + jsonResponse.charging
                               + " btDisc = " + jsonResponse.btDisc
                               + " shipmentMode = " + jsonResponse.shipmentMode
                               + " encryption = " + jsonResponse.encrOn 
                               + "hasCA = " + jsonResponse.hasCA);

                    PenStatus status = new PenStatus()
                    {
                        Battery = (int)jsonResponse.battery,
                        MemFull = jsonResponse.memFull,
                        UsedMem = (int)jsonResponse.usedMem,
                        Charging = jsonResponse.charging,
                        BtDisc = jsonResponse.btDisc,
                        ShipmentMode = jsonResponse.shipmentMode,
                        Encryption = jsonResponse.encrOn,
                        HasCA = jsonResponse.hasCA
                    };

                    return status;
                }
                Logger.Warn(_debugId, "Bad pen configuration! Missing status.json data.");
                throw new UnexpectedException("Failed to read pen status. An unexpected error occurred.");
            }
            catch (Exception)
            {
                throw;
            }
        }

        public PenSettings GetSettings()
        {
            try
            {
                MemoryStream jsonStream = Get("settings.json");
                if (jsonStream == null)
                {
                    Logger.Warn(_debugId, "Bad pen configuration! Missing status.json data.");
                    throw new UnexpectedException("Failed to read pen settings. An unexpected error occurred.");
                }
                
                Settings jsonResponse = JsonDeserializer.ReadSettingsStream(jsonStream);

                Logger.Info(_debugId, "Pen settings read. time = "
                                           + jsonResponse.time
                                           + " name = " + jsonResponse.name
                                           + " btOn = " + jsonResponse.btOn
                                           + " btDisc =  leftHand = " + jsonResponse.leftHand);

                // Without this default, reading time.Value below would throw on an absent time. A
                // time of 12.9 becomes 12 when cast to ulong.
                if (!jsonResponse.time.HasValue)
                    jsonResponse.time = 0;

                PenSettings setting = new PenSettings()
                {
                    Name = jsonResponse.name,
                    Time = (ulong)jsonResponse.time.Value,
                    BtOn = jsonResponse.btOn == true,
                    LeftHand = jsonResponse.leftHand == true
                };

                return setting;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void SetTime(double newValue)
        {
            Logger.Info(_debugId, "Setting time in pen to " + newValue);
            Settings settingsJson = new Settings();
            settingsJson.time = newValue;
            InternalSetSetting(settingsJson);
        }


        /// <summary>
        /// status.json reports shipmentMode, so its cache is marked not valid after the command
        /// succeeds.
        /// </summary>
        public void SetShipmentMode(bool newValue)
        {
            Logger.Info(_debugId, "Setting shipment mode in pen to " + newValue);
            Command commandJson = new Command();
            commandJson.shipmentMode = newValue;
            RunCommand(commandJson);
            MarkCacheNotValid("status.json");
        }

        /// <summary>
        /// The log line comes before the write, so it appears even if the Put fails.
        /// </summary>
        public void SetLeftHand(bool newValue)
        {
            Logger.Info(_debugId, "Setting Left Hand on in pen to " + newValue);
            Settings settingsJson = new Settings();
            settingsJson.leftHand = newValue;
            InternalSetSetting(settingsJson);
        }

        public void SetBtOn(bool newValue)
        {
            Logger.Info(_debugId, "Setting BtOn in pen to " + newValue);
            Settings settingsJson = new Settings();
            settingsJson.btOn = newValue;
            InternalSetSetting(settingsJson);
        }

        public void SetBtDisc(bool newValue)
        {
            Logger.Info(_debugId, "Setting BtDisc in pen to " + newValue);
            Command commandJson = new Command();
            commandJson.btDisc = newValue;
            RunCommand(commandJson);
            MarkCacheNotValid("status.json");
        }

        /// <summary>
        /// Each read refreshes identity through UpdatePenInfo and returns _error. If the refresh
        /// throws, the exception is swallowed and whatever _error held before is returned.
        /// </summary>
        public ulong Error
        {
            get
            {
                try
                {
                    this.UpdatePenInfo();
                }
                catch { }

                return _error;                
            }
            private set
            {

            }
        }

        /// <summary>
        /// A PenException is swallowed only when its message equals this exact text; any other
        /// wording propagates. On that path the method returns without marking settings.json and
        /// status.json not valid.
        /// </summary>
        public void SetFactoryReset()
        {
            try
            {
                Logger.Info(_debugId, "Command factory reset in pen to");
                Command commandJson = new Command();
                commandJson.factReset = true;
                RunCommand(commandJson);
            }
            catch (PenException e)
            {
                if (e.Message == "Failed to set command factory reset in pen. The pen is no longer connected.")
                {
                    return;
                }
                throw;
            }
            MarkCacheNotValid("settings.json");
            MarkCacheNotValid("status.json");
        }
    
        /// <summary>
        /// Follows the same steps as LivePen2P.SetName: the 24-byte UTF-8 limit, a settings read
        /// for LeftHand before the name write, and for ProductId other than 1808 a 10-point Arial
        /// rendering written to display.bin.
        /// </summary>
        public void SetName(string newName)
        {
            if (newName == null)
            {
                Logger.Warn(_debugId, "Trying to set the name in the pen to null.");
                throw new ArgumentException("Name is null.");
            }
            if (Encoding.UTF8.GetByteCount(newName) > 24)
            {
                Logger.Info(_debugId, "Trying to set a too long pen settings name. Current value will remain. Max 24 bytes.");
                throw new ArgumentException("Trying to set a too long pen settings name. Current value will remain. Max 24 bytes.");
            }
            try
            {
                PenSettings penSettings = this.GetSettings();

                Logger.Info(_debugId, "Setting name in pen to " + newName);
                Settings settingsJson = new Settings();
                settingsJson.name = newName;
                Put(JsonSerializer.CreateSettingsStream(settingsJson), "settings.json");

                if (this.ProductId != 1808)
                {
                    // Here the font is disposed right after rendering, before display.bin is
                    // written.
                    byte[] display;
                    using (System.Drawing.Font font = new System.Drawing.Font("Arial", 10))
                        display = Utility.CreateBitmapBinary(newName, font, true, penSettings.LeftHand);
                    Put(new MemoryStream(display), "display.bin");
                }
            }
            catch (Exception)
            {
                throw;
            }
        }        

        /// <summary>
        /// Exceptions other than PenDriverException are logged and replaced by UnexpectedException,
        /// so the original survives only in the log.
        /// </summary>
        public FirmwareUpgrader FirmwareUpgrader()
        {
            try
            {
                FirmwareUpgrader returnValue = new FirmwareUpgrader(this, _communicationSource);                
                return returnValue;
            }
            catch (PenDriverException pde)
            {
                Logger.Warn(_debugId + ": The FirmwareUpgrader could not be created.", pde);
                throw;
            }
            catch (Exception exception)
            {
                Logger.Warn(_debugId + ": The FirmwareUpgrader could not be created.", exception);
                throw new UnexpectedException("GetFirmwareUpgrader failed due to an unexpected exception.");
            }
        }

        /// <summary>
        /// Reads info.json, logs its fields (objRev is not logged or stored here) and copies fields
        /// that differ from the default into the identity properties. A missing stream raises
        /// ProtocolException.
        /// </summary>
        internal Info UpdatePenInfo()
        {
            Info identityInfoJson = new Info();
            // previousInfoJson stays the freshly constructed Info after identityInfoJson is
            // reassigned. The comparisons below therefore test each field against a new Info's
            // default and skip the assignment when they match.
            Info previousInfoJson = identityInfoJson;

            try
            {
                MemoryStream jsonStream = Get("info.json");
                if (jsonStream != null)
                {
                    MemoryStream memoryStream = jsonStream;
                    identityInfoJson = JsonDeserializer.ReadInfoStream(memoryStream);
                    
                    Logger.Info("Pen identity parameters read. VID = " + identityInfoJson.vid
                                + " PID = " + identityInfoJson.pid
                                + " FW Version = " + identityInfoJson.fwVersion
                                + " Pen ID = " + identityInfoJson.id
                                + " Total Memory = " + identityInfoJson.totalMem
                                + " Bluetooth address = " + identityInfoJson.btAddr
                                + " Error = " + identityInfoJson.error
                                + " HwRev = " + identityInfoJson.hwRev);

                    if (identityInfoJson.id != previousInfoJson.id)
                        Id = new PenId(identityInfoJson.id);

                    if (identityInfoJson.vid != previousInfoJson.vid)
                        VendorId = identityInfoJson.vid;

                    if (identityInfoJson.pid != previousInfoJson.pid)
                        ProductId = identityInfoJson.pid;

                    if (identityInfoJson.fwVersion != previousInfoJson.fwVersion)
                        FirmwareVersion = identityInfoJson.fwVersion;
                                                                        
                    if (identityInfoJson.totalMem != previousInfoJson.totalMem)
                        TotalMem = (int)identityInfoJson.totalMem;
                    
                    if (identityInfoJson.btAddr != previousInfoJson.btAddr)
                        BtAddress = ConvertBtToStringHexFormat(identityInfoJson.btAddr);
                    
                    if (identityInfoJson.hwRev != previousInfoJson.hwRev)
                        HwRev = identityInfoJson.hwRev.ToString(CultureInfo.InvariantCulture);

                    // Stored without the default comparison, so the latest reported error always
                    // replaces the previous one, even when it equals the default.
                    _error = identityInfoJson.error;
                }
                else
                {
                    Logger.Warn(_debugId, "Bad Pen Configuration! Missing info.json data.");
                    throw new ProtocolException("Bad Pen Configuration! Missing info.json data.");
                }
            }
            catch (Exception)
            {
                throw;
            }

            return identityInfoJson;
        }

        /// <summary>
        /// Used by SetTime, SetLeftHand and SetBtOn to Put a Settings object with only one field
        /// assigned to settings.json.
        /// </summary>
        private void InternalSetSetting(Settings settingsJson)
        {
            try
            {
                Put(JsonSerializer.CreateSettingsStream(settingsJson), "settings.json");
            }
            catch (Exception)
            {
                throw;
            }
        }
     }
}
