// Stand-in for the host's step change event arguments (Maps.Plugins.Interfaces.Workflow).
using System;

namespace Maps.Plugins.Interfaces.Workflow
{
    /// <summary>Raised with IWorkflow.CurrentStepChanged: the direction the workflow moved in.</summary>
    public class StepChangedEventArgs : EventArgs
    {
        public StepChangedEventArgs(WorkflowStepDirection direction)
        {
            Direction = direction;
        }

        public WorkflowStepDirection Direction { get; }
    }
}
