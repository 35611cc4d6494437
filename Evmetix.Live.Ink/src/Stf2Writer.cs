/*
 * Serializes an InkData object as a big-endian block stream: a header block, one CapCountId byte,
 * an optional pen transfer time block, then the blocks of each ink item, each item followed by
 * another CapCountId byte. Most blocks start with a length byte that counts the whole block
 * including itself and the id byte, e.g. 10 for an absolute stroke header (1+1+8). Each stroke's
 * samples are buffered so the page header can go first, and each coordinate after the first is
 * stored as a second-order difference in the smallest of three encodings that fits. Write is the
 * only entry point and most helpers rethrow failures as IOException.
 */
using System;
using System.IO;
using System.Text;
using Evmetix.Live.Ink.DocumentModel;

namespace Evmetix.Live.Ink {
    static public class Stf2Writer {
        /// <summary>
        /// Written with a trailing NUL, giving 12 bytes, which the header length of 24 relies on.
        /// </summary>
        private const string _magic = "Evmetix STF";
        private const byte _majorStfVersion = 2;
        private const byte _minorStfVersion = 2;

        /// <summary>
        /// Writes an InkData object as STF.
        /// </summary>
        /// <param name="inkData">InkData object to write.</param>
        /// <param name="outputStream">Destination stream.</param>
        static public void Write( InkData inkData, Stream outputStream ) {
            // This check sits outside the try, so the ArgumentException reaches the caller
            // unchanged instead of becoming an IOException.
            if( inkData == null || outputStream == null ) {
                Logger.Warn( "InkData object or outputStream is null." );
                throw new ArgumentException( "InkData object or outputStream is null." );
            }
            try {
                var stf2Writer = new BigEndianBinaryWriter( outputStream );
                // This call order fixes the file layout: header, one end byte, optional transfer
                // time block (with its own end byte), then the items.
                WriteHeader( stf2Writer, inkData );
                WriteEnd( stf2Writer );
                WriteProperties( stf2Writer, inkData );
                WriteInkItems( stf2Writer, inkData );
                // Rewinds so the caller can read the result; on a stream that cannot seek this
                // throws NotSupportedException, which the last catch turns into
                // UnexpectedException.
                outputStream.Position = 0;
            }
            catch( ArgumentException ex ) {
                // Helper IOExceptions land here too and are replaced by a new IOException; the
                // original exception is only logged, not attached.
                Logger.Warn( "Writing strokes failed.", ex );
                throw new IOException( "Writing strokes failed." );
            }
            catch( IOException ex ) {
                Logger.Warn( "Writing strokes failed.", ex );
                throw new IOException( "Writing strokes failed." );
            }
            catch( Exception ex ) {
                // Catches e.g. an InvalidCastException from a pen property holding the wrong type,
                // since WriteProperties has no try of its own.
                Logger.Warn( "Writing strokes failed with unexpected exception.", ex );
                throw new UnexpectedException( "Writing strokes failed with unexpected exception." );
            }
        }

        /// <summary>
        /// Writes all pen properties attached to an InkData object as STF.
        /// </summary>
        /// <param name="stf2Writer">Output.</param>
        /// <param name="inkData">InkData object.</param>
        static private void WriteProperties( BigEndianBinaryWriter stf2Writer, InkData inkData ) {
            // Exchange time
            if( inkData.HasPenProperty( PenPropertyID.SystemTime ) ) {
                // SystemTime must hold a boxed DateTime or the cast throws; without SystemTime
                // nothing is written and DasDiff is ignored.
                var systemTime = (DateTime)inkData.GetPenProperty( PenPropertyID.SystemTime ).Object;

                if( inkData.HasPenProperty( PenPropertyID.DasDiff ) ) {
                    // ToLong unboxes, so DasDiff must be a boxed long; a value of 1500 moves the
                    // time forward by 1.5 s, a negative one moves it back.
                    systemTime = systemTime.AddMilliseconds( inkData.GetPenProperty( PenPropertyID.DasDiff ).ToLong() );
                }

                WritePenTransferItem( stf2Writer, systemTime );
            }
        }

        static private void WriteInkItems( BigEndianBinaryWriter stf2Writer, InkData inkData ) {
            try {
                // Starting at page 0 with firstPageAddress true makes the first stroke get an
                // absolute header even when its page is 0.
                ulong currentLogicalPage = 0;
                bool firstPageAddress = true;
                foreach( var currentStroke in inkData.InkItems ) {
                    // A fresh buffer per item: samples are encoded here first and copied out after
                    // the stroke header below, so the header precedes them in the output.
                    var tempMemoryStream = new MemoryStream();
                    var tempBinaryWriter = new BigEndianBinaryWriter( tempMemoryStream );
                    var tempBinaryReader = new BinaryReader( tempMemoryStream );
                    // Exact type comparison: subclasses of Stroke and unknown item types match no
                    // branch and produce only the end byte.
                    if( currentStroke.GetType() == typeof( Stroke ) ) {
                        var stroke = currentStroke as Stroke;
                        int count = 0;
                        bool firstSample = true;
                        // The two most recent coordinates, used to predict the next one in
                        // WriteRelativeSample.
                        Coordinate lastSample = new Coordinate(), secondToLastSample = new Coordinate();
                        foreach( Sample currentSample in stroke.Samples ) {
                            if( currentSample.GetType() == typeof( Coordinate ) ) {
                                bool currentSampleIsLastSample = false;
                                // The first coordinate is written absolute and fills both history
                                // slots, so the next difference reduces to first order: C - 2P + P
                                // = C - P.
                                if( firstSample ) {
                                    lastSample = (Coordinate)currentSample;
                                    secondToLastSample = (Coordinate)currentSample;
                                    WriteAbsoluteSample( tempBinaryWriter, (Coordinate)currentSample );
                                    firstSample = false;
                                }
                                else {
                                    // Returns true when the difference did not fit and an absolute
                                    // sample was written instead.
                                    currentSampleIsLastSample = WriteRelativeSample( tempBinaryWriter, stroke, (Coordinate)currentSample, lastSample, secondToLastSample );
                                }

                                // After an absolute fallback the history restarts at this point,
                                // as for the first sample; otherwise it shifts, e.g. X 100 then
                                // 104 leaves last 104 and secondToLast 100.
                                if( currentSampleIsLastSample ) {
                                    lastSample = (Coordinate)currentSample;
                                    secondToLastSample = (Coordinate)currentSample;
                                }
                                else {
                                    secondToLastSample = lastSample;
                                    lastSample = (Coordinate)currentSample;
                                }
                            }
                            else if( currentSample.GetType() == typeof( DecodingError ) ) {
                                WriteDecodingError( tempBinaryWriter, (DecodingError)currentSample );
                            }
                            else if( currentSample.GetType() == typeof( PidgetEnter ) ) {
                                WritePidgetEnter( tempBinaryWriter, (PidgetEnter)currentSample );
                            }
                            else if( currentSample.GetType() == typeof( PidgetExit ) ) {
                                WritePidgetExit( tempBinaryWriter );
                            }
                            ++count;
                        }

                        #region Logical Page
                        // A page change forces an absolute header, e.g. strokes on pages 5, 5, 7
                        // get absolute 5, relative 0, absolute 7.
                        if( currentLogicalPage != (ulong)stroke.PageAddress.Value ) {
                            currentLogicalPage = (ulong)stroke.PageAddress.Value;
                            firstPageAddress = true;
                        }
                        //Write the first page address block as a absolute whereas the other are handled as relatives.
                        if( firstPageAddress ) {
                            WriteAbsoluteStrokeHeader( stf2Writer, currentLogicalPage );
                            firstPageAddress = false;
                        }
                        else {
                            // Reached only when the stroke's page equals currentLogicalPage, so
                            // the offset written is 0 on every path here.
                            short relativePageAddress = (short)( (ulong)stroke.PageAddress.Value - currentLogicalPage );
                            WriteRelativeStrokeHeader( stf2Writer, relativePageAddress );
                        }
                        #endregion

                        // Rewinds the buffer and copies its bytes one at a time after the header.
                        tempMemoryStream.Position = 0;
                        while( tempMemoryStream.Position < tempMemoryStream.Length )
                            stf2Writer.Write( tempBinaryReader.ReadByte() );
                    }
                    else if( currentStroke.GetType() == typeof( BatteryCriticalItem ) ) {
                        WriteBatteryCriticalItem( stf2Writer, (BatteryCriticalItem)currentStroke );
                    }
                    else if( currentStroke.GetType() == typeof( TimeSetItem ) ) {
                        WriteSetTimeItem( stf2Writer, (TimeSetItem)currentStroke );
                    }
                    else if( currentStroke.GetType() == typeof( ErrorItem ) ) {
                        var errorItem = (ErrorItem)currentStroke;
                        // The fixed-size header block comes first, then the trace data split into
                        // parts.
                        WriteErrorBlockItemHeader( stf2Writer, errorItem );
                        WriteErrorBlockItem( stf2Writer, errorItem );
                    }

                    // Written after every item, whether or not its type was recognised.
                    WriteEnd( stf2Writer );
                }
            }
            catch( Exception ex ) {
                // Wraps any failure, including IOExceptions from helpers; Write then wraps this
                // IOException once more.
                Logger.Warn( "Writing strokes failed.", ex );
                throw new IOException( "Writing strokes failed." );
            }

        }

        static private void WriteDecodingError( BigEndianBinaryWriter streamWriter, DecodingError decodingError ) {
            try {
                // There is no default case, so error codes not listed write nothing and the sample
                // is absent from the output.
                switch( decodingError.ErrorCode ) {
                    case DecodingError.Code.DecodeFailed:
                    case DecodingError.Code.LockedSegment:
                    case DecodingError.Code.NonEvmetixPaper:
                    case DecodingError.Code.FrameSkipped:
                        // Length 3 = length byte + sub-block id + error code byte.
                        streamWriter.Write( (byte)3 );
                        streamWriter.Write( (byte)Stf2LogicalStrokeSubBlockIds.NoCoord );
                        streamWriter.Write( (byte)decodingError.ErrorCode );
                        break;
                    case DecodingError.Code.CommunicationFailure:
                        // Length 2: length byte and sub-block id only, no payload.
                        streamWriter.Write( (byte)2 );
                        streamWriter.Write( (byte)Stf2LogicalStrokeSubBlockIds.SensorCommunicationFailure );
                        break;
                    case DecodingError.Code.NoCoordBeforeCoord:
                        // Length 10 leaves eight bytes for TimeStamp after the length and id
                        // bytes.
                        streamWriter.Write( (byte)10 );
                        streamWriter.Write( (byte)Stf2LogicalStrokeSubBlockIds.NoCoordBeforeCoord );
                        streamWriter.Write( decodingError.TimeStamp );
                        break;
                }
            }
            catch( Exception ex ) {
                Logger.Warn( "Write decoding error failed.", ex );
                throw new IOException( "Write decoding error failed." );
            }
        }

        static private bool WriteRelativeSample( BigEndianBinaryWriter streamWriter, Stroke stroke, Coordinate currentSample, Coordinate lastSample, Coordinate secondToLastSample ) {
            bool currentSampleIsLastSample = false;
            try {

                #region Calculate force and timestamp difference
                // Second-order difference: the current value minus the extrapolation 2*last -
                // secondToLast, computed in int so it can be negative, e.g. X 100, 104, 110 gives
                // 110 - 104 - 104 + 100 = 2.
                int tempXCoord = currentSample.XasAu - lastSample.XasAu - lastSample.XasAu + secondToLastSample.XasAu;
                int tempYCoord = currentSample.YasAu - lastSample.YasAu - lastSample.YasAu + secondToLastSample.YasAu;
                int tempForceDiff = currentSample.Force - lastSample.Force - lastSample.Force + secondToLastSample.Force;
                long tempTimeDiff = (long)( currentSample.Time - lastSample.Time - lastSample.Time + secondToLastSample.Time );

                #endregion

                #region If all diffs fits 4 bits.
                // s4 needs every difference in -8..7; the s8s16 check below is reached only if any
                // one falls outside.
                if( tempXCoord >= -8 && tempXCoord < 8 &&
                    tempYCoord >= -8 && tempYCoord < 8 &&
                    tempForceDiff >= -8 && tempForceDiff < 8 &&
                    tempTimeDiff >= -8 && tempTimeDiff < 8 ) {
                    // Write s4
                    byte blockId = 4;
                    // Block is 4 bytes: length, sub-block id and two packed bytes.
                    streamWriter.Write( blockId );
                    byte subBlockId = (byte)Stf2LogicalStrokeSubBlockIds.s4;
                    streamWriter.Write( subBlockId );

                    // Write coordinates as 4 bits.
                    byte coords = 0;
                    // Adding 8 maps -8..7 onto 0..15; X goes in the high nibble and Y in the low
                    // one, e.g. X 2 and Y -3 give (10 << 4) + 5 = 0xA5.
                    coords += (byte)( (byte)( tempXCoord + 8 ) << 4 ); //s4X 0xF0
                    coords += (byte)( tempYCoord + 8 );                   //s4Y 0x0F
                    streamWriter.Write( coords );

                    byte s4ForceAndTimestamp = 0;
                    // Force and time differences are packed the same way as X and Y.
                    s4ForceAndTimestamp += (byte)( (byte)( tempForceDiff + 8 ) << 4 ); //s4F 0xF0
                    s4ForceAndTimestamp += (byte)( tempTimeDiff + 8 );               //s4T 0x0F
                    streamWriter.Write( s4ForceAndTimestamp );
                }

                #endregion
                    #region Check if 16 bits cover all diffs
                else if(
                    tempXCoord >= sbyte.MinValue && tempXCoord <= sbyte.MaxValue &&
                    tempYCoord >= sbyte.MinValue && tempYCoord <= sbyte.MaxValue &&
                    tempForceDiff >= sbyte.MinValue && tempForceDiff <= sbyte.MaxValue &&
                    tempTimeDiff >= short.MinValue && tempTimeDiff <= short.MaxValue ) {
                    // Write s8s16
                    byte blockId = 7;
                    // Block is 7 bytes: length, id, three sbytes for X, Y and force, and a 2-byte
                    // time difference.
                    streamWriter.Write( blockId );
                    byte subBlockId = (byte)Stf2LogicalStrokeSubBlockIds.s8s16;
                    streamWriter.Write( subBlockId );

                    // Write coordinates as 8-bit signed values.
                    streamWriter.Write( (sbyte)tempXCoord );					//s8X
                    streamWriter.Write( (sbyte)tempYCoord );					//s8Y
                    streamWriter.Write( (sbyte)tempForceDiff );				    //s8F
                    // Only the time difference gets 16 bits; X, Y and force must each fit in
                    // -128..127.
                    streamWriter.Write( (short)tempTimeDiff );					//s16T
                }

                #endregion
                    #region Write Absolute sample
                else {
                    // If no other alternative the absolute sample is stored.
                    WriteAbsoluteSample( streamWriter, currentSample );
                    // Returns true so the caller restarts its history at this sample.
                    currentSampleIsLastSample = true;
                }
                #endregion
            }
            catch( Exception ex ) {
                Logger.Warn( "Write relative sample failed.", ex );
                throw new IOException( "Write relative sample failed." );
            }
            // False after an s4 or s8s16 sample, telling the caller to shift its history.
            return currentSampleIsLastSample;
        }

        static private void WriteRelativeStrokeHeader( BigEndianBinaryWriter streamWriter, short pageAddress ) {
            try {
                // Length 4 = length byte + id + 2-byte page offset.
                int blockLength = sizeof( byte ) + sizeof( byte ) + sizeof( short );
                streamWriter.Write( (byte)blockLength );
                streamWriter.Write( (byte)Stf2BlockIds.RelativeLogicalStrokeId );
                streamWriter.Write( pageAddress );
            }
            catch( Exception ex ) {
                Logger.Warn( "Writing the relative stroke header failed.", ex );
                throw new IOException( "Writing the relative stroke header failed." );
            }
        }

        static private void WriteAbsoluteStrokeHeader( BigEndianBinaryWriter streamWriter, ulong pageAddress ) {
            try {
                // Length 10 = length byte + id + 8-byte page address.
                int blockLength = sizeof( byte ) + sizeof( byte ) + sizeof( ulong );
                streamWriter.Write( (byte)blockLength );
                streamWriter.Write( (byte)Stf2BlockIds.AbsoluteLogicalStrokeId );
                streamWriter.Write( pageAddress );
            }
            catch( Exception ex ) {
                Logger.Warn( "Writing absolut stroke header failed.", ex );
                throw new IOException( "Writing absolut stroke header failed." );
            }
        }

        static private void WriteErrorBlockItemHeader( BigEndianBinaryWriter streamWriter, ErrorItem errorItem ) {
            try {
                // Length 14 presumes ErrorMask, LinkRegister and FwVersion take 2, 8 and 2 bytes.
                int blockLength = sizeof( byte ) + sizeof( byte ) + sizeof( ushort ) + sizeof( ulong ) + sizeof( ushort );
                streamWriter.Write( (byte)blockLength );
                streamWriter.Write( (byte)Stf2BlockIds.ErrorId );
                streamWriter.Write( errorItem.ErrorMask );
                streamWriter.Write( errorItem.LinkRegister );
                streamWriter.Write( errorItem.FwVersion );
            }
            catch( Exception ex ) {
                Logger.Warn( "Writing Error block item header failed.", ex );
                throw new IOException( "Writing Error block item header failed." );
            }
        }

        static private void WriteAbsoluteSample( BigEndianBinaryWriter streamWriter, Coordinate coordinate ) {
            try {
                // Length 15 = length + id + X (2) + Y (2) + force (1) + time (8).
                int blockLength = sizeof( byte ) + sizeof( byte )
                                  + sizeof( ushort ) + sizeof( ushort ) + sizeof( byte ) + sizeof( ulong );

                streamWriter.Write( (byte)blockLength );
                streamWriter.Write( (byte)Stf2LogicalStrokeSubBlockIds.AbsoluteId );
                ushort coordX = coordinate.XasAu;
                streamWriter.Write( coordX );
                ushort coordY = coordinate.YasAu;
                streamWriter.Write( coordY );
                byte forceAsByte = coordinate.Force;
                streamWriter.Write( forceAsByte );
                ulong timestamp = coordinate.Time;
                streamWriter.Write( timestamp );
            }
            catch( Exception ex ) {
                Logger.Warn( "Writing absolut sample failed.", ex );
                throw new IOException( "Writing absolut sample failed." );
            }
        }

        static private void WritePidgetEnter( BigEndianBinaryWriter streamWriter, PidgetEnter pidgetEnter ) {
            try {
                // Length 4 leaves two bytes for the pidget id.
                streamWriter.Write( (byte)4 );
                streamWriter.Write( (byte)Stf2LogicalStrokeSubBlockIds.PidgetEnter );
                streamWriter.Write( pidgetEnter.PidgetId );
            }
            catch( Exception ex ) {
                Logger.Warn( "Write pidget enter failed.", ex );
                throw new IOException( "Write pidget enter failed." );
            }
        }

        static private void WritePidgetExit( BigEndianBinaryWriter streamWriter ) {
            try {
                streamWriter.Write( (byte)2 );
                streamWriter.Write( (byte)Stf2LogicalStrokeSubBlockIds.PidgetExit );
            }
            catch( Exception ex ) {
                Logger.Warn( "Write pidget exit failed.", ex );
                throw new IOException( "Write pidget exit failed." );
            }
        }

        static private void WriteSetTimeItem( BigEndianBinaryWriter streamWriter, TimeSetItem timeSetItem ) {
            try {
                // Length 18 = length byte + id + two 8-byte timestamps.
                streamWriter.Write( (byte)18 );
                streamWriter.Write( (byte)Stf2BlockIds.TimeSetId );
                ulong previousTimestamp = timeSetItem.PreviousTime;
                streamWriter.Write( previousTimestamp );
                ulong newTimestamp = timeSetItem.NewTime;
                streamWriter.Write( newTimestamp );
            }
            catch( Exception ex ) {
                Logger.Warn( "Writing set time item failed.", ex );
                throw new IOException( "Writing set time item failed." );
            }
        }

        static private void WriteBatteryCriticalItem( BigEndianBinaryWriter streamWriter, BatteryCriticalItem batteryCriticalItem ) {
            try {
                // Length 10 = length byte + id + 8-byte time.
                streamWriter.Write( (byte)10 );
                streamWriter.Write( (byte)Stf2BlockIds.BatteryCriticalId );
                streamWriter.Write( batteryCriticalItem.Time );
            }
            catch( Exception ex ) {
                Logger.Warn( "Writing battery critical item failed.", ex );
                throw new IOException( "Writing battery critical item failed." );
            }
        }

        static private void WritePenTransferItem( BigEndianBinaryWriter streamWriter, DateTime time ) {
            try {
                streamWriter.Write( (byte)10 );
                streamWriter.Write( (byte)Stf2BlockIds.PenTransferTime );

                DateTime startedTicks = new DateTime( 1970, 1, 1 );
                // DateTime ticks are 100 ns, so dividing by 10000 gives milliseconds since 1970,
                // e.g. one second after the epoch is 10,000,000 ticks, written as 1000;
                // DateTime.Kind is not considered.
                ulong TimeInMillis = (ulong)( time.Ticks - startedTicks.Ticks ) / (ulong)10000;
                streamWriter.Write( TimeInMillis );

                // This block carries its own end byte, so Write's order yields header, end,
                // transfer block, end.
                WriteEnd( streamWriter );
            }
            catch( Exception ex ) {
                Logger.Warn( "Writing pen transfer item failed.", ex );
                throw new IOException( "Writing pen transfer item failed" );
            }
        }

        static private void WriteErrorBlockItem( BigEndianBinaryWriter streamWriter, ErrorItem errorItem ) {
            // With no trace data only the header block from WriteErrorBlockItemHeader is written.
            if( errorItem.TraceBinData != null ) {
                try {
                    ulong TraceBinSize = (ulong)errorItem.TraceBinData.Length;
                    int PartSize = 0;
                    // Reads sequentially from the stream's current position.
                    BinaryReader PartStream = new BinaryReader( errorItem.TraceBinData );

                    // Splits the data into parts of at most MaxBytesInTraceBinPart, e.g. 250 bytes
                    // with a limit of 100 gives parts 100, 100, 50 with length bytes 102, 102, 52;
                    // an empty stream writes no part.
                    while( TraceBinSize > 0 ) {
                        byte[] traceBinDataPart = null;

                        if( TraceBinSize >= (ulong)Stf2Parser.MaxBytesInTraceBinPart ) {
                            PartSize = Stf2Parser.MaxBytesInTraceBinPart;
                            TraceBinSize -= (ulong)Stf2Parser.MaxBytesInTraceBinPart;
                        }
                        else if( TraceBinSize < (ulong)Stf2Parser.MaxBytesInTraceBinPart ) {
                            PartSize = (int)TraceBinSize;
                            TraceBinSize = 0;
                        }

                        traceBinDataPart = PartStream.ReadBytes( PartSize );

                        // The length is cast to a byte, so it is exact only while a part is at
                        // most 253 bytes.
                        int blockLength = PartSize + 2;
                        streamWriter.Write( (byte)blockLength );
                        streamWriter.Write( (byte)0 );
                        streamWriter.Write( traceBinDataPart );
                    }
                }
                catch( Exception ex ) {
                    Logger.Warn( "Writing Error item sub-block. failed.", ex );
                    throw new IOException( "Writing Error item sub-block failed." );
                }
            }
        }

        static private void WriteEnd( BigEndianBinaryWriter streamWriter ) {
            try {
                // A single byte with no length prefix, written after the header, the transfer time
                // block and each item.
                streamWriter.Write( (byte)Stf2BlockIds.CapCountId );
            }
            catch( Exception ex ) {
                Logger.Warn( "Writing an end block failed.", ex );
                throw new IOException( "Writing an end block failed." );
            }
        }

        static private void WriteHeader( BigEndianBinaryWriter streamWriter, InkData inkData ) {
            // 24 = length + id + major + minor + 12-byte magic + 8-byte pen id; these first two
            // bytes are outside the try, so a failure here is converted by Write instead.
            streamWriter.Write( (byte)24 );

            // ID for Header
            streamWriter.Write( (byte)Stf2BlockIds.HeaderId );

            try {
                // Write version
                streamWriter.Write( _majorStfVersion );
                streamWriter.Write( _minorStfVersion );

                // Write magic
                byte[] magic = System.Text.Encoding.UTF8.GetBytes( string.Concat( _magic, '\0' ) );
                streamWriter.Write( magic );

                // Write pen id
                ulong penIdLong = inkData.PenId.ToNumber();
                streamWriter.Write( penIdLong );
            }
            catch( Exception ex ) {
                Logger.Warn( "Writing STF2 header failed.", ex );
                throw new IOException( "Writing STF2 header failed." );
            }
        }

        /// <summary>
        /// Retrieve the index of the last seen coordinate before the given index.
        /// </summary>
        /// <param name="stroke">Stroke with samples to find coordinate in.</param>
        /// <param name="index">Index to start searching from.</param>
        /// <returns>If found, the index of the last seen coordinate, otherwise index will be returned.</returns>
        static private int GetLastCoordinate( Stroke stroke, int index ) {
            // Walks back from index - 1 until a Coordinate is found, checking index 0 too; e.g.
            // samples [Coordinate, error, error] with index 2 give 0, while with no earlier
            // Coordinate the starting index is returned.
            int returnValue = index;

            do {
                if( index > 0 ) {
                    index--;
                }
                else {
                    return returnValue;
                }
            } while( stroke.Samples[index].GetType() != typeof( Coordinate ) );

            return index;
        }
    }
}
