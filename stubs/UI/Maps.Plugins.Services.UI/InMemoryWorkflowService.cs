// Stand-in for the host's workflow service (Maps.Plugins.Services.UI): keeps the workflows plug-ins add, and starts and
// ends one the way the host's workflow panel does. Events fire synchronously.
using System;
using System.Collections.Generic;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Workflow;

namespace Maps.Plugins.Services.UI
{
    /// <summary>An in-memory workflow service: a list of workflows and the one running.</summary>
    public class InMemoryWorkflowService : IWorkflowService
    {
        private readonly List<IWorkflow> workflows = new List<IWorkflow>();

        /// <summary>The workflows added so far.</summary>
        public IList<IWorkflow> Workflows => workflows.AsReadOnly();

        public IWorkflow CurrentWorkflow { get; private set; }

        public event EventHandler WorkflowEnded;

        public void AddWorkflow(IWorkflow workflow)
        {
            if (workflow == null)
            {
                throw new ArgumentNullException(nameof(workflow));
            }

            if (!workflows.Contains(workflow))
            {
                workflows.Add(workflow);
            }
        }

        public void ChangePanelSize(RequestedWorkflowPanelSize size)
        {
        }

        /// <summary>
        /// What the user's Start does: ends (interrupts) a running workflow, makes this one current, then calls its
        /// StartWorkflow. When the workflow raises WorkflowFinished the service ends it.
        /// </summary>
        public void StartWorkflow(IWorkflow workflow)
        {
            if (workflow == null)
            {
                throw new ArgumentNullException(nameof(workflow));
            }

            if (CurrentWorkflow != null)
            {
                EndWorkflow(true);
            }

            AddWorkflow(workflow);
            CurrentWorkflow = workflow;
            workflow.WorkflowFinished += OnWorkflowFinished;
            workflow.StartWorkflow();
        }

        /// <summary>What the user's Stop (interrupt true) or the end of the last step (false) does.</summary>
        public void EndWorkflow(bool interrupt)
        {
            var workflow = CurrentWorkflow;
            if (workflow == null)
            {
                return;
            }

            workflow.WorkflowFinished -= OnWorkflowFinished;
            workflow.EndWorkflow(interrupt);
            CurrentWorkflow = null;
            WorkflowEnded?.Invoke(this, EventArgs.Empty);
        }

        private void OnWorkflowFinished(object sender, EventArgs e)
        {
            if (ReferenceEquals(sender, CurrentWorkflow))
            {
                EndWorkflow(false);
            }
        }
    }
}
