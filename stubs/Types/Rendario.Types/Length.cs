// Stand-in for the host's core length type (Rendario.Types): a raw distance in meters. ToBaseType()
// (Maps.Common.Extensions) turns it into a Rendario.Applications.Perseus.Base.Types.Length.
using System;

namespace Rendario.Types
{
    [Serializable]
    public struct Length
    {
        public Length(double rawValue)
        {
            this.RawValue = rawValue;
        }

        /// <summary>
        /// The length in meters.
        /// </summary>
        public double RawValue { get; }

        public override string ToString()
        {
            return FormattableString.Invariant($"{this.RawValue} m");
        }
    }
}
