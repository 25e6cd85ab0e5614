// Stand-in for the host's length value type (Rendario.Applications.Perseus.Base.Types): a distance held in meters,
// with unit conversions, arithmetic and comparison.
using System;

namespace Rendario.Applications.Perseus.Base.Types
{
    [Serializable]
    public struct Length : IEquatable<Length>
    {
        private const double MicrometersPerMeter = 1e6;

        private readonly double meters;

        /// <summary>
        /// The units a length can be given in. Meter and Micrometer are the same units as Meters and Micrometers.
        /// </summary>
        public enum LengthUnit
        {
            Meters,
            Micrometers,
            Meter = Meters,
            Micrometer = Micrometers
        }

        /// <summary>
        /// Creates a length of the given value in the given unit (meters when no unit is given).
        /// </summary>
        public Length(double value, LengthUnit unit = LengthUnit.Meters)
        {
            this.meters = unit == LengthUnit.Micrometers ? value / MicrometersPerMeter : value;
        }

        /// <summary>
        /// The zero length.
        /// </summary>
        public static Length Empty => new Length(0.0);

        public double Meters => this.meters;

        public double Micrometers => this.meters * MicrometersPerMeter;

        public static Length FromMeters(double meters)
        {
            return new Length(meters, LengthUnit.Meters);
        }

        public static Length FromMicrometers(double micrometers)
        {
            return new Length(micrometers, LengthUnit.Micrometers);
        }

        public static Length operator +(Length a, Length b)
        {
            return new Length(a.meters + b.meters);
        }

        public static Length operator -(Length a, Length b)
        {
            return new Length(a.meters - b.meters);
        }

        public static Length operator -(Length a)
        {
            return new Length(-a.meters);
        }

        public static Length operator *(Length a, double factor)
        {
            return new Length(a.meters * factor);
        }

        public static Length operator /(Length a, double divisor)
        {
            return new Length(a.meters / divisor);
        }

        public static bool operator >(Length a, Length b)
        {
            return a.meters > b.meters;
        }

        public static bool operator <(Length a, Length b)
        {
            return a.meters < b.meters;
        }

        public static bool operator ==(Length a, Length b)
        {
            return a.meters == b.meters;
        }

        public static bool operator !=(Length a, Length b)
        {
            return !(a == b);
        }

        public bool Equals(Length other)
        {
            return this.meters == other.meters;
        }

        public override bool Equals(object obj)
        {
            return obj is Length other && this.Equals(other);
        }

        public override int GetHashCode()
        {
            return this.meters.GetHashCode();
        }

        public override string ToString()
        {
            return FormattableString.Invariant($"{this.Micrometers} um");
        }
    }
}
