// Stand-in for the host's workflow service (Maps.Plugins.Interfaces.Services): the workflows it offers and the one running.
using System;
using Maps.Plugins.Interfaces.Workflow;

namespace Maps.Plugins.Interfaces.Services
{
    /// <summary>Holds the workflows plug-ins offer and knows which one runs.</summary>
    public interface IWorkflowService
    {
        /// <summary>The running workflow, or null.</summary>
        IWorkflow CurrentWorkflow { get; }

        /// <summary>Raised when the running workflow has ended.</summary>
        event EventHandler WorkflowEnded;

        void AddWorkflow(IWorkflow workflow);

        void ChangePanelSize(RequestedWorkflowPanelSize size);
    }
}
