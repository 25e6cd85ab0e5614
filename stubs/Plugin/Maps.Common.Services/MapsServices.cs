// Stand-in for the host's static access to its services (Maps.Common.Services): GetService<T> asks the locator the host set.
using Maps.Plugins.Interfaces;

namespace Maps.Common.Services
{
    /// <summary>
    ///     Static access to the host's services, used by the plug-in's older classes. The stand-in host sets
    ///     <see cref="Locator"/> (the services it hands to IPluginFactory.Initialize); without one, GetService returns null.
    /// </summary>
    public static class MapsServices
    {
        /// <summary>The host's service locator (set by the host at start).</summary>
        public static IServiceLocator Locator { get; set; }

        public static T GetService<T>() where T : class
        {
            var locator = Locator;
            return locator == null ? null : locator.GetService<T>();
        }
    }
}
