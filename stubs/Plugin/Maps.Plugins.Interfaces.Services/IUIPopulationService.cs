// Stand-in for the host's UI population service (Maps.Plugins.Interfaces.Services): plug-ins add their controls (tabs, step panels).
using Maps.Plugins.Interfaces.Tools;

namespace Maps.Plugins.Interfaces.Services
{
    /// <summary>Lets plug-ins add controls to the host UI.</summary>
    public interface IUIPopulationService
    {
        void AddControl(IControl control);
    }
}
