// Stand-in for the host's workflow panel size request (Maps.Plugins.Interfaces.Workflow).
namespace Maps.Plugins.Interfaces.Workflow
{
    /// <summary>The size a workflow asks the host to give its panel (IWorkflowService.ChangePanelSize).</summary>
    public enum RequestedWorkflowPanelSize
    {
        Default,
    }
}
