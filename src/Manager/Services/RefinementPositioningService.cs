using Rendario.Applications.Perseus.Base.Types;
using Maps.Plugins.Interfaces;
using System.Windows;
using System.Windows.Media;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services
{
    /// <summary>
    /// Derives the rectangle to use for refinement from a section's origin, size, rotations and
    /// transform.
    /// </summary>
    public class RefinementPositioningService : IRefinementPositioningService
    {
        public IRectanglePosition GetTransformedSectionRegionWithAnyStageRotationRemoved(IAnnotationLayer section)
        {
            // First determine the position when we account for the stage rotation
            Matrix matrix = Matrix.Identity;
            // The origin is rotated about the world origin (0,0), not about the section centre.
            matrix.Rotate(section.StageRotation.Degrees);
            Point originAfterStageRotationTransform = matrix.Transform(new Point(section.Origin.X.Value.Meters, section.Origin.Y.Value.Meters));

            Matrix transform = section.Transform;
            // With no transform, size is unchanged and the rotation is simply LayerRotation +
            // StageRotation.
            if (transform.IsIdentity)
            {
                // We simply return the rotation of the section after stage rotation have been accounted for
                return new RectanglePosition(Length.FromMeters(originAfterStageRotationTransform.X), Length.FromMeters(originAfterStageRotationTransform.Y), section.Width, section.Height, Angle.FromDegrees(section.LayerRotation.Degrees + section.StageRotation.Degrees));
            }

            // else deal with non-identity transform. As we are considering the camera box outline, the transformed section position (which is what the getter for Origin returns)
            // is not what we want since thes positiion is the position of the original section at the time the outline was drawn. x- and y-Origin will be the position of the center of rotation
            // after tile maps rescaled and internally the given transform was applied. As such in this context we need to first reverse rotate
            // to get the original non transformed rectangle position and then apply the transform below to get the position of the region to use instead for refinement.
            // That the transformed section region will be aligned with the original sample section image is simply a consequence of the way ArrayTomoManager.DrawSectionOutlineOnView
            // drew the original section rectangle on the screen in rotated and transformed form: Provided is that there was no rounding errors involved during the entire process.
            double halfWidth = section.Width.Meters / 2.0;
            double halfHeight = section.Height.Meters / 2.0;

            // Center of original rectangle, same as after transform but since section can't know about arbitrary transformations being applied from within Maps to the tile map we can not use x
            // and y from the transformed rectangle position.
            double centerX = originAfterStageRotationTransform.X;
            double centerY = originAfterStageRotationTransform.Y;
            // The corners are in consecutive order (p1→p2→p3→p4). Width and height are later
            // measured on edges 0–1 and 1–2, so this order must be kept.
            Point p1 = new Point(centerX - halfWidth, centerY - halfHeight);
            Point p2 = new Point(centerX + halfWidth, centerY - halfHeight);
            Point p3 = new Point(centerX + halfWidth, centerY + halfHeight);
            Point p4 = new Point(centerX - halfWidth, centerY + halfHeight);
            Point[] points = new Point[] { p1, p2, p3, p4 };
            Matrix reverseRotation = Matrix.Identity;
            // Rotates by Rotation − StageRotation about the centre, so only the corners move and
            // the centre stays fixed.
            reverseRotation.RotateAt(section.Rotation.Degrees - section.StageRotation.Degrees, centerX, centerY);
            reverseRotation.Transform(points);

            // compute angle of transformed rectangle: When doing the transform as is given we end up with a rectangle whose rotation was restored to the value
            // LayerRotation had when the outline was drawn. While we want the transformed rectangle, it needs to be rotated back such that the it'll be aligned
            // with the original tile set image of the sample 
            Point center = new Point(centerX, centerY);
            // Transforming the unit vector (0,0)→(1,0) shows how the transform turns the x axis.
            // The translation cancels because both points shift equally.
            Point[] samplePoints = new Point[] { new Point(0, 0), new Point(1, 0) };
            transform.Transform(samplePoints);
            transform.Transform(points);
            center = transform.Transform(center);
            double x1 = samplePoints[0].X;
            double y1 = samplePoints[0].Y;
            double x2 = samplePoints[1].X;
            double y2 = samplePoints[1].Y;
            double angleInRad;
            // These branches reproduce Atan2(y2 − y1, x2 − x1). Example: a 90° transform maps
            // (1,0) to (0,1), which takes the lower-left branch and gives π − π/2 = π/2. When x1
            // equals x2 the division yields infinity and Atan returns ±π/2. If both points
            // coincide, 0/0 makes the angle NaN.
            if (x1 < x2)
            {
                if (y1 < y2)
                {
                    // lower right quadrant.
                    angleInRad = System.Math.Atan((y2 - y1) / (x2 - x1));
                }
                else
                {
                    // upper right quadrant
                    angleInRad = -System.Math.Atan((y1 - y2) / (x2 - x1));
                }
            }
            else
            {
                if (y1 < y2)
                {
                    // lower left quadrant
                    angleInRad = System.Math.PI - System.Math.Atan((y2 - y1) / (x1 - x2));
                }
                else
                {
                    // upper left quadrant
                    angleInRad = System.Math.Atan((y1 - y2) / (x1 - x2)) - System.Math.PI;
                }
            }

            Angle transformedAngle = Angle.FromRadians(angleInRad);

            // We need to include stage rotation in the given transform as transform matrices may or may not take that into account depending on where they were created.
            // In Light Camera Control (Clipper), all was in sample space and so the stage rotation was automatically taken into account, however, in Chameleon page,
            // IClipperTransform.TileSetToViewTransform is in stage space and so must be rotated with section rotation. In 1d/2d this is generally given as true stage coordinates...
            // complicating matters even further.
            Angle rotation = section.Rotation - transformedAngle + section.StageRotation;

            // Width and height
            Length width = new Length(DetermineDistanceBetweenPoints(points[0], points[1]), Length.LengthUnit.Meters);
            Length height = new Length(DetermineDistanceBetweenPoints(points[1], points[2]), Length.LengthUnit.Meters);

            // In this branch X and Y hold the transformed centre point.
            Length x = new Length(center.X, Length.LengthUnit.Meters);
            Length y = new Length(center.Y, Length.LengthUnit.Meters);
            return new RectanglePosition(x, y, width, height, rotation);
        }
        
        private double DetermineDistanceBetweenPoints(Point p1, Point p2)
        {
            // Euclidean distance in meters.
            return System.Math.Sqrt(System.Math.Pow(p2.X - p1.X, 2) + System.Math.Pow(p2.Y - p1.Y, 2));
        }
    }
}
