/*
 * Declares writing a refinement image for a rectangle at a target pixel size to a file path, and
 * building a thumbnail bitmap from such a file.
 */
using System.Drawing;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps.Refinement
{
    public interface IRefinementImageGenerator
    {
        void GenerateRefinementImage(IRectanglePosition rectanglePosition, Length targetPixelSize, string filePath);
        Bitmap GenerateThumbnail(string filePath);
    }
}
