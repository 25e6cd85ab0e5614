// Stand-in for the host's application and project manager services (Maps.Plugins.Data.Services.Notification): the open project, announced to subscribers when it changes.
using System;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;

namespace Maps.Plugins.Data.Services.Notification
{
    /// <summary>
    ///     The stand-in application service and project manager: setting CurrentProject raises CurrentProjectChanged
    ///     (the one event both interfaces declare).
    /// </summary>
    public class InMemoryApplicationService : IApplicationService, IProjectManagerService
    {
        private IProjectInfo currentProject;

        public event EventHandler CurrentProjectChanged;

        /// <summary>The open project, or null; setting it raises CurrentProjectChanged.</summary>
        public IProjectInfo CurrentProject
        {
            get
            {
                return currentProject;
            }

            set
            {
                currentProject = value;
                CurrentProjectChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsOfflineViewer { get; set; }
    }
}
