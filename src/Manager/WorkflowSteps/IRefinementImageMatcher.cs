/*
 * Declares an asynchronous search for a pattern image file inside a search image file, given the
 * pattern's Size and region and a target pixel size, which yields an ImageMatchResult.
 */
using System.Drawing;
using System.Threading.Tasks;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps
{
    public interface IRefinementImageMatcher
    {
        Task<ImageMatchResult> MatchImagesAndFindOffset(string patternImageFile, string searchImageFile, Size patternImageSize, IRectanglePosition patternImageRegion, Length targetPixelSize);
    }
}
