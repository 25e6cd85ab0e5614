// Stand-in for the host's menu population service (Maps.Common.PluginHelpers): records the menu add-ons plug-ins register.
using System;
using System.Collections.Generic;
using Maps.Plugins.Interfaces.Plugins;
using Maps.Plugins.Interfaces.Services;

namespace Maps.Common.PluginHelpers
{
    /// <summary>The stand-in menu population service: keeps every registration, in order.</summary>
    public class RecordingMenuPopulationService : IMenuPopulationService
    {
        private readonly List<MenuAddonRegistration> registrations = new List<MenuAddonRegistration>();

        public IReadOnlyList<MenuAddonRegistration> Registrations
        {
            get { return registrations.AsReadOnly(); }
        }

        public void RegisterMenuAddon(string menuName, Guid pluginGuid, Func<object, object> menuAddonFactory)
        {
            registrations.Add(new MenuAddonRegistration(menuName));
        }
    }
}
