// Stand-in for the host's value-type conversions (Maps.Common.Extensions): ToBaseType() turns the plug-in API's
// values (LengthValue, AngleValue, PositionValue, Rendario.Types.Length) into the base types
// (Rendario.Applications.Perseus.Base.Types), ToPluginType() turns base types back into the plug-in API's values.
using Maps.Plugins.DataTypes;
using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Common.Extensions
{
    /// <summary>
    /// Converts between the plug-in API's value types and the base types by carrying meters or
    /// radians across; each position axis converts on its own, and a null axis stays null.
    /// </summary>
    public static class ValueTypeExtensions
    {
        public static Length ToBaseType(this LengthValue value)
        {
            return Length.FromMeters(value.Meters);
        }

        public static Length ToBaseType(this Rendario.Types.Length value)
        {
            return Length.FromMeters(value.RawValue);
        }

        public static Angle ToBaseType(this AngleValue value)
        {
            return Angle.FromRadians(value.Radians);
        }

        public static Position ToBaseType(this PositionValue value)
        {
            return new Position(
                value.X?.ToBaseType(),
                value.Y?.ToBaseType(),
                value.Z?.ToBaseType(),
                value.R?.ToBaseType(),
                value.AT?.ToBaseType(),
                value.BT?.ToBaseType());
        }

        public static LengthValue ToPluginType(this Length value)
        {
            return new LengthValue(value.Meters);
        }

        public static AngleValue ToPluginType(this Angle value)
        {
            return new AngleValue(value.Radians);
        }

        public static PositionValue ToPluginType(this Position value)
        {
            return new PositionValue(
                value.X?.ToPluginType(),
                value.Y?.ToPluginType(),
                value.Z?.ToPluginType(),
                value.R?.ToPluginType(),
                value.AT?.ToPluginType(),
                value.BT?.ToPluginType());
        }
    }
}
