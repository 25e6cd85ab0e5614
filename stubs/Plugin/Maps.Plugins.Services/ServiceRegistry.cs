// Stand-in for the host's service locator handed to IPluginFactory.Initialize (Maps.Plugins.Services): an in-memory list of service instances.
using System;
using System.Collections.Generic;
using System.Linq;
using Maps.Plugins.Interfaces;

namespace Maps.Plugins.Services
{
    /// <summary>
    ///     The stand-in host's IServiceLocator: holds service instances; GetService&lt;T&gt; returns the first one that is a T,
    ///     GetServices&lt;T&gt; all of them, in the order they were added.
    /// </summary>
    public class ServiceRegistry : IServiceLocator
    {
        private readonly List<object> services = new List<object>();

        public ServiceRegistry(params object[] services)
        {
            foreach (var service in services)
            {
                Add(service);
            }
        }

        /// <summary>The services held, in the order they were added.</summary>
        public IReadOnlyList<object> Services
        {
            get { return services.AsReadOnly(); }
        }

        /// <summary>Adds a service instance (it is handed out for every interface it implements).</summary>
        public void Add(object service)
        {
            if (service == null)
            {
                throw new ArgumentNullException(nameof(service));
            }

            services.Add(service);
        }

        /// <summary>Removes a service instance.</summary>
        public bool Remove(object service)
        {
            return services.Remove(service);
        }

        public T GetService<T>() where T : class
        {
            return services.OfType<T>().FirstOrDefault();
        }

        public IEnumerable<T> GetServices<T>() where T : class
        {
            return services.OfType<T>().ToList();
        }
    }
}
