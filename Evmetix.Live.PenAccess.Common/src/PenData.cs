using System;

namespace Evmetix.Live.PenAccess.Common
{
    /// <summary>
    /// Encapsulates the pen data as well as neccesary meta data.
    /// </summary>
    public class PenData
    {
        private InternalPenData _data = new InternalPenData();

        /// <summary>
        /// Puts the byte array of data in the data container which can then be transfered to the pen.
        /// </summary>
        /// <param name="type">The type of the data that is to be transfered.</param>
        /// <param name="data">The byte array of date that is contained.</param>
        public PenData(PenDataType type, byte[] data)
        {
            _data.Type = EnumConformity.Singleton.ConformsTo(type);
            _data.Data = data;
        }

        /// <summary>
        /// Puts the path of the data file in the data container which can then be transfered to the pen.
        /// </summary>
        /// <param name="type">The type of the data that is to be transfered.</param>
        /// <param name="filePath">The path of the file that holds the data.</param>
        public PenData(PenDataType type, string filePath)
        {
            _data.Type = EnumConformity.Singleton.ConformsTo(type);
            _data.FilePath = filePath;
        }
        
        internal InternalPenData Data
        {
            get { return _data; }
        }
    }
}
