// Stand-in for the host's configuration provider (Maps.Plugins.Services): records plug-in registrations; a plug-in's project folder is <ProjectFolder>/<plug-in Guid>.
using System;
using System.Collections.Generic;
using System.IO;
using Maps.Plugins.Interfaces.Services;

namespace Maps.Plugins.Services
{
    /// <summary>
    ///     The stand-in configuration provider: Register records the plug-in's name; GetPluginProjectFolder gives
    ///     &lt;ProjectFolder&gt;/&lt;plug-in Guid&gt; (the caller creates it when missing).
    /// </summary>
    public class RecordingConfigurationProvider : IConfigurationProvider
    {
        private readonly Dictionary<Guid, string> registrations = new Dictionary<Guid, string>();

        public RecordingConfigurationProvider(string projectFolder)
        {
            ProjectFolder = projectFolder;
        }

        /// <summary>The current project's folder.</summary>
        public string ProjectFolder { get; set; }

        /// <summary>The registered plug-ins and their names.</summary>
        public IReadOnlyDictionary<Guid, string> Registrations
        {
            get { return registrations; }
        }

        public void Register(Guid pluginGuid, string name)
        {
            registrations[pluginGuid] = name;
        }

        public string GetPluginProjectFolder(Guid pluginGuid)
        {
            return Path.Combine(ProjectFolder, pluginGuid.ToString());
        }
    }
}
