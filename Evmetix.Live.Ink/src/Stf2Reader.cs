using System;
using System.IO;

namespace Evmetix.Live.Ink
{
    /// <summary>
    /// This class converts a STF 2.0 file into an InkData object
    /// </summary>
    public static class Stf2Reader
    {
        private static MemoryStream GetMemoryStreamFromStream(Stream stream)
        {
            MemoryStream ms = new MemoryStream();
            int count;
            byte[] buf = new byte[16384];
            while ((count = stream.Read(buf, 0, buf.Length)) > 0)
            {
                ms.Write(buf, 0, count);
            }
            return ms;
        }

        /// <summary>
        /// Parses the stf2.
        /// </summary>
        /// <param name="stream">raw byte stream containing a valid stf2 file</param>
        /// <returns>an InkData object</returns>
        /// <exception cref="ArgumentException">Thrown if input stream is null or length is zero</exception>
        public static InkData Open(Stream stream)
        {
            if (stream == null || stream.Length == 0)
            {
                Logger.Warn("stf2 stream is empty.");
                throw new ArgumentException("stf2 stream is empty.");
            }
            Logger.Info("Start reading / parsing stf2.");
            using (MemoryStream ms = GetMemoryStreamFromStream(stream))
            {
                InkData ret = new InkData();
                Stf2Parser parser = new Stf2Parser();
                parser.Parse(ms, ret);
                return ret;
            }
        }
    }
}
