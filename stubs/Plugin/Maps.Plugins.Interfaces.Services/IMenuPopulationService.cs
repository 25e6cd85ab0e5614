// Stand-in for the host's menu population service (Maps.Plugins.Interfaces.Services): plug-ins add items to the host's named menus.
using System;

namespace Maps.Plugins.Interfaces.Services
{
    /// <summary>Lets plug-ins add to the host's named context menus.</summary>
    public interface IMenuPopulationService
    {
        /// <summary>
        ///     Registers, for the menu of the given name, a factory that makes the plug-in's menu part
        ///     (a WPF Menu) each time the menu opens; the factory gets the host's identifier of the item the menu is for.
        /// </summary>
        void RegisterMenuAddon(string menuName, Guid pluginGuid, Func<object, object> menuAddonFactory);
    }
}
