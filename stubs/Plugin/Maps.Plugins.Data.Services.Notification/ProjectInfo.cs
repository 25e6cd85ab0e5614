// Stand-in for the host's open project (Maps.Plugins.Data.Services.Notification): a folder on disk.
using Maps.Plugins.Interfaces;

namespace Maps.Plugins.Data.Services.Notification
{
    /// <summary>An open project of the stand-in host: just its folder.</summary>
    public class ProjectInfo : IProjectInfo
    {
        public ProjectInfo(string fileSystemLocation)
        {
            FileSystemLocation = fileSystemLocation;
        }

        public string FileSystemLocation { get; }
    }
}
