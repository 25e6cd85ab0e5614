// Stand-in for the host's stage position value type (Rendario.Applications.Perseus.Base.Types): optional X, Y, Z
// lengths, rotation R and tilts AT, BT.
using System;

namespace Rendario.Applications.Perseus.Base.Types
{
    [Serializable]
    public struct Position
    {
        /// <summary>
        /// Creates a position from its coordinates; the ones left out stay unset.
        /// </summary>
        public Position(Length? x, Length? y, Length? z = null, Angle? r = null, Angle? at = null, Angle? bt = null)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
            this.R = r;
            this.AT = at;
            this.BT = bt;
        }

        /// <summary>
        /// Creates a position from plain numbers: X, Y and Z in meters, R, AT and BT in degrees; the ones left out
        /// (or null) stay unset.
        /// </summary>
        public Position(double? x, double? y, double? z = null, double? r = null, double? at = null, double? bt = null)
            : this(FromMeters(x), FromMeters(y), FromMeters(z), FromDegrees(r), FromDegrees(at), FromDegrees(bt))
        {
        }

        public Length? X { get; set; }

        public Length? Y { get; set; }

        public Length? Z { get; set; }

        public Angle? R { get; set; }

        public Angle? AT { get; set; }

        public Angle? BT { get; set; }

        private static Length? FromMeters(double? meters)
        {
            return meters.HasValue ? Length.FromMeters(meters.Value) : (Length?)null;
        }

        private static Angle? FromDegrees(double? degrees)
        {
            return degrees.HasValue ? Angle.FromDegrees(degrees.Value) : (Angle?)null;
        }

        public override string ToString()
        {
            return $"X={this.X}, Y={this.Y}, Z={this.Z}, R={this.R}, AT={this.AT}, BT={this.BT}";
        }
    }
}
