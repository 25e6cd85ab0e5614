// Stand-in for the host's plug-in service registry (Maps.Plugins.Interfaces.Services.ServiceLocator): services registered by factory, handed out by type.
using System;

namespace Maps.Plugins.Interfaces.Services.ServiceLocator
{
    /// <summary>A registry in which a plug-in registers its own services and looks them up again.</summary>
    public interface IPluginsServiceLocator
    {
        /// <summary>The service registered for T, or null when none is.</summary>
        T GetService<T>() where T : class;

        /// <summary>Registers the factory that makes the service handed out for T.</summary>
        void RegisterService<T>(Func<object> service);

        /// <summary>Creates every registered service that was not created yet.</summary>
        void InitializeServices();
    }
}
