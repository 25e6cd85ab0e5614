// Stand-in for the host's core point type (Rendario.Types): a point of two lengths; subtracting two points gives
// the vector between them.
using System;

namespace Rendario.Types
{
    [Serializable]
    public struct PointLength
    {
        public PointLength(Length x, Length y)
        {
            this.X = x;
            this.Y = y;
        }

        public Length X { get; }

        public Length Y { get; }

        public static PointLength operator -(PointLength a, PointLength b)
        {
            return new PointLength(new Length(a.X.RawValue - b.X.RawValue), new Length(a.Y.RawValue - b.Y.RawValue));
        }

        public override string ToString()
        {
            return $"({this.X}, {this.Y})";
        }
    }
}
