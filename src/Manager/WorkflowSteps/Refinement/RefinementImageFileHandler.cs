/*
 * Provides temporary TIFF paths for one section's refinement images, under the system temp folder
 * in RefinementResults and then a subfolder named after the section. Each getter creates the
 * folder when it is missing and returns a fixed, numbered file name. DeleteFiles removes the whole
 * folder.
 */
using SystemInterface.IO;
using SystemWrapper.IO;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps.Refinement
{
    public class RefinementImageFileHandler : IRefinementImageFileHandler
    {
        private readonly string sectionName;
        private readonly IPath pathWrap;
        private readonly IDirectory directoryWrap;

        private readonly string cachedImageDirectory;
        public string CachedImageDirectory { get => cachedImageDirectory; }

        public RefinementImageFileHandler(string sectionName, IPath pathWrap, IDirectory directoryWrap)
        {
            this.sectionName = sectionName;
            this.pathWrap = pathWrap;
            this.directoryWrap = directoryWrap;

            // The path is computed once here; the folder itself is only created when a file name
            // is first requested.
            cachedImageDirectory = pathWrap.Combine(pathWrap.GetTempPath(), "RefinementResults", sectionName);
        }

        public string GetUnrefinedSectionImageFile()
        {
            return GetFileName("1_unrefined_section");
        }

        public string GetOriginalCutoutImageFile()
        {
            return GetFileName("2_rough_refined_cutout");
        }

        public string GetRefinedSectionImageFile()
        {
            return GetFileName("3_refined_section");
        }

        public string GetRefinedCutoutImageFile()
        {
            return GetFileName("4_refined_cutout");
        }

        public void DeleteFiles()
        {
            // The folder is deleted recursively, taking every cached image with it; a later getter
            // call recreates it empty.
            if (directoryWrap.Exists(cachedImageDirectory))
            {
                directoryWrap.Delete(cachedImageDirectory, true);
            }
        }

        private string GetFileName(string uniqueName)
        {
            CreateImageDirectoryIfNeeded();
            // Example: the section S1 and "3_refined_section" give
            // temp/RefinementResults/S1/3_refined_section_S1.tif.
            return pathWrap.Combine(cachedImageDirectory, uniqueName + "_" + sectionName + ".tif");
        }

        private void CreateImageDirectoryIfNeeded()
        {
            if (!directoryWrap.Exists(cachedImageDirectory))
            {
                directoryWrap.CreateDirectory(cachedImageDirectory);
            }
        }
    }
}
