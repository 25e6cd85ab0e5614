/*
 * Declares three ways to build a section refinement record from a section, its preview tile layer,
 * the cutout resolution, the pixel size and the cutout size. The fully refined and
 * marked-for-deletion variants also take a known cutout offset, which plain Create does not take.
 */
using System.Drawing;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;
using Maps.Plugins.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps
{
    public interface ISectionRefinementFactory
    {
        ISectionRefinementData Create(IAnnotationLayer section, ITileLayer previewImageLayer, Size cutoutResolution,
            Length pixelSize, Length cutoutWidth, Length cutoutHeight);

        ISectionRefinementData CreateFullyRefined(IAnnotationLayer section, ITileLayer previewImageLayer,
            Size cutoutResolution, Length pixelSize, PhysicalOffset cutoutOffset, Length cutoutWidth, Length cutoutHeight );

        ISectionRefinementData CreateMarkedForDeletion(IAnnotationLayer section, ITileLayer previewImageLayer,
            Size cutoutResolution, Length pixelSize, PhysicalOffset cutoutOffset, Length cutoutWidth, Length cutoutHeight );
    }
}
