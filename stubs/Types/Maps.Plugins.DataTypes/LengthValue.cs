// Stand-in for the host plug-in API's length value (Maps.Plugins.DataTypes): a distance in meters, as layers, the
// viewer and layer events hand it out. ToBaseType() (Maps.Common.Extensions) turns it into a base Length.
using System;

namespace Maps.Plugins.DataTypes
{
    [Serializable]
    public struct LengthValue
    {
        public LengthValue(double meters)
        {
            this.Meters = meters;
        }

        public double Meters { get; }

        public override string ToString()
        {
            return FormattableString.Invariant($"{this.Meters} m");
        }
    }
}
