/*
 * A write-only stream that parses incoming bit-packed stroke data and forwards it to the wrapped
 * stream, rewriting each absolute 16-bit X/Y coordinate pair by adding shiftX and shiftY. Write
 * only buffers bytes. When the input buffer fills or Flush is called, flushBuffer rewinds the
 * parser to the last committed bit position and runs the intflushBuffer state machine over what is
 * buffered. Each completed record is either copied bit by bit to the output writer by flushOutput,
 * or discarded by dropOutput so that shifted values can be written instead. A record cut off by
 * the end of the buffer is abandoned and reparsed from baseReadState once more bytes arrive.
 */
using System;
using System.IO;

namespace lanmeRel
{
	public class STFTranslatorStream : Stream
	{
		/// <summary>
		/// Parser states; intflushBuffer moves to the next state only after a record is fully read,
		/// so a partial record is retried from the same state.
		/// </summary>
		private enum STFTransStates
		{
			STFTRANS_STATE_READ_HEADER,
			STFTRANS_STATE_READ_STROKE_HEADER,
			STFTRANS_STATE_READ_STROKES,
			STFTRANS_STATE_READ_FIRST_STROKE,
			STFTRANS_STATE_READ_FIRST_STROKE_FORCE,
			STFTRANS_STATE_READ_ABS_COORD,
			STFTRANS_STATE_READ_ABS_COORD_FORCE,
			STFTRANS_STATE_EOF
		}

		/// <summary>
		/// Bit fields of the stroke header byte: bit 7 ends the data, bits 5-6 select the width of
		/// a skipped field and bits 3-4 select the width of the start-time field.
		/// </summary>
		private const int      STF_EOD_MASK         = 0x80;
		private const int      STF_CAP_MASK         = 0x60;
		private const int      STF_START_TIME_MASK  = 0x18;
		private const int      STF_CAP_NONE         = 0x00;
		private const int      STF_CAP_BYTE         = 0x20;
		private const int      STF_CAP_SHORT        = 0x40;
		private const int      STF_CAP_LONG         = 0x60;
		private const int      STF_START_TIME_BYTE  = 0x00;
		private const int      STF_START_TIME_SHORT = 0x08;
		private const int      STF_START_TIME_LONG  = 0x10;
		private const int      STF_START_TIME_LONG_LONG = 0x18;

		/// <summary>
		/// Tables read by stfHuffmanDecode. Each holds level records of cumulative code length, the
		/// number of codes at that length minus one, and that many symbols, ended by a zero length.
		/// </summary>
		private static byte[] gaubFFirstDecodeTree = {
				  0x01, 0x00, 0x00, 0x06, 0x12, 0x01, 0x04, 0x07,
				  0x09, 0x0A, 0x0B, 0x0D, 0x0F, 0x11, 0x14, 0x15,
				  0x16, 0x17, 0x18, 0x19, 0x1A, 0x1B, 0x1C, 0x1E,
				  0x07, 0x12, 0x02, 0x03, 0x05, 0x06, 0x08, 0x0C,
				  0x0E, 0x10, 0x12, 0x13, 0x1D, 0x1F, 0x20, 0x21,
				  0x22, 0x23, 0x24, 0x31, 0x34, 0x08, 0x08, 0x25,
				  0x2D, 0x2E, 0x2F, 0x30, 0x32, 0x33, 0x35, 0x36,
				  0x09, 0x06, 0x26, 0x27, 0x28, 0x29, 0x2C, 0x37,
				  0x38, 0x0A, 0x02, 0x2B, 0x39, 0x3A, 0x0B, 0x05,
				  0x2A, 0x3B, 0x3C, 0x3D, 0x3E, 0x3F, 0x00
		  };
		private static byte[] gaubCNHeaderDecodeTree = {
				  0x01, 0x00, 0x00, 0x02, 0x01, 0x01, 0x03, 0x00,
		  };
		private static byte[] gaubHeaderDecodeTree = {
				  0x01, 0x00, 0x00, 0x02, 0x01, 0x01, 0x02, 0x00,
		  };

		private static byte[] gaubTimeDecodeTree = {
				  0x01, 0x00, 0x01, 0x02, 0x00, 0x02, 0x04, 0x02,
				  0x00, 0x03, 0x04, 0x06, 0x01, 0x05, 0x06, 0x07,
				  0x01, 0x07, 0x08, 0x08, 0x00, 0x09, 0x09, 0x01,
				  0x0A, 0x0B, 0x0A, 0x02, 0x0C, 0x0D, 0x0E, 0x0B,
				  0x00, 0x0F, 0x0C, 0x05, 0x10, 0x11, 0x12, 0x13,
				  0x15, 0x16, 0x0D, 0x05, 0x14, 0x17, 0x18, 0x19,
				  0x1A, 0x1B, 0x0E, 0x08, 0x1C, 0x1D, 0x1E, 0x1F,
				  0x20, 0x23, 0x24, 0x25, 0x28, 0x0F, 0x10, 0x26,
				  0x27, 0x29, 0x2C, 0x2D, 0x30, 0x32, 0x35, 0x3B,
				  0x3C, 0x43, 0x49, 0x52, 0x5B, 0x62, 0x63, 0x66,
				  0x10, 0x49, 0x21, 0x22, 0x2A, 0x2B, 0x2E, 0x2F,
				  0x31, 0x33, 0x34, 0x36, 0x37, 0x38, 0x39, 0x3A,
				  0x3D, 0x3E, 0x3F, 0x40, 0x41, 0x42, 0x44, 0x45,
				  0x46, 0x47, 0x48, 0x4A, 0x4B, 0x4C, 0x4D, 0x4E,
				  0x4F, 0x50, 0x51, 0x53, 0x54, 0x55, 0x56, 0x57,
				  0x58, 0x59, 0x5A, 0x5C, 0x5D, 0x5E, 0x5F, 0x60,
				  0x61, 0x64, 0x65, 0x67, 0x68, 0x69, 0x6A, 0x6B,
				  0x6C, 0x6D, 0x6E, 0x6F, 0x70, 0x71, 0x72, 0x73,
				  0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7A, 0x7B,
				  0x7C, 0x7D, 0x7E, 0x7F, 0x00
		  };

		private static byte[] gaubXDecodeTree = {
				  0x04, 0x02, 0x03, 0x04, 0x05, 0x05, 0x0E, 0x00,
				  0x01, 0x02, 0x06, 0x07, 0x08, 0x09, 0xF8, 0xF9,
				  0xFA, 0xFB, 0xFC, 0xFD, 0xFE, 0xFF, 0x06, 0x08,
				  0x0A, 0x0B, 0x0C, 0x0D, 0xF3, 0xF4, 0xF5, 0xF6,
				  0xF7, 0x07, 0x0A, 0x0E, 0x0F, 0x10, 0x11, 0x12,
				  0x13, 0xEE, 0xEF, 0xF0, 0xF1, 0xF2, 0x08, 0x0C,
				  0x14, 0x15, 0x16, 0x17, 0x18, 0x1A, 0xE7, 0xE8,
				  0xE9, 0xEA, 0xEB, 0xEC, 0xED, 0x09, 0x14, 0x19,
				  0x1B, 0x1C, 0x1D, 0x1E, 0x1F, 0x20, 0x21, 0x22,
				  0x24, 0x26, 0xDC, 0xDE, 0xDF, 0xE0, 0xE1, 0xE2,
				  0xE3, 0xE4, 0xE5, 0xE6, 0x0A, 0x19, 0x23, 0x25,
				  0x27, 0x28, 0x29, 0x2A, 0x2B, 0x2C, 0x2D, 0x2E,
				  0x2F, 0x31, 0x37, 0xC7, 0xCE, 0xD1, 0xD2, 0xD4,
				  0xD5, 0xD6, 0xD7, 0xD8, 0xD9, 0xDA, 0xDB, 0xDD,
				  0x00
		  };

		private static byte[] gaubYDecodeTree = {
				  0x05, 0x11, 0x00, 0x01, 0x02, 0x03, 0x04, 0x05,
				  0x06, 0x07, 0x08, 0xF7, 0xF8, 0xF9, 0xFA, 0xFB,
				  0xFC, 0xFD, 0xFE, 0xFF, 0x06, 0x09, 0x09, 0x0A,
				  0x0B, 0x0C, 0x0D, 0xF2, 0xF3, 0xF4, 0xF5, 0xF6,
				  0x07, 0x0C, 0x0E, 0x0F, 0x10, 0x11, 0x12, 0x13,
				  0x14, 0xEC, 0xED, 0xEE, 0xEF, 0xF0, 0xF1, 0x08,
				  0x11, 0x15, 0x16, 0x17, 0x18, 0x19, 0x1A, 0x1B,
				  0x1C, 0x1D, 0x1E, 0x1F, 0xE5, 0xE6, 0xE7, 0xE8,
				  0xE9, 0xEA, 0xEB, 0x09, 0x1F, 0x20, 0x21, 0x22,
				  0x23, 0x24, 0x25, 0x26, 0x27, 0x28, 0x29, 0x2A,
				  0x2B, 0x2C, 0x2D, 0x2E, 0x31, 0xD3, 0xD4, 0xD5,
				  0xD8, 0xD9, 0xDA, 0xDB, 0xDC, 0xDD, 0xDE, 0xDF,
				  0xE0, 0xE1, 0xE2, 0xE3, 0xE4, 0x0A, 0x2F, 0x2F,
				  0x30, 0x32, 0x33, 0x34, 0x35, 0x36, 0x37, 0x38,
				  0x39, 0x3A, 0x3B, 0x3C, 0x3D, 0x3E, 0x3F, 0x40,
				  0x42, 0x43, 0x44, 0x45, 0x47, 0x48, 0x49, 0x4E,
				  0x55, 0xB5, 0xBB, 0xC0, 0xC2, 0xC3, 0xC4, 0xC5,
				  0xC6, 0xC7, 0xC8, 0xC9, 0xCA, 0xCB, 0xCC, 0xCD,
				  0xCE, 0xCF, 0xD0, 0xD1, 0xD2, 0xD6, 0xD7, 0x00
		  };

		private static byte[] gaubXYHeaderDecodeTree = {
				  0x01, 0x01, 0x00, 0x01, 0x00
		  };

		private static byte[] gaubForceDecodeTree = {
				  0x01, 0x00, 0x00, 0x03, 0x00, 0x01, 0x04, 0x00,
				  0xFF, 0x05, 0x01, 0x02, 0xFE, 0x06, 0x01, 0x03,
				  0xFD, 0x07, 0x03, 0x04, 0x34, 0x35, 0xFC, 0x08,
				  0x0F, 0x05, 0x06, 0x31, 0x32, 0x33, 0x36, 0x37,
				  0xEF, 0xF0, 0xF1, 0xF2, 0xF3, 0xF4, 0xF9, 0xFA,
				  0xFB, 0x09, 0x24, 0x07, 0x08, 0x09, 0x0A, 0x0B,
				  0x0C, 0x0D, 0x1E, 0x1F, 0x24, 0x25, 0x26, 0x27,
				  0x28, 0x29, 0x2E, 0x30, 0x38, 0x39, 0xC8, 0xC9,
				  0xCA, 0xCB, 0xCC, 0xCD, 0xCE, 0xCF, 0xD8, 0xDA,
				  0xEB, 0xEC, 0xED, 0xEE, 0xF5, 0xF6, 0xF7, 0xF8,
				  0x0A, 0x32, 0x0E, 0x0F, 0x10, 0x11, 0x12, 0x13,
				  0x14, 0x15, 0x16, 0x17, 0x18, 0x19, 0x1A, 0x1B,
				  0x1C, 0x1D, 0x20, 0x21, 0x22, 0x23, 0x2A, 0x2B,
				  0x2C, 0x2D, 0x2F, 0x3A, 0xC7, 0xD0, 0xD1, 0xD2,
				  0xD3, 0xD4, 0xD5, 0xD6, 0xD7, 0xD9, 0xDB, 0xDC,
				  0xDD, 0xDE, 0xDF, 0xE0, 0xE1, 0xE3, 0xE4, 0xE5,
				  0xE6, 0xE7, 0xE8, 0xE9, 0xEA, 0x0B, 0x02, 0xC5,
				  0xC6, 0xE2, 0x0C, 0x01, 0x3B, 0xC0, 0x0D, 0x07,
				  0x3C, 0x3D, 0x3E, 0x3F, 0xC1, 0xC2, 0xC3, 0xC4,
				  0x00
		  };

		/// <summary>
		/// Offsets added modulo 65536 to absolute coordinates, so negative values work through
		/// ushort wraparound.
		/// </summary>
		private int            shiftX  = 0;
		private int            shiftY  = 0;
		private STFTransStates state   = STFTransStates.STFTRANS_STATE_READ_HEADER;
		/// <summary>
		/// Destination stream; it receives out_buffer when that fills and on Flush, and Close
		/// closes it.
		/// </summary>
		private Stream         o;
		/// <summary>
		/// Current parse position; the stfRead methods advance it, and it is rewound to
		/// baseReadState when a record turns out to be incomplete.
		/// </summary>
		private STFIOState     readState;
		/// <summary>
		/// Start of the input bits not yet copied or dropped; stfptr indexes buffer, and the cache
		/// holds leftover bits of the byte before it.
		/// </summary>
		private STFIOState     baseReadState;
		/// <summary>
		/// Bit writer state; stfptr counts the whole bytes waiting in out_buffer, and the cache
		/// holds a partial byte filled from its high bit.
		/// </summary>
		private STFIOState     writeState;
		/// <summary>
		/// Input bytes received by Write; bufptr is the number of valid bytes in it.
		/// </summary>
		private byte[]         buffer = new byte[1024];
		private int            bufptr = 0;
		private byte[]         out_buffer = new byte[1024];

		/// <summary>
		/// Both read positions and the writer start at bit zero with empty caches.
		/// </summary>
		public STFTranslatorStream(Stream o, int shiftX, int shiftY)
		{
			this.o       = o;
			this.shiftX  = shiftX;
			this.shiftY  = shiftY;
			this.state   = STFTransStates.STFTRANS_STATE_READ_HEADER;
			baseReadState.stfptr     = 0;
			baseReadState.cache_bits = 0;
			baseReadState.cache      = 0;
			readState                = baseReadState;
			writeState.stfptr        = 0;
			writeState.cache_bits    = 0;
			writeState.cache         = 0;
		}

		/// <summary>
		/// Appends the low nuf bits of data, most significant first, filling the cache from bit 7
		/// down and emitting each full byte. Example from an empty cache: writing the 3 bits 101
		/// sets the cache to 0xA0 with 3 bits used; writing the 5 bits 10011 next takes the first
		/// branch, ORs in 0x13 and emits 0xB3.
		/// </summary>
		private void stfWriteBits(ulong data, int nuf)
		{
			int m, nB = nuf;

			while (nuf > 0) 
			{
				m  = 8-writeState.cache_bits;
				if (m <= nuf)
				{
					nB -= m;
					writeState.cache |= ((data>> nB) & ~(0xffffffffffffffff<<m));
					nuf -= m;
					writeState.cache_bits += m;
				}
				else
				{
					nB -= nuf;
					writeState.cache |= ((data>>nB) & ~(0xffffffffffffffff<<nuf))<<(m-nuf);
					writeState.cache_bits += nuf;
					nuf = 0;
				}
				if (writeState.cache_bits==8)
				{
					byte b      = (byte)(writeState.cache & 0xff);
					writeState.cache_bits = 0;
					writeState.cache      = 0;
					out_buffer[writeState.stfptr++] = b;
					// A full out_buffer goes to o at once, so the byte count never reaches 1024
					// outside this method.
					if (writeState.stfptr>=out_buffer.Length)
					{
						o.Write(out_buffer, 0, writeState.stfptr);
						writeState.stfptr = 0;
					}
				}
			}
		}
		/// <summary>
		/// Returns false once every buffered byte is consumed, which tells the caller that the
		/// record is incomplete.
		/// </summary>
		private bool stfGet(out byte res)
		{
			if (readState.stfptr < bufptr) 
			{
				res = buffer[readState.stfptr++];
				return true;
			}
			else
			{
				res = 0;
				return false;
			}
		}
		/// <summary>
		/// Reads nuf bits most significant first; the cache keeps its unread bits left-aligned in
		/// its low byte. Example: with cache 0xB3 holding 8 bits, reading 3 returns 5 and leaves
		/// cache 0x98 with 5 bits. On false, readState has moved part way, and flushBuffer rewinds
		/// it before the next attempt.
		/// </summary>
		private bool stfReadBits(int nuf, out ulong res)
		{
			ulong i      = 0;
			int   buflen = nuf;
			res = 0;
			while (nuf > 0) 
			{			
				if (readState.cache_bits == 0)
				{
					byte b;
					if (!stfGet(out b)) return false;
					readState.cache = b;
					readState.cache_bits = 8;
				}

				if (readState.cache_bits <= nuf)
				{
					buflen -= readState.cache_bits;
					i |= ((readState.cache>>(8-readState.cache_bits))<<buflen);
					nuf -= readState.cache_bits;
					readState.cache_bits = 0;
				}
				else
				{
					buflen -= nuf;
					i |= ((readState.cache>>(8-nuf))<<buflen);
					readState.cache = (readState.cache<<nuf) & 0xff;
					readState.cache_bits-= nuf;
					nuf = 0;
				}
			}
			res = i;
			return true;
		}
		private bool stfReadU8(out byte res)
		{
			res = 0;
			ulong r;
			if (!stfReadBits(8, out r)) return false;
			res = (byte)r;
			return true;
		}
		private bool stfReadU16(out ushort res)
		{
			res = 0;
			ulong r;
			if (!stfReadBits(16, out r)) return false;
			res = (ushort)r;
			return true;
		}
		private bool stfReadU32(out uint res)
		{
			res = 0;
			ulong r;
			if (!stfReadBits(32, out r)) return false;
			res = (uint)r;
			return true;
		}
		/// <summary>
		/// Consumes bits without keeping them; a later flushOutput still copies them to the output.
		/// </summary>
		private bool stfSkip(int bits)
		{
			ulong r;
			return stfReadBits(bits, out r);
		}
		private void stfWriteU16(ushort value)
		{
			stfWriteBits(value, 16);
		}

		/// <summary>
		/// Rewinds to baseReadState and re-reads the parsed span one bit at a time into the writer,
		/// so fields that are not byte aligned are copied exactly. Afterwards both read positions
		/// mark the same point.
		/// </summary>
		private void flushOutput()
		{
			STFIOState targetState       = readState;
			readState                    = baseReadState;
			// Ends when the re-read reaches the position saved in targetState; every bit it reads
			// was already read once by the parser.
			while (readState!=targetState)
			{
				ulong r;
				stfReadBits(1, out r);
				stfWriteBits(r, 1);
			}
			baseReadState = readState;
		}

		/// <summary>
		/// Canonical Huffman decode. At each level it reads the extra bits up to that level's
		/// cumulative length and appends them to code, while codebits becomes the first code past
		/// the codes of that length. Once code falls below codebits, the symbol lies code -
		/// codebits positions back from the end of that level's symbols. nbits is then set to the
		/// record size, count plus two, so the next pass steps to the next level.
		/// </summary>
		private bool stfHuffmanDecode(byte[] huffman_tree, out byte res)
		{
			int i         = 0, nbits = 0;
			int code      = 0, codebits = 0;
			int a         = 0;
			int s_value = 0;
			res = 0;
	    
			while (huffman_tree[i] != 0 && code >= codebits) 
			{
				i       += nbits;
				nbits    = huffman_tree[i]-a;
				a        = huffman_tree[i];
				codebits <<= nbits;
				codebits += huffman_tree[i+1]+1;
				ulong tmp;
				if (!stfReadBits(nbits, out tmp)) return false;
				s_value      = (int)tmp;
				code     <<= nbits; code |= s_value;
				nbits    = huffman_tree[i+1]+3;
			}
			// i + nbits is the end of this level's symbols, and the negative code - codebits
			// selects back from there.
			i += code - codebits + nbits;
			res = huffman_tree[i];
			return true;
		}
		
		/// <summary>
		/// The same decode, with the symbol reinterpreted as signed so that table bytes from 0x80
		/// up become negative.
		/// </summary>
		private bool stfHuffmanDecode(byte[] huffman_tree, out sbyte res)
		{
			res = 0;
			byte r;
			if (!stfHuffmanDecode(huffman_tree, out r)) return false;
			res = (sbyte)r;
			return true;
		}

		/// <summary>
		/// Processes records until input runs out (false) or the end-of-data state is reached
		/// (true); each break leaves the switch and loops to the next record.
		/// </summary>
		private bool intflushBuffer()
		{
			while (true)
			{
				switch (state)
				{
					case STFTransStates.STFTRANS_STATE_EOF:
						flushOutput();
						return true;
					case STFTransStates.STFTRANS_STATE_READ_HEADER:
						// The fixed-length file header is passed through unchanged, but only once
						// all of it is buffered.
						if (bufptr < 2 + magicStr.Length + 1 + 1)
							return false;
						readState.stfptr += 2 + magicStr.Length + 1 + 1;
						flushOutput();
						state = STFTransStates.STFTRANS_STATE_READ_STROKE_HEADER;
						break;
					case STFTransStates.STFTRANS_STATE_READ_STROKE_HEADER:
						// The stroke header and its optional fields are copied verbatim; only the
						// widths given by its bit masks are needed to skip them.
						byte str_hdr;
						if (!stfReadU8(out str_hdr)) 
							return false;
						// End of data: flushBuffer discards any later input.
						if ((str_hdr & STF_EOD_MASK) != 0)
						{
							state = STFTransStates.STFTRANS_STATE_EOF;
							break;
						}
						switch (str_hdr & STF_CAP_MASK)
						{
							case STF_CAP_NONE:
								break;
							case STF_CAP_BYTE:
								if (!stfSkip(8)) return false;
								break;
							case STF_CAP_SHORT:
								if (!stfSkip(16)) return false;
								break;
							case STF_CAP_LONG:
								if (!stfSkip(32)) return false;
								break;
						}
						switch (str_hdr & STF_START_TIME_MASK)
						{
							case STF_START_TIME_BYTE:
								if (!stfSkip(8)) return false;
								break;
							case STF_START_TIME_SHORT:
								if (!stfSkip(16)) return false;
								break;
							case STF_START_TIME_LONG:
								if (!stfSkip(32)) return false;
								break;
							case STF_START_TIME_LONG_LONG:
								if (!stfSkip(64)) return false;
								break;
						}
						flushOutput();
						state = STFTransStates.STFTRANS_STATE_READ_FIRST_STROKE;
						break;
					// The first point is an absolute pair, so its 32 parsed bits are dropped and
					// rewritten with the shift applied.
					case STFTransStates.STFTRANS_STATE_READ_FIRST_STROKE:
						ushort x;
						ushort y;
						if (!stfReadU16(out x)) return false;
						if (!stfReadU16(out y)) return false;
						dropOutput();
						// Example: x = 100 with shiftX = -10 adds 65526 and wraps to 90.
						x += (ushort)shiftX;
						y += (ushort)shiftY;
						stfWriteU16(x);
						stfWriteU16(y);
						state = STFTransStates.STFTRANS_STATE_READ_FIRST_STROKE_FORCE;
						break;
					// The first force value is copied unchanged.
					case STFTransStates.STFTRANS_STATE_READ_FIRST_STROKE_FORCE:
						byte force;
						if (!stfHuffmanDecode(gaubFFirstDecodeTree, out force)) 
							return false;
						flushOutput();
						state = STFTransStates.STFTRANS_STATE_READ_STROKES;
						break;
					// Point records: header values 0 and 1 take a time from the time tree, and
					// other values read a width selector followed by an 8-, 16- or 32-bit unsigned
					// time.
					case STFTransStates.STFTRANS_STATE_READ_STROKES:
						byte header;
						if (!stfHuffmanDecode(gaubHeaderDecodeTree, out header)) 
							return false;
						int time_value=0;
						if (header == 0)
						{
							sbyte tmp;
							if (!stfHuffmanDecode(gaubTimeDecodeTree, out tmp)) 
								return false;
							time_value = (int)tmp;
						}
						else if (header == 1)
						{
							sbyte tmp;
							if (!stfHuffmanDecode(gaubTimeDecodeTree, out tmp)) 
								return false;
							time_value = (int)tmp;
						}
						else
						{
							sbyte cn_hdr;
							byte t8u;
							ushort t16u;
							uint t32u;
							if (!stfHuffmanDecode(gaubCNHeaderDecodeTree, out cn_hdr)) 
								return false;
							switch (cn_hdr)
							{
								case CNHDR_8BIT:
									if (!stfReadU8(out t8u)) return false;
									time_value = (int)t8u;
									break;
								case CNHDR_16BIT:
									if (!stfReadU16(out t16u)) return false;
									time_value = (int)t16u;
									break;
								case CNHDR_32BIT:
									if (!stfReadU32(out t32u)) return false;
									time_value = (int)t32u;
									break;
							}
						}
						// A zero time ends the stroke; clearing cache_bits drops the rest of the
						// current byte, so the next stroke header is read from a byte boundary.
						if (time_value == 0)
						{
							readState.cache_bits = 0;
							state       = STFTransStates.STFTRANS_STATE_READ_STROKE_HEADER;
						}
						else
						{
							// Header 0 carries deltas from two trees, and other headers carry an
							// XY selector; deltas and 8-bit pairs are copied unchanged.
							sbyte ignore;
							if (header == 0)
							{
								sbyte dx;
								sbyte dy;
								if (!stfHuffmanDecode(gaubXDecodeTree, out dx)) 
									return false;
								if (!stfHuffmanDecode(gaubYDecodeTree, out dy)) 
									return false;
							}
							else
							{
								
								byte xy_hdr;
								if (!stfHuffmanDecode(gaubXYHeaderDecodeTree, out xy_hdr)) 
									return false;
								if (xy_hdr == XYHDR_8BIT)
								{
									if (!stfSkip(8)) return false;
									if (!stfSkip(8)) return false;
								}
								else
								{
									// Any other selector introduces an absolute pair. The bits
									// read so far are flushed, READ_ABS_COORD handles the pair
									// itself, and this break skips the force decode below.
									flushOutput();
									state = STFTransStates.STFTRANS_STATE_READ_ABS_COORD;
									break;
								}
							}
							if (!stfHuffmanDecode(gaubForceDecodeTree, out ignore)) 
								return false;
						}
						flushOutput();
						break;
					// Same rewrite as for the first point; the force value that follows is copied
					// unchanged.
					case STFTransStates.STFTRANS_STATE_READ_ABS_COORD:
						ushort xabs;
						ushort yabs;
						if (!stfReadU16(out xabs)) return false;
						if (!stfReadU16(out yabs)) return false;
						dropOutput();
						xabs += (ushort)shiftX;
						yabs += (ushort)shiftY;
						stfWriteU16(xabs);
						stfWriteU16(yabs);
						state = STFTransStates.STFTRANS_STATE_READ_ABS_COORD_FORCE;
						break;
					case STFTransStates.STFTRANS_STATE_READ_ABS_COORD_FORCE:
						sbyte force1;
						if (!stfHuffmanDecode(gaubForceDecodeTree, out force1)) 
							return false;
						state = STFTransStates.STFTRANS_STATE_READ_STROKES;
						flushOutput();
						break;
				}
			}
		}

		/// <summary>
		/// Restarts parsing from the last committed position, then moves the unconsumed bytes from
		/// baseReadState.stfptr to the front of buffer so Write can append more. After end of data,
		/// bufptr is cleared first, so further input is dropped.
		/// </summary>
		private void flushBuffer()
		{
			if (state == STFTransStates.STFTRANS_STATE_EOF) bufptr = 0;
			readState = baseReadState;
			intflushBuffer();
			Array.Copy(buffer, baseReadState.stfptr, buffer, 0, bufptr-baseReadState.stfptr);
			bufptr                    -= baseReadState.stfptr;
			baseReadState.stfptr     =  0;
		}

		/// <summary>
		/// Write-only stream: Read, Seek, SetLength and Position all throw NotSupportedException.
		/// </summary>
		public override bool CanRead
		{
			get 
			{
				return false;
			}
		}

		public override bool CanSeek
		{
			get 
			{
				return false;
			}
		}

		public override bool CanWrite
		{
			get 
			{
				return true;
			}
		}

		/// <summary>
		/// Processes any buffered input first, then sends the whole bytes of out_buffer to o; a
		/// partly filled byte stays in writeState.cache.
		/// </summary>
		public override void Flush() 
		{
			if (bufptr > 0)
			{
				this.flushBuffer();
			}
			if (writeState.stfptr > 0)
			{
				o.Write(out_buffer, 0, writeState.stfptr);
				writeState.stfptr = 0;
			}
		}

		/// <summary>
		/// Always reports 0, since no length is tracked.
		/// </summary>
		public override long Length
		{
			get 
			{
				return 0;
			}
		}

		public override long Position
		{
			get 
			{
				throw new System.NotSupportedException();
			}
			set
			{
				throw new System.NotSupportedException();
			}
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			throw new System.NotSupportedException();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new System.NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new System.NotSupportedException();
		}
		/// <summary>
		/// Flushes before closing this stream and then the wrapped stream o.
		/// </summary>
		public override void Close()
		{
			Flush();
			base.Close();
			o.Close();
		}

		/// <summary>
		/// Copies input into buffer in chunks; a full buffer is parsed and compacted by flushBuffer
		/// before more is copied, so translation happens only when the buffer fills or on Flush.
		/// </summary>
		public override void Write(byte[] buffer, int offset, int count)
		{
			int i=0;
			while (i<count)
			{
				if (bufptr>=this.buffer.Length) 
				{
					flushBuffer();
				}
				int ctp = count-i;
				if (ctp>this.buffer.Length-bufptr) ctp = this.buffer.Length-bufptr;

				Array.Copy(buffer, offset+i, this.buffer, bufptr, ctp);
				i += ctp;
				bufptr += ctp;
			}
		}
	
		/// <summary>
		/// Marks the parsed bits as handled without copying them; callers then write replacement
		/// values.
		/// </summary>
		private void dropOutput()
		{
			baseReadState = readState;
		}

		/// <summary>
		/// Only its length is used, to size the header passed through in READ_HEADER.
		/// </summary>
		private const string magicStr = "Evmetix STF v1.0";
		/// <summary>
		/// Selector values decoded with gaubCNHeaderDecodeTree that give the width of an explicit
		/// time value.
		/// </summary>
		private const int CNHDR_8BIT  = 0;
		private const int CNHDR_16BIT = 1;
		private const int CNHDR_32BIT = 2;

		/// <summary>
		/// XY selector for a pair of 8-bit values; any other value means an absolute coordinate
		/// pair.
		/// </summary>
		private const int XYHDR_8BIT  = 0;
	}
}
