/*
 * Declares the file paths for unrefined and refined section and cutout images, along with file
 * deletion.
 */
namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps.Refinement
{
    public interface IRefinementImageFileHandler
    {
        string GetUnrefinedSectionImageFile();
        string GetOriginalCutoutImageFile();
        string GetRefinedSectionImageFile();
        string GetRefinedCutoutImageFile();
        void DeleteFiles();
    }
}
