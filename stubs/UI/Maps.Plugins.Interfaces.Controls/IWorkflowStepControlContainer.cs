// Stand-in for the host's workflow step panel (Maps.Plugins.Interfaces.Controls): the control the host shows for a step.
using Maps.Plugins.Interfaces.Tools;
using Maps.Plugins.Interfaces.Workflow;

namespace Maps.Plugins.Interfaces.Controls
{
    /// <summary>Pairs a workflow step with the control the host shows while the step is current.</summary>
    public interface IWorkflowStepControlContainer : IControl
    {
        IWorkflowStep Step { get; }
    }
}
