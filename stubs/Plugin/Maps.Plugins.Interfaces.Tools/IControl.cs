// Stand-in for the host's base of every plug-in control (Maps.Plugins.Interfaces.Tools): a WPF control a plug-in adds to the host UI.
using System;
using System.Windows.Controls;

namespace Maps.Plugins.Interfaces.Tools
{
    /// <summary>A control a plug-in hands to IUIPopulationService.AddControl (tabs, workflow step panels).</summary>
    public interface IControl
    {
        /// <summary>The plug-in that owns the control.</summary>
        Guid PluginGuid { get; }

        /// <summary>The control to render in the host UI.</summary>
        Control Control { get; }
    }
}
