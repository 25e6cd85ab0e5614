// Stand-in for the host's plug-in entry point (Maps.Plugins.Interfaces): the host finds it by MEF and calls Initialize.
namespace Maps.Plugins.Interfaces
{
    /// <summary>A plug-in the host creates (by MEF) and initializes with its service locator.</summary>
    public interface IPluginFactory
    {
        /// <summary>Called once by the host; the plug-in takes the host services it needs from the locator.</summary>
        void Initialize(IServiceLocator serviceFactory);

        /// <summary>Called by the host when it shuts down.</summary>
        void Close();
    }
}
