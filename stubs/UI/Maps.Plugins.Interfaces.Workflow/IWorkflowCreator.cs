// Stand-in for the host's workflow creator (Maps.Plugins.Interfaces.Workflow), handed to IWorkflowFactory.InitializeWorkflows.
namespace Maps.Plugins.Interfaces.Workflow
{
    /// <summary>What the host hands a workflow factory to build workflows with (src uses none of it).</summary>
    public interface IWorkflowCreator
    {
    }
}
