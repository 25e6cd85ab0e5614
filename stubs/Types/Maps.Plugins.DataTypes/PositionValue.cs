// Stand-in for the host plug-in API's stage position (Maps.Plugins.DataTypes): optional X, Y, Z (LengthValue) and
// rotation R and tilts AT, BT (AngleValue), as a tile layer's Origin holds it. ToBaseType() (Maps.Common.Extensions)
// turns it into a base Position.
using System;

namespace Maps.Plugins.DataTypes
{
    [Serializable]
    public struct PositionValue
    {
        public PositionValue(LengthValue? x, LengthValue? y, LengthValue? z = null, AngleValue? r = null, AngleValue? at = null, AngleValue? bt = null)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
            this.R = r;
            this.AT = at;
            this.BT = bt;
        }

        public LengthValue? X { get; }

        public LengthValue? Y { get; }

        public LengthValue? Z { get; }

        public AngleValue? R { get; }

        public AngleValue? AT { get; }

        public AngleValue? BT { get; }

        public override string ToString()
        {
            return $"X={this.X}, Y={this.Y}, Z={this.Z}, R={this.R}, AT={this.AT}, BT={this.BT}";
        }
    }
}
