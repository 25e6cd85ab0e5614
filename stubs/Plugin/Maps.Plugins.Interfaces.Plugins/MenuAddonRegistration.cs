// Stand-in for one menu add-on registered with the host (Maps.Plugins.Interfaces.Plugins), as RecordingMenuPopulationService keeps it.
using System;

namespace Maps.Plugins.Interfaces.Plugins
{
    /// <summary>One RegisterMenuAddon call: the menu, the plug-in and the factory of its menu part.</summary>
    public class MenuAddonRegistration
    {
        public MenuAddonRegistration(string menuName, Guid pluginGuid, Func<object, object> menuAddonFactory)
        {
            MenuName = menuName;
            PluginGuid = pluginGuid;
            MenuAddonFactory = menuAddonFactory;
        }

        public string MenuName { get; }

        public Guid PluginGuid { get; }

        /// <summary>Makes the plug-in's menu part (a WPF Menu: needs PresentationFramework to run).</summary>
        public Func<object, object> MenuAddonFactory { get; }
    }
}
