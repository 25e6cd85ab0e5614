// Stand-in for the host's angle value type (Rendario.Applications.Perseus.Base.Types): an angle held in radians,
// with degree/radian conversions, arithmetic and equality, and a converter to and from text in degrees (for a bound text box).
using System;
using System.ComponentModel;
using System.Globalization;

namespace Rendario.Applications.Perseus.Base.Types
{
    [Serializable]
    [TypeConverter(typeof(AngleConverter))]
    public struct Angle : IEquatable<Angle>
    {
        private readonly double radians;

        /// <summary>
        /// The units an angle can be given in.
        /// </summary>
        public enum AngleUnit
        {
            Radians,
            Degrees
        }

        /// <summary>
        /// Creates an angle of the given value in the given unit (radians when no unit is given).
        /// </summary>
        public Angle(double value, AngleUnit unit = AngleUnit.Radians)
        {
            this.radians = unit == AngleUnit.Degrees ? value * Math.PI / 180.0 : value;
        }

        /// <summary>
        /// The zero angle.
        /// </summary>
        public static Angle Empty => new Angle(0.0);

        public double Degrees => this.radians * 180.0 / Math.PI;

        public double Radians => this.radians;

        public static Angle FromDegrees(double degrees)
        {
            return new Angle(degrees, AngleUnit.Degrees);
        }

        public static Angle FromRadians(double radians)
        {
            return new Angle(radians, AngleUnit.Radians);
        }

        public static Angle operator +(Angle a, Angle b)
        {
            return new Angle(a.radians + b.radians);
        }

        public static Angle operator -(Angle a, Angle b)
        {
            return new Angle(a.radians - b.radians);
        }

        public static bool operator ==(Angle a, Angle b)
        {
            return a.radians == b.radians;
        }

        public static bool operator !=(Angle a, Angle b)
        {
            return !(a == b);
        }

        public bool Equals(Angle other)
        {
            return this.radians == other.radians;
        }

        public override bool Equals(object obj)
        {
            return obj is Angle other && this.Equals(other);
        }

        public override int GetHashCode()
        {
            return this.radians.GetHashCode();
        }

        public override string ToString()
        {
            return FormattableString.Invariant($"{this.Degrees} deg");
        }
    }

    /// <summary>
    /// Converts an angle to and from its value in degrees as text.
    /// </summary>
    public class AngleConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            return value is string text
                ? Angle.FromDegrees(double.Parse(text, NumberStyles.Float, culture ?? CultureInfo.CurrentCulture))
                : base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            return value is Angle angle && destinationType == typeof(string)
                ? angle.Degrees.ToString(culture ?? CultureInfo.CurrentCulture)
                : base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
