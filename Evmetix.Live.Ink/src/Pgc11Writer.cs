/*
 * Builds a PGC 1.1 byte stream from InkData by driving a Pgc object from the nPGCAdapter library.
 * Write checks the input and pen id and reads the pen's brand, software version and system time,
 * using fallbacks when they are missing. It then fills the Pgc in a fixed order: mapped pen
 * properties through SetPgcProperties, strokes through CreatePgc, and finally the trigger pidget,
 * before taking the finished buffer. CreatePgc walks the ink items in order, carrying the latest
 * time adjustment into later strokes and converting each coordinate into application coordinates.
 * The caller gets a MemoryStream positioned at its start, plus a flag saying whether any stroke
 * was written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Evmetix.Live.Common;
using Evmetix.nPGCAdapter;
using PenPropertyID = Evmetix.Live.Ink.PenPropertyID;
using Pgc = Evmetix.nPGCAdapter.Pgc;
using System.Linq;

namespace Evmetix.Live.Ink
{
    /// <summary>
    /// This class converts InkData into a PGC 1.1 format.
    /// </summary>
    public static class Pgc11Writer
    {
        /// <summary>
        /// Only pen properties listed here are written by SetPgcProperties. Each key maps to the
        /// numeric property id passed to pgc.SetProperty, and any property not listed is left out
        /// without a warning.
        /// </summary>
        private readonly static Dictionary<PenPropertyID, int> _propertyIds = new Dictionary<PenPropertyID, int>
                                                                 { { PenPropertyID.UserName , 251666442},
                                                                 { PenPropertyID.UserEmail , 8203},
                                                                 { PenPropertyID.UserMobilePhone , 8204},
                                                                 { PenPropertyID.DasDiff, 31},
                                                                 { PenPropertyID.ManufacturerData, 35},
                                                                 { PenPropertyID.PgcVersion , 34} };

        /// <summary>
        /// This margin is subtracted from both sample axes in CreatePgc. For example, XasAu 300
        /// becomes 44, while XasAu 200 would give -56 and is clamped to 0.
        /// </summary>
        private const int _marginApplicationCoords = 256;

        public static MemoryStream Write(InkData inkData, out bool strokesInFile, ConversionOptions conversionOptions = ConversionOptions.NoOptions)
        {
            // Null ink data throws before strokesInFile is assigned; this compiles because an out
            // parameter only has to be set on a normal return.
            if (inkData == null)
            {
                Logger.Warn("InkData object is empty.");
                throw new ArgumentException("InkData object is empty.");
            }

            // Validate Input
            strokesInFile = false;
            if (inkData.PenId == null || !inkData.PenId.IsValid)
            {
                Logger.Warn("Invalid pen serial ID.");
                throw new ArgumentException("Invalid pen serial ID.");
            }

            // Pen Id
            string penId = inkData.PenId.ToString();

            // Manufacturer 
            string manufacturer = inkData.HasPenProperty(PenPropertyID.PenBrand) ? inkData.GetPenProperty(PenPropertyID.PenBrand).ToString() : String.Empty;

            // Pen software version
            int softwareVersion = !inkData.HasPenProperty(PenPropertyID.PenSoftwareVersion) ? 1 : inkData.GetPenProperty(PenPropertyID.PenSoftwareVersion).ToShort();

            // Start time
            System.DateTime timeStamp = DateTime.Now;
            // When properties are missing, the manufacturer defaults to an empty string, the
            // software version to 1 and the start time to the current local time. Converting the
            // same ink twice can therefore produce different start times.
            if (inkData.HasPenProperty(PenPropertyID.SystemTime))
            {
                timeStamp = (DateTime)inkData.GetPenProperty(PenPropertyID.SystemTime).Object;
            }

            MemoryStream stream = new MemoryStream();
            // An ArgumentException raised inside the Pgc calls passes through unchanged. Any other
            // exception is logged and replaced by an UnexpectedException that carries only a fixed
            // message.
            try
            {
                Pgc pgc = new Pgc(penId, softwareVersion, timeStamp, manufacturer);
                // Properties, strokes and then the trigger pidget are all set before GetPGCBuffer,
                // so the buffer taken below holds all three.
                SetPgcProperties(inkData, pgc);
                CreatePgc(inkData, pgc, conversionOptions);

                // strokesInFile is true only if CreatePgc added at least one stroke.
                if (pgc.HasStrokes)
                {
                    strokesInFile = true;
                }

                // Assume that we are using the last pidget                
                pgc.SetTriggerPidget(inkData.FinishingPidgetInfo.PidgetPageAddr.ToString(),
                    (short)inkData.FinishingPidgetInfo.PidgetId);

                byte[] bytes = pgc.GetPGCBuffer();

                // Write bytes to memory stream
                BinaryWriter memWriter = new BinaryWriter(stream);
                memWriter.Write(bytes);
            }
            catch (ArgumentException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Warn("PGC 1.1 encoding failed.", e);
                throw new UnexpectedException("PGC 1.1 encoding failed.");
            }

            // Rewinds after the write. Without this, a caller reading the stream would start at
            // its end and get no bytes.
            stream.Position = 0;
            return stream;
        }

		/* Creates the PGC by adding strokes and adjustment time */
        private static void CreatePgc(InkData inkData, Pgc pgc, ConversionOptions conversionOptions)
        {
            // Starts at zero, and each TimeSetItem replaces it rather than adding to it. Every
            // stroke therefore uses the adjustment from the latest TimeSetItem before it in
            // InkItems.
            ulong timeAdjustment = 0;
            long dasDiff = 0;

            if (inkData.HasPenProperty(PenPropertyID.DasDiff))
                dasDiff = inkData.GetPenProperty(PenPropertyID.DasDiff).ToLong();

            foreach (InkItem item in inkData.InkItems)
            {
                // These are exact type checks, so subclasses of TimeSetItem or Stroke are skipped,
                // as are all other item types.
                if (item.GetType() == typeof(TimeSetItem))
                {
                    TimeSetItem timeSet = item as TimeSetItem;
                    timeAdjustment = timeSet.AdjustmentTime;
                }
                else if (item.GetType() == typeof(Stroke))
                {
                    Stroke stroke = (Stroke)item;

                    if (!SkipSegment(stroke.PageAddress, conversionOptions))
                    {
                        PenStroke penStroke = new PenStroke();
                        string pageStr = stroke.PageAddress.ToString();

                        foreach (Sample sample in stroke.Samples)
                        {
                            // Samples that are not exactly Coordinate, such as DecodingError, add
                            // nothing to the stroke.
                            if (sample.GetType() == typeof(Coordinate))
                            {
                                Coordinate coord = (Coordinate)sample;
                                // Worked example: Time 1000, adjustment 500 and DasDiff 200 give
                                // 1000 + 500 - 200 = 1300. The unsigned sum is cast to long before
                                // DasDiff is subtracted.
                                long time = (long)(coord.Time + timeAdjustment) - dasDiff;
                                int xApp = coord.XasAu - _marginApplicationCoords;
                                int yApp = coord.YasAu - _marginApplicationCoords;
                                // The shift halves the force (for example, 255 becomes 127) before
                                // the cast to byte.
                                byte force = (byte)(coord.Force >> 1);
                                if (xApp < 0)
                                {
                                    Logger.Warn("Negative x coordinate is received. Replace it with 0.");
                                    xApp = 0;
                                }
                                if (yApp < 0)
                                {
                                    Logger.Warn("Negative y coordinate is received. Replace it with 0.");
                                    yApp = 0;
                                }

                                penStroke.PushApplicationCoord(time, pageStr, xApp, yApp, force);
                            }
                        }
                        // Strokes that IsEmpty reports as empty are not added, so they do not
                        // count toward HasStrokes.
                        if (!penStroke.IsEmpty())
                        {
                            pgc.AddStroke(penStroke);
                        }
                    }
                }
            }
        }

		/* Creates the PGC property fields */
        private static void SetPgcProperties(InkData inkData, Pgc pgc)
        {
            // PenIndependentProperties

            // Strings
            var properties = inkData.PenProperties.Where(x => x.Value.Type == typeof(String)).ToDictionary(x => x.Key, x => x.Value);
            // Four passes split the properties by stored value type (string, Int16, long and byte
            // array), so each one goes through the matching SetProperty overload. Properties of
            // any other type are never written, even when their id is mapped.
            foreach (var property in properties)
            {
                if (_propertyIds.ContainsKey(property.Key))
                {
                    pgc.SetProperty(_propertyIds[property.Key], property.Value.ToString());
                }
            }

            // Shorts
            properties = inkData.PenProperties.Where(x => x.Value.Type == typeof(Int16)).ToDictionary(x => x.Key, x => x.Value);
            foreach (var property in properties)
            {
                if (_propertyIds.ContainsKey(property.Key))
                {
                    pgc.SetProperty(_propertyIds[property.Key], property.Value.ToShort());
                }
            }

            // Longs
            properties = inkData.PenProperties.Where(x => x.Value.Type == typeof(long)).ToDictionary(x => x.Key, x => x.Value);
            foreach (var property in properties)
            {
                if (_propertyIds.ContainsKey(property.Key))
                {
                    pgc.SetProperty(_propertyIds[property.Key], property.Value.ToLong());
                }
            }

            // Byte arrays
            properties = inkData.PenProperties.Where(x => x.Value.Type == typeof(Byte[])).ToDictionary(x => x.Key, x => x.Value);
            foreach (var property in properties)
            {
                if (_propertyIds.ContainsKey(property.Key))
                {
                    pgc.SetProperty(_propertyIds[property.Key], property.Value.ToByteArray());
                }
            }
        }

        private static bool SkipSegment(PageAddress pageAddress, ConversionOptions conversionOptions)
        {
            // Drops a stroke only when IgnoreUtilityPidgets is requested and its page address has
            // segment 26. With any other option, every stroke is kept.
            return conversionOptions == ConversionOptions.IgnoreUtilityPidgets && pageAddress.Segment == 26;
        }
    }
}
