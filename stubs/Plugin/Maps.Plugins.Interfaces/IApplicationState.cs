// Stand-in for the host's saved application state of a plug-in (Maps.Plugins.Interfaces); src only returns null for it.
namespace Maps.Plugins.Interfaces
{
    /// <summary>A plug-in's saved application state (src never fills one).</summary>
    public interface IApplicationState
    {
    }
}
