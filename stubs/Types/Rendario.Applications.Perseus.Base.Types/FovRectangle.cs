// Stand-in for the host's field-of-view rectangle (Rendario.Applications.Perseus.Base.Types): a rectangle on the stage
// given by its center X/Y, its Width/Height, the stage rotation it was seen at (Angle) and its own rotation
// (RotationAngle). It holds the plug-in API's values (LengthValue, AngleValue) and is built from the base ones.
using System;
using Maps.Plugins.DataTypes;

namespace Rendario.Applications.Perseus.Base.Types
{
    [Serializable]
    public struct FovRectangle
    {
        /// <summary>
        /// Creates a field-of-view rectangle.
        /// </summary>
        /// <param name="x">X of the rectangle's center.</param>
        /// <param name="y">Y of the rectangle's center.</param>
        /// <param name="width">Width of the rectangle.</param>
        /// <param name="height">Height of the rectangle.</param>
        /// <param name="angle">The stage rotation the rectangle is seen at.</param>
        /// <param name="rotationAngle">The rotation of the rectangle itself.</param>
        public FovRectangle(Length x, Length y, Length width, Length height, Angle angle, Angle rotationAngle)
        {
            this.X = new LengthValue(x.Meters);
            this.Y = new LengthValue(y.Meters);
            this.Width = new LengthValue(width.Meters);
            this.Height = new LengthValue(height.Meters);
            this.RotationAngle = new AngleValue(rotationAngle.Radians);
            this.Angle = new AngleValue(angle.Radians);
        }

        public LengthValue X { get; set; }

        public LengthValue Y { get; set; }

        public LengthValue Width { get; set; }

        public LengthValue Height { get; set; }

        public AngleValue RotationAngle { get; set; }

        public AngleValue Angle { get; set; }

        public override string ToString()
        {
            return $"X={this.X}, Y={this.Y}, Width={this.Width}, Height={this.Height}, RotationAngle={this.RotationAngle}, Angle={this.Angle}";
        }
    }
}
