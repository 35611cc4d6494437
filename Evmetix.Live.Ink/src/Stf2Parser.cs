/*
 * Decodes a big-endian STF2 byte stream into an InkData. Header, stroke, time-set, error,
 * battery-critical and pen-transfer-time blocks are added to InkItems, or set as properties, in
 * stream order. Parse walks top-level blocks, each made of a size byte, a key byte and size-2
 * payload bytes, and dispatches on the key. Each block parser reads its known fields and then
 * seeks to the block end, so longer payloads are tolerated. Stroke and error blocks are followed
 * by a run of subblocks that ends at a size byte of 1. The instance keeps the running page address
 * across strokes and a short coordinate history within a stroke, so concurrent Parse calls on one
 * instance would share that state.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Evmetix.Live.Common;
using Evmetix.Live.Ink.DocumentModel;

namespace Evmetix.Live.Ink
{
    /// <summary>
    /// Class that parses STF2 stroke data
    /// </summary>
    public class Stf2Parser
    {

        /// <summary>
        /// A size byte equal to this value ends a subblock list. At top level it is treated as an
        /// empty block and skipped.
        /// </summary>
        private const int _endBlockSize = 1;
        /// <summary>
        /// Key of an error-item subblock whose payload is appended to the item's trace data.
        /// </summary>
        private const byte _traceBufferSubBlockID = 0;

        public static readonly int MaxBytesInTraceBinPart = 252;

        /// <summary>
        /// The header check covers only the major version; the minor version is stored and any
        /// value is accepted.
        /// </summary>
        private const byte _supportedMajorVersion = 2;
        /// <summary>
        /// Compared with the header's magic field after that field is cut at its first zero byte.
        /// </summary>
        private const string _supportedMagic = "Evmetix STF";
        private const string _incorrectFormatStr = "STF2 format is incorrect.";
        private const int _pidgetOfCompactTypeSubBlockSize = 8;

        // Pidget finish block
        private const ushort _defaultPidgetId = 549; //0x225
        /// <summary>
        /// Written into FinishingPidgetInfo, together with the default id, at the start of each
        /// stroke's subblocks. It is replaced only by a pidget-enter subblock whose id has high
        /// byte 4.
        /// </summary>
        private static readonly PageAddress _defaultPidgetPageAddress = new AllPageAddress();


        // Encoding used for strings in the stream
        private static readonly Encoding _encoding = Encoding.UTF8;
        /// <summary>
        /// Page address of the most recent stroke. An absolute stroke sets it and a relative stroke
        /// adds its signed offset to it, so the value carries across blocks for the whole stream.
        /// </summary>
        private ulong _currentStrokePageAddress;
        /// <summary>
        /// Prediction history for delta-coded samples: the current sample, the previous one and the
        /// one before that. ParseStrokeSubBlocks resets all three to default coordinates at the
        /// start of each stroke.
        /// </summary>
        private Coordinate _currentCoordinate;
        private Coordinate _lastCoordinate;
        private Coordinate _lastLastCoordinate;

        /// <summary>
        /// Parses a STF2 stream and updates a stroke collection with the parsed strokes
        /// </summary>
        /// <param name="stf2Stream"></param>
        /// <param name="inkData"></param>
        /// <exception cref="ArgumentException">Invalid input data</exception>
        /// <exception cref="FormatException">Wrong stream format</exception>
        internal void Parse(MemoryStream stf2Stream, InkData inkData)
        {
            // An empty stream or null ink data is rejected with ArgumentException before any
            // reading, so these cases never surface as FormatException.
            if ((stf2Stream == null) || (stf2Stream.Length == 0))
            {
                Logger.Warn("STF2 stream is empty or null.");
                throw new ArgumentException("STF2 stream is empty or null.");
            }
            if (inkData == null)
            {
                Logger.Warn("InkData is null.");
                throw new ArgumentException("InkData is empty.");
            }

            // Runs before the main try block, so EncryptedDataException reaches the caller
            // unchanged instead of being wrapped as a FormatException.
            CheckIfEncrypted(stf2Stream);

            // CheckIfEncrypted moved the position while reading the magic, so parsing restarts
            // from byte zero.
            stf2Stream.Position = 0;
            BigEndianBinaryReader reader = new BigEndianBinaryReader(stf2Stream);

            // State carried between blocks for TimeAdjustment: the last battery-critical item not
            // yet matched with a time set, and the time-set item whose adjustment is still
            // pending.
            var lastBatteryCriticalItem = (BatteryCriticalItem)null;
            var adjustmentTimeItem = (TimeSetItem)null;

            try
            {
                // Parse till the end of the stream
                while (stf2Stream.Position < stf2Stream.Length)
                {

                    // The size byte counts itself and the key byte. A size of 1 is an empty block,
                    // and the loop moves on to the next byte.
                    byte size = reader.ReadByte();
                    if (size == _endBlockSize)
                    {
                        continue;
                    }
                    byte key = reader.ReadByte();

                    // For example, size 18 with key 4 leaves 16 payload bytes, which hold the two
                    // 64-bit times of a time set.
                    var parseLength = size - 2;

                    switch (key)
                    {
                        case 0: // Header
                            ParseHeader(reader, parseLength, inkData);
                            break;
                        case 2: // Absolute stroke
                            ParseAbsoluteLogicalStroke(reader, parseLength, inkData);
                            break;
                        case 3: // Relative stroke
                            ParseRelativeLogicalStroke(reader, parseLength, inkData);
                            break;
                        case 4: // Time set
                            // The new item is passed on right after it is parsed, so
                            // TimeAdjustment sees any battery-critical item that came before it in
                            // the stream.
                            var timeItem = ParseTimeSet(reader, parseLength, inkData);
                            TimeAdjustment(ref lastBatteryCriticalItem, ref adjustmentTimeItem, timeItem);
                            break;
                        case 5: // Error item
                            ParseErrorItem(reader, parseLength, inkData);
                            break;
                        case 6: // Battery critical
                            // Remembered so that a later time set with NewTime 0 can take this
                            // item's Time as its adjustment.
                            lastBatteryCriticalItem = ParseBatteryCriticalItem(reader, parseLength, inkData);
                            break;
                        case 7: // Pen transfer time
                            ParsePenTransferTimeItem(reader, parseLength, inkData);
                            break;
                        default:
                            // unknown block, skip it
                            try
                            {
                                // go to the position of the next block:
                                reader.BaseStream.Position += parseLength;

                                // After the unknown payload, any subblocks that follow are skipped
                                // up to the end marker. Each subblock's size counts its own size
                                // byte, so size-1 further bytes remain to be skipped.
                                size = reader.ReadByte();
                                while (size != _endBlockSize)
                                {
                                    // unknown block, skip it
                                    reader.ReadBytesSmall(size - 1);
                                    size = reader.ReadByte();
                                }
                                // Resumes the outer loop at the byte right after the end marker.
                                continue;
                            }
                            catch (EndOfStreamException ex)
                            {
                                Logger.Warn("End of stream when reading size of STF2 block.", ex);
                                // A truncated skip is only logged; the outer loop condition then
                                // decides whether any bytes remain.
                                continue;
                            }
                    }
                }
            }
            catch (FormatException)
            {
                // Format errors raised by the block parsers, such as an unsupported header or a
                // zero-size subblock, pass through unchanged.
                throw;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                // This handler and the next turn any other failure into a FormatException with the
                // same message. Examples are a read past the end or a millisecond count too large
                // for DateTime.
                Logger.Warn(_incorrectFormatStr, ex);
                throw new FormatException(_incorrectFormatStr);
            }
            catch (Exception e)
            {
                Logger.Warn(_incorrectFormatStr, e);
                throw new FormatException(_incorrectFormatStr);
            }
        }

        /// <summary>
        /// Reads four characters from the start and throws EncryptedDataException only when all
        /// four equal the encrypted-data magic. Any mismatch, or fewer than four characters read,
        /// lets parsing go on. The stream position is left moved, so the caller must rewind.
        /// </summary>
        private void CheckIfEncrypted(MemoryStream stf2Stream)
        {
            stf2Stream.Position = 0;
            BigEndianBinaryReader binReader = new BigEndianBinaryReader(stf2Stream);
            char[] fileMagic = new char[4];
            char[] encryptedStfMagic = { 'E', '0', '1', '\0' };
            if (binReader.Read(fileMagic, 0, 4) == 4)
            {
                for (int i = 0; i < 4; ++i)
                {
                    if (encryptedStfMagic[i] != fileMagic[i])
                    {
                        return;
                    }
                }
                throw new EncryptedDataException("Stroke data is encrypted.");
            }
        }

        /// <summary>
        /// Links battery-critical items to the time sets after them. A time set with NewTime 0 that
        /// follows a battery item, with no time set in between, becomes the pending adjustment
        /// item; its AdjustmentTime is the battery time plus any earlier pending adjustment. Every
        /// other time set goes to CheckSetTimeItem.
        /// </summary>
        private static void TimeAdjustment(ref BatteryCriticalItem lastBatteryCriticalItem, ref TimeSetItem adjustmentTimeItem, TimeSetItem timeItem)
        {
            if (lastBatteryCriticalItem != null)
            {
                if (timeItem.NewTime == 0)
                {
                    if (adjustmentTimeItem == null)
                    {
                        adjustmentTimeItem = timeItem;
                        timeItem.AdjustmentTime = lastBatteryCriticalItem.Time;
                    }
                    else
                    {
                        // For example, battery 500 followed by NewTime 0 gives 500. A later
                        // battery 200 followed by NewTime 0 gives 700 on the second item, which
                        // replaces the first as pending.
                        timeItem.AdjustmentTime = lastBatteryCriticalItem.Time + adjustmentTimeItem.AdjustmentTime;
                        adjustmentTimeItem = timeItem;
                    }
                    // Cleared so that one battery item feeds at most one zero-time time set.
                    lastBatteryCriticalItem = null;
                }
                else
                {
                    CheckSetTimeItem(ref lastBatteryCriticalItem, ref adjustmentTimeItem, timeItem);
                }
            }
            else
            {

                CheckSetTimeItem(ref lastBatteryCriticalItem, ref adjustmentTimeItem, timeItem);
            }
        }

        /// <summary>
        /// A time set with a nonzero new time, or one with no battery item before it, closes the
        /// pending adjustment. The pending item's AdjustmentTime is overwritten with NewTime minus
        /// PreviousTime (1000 to 5000 gives 4000), and both references are cleared.
        /// </summary>
        private static void CheckSetTimeItem(ref BatteryCriticalItem lastBatteryCriticalItem, ref TimeSetItem adjustmentTimeItem, TimeSetItem timeItem)
        {
            if (adjustmentTimeItem != null)
            {
                // The comparison keeps the unsigned subtraction from wrapping. A time that goes
                // backwards leaves the pending item's earlier AdjustmentTime in place.
                if (timeItem.NewTime < timeItem.PreviousTime)
                {
                    Logger.Warn("The attempt to set very early time. The latest good time is used.");
                }
                else
                {
                    adjustmentTimeItem.AdjustmentTime = timeItem.NewTime - timeItem.PreviousTime;
                }

                adjustmentTimeItem = null;
            }
            lastBatteryCriticalItem = null;
        }

        /// <summary>
        /// The header payload holds major and minor version bytes, a zero-padded magic field one
        /// byte longer than the supported magic, and a 64-bit pen id. The version and magic are
        /// checked before any InkData field is set. An unsupported header therefore leaves InkData
        /// unchanged and throws FormatException, which Parse rethrows as is.
        /// </summary>
        private static void ParseHeader(BigEndianBinaryReader reader, long parseLength, InkData inkData)
        {
            Logger.Info("Parsing header.");
            // Start position of this subblock
            long subBlockStartPos = reader.BaseStream.Position;

            // Rtd version
            byte major = reader.ReadByte();
            byte minor = reader.ReadByte();

            byte[] magic = reader.ReadBytesSmall(_supportedMagic.Length + 1); // +1 due to string ending
            ulong penId = reader.ReadUInt64();
            // Bytes from the first zero onward are dropped, so padding does not take part in the
            // comparison.
            string magicStr = _encoding.GetString(magic.TakeWhile(b => !b.Equals(0)).ToArray());
            if ((major != _supportedMajorVersion) || (magicStr != _supportedMagic))
            {
                Logger.Warn("STF2 format is not supported.");
                throw new FormatException("STF2 format is not supported.");
            }

            inkData.MajorVersion = major;
            inkData.MinorVersion = minor;

            inkData.StrokesFileVersion = StrokesFormat.STF2X;
            inkData.PenId = new PenId(penId);

            // Fast forward to over the unknown block
            try
            {
                reader.BaseStream.Position = subBlockStartPos + parseLength;
            }
            catch (EndOfStreamException ex)
            {
                Logger.Warn("End of stream when reading size of STF2 block.", ex);
            }
        }

        /// <summary>
        /// Reads a full 64-bit page address and makes it the base for later relative strokes. It
        /// then skips the rest of the block payload and reads the following subblocks into the
        /// stroke. The stroke is added to InkItems only after its subblocks are read.
        /// </summary>
        private void ParseAbsoluteLogicalStroke(BigEndianBinaryReader reader, long parseLength, InkData inkData)
        {
            Logger.Info("Parsing AbsoluteLogicalStroke.");
            // Start position of this subblock
            long subBlockStartPos = reader.BaseStream.Position;

            // PageAddress
            ulong pageAddress = reader.ReadUInt64();
            _currentStrokePageAddress = pageAddress;
            Stroke stroke = new Stroke(inkData)
                                {
                                    PageAddress = new PageAddress {Value = pageAddress}
                                };

            // Fast forward to over the unknown block
            try
            {
                reader.BaseStream.Position = subBlockStartPos + parseLength;
            }
            catch (EndOfStreamException ex)
            {
                Logger.Warn("End of stream when reading size of STF2 block.", ex);
            }

            ParseStrokeSubBlocks(reader, stroke, inkData);
            inkData.InkItems.Add(stroke);
        }

        private void ParseRelativeLogicalStroke(BigEndianBinaryReader reader, long parseLength, InkData inkData)
        {
            Logger.Info("Parsing RelativeLogicalStroke.");
            // Start position of this subblock
            long subBlockStartPos = reader.BaseStream.Position;

            // PageAddress
            short relPageAddress = reader.ReadInt16();
            // The signed 16-bit offset is cast to ulong, and in C#'s default unchecked arithmetic
            // the sum wraps. A base of 1000 with offset -2 therefore gives 998.
            ulong pageAddress = _currentStrokePageAddress + (ulong)relPageAddress;
            // The result becomes the base for the next relative stroke, so offsets chain from
            // stroke to stroke.
            _currentStrokePageAddress = pageAddress;

            Stroke stroke = new Stroke(inkData)
                   {
                       PageAddress = new PageAddress { Value = pageAddress }
                   };

            // Fast forward to over the unknown block
            try
            {
                reader.BaseStream.Position = subBlockStartPos + parseLength;
            }
            catch (EndOfStreamException ex)
            {
                Logger.Warn("End of stream when reading size of STF2 block.", ex);
            }

            ParseStrokeSubBlocks(reader, stroke, inkData);
            inkData.InkItems.Add(stroke);
        }

        /// <summary>
        /// Reads the previous and new 64-bit times and adds the item to InkItems at once. It
        /// returns the item so Parse can hand it to TimeAdjustment, which may later set its
        /// AdjustmentTime.
        /// </summary>
        private TimeSetItem ParseTimeSet(BigEndianBinaryReader reader, long parseLength, InkData inkData)
        {
            Logger.Info("Parsing Time Set");
            // Start position of this subblock
            long subBlockStartPos = reader.BaseStream.Position;

            ulong previousTime = reader.ReadUInt64();
            ulong newTime = reader.ReadUInt64();

            var timeItem = new TimeSetItem(inkData)
                            {
                                PreviousTime = previousTime,
                                NewTime = newTime
                            };
            inkData.InkItems.Add(timeItem);

            // Fast forward to over the unknown block
            try
            {
                reader.BaseStream.Position = subBlockStartPos + parseLength;
            }
            catch (EndOfStreamException ex)
            {
                Logger.Warn("End of stream when reading size of STF2 block.", ex);
            }
            return timeItem;
        }

        /// <summary>
        /// Reads three 32-bit fields. TraceBinData starts as null and is filled only if
        /// ParseErrorItemSubBlocks finds subblocks after the block. The item is added to InkItems
        /// after those subblocks are read.
        /// </summary>
        private void ParseErrorItem(BigEndianBinaryReader reader, long parseLength, InkData inkData)
        {
            Logger.Info("Parsing Error item");
            // Start position of this subblock
            long subBlockStartPos = reader.BaseStream.Position;

            int errorMask = reader.ReadInt32();
            int linkRegisterHigh = reader.ReadInt32();
            int fwVersion = reader.ReadInt32();

            ErrorItem errorItem = new ErrorItem(inkData)
                                    {
                                        ErrorMask = errorMask,
                                        LinkRegister = linkRegisterHigh,
                                        FwVersion = fwVersion,
                                        TraceBinData = null
                                    };

            // Fast forward to over the unknown block
            try
            {
                reader.BaseStream.Position = subBlockStartPos + parseLength;
            }
            catch (EndOfStreamException ex)
            {
                Logger.Warn("End of stream when reading size of STF2 block.", ex);
            }

            ParseErrorItemSubBlocks(reader, errorItem);
            inkData.InkItems.Add(errorItem);
        }

        /// <summary>
        /// Returns the added item so Parse can hold it as the last battery-critical item for the
        /// next time set.
        /// </summary>
        private BatteryCriticalItem ParseBatteryCriticalItem(BigEndianBinaryReader reader, long parseLength, InkData inkData)
        {
            Logger.Info("Parsing BatteryCriticalItem.");
            // Start position of this subblock
            long subBlockStartPos = reader.BaseStream.Position;

            ulong time = reader.ReadUInt64();

            var batteryItem = new BatteryCriticalItem(inkData) { Time = time };
            inkData.InkItems.Add(batteryItem);
      
            // Fast forward to over the unknown block
            try
            {
                reader.BaseStream.Position = subBlockStartPos + parseLength;
            }
            catch (EndOfStreamException ex)
            {
                Logger.Warn("End of stream when reading size of STF2 block.", ex);
            }
            return batteryItem;
        }

        private void ParsePenTransferTimeItem(BigEndianBinaryReader reader, long parseLength, InkData inkData)
        {
            Logger.Info("Parsing PenTransferTimeItem.");
            // Start position of this subblock
            long subBlockStartPos = reader.BaseStream.Position;

            // The value counts milliseconds since the Unix epoch. AddMilliseconds takes a double,
            // so the count is converted. A result beyond DateTime's range throws
            // ArgumentOutOfRangeException, which Parse reports as FormatException.
            ulong msecFromJan1st1970 = reader.ReadUInt64();

            // Built with Unspecified kind, so the stored SystemTime carries no time-zone marking.
            DateTime jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            DateTime systemDateTime = jan1st1970.AddMilliseconds(msecFromJan1st1970);

            // Stored as a pen property, not an ink item; each block of this kind passes a new
            // value for the same property id.
            inkData.AddPenProperty(PenPropertyID.SystemTime, new Value(systemDateTime.GetType(), systemDateTime));

            // Fast forward to over the unknown block
            try
            {
                reader.BaseStream.Position = subBlockStartPos + parseLength;
            }
            catch (EndOfStreamException ex)
            {
                Logger.Warn("End of stream when reading size of STF2 block.", ex);
            }
        }

        /// <summary>
        /// Reads the subblock list that follows an error block. Each subblock is a size byte
        /// counting itself, a key byte, and size-2 payload bytes. Key-0 payloads are appended in
        /// order to TraceBinData and other keys are skipped. The list ends at a size byte of 1; a
        /// missing byte ends it early with a warning instead of an exception.
        /// </summary>
        private void ParseErrorItemSubBlocks(BigEndianBinaryReader reader, ErrorItem errorItem)
        {
            Logger.Info("Parsing error item SubBlocks.");
            // Start position of this subblock
            long subBlockStartPos = reader.BaseStream.Position;

            byte size = reader.ReadByte();

            // TraceBinData stays null when the first size byte is already the end marker.
            if (size != _endBlockSize)
            {
                errorItem.TraceBinData = new MemoryStream();
                BinaryWriter binWriter = new BinaryWriter(errorItem.TraceBinData);

                while (size != _endBlockSize)
                {
                    byte key = 0;

                    try
                    {
                        key = reader.ReadByte();
                    }
                    catch (EndOfStreamException ex)
                    {
                        Logger.Warn("Failed to read byte in STF2 parser.", ex);
                        break;
                    }

                    switch (key)
                    {
                        case _traceBufferSubBlockID:
                            // remove padding and tag byte (2 bytes) before storing it in traceBin
                            byte[] traceBinSubBlockData = reader.ReadBytes(size - 2);
                            binWriter.Write(traceBinSubBlockData);

                            break;
                        default:
                            // unknown block, skip it
                            reader.ReadBytesSmall(size - 2);
                            break;
                    }

                    // Fast forward to over this subblock
                    try
                    {
                        // Seeking from the subblock's start by its size lands on the next size
                        // byte, whatever number of bytes the case read.
                        reader.BaseStream.Position = subBlockStartPos + size;
                    }
                    catch(EndOfStreamException ex)
                    {
                        Logger.Warn("End of stream when reading size of STF2 block.", ex);
                        break;
                    }


                    subBlockStartPos = reader.BaseStream.Position;
                    
                    try
                    {
                        size = reader.ReadByte();
                    }
                    catch (EndOfStreamException ex)
                    {
                        Logger.Warn("End of stream when reading size of next STF2 block.", ex);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the sample subblocks after a stroke block into stroke.Samples, in stream order.
        /// Keys 0 to 2 are coordinates, either absolute or delta-coded against the two previous
        /// accepted coordinates. Keys 3 to 5 become DecodingError entries, 6 and 7 mark pidget
        /// entry and exit, and other keys are skipped by size. The list ends at a size byte of 1 or
        /// when no byte is left.
        /// </summary>
        private void ParseStrokeSubBlocks(BigEndianBinaryReader reader, Stroke stroke, InkData inkData)
        {
            Logger.Info("Parsing stroke SubBlocks.");
            // Set defaults for pidget info, will be overwritten if there is a pidget in the stroke.
            inkData.FinishingPidgetInfo.PidgetId = _defaultPidgetId;
            inkData.FinishingPidgetInfo.PidgetPageAddr = _defaultPidgetPageAddress;

            // The history restarts for each stroke, so delta coordinates never predict from the
            // previous stroke's samples.
            _currentCoordinate = new Coordinate();
            _lastCoordinate = new Coordinate();
            _lastLastCoordinate = new Coordinate();

            // Start position of this subblock
            long subBlockStartPos = reader.BaseStream.Position;

            byte size = reader.ReadByte();
            while (size != _endBlockSize)
            {
                byte key = 0;

                try
                {
                    key = reader.ReadByte();
                }
                catch (EndOfStreamException ex)
                {
                    Logger.Warn("Failed to read byte in STF2 parser.", ex);
                    break;
                }
                bool updateLastCoordinate = false;

                switch (key)
                {
                    case 0:
                    {
                        // AbsoluteCoordinate
                        ushort coordXasAu = reader.ReadUInt16();
                        ushort coordYasAu = reader.ReadUInt16();
                        byte force = reader.ReadByte();
                       
                        ulong time = reader.ReadUInt64();

                        Coordinate absoluteCoordinate = new Coordinate
                                                            {
                                                                XasAu = coordXasAu,
                                                                YasAu = coordYasAu,
                                                                Force = force,
                                                                Time = time
                                                            };

                        // An out-of-bounds absolute sample is stored as an error but, unlike the
                        // relative cases, still becomes the prediction base below.
                        if (!absoluteCoordinate.OutOfBounds())
                        {
                            stroke.Samples.Add(absoluteCoordinate);
                        }
                        else
                        {
                            DecodingError error = new DecodingError() {
                                                                ErrorCode = DecodingError.Code.OutOfBoundsCoordinate,
                                                                TimeStamp = time
                            };

                            stroke.Samples.Add(error);
                        }
                       
                       
                        // All three history slots take the absolute sample, and the update after
                        // the switch keeps them there. The next delta therefore predicts no
                        // motion: next X is this X plus dCoordX.
                        _currentCoordinate = absoluteCoordinate;
                        _lastCoordinate = _currentCoordinate;
                        _lastLastCoordinate = _currentCoordinate;

                        updateLastCoordinate = true;
                        break;
                    }

                    case 1:
                    {
                        // RelativeCoordinateComplete
                        sbyte dCoordX = reader.ReadSByte();
                        sbyte dCoordY = reader.ReadSByte();
                        sbyte dForce = reader.ReadSByte();
                        
                        short dTime = reader.ReadInt16();

                        // For example, an X history of 100 then 110 with dCoordX 3 gives 110 + 10
                        // + 3 = 123.
                        Coordinate coordinate = GetAbsoluteCoordinate(dCoordX, dCoordY, dForce, dTime);
                        // A rejected sample is not stored in _currentCoordinate and
                        // updateLastCoordinate stays false. The next delta therefore predicts from
                        // the same two earlier samples.
                        if (coordinate.OutOfBounds())
                        {

                            DecodingError error = new DecodingError()
                                                      {
                                                          ErrorCode = DecodingError.Code.OutOfBoundsCoordinate,
                                                          TimeStamp = coordinate.Time
                                                      };

                            stroke.Samples.Add(error);
                        }
                        else
                        {
                            stroke.Samples.Add(coordinate);
                            _currentCoordinate = coordinate;
                            updateLastCoordinate = true;
                        }
                                                   
                        break;
                    }

                    case 2:
                    {
                        // RelativeCoordinateCompactType
                        byte high = reader.ReadByte();
                        byte low = reader.ReadByte();
                        
                        // high = dCoordX (four msb) + dCoordY (four lsb), low = dForce (four msb) + dDeltaTime (four lsb). All have a +8 bias
                        sbyte dCoordX = (sbyte) (((high & 0xf0)>>4) - 8);
                        // Each nibble spans 0 to 15, so each delta spans -8 to 7. For example,
                        // high 0x9A gives dCoordX 1 and dCoordY 2, and low 0x70 gives dForce -1
                        // and dTime -8.
                        sbyte dCoordY = (sbyte) ((high & 0x0f) - 8);
                        sbyte dForce = (sbyte) (((low & 0xf0)>>4) - 8);
                        short dTime = (short)((low & 0x0f) - 8);

                        Coordinate coordinate = GetAbsoluteCoordinate(dCoordX, dCoordY, dForce, dTime);
                        if (coordinate.OutOfBounds())
                        {
                            DecodingError error = new DecodingError()
                            {
                                ErrorCode = DecodingError.Code.OutOfBoundsCoordinate,
                                TimeStamp = coordinate.Time
                            };

                            stroke.Samples.Add(error);
                        }
                        else
                        {
                            stroke.Samples.Add(coordinate);
                            _currentCoordinate = coordinate;
                            updateLastCoordinate = true;
                        }

                        break;
                    }

                    case 3:
                    {
                        // DecodingError
                        byte errorCode = reader.ReadByte();
                        // The byte is cast to the error code enum, and this subblock carries no
                        // timestamp.
                        DecodingError error = new DecodingError() {ErrorCode = (DecodingError.Code) errorCode};
                        
                        stroke.Samples.Add(error);

                        break;
                    }
                    case 4:
                    {
                        // NoCoordBeforePageNew
                        DecodingError error = new DecodingError()
                        {
                            ErrorCode = DecodingError.Code.CommunicationFailure
                        };

                        stroke.Samples.Add(error);

                        break;
                    }
                    case 5:
                    {
                        // NoCoordBeforeCoord
                        ulong time = reader.ReadUInt64();
                        DecodingError error = new DecodingError()
                                                            {
                                                                ErrorCode = DecodingError.Code.NoCoordBeforeCoord,
                                                                TimeStamp = time
                                                            };
                        
                        stroke.Samples.Add(error);

                        break;
                    }
                    case 6:
                    {
                        // PidgetAddressEnter
                        ushort pidgetId = reader.ReadUInt16();

                        // Only ids whose high byte is 4, such as 0x0405, replace the finishing
                        // pidget, paired with the current stroke's page address. Every id is still
                        // recorded as a PidgetEnter sample.
                        if ((pidgetId >> 8) == 4)
                        {
                            inkData.FinishingPidgetInfo.PidgetId = pidgetId;
                            inkData.FinishingPidgetInfo.PidgetPageAddr = new PageAddress() {Value = _currentStrokePageAddress};
                        }

                        PidgetEnter enterAddress = new PidgetEnter
                                                            {
                                                                PidgetId = pidgetId
                                                            };
                       
                        stroke.Samples.Add(enterAddress);

                        break;
                    }
                    case 7:
                    {
                        // PidgetAddressExit
                        PidgetExit exitAddress = new PidgetExit();
                        
                        stroke.Samples.Add(exitAddress);

                        break;
                    }
                    default:
                    {
                        // unknown block, skip it
                        reader.ReadBytesSmall(size - 2);
                        break;
                    }
                }

                // The history shifts only after an accepted coordinate, so error and pidget
                // subblocks leave the prediction as it was.
                if (updateLastCoordinate)
                {
                    //update after parsing.
                    _lastLastCoordinate = _lastCoordinate;
                    _lastCoordinate = _currentCoordinate;
                }

                // With a size of 0, the seek below would return to the same size byte and read it
                // again and again, so the stream is treated as corrupt.
                if (size == 0)
                {
                    Logger.Warn(_incorrectFormatStr);
                    throw new FormatException(_incorrectFormatStr);
                }

                // Fast forward to over this subblock
                try
                {
                    // Seeks from the subblock's start, where its size byte was read, so the number
                    // of payload bytes each case read does not matter.
                    reader.BaseStream.Position = subBlockStartPos + size;
                }
                catch (EndOfStreamException ex)
                {
                    Logger.Warn("End of stream when reading size of STF2 block.", ex);
                    break;
                }


                subBlockStartPos = reader.BaseStream.Position;
                try
                {
                    size = reader.ReadByte();
                }
                catch (EndOfStreamException ex)
                {
                    Logger.Warn("End of stream when reading size of next STF2 block.", ex);
                    break;
                }
            }
        }

        /// <summary>
        /// Calculates absolute values from relative values in STF2.
        /// </summary>
        /// <param name="lastLast">sample from two samples ago.</param>
        /// <param name="last">sample from last sample.</param>
        /// <param name="delta">current delta.</param>
        /// <returns>Absolute value.</returns>
        internal static ulong CalculateAbsolute(ulong lastLast, ulong last, short delta)
        {
            // Linear prediction: the last value plus the last step plus the delta. The values are
            // reinterpreted as signed so that a falling trend gives a negative step. For example,
            // lastLast 110, last 100 and delta -3 give 100 - 10 - 3 = 87, which is then cast back
            // to ulong.
            long llast = (long)lastLast;
            long lastL = (long)last;
            long absolute = lastL + (lastL - llast) + delta;
            return (ulong)absolute;
        }

        /// <summary>
        /// Calculates absolute values from relative values in STF3.
        /// </summary>
        /// <param name="lastLast">sample from two samples ago.</param>
        /// <param name="last">sample from last sample.</param>
        /// <param name="delta">current delta.</param>
        /// <returns>Absolute value.</returns>
        internal static double CalculateAbsolute(double lastLast, double last, double delta)
        {
            // The same prediction with floating-point values; for example, 1.0 and 1.5 with delta
            // 0.25 give 2.25.
            double absolute = last + (last - lastLast) + delta;
            return absolute;
        }

        private Coordinate GetAbsoluteCoordinate(sbyte dCoordX, sbyte dCoordY, sbyte dForce, short dTime)
        {
            // Each channel is predicted separately from the two previous accepted coordinates and
            // then narrowed to its field type. The casts keep only the low bits, so a predicted X
            // of -1 becomes 65535 before the caller's bounds check.
            ushort x = (ushort)CalculateAbsolute(_lastLastCoordinate.XasAu, _lastCoordinate.XasAu, dCoordX);
            ushort y = (ushort)CalculateAbsolute(_lastLastCoordinate.YasAu, _lastCoordinate.YasAu, dCoordY);
            byte force = (byte)CalculateAbsolute(_lastLastCoordinate.Force, _lastCoordinate.Force, dForce);
            // Time stays 64-bit. Because dTime is a signed 16-bit value, one sample moves at most
            // 32767 away from the predicted step.
            ulong time = CalculateAbsolute(_lastLastCoordinate.Time, _lastCoordinate.Time, dTime);

            var coordinate = new Coordinate() 
            {
                XasAu = x, 
                YasAu = y, 
                Force = force, 
                Time = time 
            };

            return coordinate;
        }
    }
}
