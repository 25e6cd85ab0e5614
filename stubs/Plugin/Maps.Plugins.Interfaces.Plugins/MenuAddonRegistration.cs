// Stand-in for one menu add-on registered with the host (Maps.Plugins.Interfaces.Plugins), as RecordingMenuPopulationService keeps it.
namespace Maps.Plugins.Interfaces.Plugins
{
    /// <summary>One RegisterMenuAddon call: the menu.</summary>
    public class MenuAddonRegistration
    {
        public MenuAddonRegistration(string menuName)
        {
            MenuName = menuName;
        }

        public string MenuName { get; }
    }
}
