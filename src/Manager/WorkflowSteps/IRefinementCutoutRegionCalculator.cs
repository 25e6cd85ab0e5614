/*
 * Declares how a cutout rectangle is derived from a whole-section rectangle. The factory fixes the
 * cutout offset, the section's stage rotation and the cutout size, so each calculator instance
 * serves one such setup.
 */
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps
{
    public interface IRefinementCutoutRegionCalculator
    {
        IRectanglePosition GetCutoutPosition(IRectanglePosition wholeSectionPosition);
    }
    
    public interface IRefinementCutoutRegionCalculatorFactory
    {
        IRefinementCutoutRegionCalculator Create(PhysicalOffset cutoutOffset, Angle sectionStageRotation,
            Length cutoutWidth, Length cutoutHeight);
    }
}
