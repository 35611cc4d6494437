using System;

namespace Evmetix.Live.Ink
{
    /// <summary>
    /// Represent a coordinate sample.
    /// </summary>
    public class Coordinate : Sample
    {
        /// <summary>
        /// Constructor with default values (x=0, y=0, force=0, time=0).
        /// </summary>
        public Coordinate()
            : this(0, 0, 0, 0)
        {
        }
        /// <summary>
        /// Constructor that takes the coordinate and pen force.
        /// </summary>
        /// <param name="x">The x coordinate in lattice units.</param>
        /// <param name="y">The y coordinate in lattice units.</param>
        /// <param name="force">The pen force (0 - 128).</param>
        /// <param name="time">The time when captured.</param>
        public Coordinate(ushort x, ushort y, byte force, ulong time)
        {
            _x = x;
            _y = y;
            this.Force = force;
            this.Time = time;
        }
        /// <summary>
        /// Constructor that takes the coordinate and pen force.
        /// </summary>
        /// <param name="x">The x coordinate in millimeters.</param>
        /// <param name="y">The y coordinate in millimeters.</param>
        /// <param name="force">The pen force (0 - 128).</param>
        /// <param name="time">The time when captured.</param>
        public Coordinate(double x, double y, byte force, ulong time)
        {
            this.X = x;
            this.Y = y;
            this.Force = force;
            this.Time = time;
        }

        private ushort _x;
        private ushort _y;

        /// <summary>
        /// The x coordinate in millimeters.
        /// </summary>
        public double X
        {
            get 
            { 
                return MeasurementConverter.AuToMm(_x);
            }
            set 
            { 
                _x = MmToAu(value);
            }
        }
        /// <summary>
        /// The y coordinate in millimeters.
        /// </summary>
        public double Y
        {
            get 
            { 
                return MeasurementConverter.AuToMm(_y);
            }
            set 
            { 
                _y = MmToAu(value);
            }
        }
        /// <summary>
        /// The pen tip force (range 0 - 128).
        /// </summary>
        public byte Force { get; set; }
        /// <summary>
        /// The time when captured.
        /// </summary>
        public ulong Time { get; set; }

        internal ushort XasAu
        {
            get { return _x; }
            set { _x = value; }
        }
        internal ushort YasAu
        {
            get { return _y; }
            set { _y = value; }
        }

        internal double XasAd
        {
            get { return (double)_x/8; }
            set { _x = (ushort)Math.Round(value*8); }
        }

        internal float YasAd
        {
            get { return (float)_y/8; }
            set { _y = (ushort)Math.Round(value*8); }
        }

        /// <summary>
        /// Is Coordinate C1 equal C2
        /// </summary>
        /// <param name="c1"></param>
        /// <param name="c2"></param>
        /// <returns></returns>
        public static bool operator ==(Coordinate c1, Coordinate c2)
        {
            if (Object.ReferenceEquals(c1, null))
            {
                return Object.ReferenceEquals(c2, null);
            }

            return c1.Equals(c2);
        }

        /// <summary>
        /// Is Coordinate C1 not equal C2
        /// </summary>
        /// <param name="c1"></param>
        /// <param name="c2"></param>
        /// <returns></returns>
        public static bool operator !=(Coordinate c1, Coordinate c2)
        {
            if (Object.ReferenceEquals(c1, null))
            {
                return !Object.ReferenceEquals(c2, null);
            }

            return !c1.Equals(c2);
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            if (!(obj is Coordinate))
            {
                return false;
            }

            Coordinate c2 = (Coordinate)obj;
            return ((this.XasAu == c2.XasAu) && (this.YasAu == c2.YasAu) && (this.Time == c2.Time) && (this.Force == c2.Force));
        }

        internal bool OutOfBounds()
        {
            return OutOfBounds(this.XasAu, this.YasAu);
        }

        internal static ushort MmToAu(double mm)
        {
            return (ushort)Math.Round(mm / 0.0375);
        }

        internal static double MmToAd(double mm)
        {
            return Math.Round(mm / 0.3);
        }

        internal static bool OutOfBounds(ushort x, ushort y)
        {
            return x < 0 || y < 0 || x > 65024 || y > 65024; // 65024 = 127 * 512
        }

        internal static bool OutOfBounds(double x, double y)
        {
            return x < 0 || y < 0 || x > 2438.4 || y > 2438.4; // 2438.4 = 127 * 19.2
        }
    }
}
