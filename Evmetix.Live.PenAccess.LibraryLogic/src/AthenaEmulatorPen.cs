using System.Linq;
using System.Text;
using Evmetix.Live.PenAccess.Common;
using System.IO;
using System.Net.NetworkInformation;

using Evmetix.Live.PenDriver.Emulator;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Basic emulated pen representation
    /// </summary>
    class AthenaEmulatorPen :BasicPen,
        ISimulateConnectOperation,
        ISimulateDisconnectOperation,
        IEmulatorStateConnected,
        IRemoveStrokesOperation,
        IAddStrokesOperation,
        ILowLevelGetOperation,
        ILowLevelSetOperation,
        ILowLevelDeleteOperation
    {
        /// <summary>
        /// Reference to emulated pen (Athena)
        /// </summary>
        private readonly Evmetix.Live.PenDriver.Emulator.Pen _emuPen;

        // Constructor
        public AthenaEmulatorPen(Evmetix.Live.PenDriver.Emulator.Pen emuPen, IPenDriver penDriver)
            : base(InternalPenType.LivePen2, emuPen.Id.ToString(), true, penDriver)
        {
            _emuPen = emuPen;
            _penType = ExtractPenType(emuPen.InfoJson);
        }

        // Constructor
        public AthenaEmulatorPen(InternalPenType type, Evmetix.Live.PenDriver.Emulator.Pen emuPen, IPenDriver penDriver)
            : base(type, emuPen.Id.ToString(), true, penDriver)
        {
            _emuPen = emuPen;
        }

        /// <summary>
        /// Get pen ID
        /// </summary>
        /// <returns>Pen ID in string</returns>
        public string GetID()
        {
            return _emuPen.Id.ToString();
        }

        /// <summary>
        /// Add strokes to emulated pen
        /// </summary>
        /// <param name="strokes">A strokes object that needs a string filepath pointing to a specific stroke (digital ink) file</param>
        public void AddStrokes(InternalPenData strokes)
        {
            if (strokes.FilePath != null)
            {
                _emuPen.SetStrokes(strokes.FilePath);
            }
        }

        /// <summary>
        /// Remove strokes from emulated pen
        /// </summary>
        public void RemoveStrokes()
        {
            _emuPen.SetStrokes(null);
        }

        /// <summary>
        /// Simulate a reconnect
        /// </summary>
        public void SimulateConnect()
        {
            if (!_emuPen.Connected)
            {
                _emuPen.Connect();
            }
        }

        /// <summary>
        /// Simulate a disconnect
        /// </summary>
        public void SimulateDisconnect()
        {
            if (_emuPen.Connected)
            {
                _emuPen.Disconnect();
            }
        }

        /// <summary>
        /// Determine if the emulator pen is connected
        /// </summary>
        /// <returns>true if connected, false otherwise</returns>
        public bool IsEmulatorConnected()
        {
            return _emuPen.Connected;
        }


        /// <summary>
        /// Get specific object instance from the pen by id
        /// </summary>
        /// <param name="id">id of object instance</param>
        /// <returns>stream to the object instance or null if not found</returns>
        public Stream Get(string id)
        {
            var utf8 = new System.Text.UTF8Encoding();
            if (string.Compare(id, "info.json", true) == 0)
            {
                return new MemoryStream(utf8.GetBytes(_emuPen.InfoJson));
            }
            if (string.Compare(id, "settings.json", true) == 0)
            {
                return new MemoryStream(utf8.GetBytes(_emuPen.SettingsJson));
            }
            if (string.Compare(id, "status.json", true) == 0)
            {
                return new MemoryStream(utf8.GetBytes(_emuPen.StatusJson));
            }
            if (string.Compare(id, "display.json", true) == 0)
            {
                return new MemoryStream(_emuPen.RawBitmap);
            }
            if (string.Compare(id, "encryptKey.json", true) == 0)
            {
                return new MemoryStream(utf8.GetBytes(_emuPen.EncrypKeyJson));
            }
            if (string.Compare(id, "ca.json", true) == 0)
            {
                return new MemoryStream(utf8.GetBytes(_emuPen.CaJson));
            }
            if (string.Compare(id, "pwd.json", true) == 0)
            {
                return new MemoryStream(utf8.GetBytes(_emuPen.PwdJson));
            }
            if (_emuPen.ContainsCustomId(id) == false)
            {
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_INVALIDPARAMETER);             
            }
            else
            {
                return _emuPen.GetCustomObjectData(id);
            }
        }

        /// <summary>
        /// Set specific object instance in the pen by id
        /// </summary>
        /// <param name="id">id of object instance</param>
        /// <param name="data">stream to the object instance</param>
        public void Set(string id, Stream data)
        {
            if (data is MemoryStream)
            {
                var utf8 = new System.Text.UTF8Encoding();
                if (string.Compare(id, "info.json", true) == 0)
                {
                    _emuPen.InfoJson = utf8.GetString(((MemoryStream) data).ToArray());
                    return;
                }
                if (string.Compare(id, "settings.json", true) == 0)
                {
                    _emuPen.SettingsJson = utf8.GetString(((MemoryStream)data).ToArray());
                    return;
                }
                if (string.Compare(id, "status.json", true) == 0)
                {
                    _emuPen.StatusJson = utf8.GetString(((MemoryStream)data).ToArray());
                    return;
                }
                if (string.Compare(id, "display.json", true) == 0)
                {
                    _emuPen.RawBitmap = ((MemoryStream) data).ToArray();
                    return;
                }
                if (string.Compare(id, "encryptKey.json", true) == 0)
                {
                    _emuPen.EncrypKeyJson = utf8.GetString(((MemoryStream)data).ToArray());
                    return;
                }
                if (string.Compare(id, "ca.json", true) == 0)
                {
                    _emuPen.CaJson = utf8.GetString(((MemoryStream)data).ToArray());
                    return;
                }
                if (string.Compare(id, "pwd.json", true) == 0)
                {
                    _emuPen.PwdJson = utf8.GetString(((MemoryStream)data).ToArray());
                    _emuPen.RefreshPwdInfoState(false);
                    return;
                }
            }

            // Default is custom object
            _emuPen.PutCustomObjectData(id, data as MemoryStream);
        }

        /// <summary>
        /// Delete specific object instance from the pen by id
        /// </summary>
        /// <param name="id">id of object instance</param>
        public void Delete(string id)
        {
            _emuPen.DeleteCustomObject(id);
        }


        public override object GetNativePen()
        {
            return _emuPen;
        }

        internal static InternalPenType ExtractPenType(string infojson)
        {
            // Lets try to be extra cautious and use a try catch and return a default pen type if we failed for whatever reason
            try
            {
                // Definition: PID: 0x0710 Proto1/Seymour
                var reg = System.Text.RegularExpressions.Regex.Match(infojson, "\"pid\"\\s*:\\s*(\\d+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (reg.Success)
                {
                    // 1808 is Proto1 decimal value
                    if (reg.Groups[1].Value == "1808")
                    {
                        return InternalPenType.TigerPen;
                    }
                    // 1796 is MUX-1P1 decimal value
                    if (reg.Groups[1].Value == "1796")
                    {
                        return InternalPenType.ProfessionalPen;
                    }
                }
                
            }
            catch
            { }
            // Default type
            return InternalPenType.LivePen2;
        }

        #region Abstract class implementation

        /// <summary>
        /// Get the ID directly from the pen
        /// </summary>
        /// <returns></returns>
        protected override string GetIdFromPen()
        {
            return _emuPen.Id.ToString();
        }

        #endregion
    }
}
