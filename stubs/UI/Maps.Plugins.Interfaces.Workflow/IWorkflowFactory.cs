// Stand-in for the host's workflow factory (Maps.Plugins.Interfaces.Workflow): a plug-in that offers workflows.
using System.Collections.Generic;

namespace Maps.Plugins.Interfaces.Workflow
{
    /// <summary>A plug-in that offers workflows to the host.</summary>
    public interface IWorkflowFactory
    {
        IList<IWorkflow> GetWorkflows();

        void InitializeWorkflows(IWorkflowCreator creator);
    }
}
