using Maps.Plugins.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services
{
    /// <summary>
    /// Interface for services related to the defining and obtaining of the section region. It is the positial and rotation
    /// information that the section will eventually be scanned at and includes information about the section from 
    /// before the refinement process.
    /// </summary>
    public interface IRefinementPositioningService
    {
        /// <summary>
        /// The final section region includes the effects of the section, sample holder, and earth rotation, but does not include
        /// the stage rotation. This method calculates the rotation without including the stage rotation. 
        /// </summary>
        IRectanglePosition GetTransformedSectionRegionWithAnyStageRotationRemoved(IAnnotationLayer section);
    }
}
