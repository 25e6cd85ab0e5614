// Stand-in for the host's default plug-in service registry (Maps.Plugins.Services.ServiceLocator): an in-memory map from type to factory and instance.
using System;
using System.Collections.Generic;
using System.Linq;
using Maps.Plugins.Interfaces.Services.ServiceLocator;

namespace Maps.Plugins.Services.ServiceLocator
{
    /// <summary>
    ///     In-memory IPluginsServiceLocator: RegisterService keeps a factory per type; the first GetService (or
    ///     InitializeServices) calls it once and keeps the instance, so every later GetService returns the same object.
    /// </summary>
    public class ServiceLocator : IPluginsServiceLocator
    {
        private readonly Dictionary<Type, Func<object>> factories = new Dictionary<Type, Func<object>>();
        private readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();
        private readonly object sync = new object();

        public T GetService<T>() where T : class
        {
            lock (sync)
            {
                return GetOrCreate(typeof(T)) as T;
            }
        }

        public void RegisterService<T>(Func<object> service)
        {
            if (service == null)
            {
                throw new ArgumentNullException(nameof(service));
            }

            lock (sync)
            {
                factories[typeof(T)] = service;
                instances.Remove(typeof(T));
            }
        }

        public void InitializeServices()
        {
            lock (sync)
            {
                foreach (var type in factories.Keys.ToList())
                {
                    GetOrCreate(type);
                }
            }
        }

        private object GetOrCreate(Type type)
        {
            object instance;
            if (instances.TryGetValue(type, out instance))
            {
                return instance;
            }

            Func<object> factory;
            if (!factories.TryGetValue(type, out factory))
            {
                return null;
            }

            instance = factory();
            instances[type] = instance;
            return instance;
        }
    }
}
