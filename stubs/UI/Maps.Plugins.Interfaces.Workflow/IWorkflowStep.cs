// Stand-in for the host's workflow step (Maps.Plugins.Interfaces.Workflow).
using System;

namespace Maps.Plugins.Interfaces.Workflow
{
    /// <summary>One step of a workflow, shown by the host in the workflow panel.</summary>
    public interface IWorkflowStep
    {
        string Name { get; }

        /// <summary>Whether the step's work is done, so the workflow may move on.</summary>
        bool IsCompleted { get; }

        event EventHandler CompletedChanged;

        /// <summary>Whether the host keeps the user from selecting the step.</summary>
        bool IsLocked { get; set; }

        event EventHandler LockedChanged;

        /// <summary>Raised when the step that follows this one may have changed.</summary>
        event EventHandler NextStepChanged;

        /// <summary>Whether the workflow passes over the step.</summary>
        bool SkipStep { get; }

        /// <summary>Asked before the workflow leaves the step; false keeps the workflow on it.</summary>
        bool RequestLeaveStep(WorkflowStepDirection direction);
    }
}
