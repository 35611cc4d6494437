using System.Collections.Generic;
using System.Drawing;

namespace Evmetix.Live.Ink {
    /// <summary>
    /// A stroke is the path on a logical page where the pen has been moved while the pen tip has been
    /// pressed against the paper.
    /// </summary>
    public class Stroke : InkItem {
        /// <summary>
        /// The ink style of this stroke. Contains infomation about color and pen width.
        /// </summary>
        public InkStyle Style;

        /// <summary>
        /// The logical page address of this stroke.
        /// </summary>
        public PageAddress PageAddress { get; set; }

        /// <summary>
        /// A list of samples in this stroke.  
        /// </summary>
        public List<Sample> Samples { get; set; }

        private Rectangle? _boundingRect = null;

        /// <summary>
        /// Constructor for Stroke class.
        /// </summary>
        public Stroke() {
            Samples = new List<Sample>();
            Style = InkStyle.Default;
        }

        /// <summary>
        /// Constructor for Stroke class.
        /// </summary>
        /// <param name="owner">Owner inkData object</param>
        public Stroke( InkData owner )
            : base( owner ) {
            Samples = new List<Sample>();
            Style = InkStyle.Default;
        }

        /// <summary>
        /// Calculates a bounding rectangle of the stroke in AU.
        /// </summary>
        /// <returns>Bounding rectangle of the stroke in AU.</returns>
        internal Rectangle GetBoundingRectAsAu() {
            if( !_boundingRect.HasValue ) {
                ushort maxX = 0;
                ushort maxY = 0;
                ushort minX = ushort.MaxValue;
                ushort minY = ushort.MaxValue;
                foreach( var sample in Samples ) {
                    var coordinate = sample as Coordinate;
                    if( coordinate == null ) {
                        continue;
                    }

                    if( maxX < coordinate.XasAu ) {
                        maxX = coordinate.XasAu;
                    }
                    if( maxY < coordinate.YasAu ) {
                        maxY = coordinate.YasAu;
                    }
                    if( minX > coordinate.XasAu ) {
                        minX = coordinate.XasAu;
                    }
                    if( minY > coordinate.YasAu ) {
                        minY = coordinate.YasAu;
                    }
                }

                _boundingRect = Rectangle.FromLTRB( minX, minY, maxX, maxY );
            }
            return _boundingRect.Value;
        }
    }
}
