// Stand-in for the host's UI population service (Maps.Common.PluginHelpers): records the controls plug-ins add.
using System.Collections.Generic;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Tools;

namespace Maps.Common.PluginHelpers
{
    /// <summary>The stand-in UI population service: keeps every control added, in order.</summary>
    public class RecordingUIPopulationService : IUIPopulationService
    {
        private readonly List<IControl> controls = new List<IControl>();

        public IReadOnlyList<IControl> Controls
        {
            get { return controls.AsReadOnly(); }
        }

        public void AddControl(IControl control)
        {
            controls.Add(control);
        }
    }
}
