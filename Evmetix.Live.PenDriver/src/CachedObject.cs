/*
 * Holds one value together with the local time it was last set. Valid is true while less than the
 * given span has passed since then. Setting Value restarts that time, and MarkNotValid rewinds it
 * to DateTime.MinValue.
 */
using System;

namespace Evmetix.Live.PenDriver
{
    internal class CachedObject<TObjectType>
    {        
        public CachedObject(TimeSpan validTime)
        {
            _validTime = validTime;
        }

        public bool Valid { get { return (DateTime.Now - _lastTimeUpdated < _validTime); } }

        public TObjectType Value
        {
            get { return _object; }
            set
            {
                _object = value;
                _lastTimeUpdated = DateTime.Now;
            }
        }

        public void MarkNotValid()
        {
            _lastTimeUpdated = DateTime.MinValue;
        }

        private TimeSpan _validTime;
        private TObjectType _object = default(TObjectType);
        /// <summary>
        /// Starting at MinValue keeps Valid false until Value is first set, for any span shorter
        /// than the time since MinValue.
        /// </summary>
        private DateTime _lastTimeUpdated = DateTime.MinValue;
    }
}
