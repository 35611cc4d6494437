using System.IO;
using System.Xml.Serialization;
using Evmetix.Live.Ink;
using System;

namespace Evmetix.Live.Ink
{
    /// <summary>
    /// Helper class reading ink data from PGC 1.1 pen data.
    /// </summary>
    public static class Pgc11Reader
    {
        #region Private
        /// <summary>
        /// Utility method to read file.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        internal static byte[] GetByteArrayFromStream(Stream stream)
        {
            Byte[] buffer = new Byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;

                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }

                byte[] data = ms.ToArray();
                return data;
            }

        }
        #endregion
        /// <summary>
        /// Open the Pgc and parse the content for InkData
        /// </summary>
        /// <param name="stream">Stream to open</param>
        /// <returns>InkData</returns>
        public static InkData Open(Stream stream)
        {
            if (stream == null || stream.Length == 0)
            {
                Logger.Warn("pgc1.1 stream is empty.");
                throw new ArgumentException("pgc1.1 stream is empty.");
            }
            // create new parser and parse the file.
            Logger.Info("Start reading / parsing pgc1.1");
            Pgc11Parser pgcParser = new Pgc11Parser();
            InkData ink = new InkData();
            pgcParser.Parse(GetByteArrayFromStream(stream), ink);
            return ink;
        }

    }
}
