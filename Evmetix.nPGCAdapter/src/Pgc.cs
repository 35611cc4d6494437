using System;
using System.Runtime.InteropServices;

namespace Evmetix.nPGCAdapter
{
    /// <summary>
    /// Pgc contains the object for creation and adding strokes of a Pen Ground Control(.pgc) file.
    /// The .pgc is the file format used for trasferring extracted written coordinates to a PenGroundControl server.
    /// This object can also be used for saving intermidary files that can be proccesses at a later point.
    /// The PGC contains a chaptured pieces of writing knownvas strokes and a pen/paper unique onfiguration for a specific moment and position controlled or defined by PGC application
    /// If relevant for the PGC implementation a PGC object contains pen inputs. A pen input is unconditional transition into a task defined for solution
    /// </summary>
    public class Pgc
    {
        private  Boolean       _strokesAdded = false;
        private  string        _serial;
        private  string        _penBrand;
        private  DateTime      _creationTime;
        private  PenStroke     _CashedStroke;
        private  IntPtr        _pgcHandle = IntPtr.Zero;

        /// <summary>
        /// The Constructor
        /// </summary>
        /// <param name="penSerial">The serial number of the pen where the stroke are acquired.</param>
        /// <param name="swVersion">The version number of the sotware build used for this PGC.</param>
        /// <param name="creationTime">The timestamp of when this PGC object was created in milliseconds.</param>
        /// <param name="penBrand">Text indicating the pen brand</param>
        public Pgc(string penSerial, int swVersion, DateTime creationTime, string penBrand)
        {
            PgcAdapterException.RaiseIfNotSucceeded(PgcAdapterInternalCApi.CreatePgcHandle(UtfConvert.StringToUtf8(penSerial), swVersion, TimeConverter.DateTimeToMs(creationTime), UtfConvert.StringToUtf8(penBrand), ref _pgcHandle));
            _serial = penSerial;
            _penBrand = penBrand;
            _creationTime = creationTime;
        }

        /// <summary>
        /// The Constructor
        /// </summary>
        /// <param name="penSerial">The serial number of the pen where the stroke are acquired.</param>
        /// <param name="swVersion">The version number of the sotware build used for this PGC.</param>
        /// <param name="creationTime">The Evmetix Time of when this PGC object was created in milliseconds.</param>
        /// <param name="penBrand">Text indicating the pen brand</param>
        public Pgc(string penSerial, int swVersion, long creationTime, string penBrand) {
            PgcAdapterException.RaiseIfNotSucceeded(PgcAdapterInternalCApi.CreatePgcHandle(UtfConvert.StringToUtf8(penSerial), swVersion, creationTime, UtfConvert.StringToUtf8(penBrand), ref _pgcHandle));
            _serial = penSerial;
            _penBrand = penBrand;
            _creationTime = TimeConverter.EvmetixTimeToDateTime(0, creationTime);
        }
        /// <summary>
        /// Request to add an extraxted stroke to the Pgc
        /// The strokes contains the writing done by the pen user
        /// Scribbling should be ordered in chronological order where each action is a stroke
        /// </summary>
        /// <param name="stroke">The extracted stroke from the raw feed</param>
        public void AddStroke(PenStroke stroke)
        {
            _CashedStroke = stroke;

            try
            {
                PgcAdapterException.RaiseIfNotSucceeded(PgcAdapterInternalCApi.AddStroke(_pgcHandle, stroke.Handle));
                _strokesAdded = true;
            }
            finally
            {
                _CashedStroke = null;
            }
        }

        /// <summary>
        /// Request to add an extraxted stroke to the Pgc
        /// The strokes contains the writing done by the pen user
        /// Scribbling should be ordered in chronological order where each action is a stroke
        /// </summary>
        /// <param name="pageAddress">The pageaddress based upon the paper grid 4294967168.<page>.0.0</param>
        /// <param name="stfBuffer">14 byte per coordinate sample according to the stf specification</param>
        public void AddStrokes(string pageAddress, byte[] stfBuffer)
        {
            IntPtr strokeHandle = IntPtr.Zero;
            PgcAdapterException.RaiseIfNotSucceeded(PgcAdapterInternalCApi.CreatePageStfStrokes(ref strokeHandle, UtfConvert.StringToUtf8(pageAddress), stfBuffer, stfBuffer.Length));
            try
            {
                PgcAdapterException.RaiseIfNotSucceeded(PgcAdapterInternalCApi.AddPageStrokes(_pgcHandle, strokeHandle));
                _strokesAdded = true;
            }
            finally
            {
                PgcAdapterInternalCApi.FreePageStfStrokes(ref strokeHandle);
            }
        }
        /// <summary>
        /// Set the specified property to a string value
        /// </summary>
        /// <param name="propId">The property id as int64 that's described in the pgcdefs.h</param>
        /// <param name="value">The value for the property as a string</param>
        public void SetProperty(int propId, string value)
        {
            PgcAdapterException.RaiseIfNotSucceeded(PgcAdapterInternalCApi.SetStringProperty(_pgcHandle, propId, UtfConvert.StringToUtf8(value)));

        }
        /// <summary>
        /// Set the specified property to a byte array value, handed to the native property as it is
        /// </summary>
        public void SetProperty(int propId, byte[] value)
        {
            PgcAdapterException.RaiseIfNotSucceeded(PgcAdapterInternalCApi.SetStringProperty(_pgcHandle, propId, value));
        }
        /// <summary>
        /// Set the specified property to a long value
        /// </summary>
        /// <param name="propId">The property id as int64 that's described in the pgcdefs.h</param>
        /// <param name="value">The value for the property as a long</param>
        public void SetProperty(int propId, Int64 value)
        {
            PgcAdapterException.RaiseIfNotSucceeded(PgcAdapterInternalCApi.SetLong64Property(_pgcHandle, propId, Convert.ToInt64(value)));
        }

        /// <summary>
        /// Indicating that any strokes has been added.
        /// </summary>
        public bool HasStrokes => _strokesAdded;

        /// <summary>
        /// Pen serial for the pen that created this pgc
        /// </summary>
        public string PenSerial => _serial;

        /// <summary>
        /// Pen brand for the pen that created this pgc
        /// </summary>
        public string PenBrand => _penBrand;

        /// <summary>
        /// TimeStammpt for when the pgc was created
        /// </summary>
        public DateTime CreationTime => _creationTime;


        /// <summary>
        /// Adds an unconditional pen event input to the pgc. This is intended for events which needs
        /// unconditional interpretation. Each time such an event will trigger processing in the pgc file, create a.
        /// new TriggerPidget object (one instance per event id) call SetTriggerPidget on each event prior to adding
        /// the TriggerPidget instance to the pgc stream.
        /// </summary>
        /// <param name="pidgetAddress">The pidget address as written on the product.</param>
        /// <param name="id">The variable part of the input. Typically button id</param>
        public void SetTriggerPidget(string pidgetAddress, short id)
        {
            PgcAdapterException.RaiseIfNotSucceeded(PgcAdapterInternalCApi.SetTriggerPidget(_pgcHandle, UtfConvert.StringToUtf8(pidgetAddress), id));
        }


        /// <summary>
        /// Retreives the binary PGC file content
        /// </summary>
        /// <returns>The file content in a byte array</returns>
        public byte[] GetPGCBuffer()
        {
            IntPtr buffer = IntPtr.Zero;
            int size = 0;
            PgcAdapterException.RaiseIfNotSucceeded(PgcAdapterInternalCApi.GetPGC(_pgcHandle, ref buffer, ref size));
            byte[] contents = new byte[size];
            Marshal.Copy(buffer, contents, 0, size);
            PgcAdapterInternalCApi.FreeByteBuffer(ref buffer);
            return contents;
        }

        /// <summary>
        /// Retreives the pgcAdapter versionnumber 
        /// </summary>
        /// <returns>The version number as an UTF-8 string</returns>
        public static string Version
        {
            get
            {
                var Buffer = IntPtr.Zero;
                PgcAdapterInternalCApi.GetApiVersion(ref Buffer);
                string version = Marshal.PtrToStringAnsi(Buffer);
                PgcAdapterInternalCApi.FreeByteBuffer(ref Buffer);
                return version;
            }
        }

        /// <summary>
        /// Destructor for freeing memory
        /// </summary>
        ~Pgc()
        {
            // Free the native memory
            PgcAdapterInternalCApi.FreePGCHandle(ref _pgcHandle);
        }
    }
}
