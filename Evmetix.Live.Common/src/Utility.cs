/*
 * Renders text into a 69 by 16 monochrome bitmap and packs it into 138 bytes for upload to the
 * pen. The font may first be shrunk to fit the height. For left-hand use the text is right-aligned
 * and turned 180 degrees before the pixels are read column by column.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using Evmetix.Logging;
using Evmetix.Live.Common.Ape.Exceptions;

namespace Evmetix.Live.Common
{
    /// <summary>
    /// Help class for misc functionality that is not unit tested
    /// </summary>
    class Utility
    {
        /// <summary>
        /// Sixteen rows per column pack into exactly two bytes, which gives the 138-byte result.
        /// </summary>
        static private int _bitmapHeight = 16;
        static private int _bitmapWidth = 69;

        /// <summary>
        /// Create a text bitmap, ready for upload to the pen.
        /// </summary>
        /// <param name="name">Text to create bitmap from</param>
        /// <param name="font">Font to use in text bitmap</param>
        /// <param name="fitFontHeigh">If to try to fit the text into the bitmap height</param>
        /// <param name="leftHand">If left hand bitmap mode, should be set to true</param>
        /// <returns>Byte array binary representation of the bitmap</returns>
        internal static byte[] CreateBitmapBinary(string name, Font font, bool fitFontHeigh, bool leftHand)
        {
            if (name == null)
            {
                Logger.Warn("Name is null.");
                throw new ArgumentException("Name is null.");
            }
            if (font == null)
            {
                Logger.Warn("Font is null.");
                throw new ArgumentException("Font is null.");
            }

            // Kept so that only fonts created here get disposed, never the caller's font.
            Font callerFont = font;
            if (fitFontHeigh)
            {
                // Drops one size unit per pass while the line height exceeds 16 pixels, and stops
                // at size 1 even if the text still does not fit.
                while (font.Size > 1 && font.Height > _bitmapHeight)
                {
                    string name2 = font.Name;
                    float size =  font.Size;
                    Font previous = font;
                    font = null;
                    font = new Font(name2, size - 1);
                    if (previous != callerFont)
                    {
                        previous.Dispose();
                    }
                }
            }

            Bitmap bmp = new Bitmap(_bitmapWidth, _bitmapHeight);
            Graphics graph = Graphics.FromImage(bmp);
            graph.Clear(Color.Black);
            graph.SmoothingMode = SmoothingMode.None;
            // With one bit per pixel and no smoothing, every pixel is pure black or white, so the
            // non-black test below is exact.
            graph.TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;
            
            SizeF textSize = graph.MeasureString(name, font);
            float pos = 0;
            if (leftHand)
            {
                // Right-aligns text narrower than the bitmap; for example, a width of 40 gives pos
                // 29, so after the turn the text starts at the left edge, upside down.
                if (textSize.Width < 69)  // does it fit?
                {
                    pos = _bitmapWidth - textSize.Width;
                }
            }

            graph.DrawString(name, font, Brushes.White, pos, 0);
            graph.Dispose();

            if (leftHand)
            {
           		bmp.RotateFlip(RotateFlipType.Rotate180FlipNone);
            }
            
            // Convert to byte array
            int byteCount = _bitmapWidth * 2;
            byte[] arr = new byte[byteCount];
            try
            {
                byte res = 0;

                int bitCount = 0;
                int byteIndex = 0;
                // Reads columns left to right and rows top to bottom, so each column yields two
                // bytes: rows 0-7, then rows 8-15.
                for (int x = 0; x < bmp.Width; x++)
                {
                    for (int y = 0; y < bmp.Height; y++)
                    {
                        if (bmp.GetPixel(x, y).ToArgb() != Color.Black.ToArgb())
                        {
                            // Each pixel enters at bit 7 and earlier bits shift down, so the first
                            // pixel of eight ends in bit 0; a column lit only at row 0 gives 0x01.
                            res = (byte)((res >> 1) | 0x80);
                            bitCount++;
                        }
                        else
                        {
                            res >>= 1;
                            bitCount++;
                        }
                        if (bitCount == 8)
                        {
                            arr[byteIndex] = res;
                            res = 0;
                            bitCount = 0;
                            byteIndex++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only failures while reading pixels are wrapped as UnexpectedException; the
                // bitmap and any font made here are disposed either way.
                Logger.Error("Unexpected error writing bitmap binary.", ex);
                throw new UnexpectedException("Unexpected error writing bitmap binary.");
            }
            finally
            {
                bmp.Dispose();
                if (font != callerFont)
                {
                    font.Dispose();
                }
            }
            return arr;
        }
    }
}
