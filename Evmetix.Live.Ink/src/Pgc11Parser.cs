/*
 * Turns PGC 1.1 pen data into an InkData. The byte overload wraps the bytes in a PenData and hands
 * it to the PenData overload. That overload sets the pen id, format and version, copies pen
 * properties, then builds one Stroke for each pen stroke on each page. Each property is read in
 * its own try block, so a failed read is only logged as a warning and the rest still load. Samples
 * outside the valid range become DecodingError entries in place of coordinates, which keeps the
 * sample count and order.
 */
using System;
using System.Linq;
using System.Text;
using Evmetix.nApdApi;
using Evmetix.Live.Common;

namespace Evmetix.Live.Ink
{
    /// <summary>
    /// Class to parse for PGC11 contents.
    /// </summary>
    class Pgc11Parser
    {
        /// <summary>
        /// Each read is isolated so that one missing or failing PenData member does not stop the
        /// others; nothing here throws to the caller.
        /// </summary>
        private void ParseProperties(PenData penData, InkData inkData)
        {
            try
            {
                inkData.AddPenProperty(PenPropertyID.PenSoftwareVersion, new Value(penData.PenSoftwareVersionNumber.GetType(), penData.PenSoftwareVersionNumber));
            }
            catch (Exception ex)
            {
                Logger.Warn("Failed to read PenSoftwareVersion property.", ex);
            }
            try
            {
                long das = penData.DassDiff;
                inkData.AddPenProperty(PenPropertyID.DasDiff, new Value(das.GetType(), das));
            }
            catch (Exception ex)
            {
                Logger.Warn("Failed to read DasDiff property.", ex);
            }
            try
            {
                DateTime systime = penData.SystemTime;
                inkData.AddPenProperty(PenPropertyID.SystemTime, new Value(systime.GetType(), systime));
            }
            catch (Exception ex)
            {
                Logger.Warn("Failed to read SystemTime property.", ex);
            }
            try
            {
                short pgcVersion = penData.PgcVersion;
                inkData.AddPenProperty(PenPropertyID.PgcVersion, new Value(pgcVersion.GetType(), pgcVersion));
            }
            catch (Exception ex)
            {
                Logger.Warn("Failed to read PgcVersion property.", ex);
            }
            try
            {
                string penBrand = penData.PenBrand;
                inkData.AddPenProperty(PenPropertyID.PenBrand, new Value(penBrand.GetType(), penBrand));
            }
            catch (Exception ex)
            {
                Logger.Warn("Failed to read PenBrand property.", ex);
            }
            try
            {
                string protocolVersion = penData.ProtocolVersion;
                inkData.AddPenProperty(PenPropertyID.ProtocolVersion, new Value(protocolVersion.GetType(), protocolVersion));
            }
            catch (Exception ex)
            {
                Logger.Warn("Failed to read ProtocolVersion property.", ex);
            }
            try
            {
                string userName = penData.FullName;
                inkData.AddPenProperty(PenPropertyID.UserName, new Value(userName.GetType(), userName));
            }
            catch (Exception ex)
            {
                Logger.Warn("Failed to read FullName property.", ex);
            }
            try
            {
                string userMobilePhone = penData.MobilePhone;
                inkData.AddPenProperty(PenPropertyID.UserMobilePhone, new Value(userMobilePhone.GetType(), userMobilePhone));
            }
            catch (Exception ex)
            {
                Logger.Warn("Failed to read MobilePhone property.", ex);
            }
            try
            {
                string userEmail = penData.EmailAddress;
                inkData.AddPenProperty(PenPropertyID.UserEmail, new Value(userEmail.GetType(), userEmail));
            }
            catch (Exception ex)
            {
                Logger.Warn("Failed to read EmailAddress property.", ex);
            }
            try
            {
                byte[] manufacturerData = penData.ManufacturerData;
                inkData.AddPenProperty(PenPropertyID.ManufacturerData, new Value(manufacturerData.GetType(), manufacturerData));
            }
            catch (Exception ex)
            {
                Logger.Warn("Failed to read ManufacturerData property.", ex);
            }
            try
            {
                // The id is narrowed to ushort; any failure here, including one from
                // FinishingPidgetInfo, is only logged.
                inkData.FinishingPidgetInfo.PidgetId = (ushort)penData.MagicBoxId;
            }
            catch (Exception ex)
            {
                Logger.Warn("Failed to read MagicBox (send pidget) ID property.", ex);
            }
            try
            {
                // The address is rebuilt from the reader's string form, so it depends on
                // PageAddress parsing that text.
                inkData.FinishingPidgetInfo.PidgetPageAddr = new PageAddress(penData.MagicBoxPageAddress.ToString());
            }
            catch (Exception ex)
            {
                Logger.Warn("Failed to read MagicBox (send pidget) Address property.", ex);
            }
        }
        /// <summary>
        /// Any exception from decoding the raw bytes into PenData is not caught here and reaches
        /// the caller.
        /// </summary>
        internal void Parse(byte[] pgc11Data, InkData inkData)
        {
            PenData penData = new Evmetix.nApdApi.PenData(pgc11Data);
            Parse(penData, inkData);
        }
        /// <summary>
        /// Fills the caller's InkData in place; strokes are appended to InkItems, so existing items
        /// are kept.
        /// </summary>
        internal void Parse(PenData penData, InkData inkData)
        {
            inkData.PenId = new PenId(penData.PenSerial);
            inkData.StrokesFileVersion = StrokesFormat.PGC11;
            // PgcVersion is a short, so this yields two bytes in machine order. Major and minor
            // default to 1.1 and are then replaced from those bytes.
            byte[] byteVersion = BitConverter.GetBytes(penData.PgcVersion);
            inkData.MajorVersion = 1;
            inkData.MinorVersion = 1;
            if (byteVersion.Length == 2) // if always so.
            {
                // Reversing on little-endian machines puts the high byte first. For example,
                // 0x0203 gives bytes [03, 02], reversed to [02, 03], so major is 2 and minor is 3.
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(byteVersion);
                }
                inkData.MajorVersion = byteVersion[0];
                inkData.MinorVersion = byteVersion[1];
            }
            ParseProperties(penData, inkData);

            var penPages = penData.RawPages;
            foreach (Page page in penPages)
            {
                var pageStrokes = page.RawStrokes;
                // One PageAddress instance is created per page and shared by every stroke on that
                // page.
                PageAddress pageAddr = new PageAddress(page.PageAddress.ToString());
                foreach (PenStroke st in pageStrokes)
                {
                    Stroke wStroke = new Stroke(inkData);
                    wStroke.PageAddress = pageAddr;
                    var samples = st.StrokeSamples;
                    var force = st.Force;
                    // Sample times are offsets from the stroke start, not running sums. For
                    // example, a start of 1000 with deltas 0, 12 and 25 gives times 1000, 1012 and
                    // 1025.
                    UInt64 currTime = st.StartTimeMilliseconds;
                    var deltaTime = st.Delta;
                    for (int i = 0, len = samples.Length; i < len; ++i)
                    {
                        // X and Y go from AD to mm at 0.3 mm per AD, so 100 AD becomes 30 mm. The
                        // reader's force value is doubled before it is stored as a byte.
                        Coordinate wCoor = new Coordinate()
                        {
                            X = MeasurementConverter.AdToMm(samples[i].X),
                            Y = MeasurementConverter.AdToMm(samples[i].Y),
                            Force = (byte)(force[i] * 2),
                            Time = currTime + (UInt64)deltaTime[i]
                        };
                        // check range validity before adding
                        if (!wCoor.OutOfBounds())
                        {
                            wStroke.Samples.Add(wCoor);
                        }
                        else
                        {
                            // The error keeps the sample's time stamp, so the position of the bad
                            // sample within the stroke stays traceable.
                            DecodingError decError = new DecodingError()
                            {
                                ErrorCode = DecodingError.Code.OutOfBoundsCoordinate,
                                TimeStamp = wCoor.Time
                            };
                            wStroke.Samples.Add(decError);
                        }
                    }
                    // A stroke is added even if all of its samples were decoding errors.
                    inkData.InkItems.Add(wStroke);
                }
            }

        }
    }
}
