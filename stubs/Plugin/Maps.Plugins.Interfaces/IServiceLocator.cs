// Stand-in for the host's service locator (Maps.Plugins.Interfaces): hands out host services by interface type.
using System.Collections.Generic;

namespace Maps.Plugins.Interfaces
{
    /// <summary>Gives access to services by their interface type.</summary>
    public interface IServiceLocator
    {
        /// <summary>The first service of type T, or null.</summary>
        T GetService<T>() where T : class;

        /// <summary>All services of type T (e.g. one microscope manager per microscope plug-in).</summary>
        IEnumerable<T> GetServices<T>() where T : class;
    }
}
