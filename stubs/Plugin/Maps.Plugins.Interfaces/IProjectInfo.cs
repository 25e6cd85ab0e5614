// Stand-in for the host's project information (Maps.Plugins.Interfaces): where the open project lives on disk.
namespace Maps.Plugins.Interfaces
{
    /// <summary>The open project, as IApplicationService.CurrentProject hands it out.</summary>
    public interface IProjectInfo
    {
        /// <summary>The project's folder on disk.</summary>
        string FileSystemLocation { get; }
    }
}
