/*
 * Reads the Online flag once, in the static constructor, from the appSettings of this assembly's
 * own .config file.
 */
using System.Configuration;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager
{
    public class ArrayTomoPluginManager
    {
        public static bool Online { get; }

        static ArrayTomoPluginManager()
        {
            var localAssemblyPath = typeof(ArrayTomoPluginManager).Assembly.Location;
            var configuration = ConfigurationManager.OpenExeConfiguration(localAssemblyPath);
            var appSettingsSection = (AppSettingsSection)configuration.GetSection("appSettings");

            // A missing or empty key leaves Online false; any other value must parse as true or
            // false, or the type initializer throws.
            if (!string.IsNullOrEmpty(appSettingsSection.Settings["Online"]?.Value))
            {
                Online = bool.Parse(appSettingsSection.Settings["Online"].Value);
            }
        }

    }
}
