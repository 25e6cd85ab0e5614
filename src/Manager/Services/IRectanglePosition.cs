using System.Windows;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services
{
    /// <summary>
    /// Interface describing the position and roation of a rectangle.
    /// </summary>
    public interface IRectanglePosition
    {
        /// <summary>
        /// Gets the position in X of the rectangle top-left corner.
        /// </summary>
        Length X { get; }

        /// <summary>
        /// Gets the position in Y of the rectangle top-left corner.
        /// </summary>
        Length Y { get; }

        /// <summary>
        /// Gets the width of the rectangle.
        /// </summary>
        Length W { get; }

        /// <summary>
        /// Gets the height of the rectangle.
        /// </summary>
        Length H { get; }

        /// <summary>
        /// Gets the rotation of the rectangle.
        /// </summary>
        Angle R { get; }

        /// <summary>
        /// Converts the current rectangle position to a FovRectangle.
        /// </summary>
        /// <returns>A FovRectangle instance corresponding to the current rectangle instance.</returns>
        FovRectangle ToFovRectangle();

        /// <summary>
        /// Applies a correction offset to the rectangle.
        /// </summary>
        /// <param name="offset">The correction offset to apply.</param>
        /// <returns>An instance of IRectanglePosition with the correction offset applied.</returns>
        IRectanglePosition ApplyOffset(PhysicalOffset offset);

        /// <summary>
        /// Calculates the offset that should be applied to the current instance of IRectanglePosition to obtain the other instance.
        /// </summary>
        /// <param name="otherPosition">The new position.</param>
        /// <returns>An instance of PhysicalOffset holding the calculated offset.</returns>
        PhysicalOffset CalculateOffset(IRectanglePosition otherPosition);
    }
}
