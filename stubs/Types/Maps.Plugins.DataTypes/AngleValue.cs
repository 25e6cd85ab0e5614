// Stand-in for the host plug-in API's angle value (Maps.Plugins.DataTypes): an angle in radians, as layers (scan
// rotation, origin rotation), the viewer and layer events hand it out. ToBaseType() (Maps.Common.Extensions) turns
// it into a base Angle.
using System;

namespace Maps.Plugins.DataTypes
{
    [Serializable]
    public struct AngleValue
    {
        public AngleValue(double radians)
        {
            this.Radians = radians;
        }

        public double Radians { get; }

        public double Degrees => this.Radians * 180.0 / Math.PI;

        public override string ToString()
        {
            return FormattableString.Invariant($"{this.Degrees} deg");
        }
    }
}
