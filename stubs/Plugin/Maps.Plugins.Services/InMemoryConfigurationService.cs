// Stand-in for the host's settings service (Maps.Plugins.Services): holds one settings object per type.
using System;
using System.Collections.Generic;
using Maps.Plugins.Interfaces.Services;
using Rendario.Applications.Perseus.Interfaces;

namespace Maps.Plugins.Services
{
    /// <summary>The stand-in settings service: GetSettings&lt;T&gt; returns the host's stitching settings for IStitchingSettings, null for any other T.</summary>
    public class InMemoryConfigurationService : IConfigurationService
    {
        private readonly Dictionary<Type, object> settings = new Dictionary<Type, object>
        {
            { typeof(IStitchingSettings), new StitchingSettings() },
        };

        public T GetSettings<T>() where T : class
        {
            object value;
            return settings.TryGetValue(typeof(T), out value) ? (T)value : null;
        }
    }
}
