/*
 * Immutable value types for the result of an image match: a failure flag paired with a physical
 * offset made of X and Y lengths and a rotation angle. PhysicalOffset.Zero builds a new offset
 * from the Empty values of Length and Angle on each access.
 */
using Rendario.Applications.Perseus.Base.Types;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps
{
    public readonly struct ImageMatchResult
    {
        public bool MatchFailed { get; }
        public PhysicalOffset CalculatedOffset { get; }

        public ImageMatchResult(bool matchFailed, PhysicalOffset calculatedOffset)
        {
            MatchFailed = matchFailed;
            CalculatedOffset = calculatedOffset;
        }

    }

    public readonly struct PhysicalOffset
    {
        public Length OffsetX { get; }
        public Length OffsetY { get; }
        
        public Angle OffsetR { get; }

        public static PhysicalOffset Zero => new PhysicalOffset(Length.Empty, Length.Empty, Angle.Empty);

        public PhysicalOffset(Length offsetX, Length offsetY, Angle offsetR)
        {
            OffsetX = offsetX;
            OffsetY = offsetY;
            OffsetR = offsetR;
        }
    }

}
