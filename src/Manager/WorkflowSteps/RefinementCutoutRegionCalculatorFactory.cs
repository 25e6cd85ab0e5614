/*
 * Creates a RefinementCutoutRegionCalculator from a cutout offset, stage rotation and cutout size,
 * so callers obtain calculators through the factory interface.
 */
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps
{
    public class RefinementCutoutRegionCalculatorFactory : IRefinementCutoutRegionCalculatorFactory
    {
        public IRefinementCutoutRegionCalculator Create(PhysicalOffset cutoutOffset, 
            Angle sectionStageRotation, 
            Length cutoutWidth, 
            Length cutoutHeight)
        {
            return new RefinementCutoutRegionCalculator(cutoutOffset, sectionStageRotation, cutoutWidth, cutoutHeight);
        }
    }
}
