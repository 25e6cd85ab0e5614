/*
 * Holds a preview's offset from its section. X and Y are in the section's own unrotated frame and
 * R is the extra angle, all free of the current stage rotation.
 */
using Rendario.Applications.Perseus.Base.Types;
using Maps.Plugins.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps.Previews
{
    public class SectionPreviewOffsetWithoutStageR : ISectionPreviewOffsetWithoutStageR
    {
        public Length X { get; }

        public Length Y { get; }

        public Angle R { get; }

        public SectionPreviewOffsetWithoutStageR(Length x, Length y, Angle r)
        {
            X = x;
            Y = y;
            R = r;
        }
    }
}
