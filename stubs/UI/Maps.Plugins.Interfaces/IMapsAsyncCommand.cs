// Stand-in for the host's asynchronous command interface (Maps.Plugins.Interfaces).
namespace Maps.Plugins.Interfaces
{
    /// <summary>A command whose work runs asynchronously (e.g. an async step method).</summary>
    public interface IMapsAsyncCommand : IMapsCommand
    {
    }
}
