using System.Windows;
using System.Windows.Media;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services
{
    /// <summary>
    /// Describes the position and roation of a rectangle.
    /// </summary>
    public class RectanglePosition : IRectanglePosition
    {
        /// <summary>
        /// Gets the position in X of the rectangle top-left corner.
        /// </summary>
        public Length X { get; }

        /// <summary>
        /// Gets the position in Y of the rectangle top-left corner.
        /// </summary>
        public Length Y { get; }

        /// <summary>
        /// Gets the width of the rectangle.
        /// </summary>
        public Length W { get; }

        /// <summary>
        /// Gets the height of the rectangle.
        /// </summary>
        public Length H { get; }

        /// <summary>
        /// Gets the rotation of the rectangle.
        /// </summary>
        public Angle R { get; }

        /// <param name="x">Position X of the rectangle top-left corner.</param>
        /// <param name="y">Position Y of the rectangle top-left corner.</param>
        /// <param name="w">Width of the rectangle.</param>
        /// <param name="h">Height of the rectangle.</param>
        /// <param name="r">Rotation of the rectangle.</param>
        public RectanglePosition(Length x, Length y, Length w, Length h, Angle r)
        {
            X = x;
            Y = y;
            W = w;
            H = h;
            R = r;
        }

        /// <summary>
        /// Converts the current rectangle position to a FovRectangle.
        /// </summary>
        /// <returns>A FovRectangle instance corresponding to the current rectangle instance.</returns>
        public FovRectangle ToFovRectangle()
        {
            // The angle argument before R is always Angle.Empty here, so only R carries this
            // rectangle's rotation.
            return new FovRectangle(X, Y, W, H, Angle.Empty, R);
        }

        /// <summary>
        /// Applies a correction offset to the rectangle.
        /// </summary>
        /// <param name="offset">The correction offset to apply.</param>
        /// <returns>An instance of IRectanglePosition with the correction offset applied.</returns>
        public IRectanglePosition ApplyOffset(PhysicalOffset offset)
        {
            // Offsets are added as given, with no rotation into the rectangle's frame. Width and
            // height are kept.
            return new RectanglePosition(X + offset.OffsetX, Y + offset.OffsetY, W, H, R + offset.OffsetR);
        }

        /// <summary>
        /// Calculates the offset that should be applied to the current instance of IRectanglePosition to obtain the other instance.
        /// </summary>
        /// <param name="otherPosition">The new position.</param>
        /// <returns>An instance of PhysicalOffset holding the calculated offset.</returns>
        public PhysicalOffset CalculateOffset(IRectanglePosition otherPosition)
        {
            // Turn around target because it now has the same rotation as the current rectangle, that is considered the origin of coordinates for further calculations
            var dx = otherPosition.X.Meters - X.Meters;
            var dy = otherPosition.Y.Meters - Y.Meters;
            Point deltaP = new Point(dx, dy);
            // Rotating the world delta by -R expresses it in this rectangle's own axes. Example:
            // with R = 90° and the other rectangle 1 m further along X, delta (1, 0) becomes (0,
            // -1).
            Matrix m = Matrix.Identity;
            m.Rotate(-R.Degrees);
            Point transformedDeltaP = m.Transform(deltaP);
            // The rotation part is a plain difference, e.g. 30° vs 10° gives 20°.
            return new PhysicalOffset(Length.FromMeters(transformedDeltaP.X), Length.FromMeters(transformedDeltaP.Y), otherPosition.R - R);
        }
    }
}
