using Rendario.Applications.Perseus.Base.Types;
using System.Windows;
using System.Windows.Media;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager
{
    /// <summary>
    /// Geometry helpers for stage angles and positions.
    /// </summary>
    public static class MathHelper
    {
        /// <summary>
        /// If the current angle is greater than 360 subtract 360 ( which is a full circle ) until it is less than 360. 
        /// Do the same thing if angle os negative but instead keep adding 360 until it is positive.
        /// </summary>
        /// <param name="angle">the angle for rotation in degrees</param>
        /// <returns>This function returns an angle within the range between 0 and 360 degrees</returns>
        public static Angle NormalizeAngleTo360(Angle angle)
        {
            // Worked examples: 725° gives 5°, -30° gives 330°, and exactly 360° gives 0°, because
            // the upper test is >=. Each loop subtracts or adds one turn per pass, so the work
            // grows with the number of whole turns.
            var totalDegrees = angle.Degrees;

            while (totalDegrees >= 360)
            {
                totalDegrees -= 360;
            }

            while (totalDegrees < 0)
            {
                totalDegrees += 360;
            }

            return new Angle(totalDegrees, Angle.AngleUnit.Degrees);
        }

        /// <summary>
        /// Rotates originalPosition about rotationPoint in the X/Y plane, working in micrometres,
        /// with the sign convention of WPF Matrix.RotateAt. For example, (10, 0) turned by 90°
        /// about (0, 0) gives (0, 10). Z, R, AT and BT are copied unchanged, so the rotation is not
        /// added to R. Both positions must have X and Y set, because .Value is read.
        /// </summary>
        public static Position AdjustPositionForRotation(Angle rotation, Position originalPosition, Position rotationPoint)
        {
            Matrix matrix = Matrix.Identity;
            matrix.RotateAt(rotation.Degrees, rotationPoint.X.Value.Micrometers, rotationPoint.Y.Value.Micrometers);
            var point = new Point(originalPosition.X.Value.Micrometers, originalPosition.Y.Value.Micrometers);
            point = matrix.Transform(point);

            return new Position(new Length(point.X, Length.LengthUnit.Micrometers), new Length(point.Y,Length.LengthUnit.Micrometers), originalPosition.Z, originalPosition.R, originalPosition.AT, originalPosition.BT);
        }
    }
}
