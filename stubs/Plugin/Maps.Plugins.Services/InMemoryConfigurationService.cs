// Stand-in for the host's settings service (Maps.Plugins.Services): holds one settings object per type, set by the host or a test.
using System;
using System.Collections.Generic;
using Maps.Plugins.Interfaces.Services;
using Rendario.Applications.Perseus.Interfaces;

namespace Maps.Plugins.Services
{
    /// <summary>The stand-in settings service: GetSettings&lt;T&gt; returns what SetSettings&lt;T&gt; stored (null when nothing was); the host's stitching settings are there from the start.</summary>
    public class InMemoryConfigurationService : IConfigurationService
    {
        private readonly Dictionary<Type, object> settings = new Dictionary<Type, object>
        {
            { typeof(IStitchingSettings), new StitchingSettings() },
        };

        /// <summary>Stores the settings handed out for T.</summary>
        public void SetSettings<T>(T value) where T : class
        {
            settings[typeof(T)] = value;
        }

        public T GetSettings<T>() where T : class
        {
            object value;
            return settings.TryGetValue(typeof(T), out value) ? (T)value : null;
        }
    }
}
