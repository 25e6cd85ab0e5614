using System;
using Maps.Common.Services;
using Maps.Plugins.Interfaces.Services.ServiceLocator;
using Maps.Plugins.Services.ServiceLocator;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.ServiceLocator
{
    public static class ATServices
    {
        private static readonly IPluginsServiceLocator defaultProvider = new Maps.Plugins.Services.ServiceLocator.ServiceLocator();
        private static Func<IPluginsServiceLocator> locationProvider;

        private static IPluginsServiceLocator Current
        {
            get
            {
                if (locationProvider == null)
                {
                    return defaultProvider;
                }

                return locationProvider();
            }
        }
        public static T GetService<T>() where T : class
        {
            return Current.GetService<T>();
        }

        public static void RegisterService<T>(Func<object> service)
        {
            Current.RegisterService<T>(service);
        }

        public static void InitializeServices()
        {
            Current.InitializeServices();
        }

        public static void SetLocationProvider(Func<IPluginsServiceLocator> locationProvider)
        {
            ATServices.locationProvider = locationProvider;
        }
    }
}
