using System.Windows.Controls;
using Maps.Plugins.Interfaces.Controls;
using Maps.Plugins.Interfaces.Workflow;
using System;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Plugin
{
    /// <summary>
    /// Pairs a workflow step with the control shown for it.
    /// </summary>
    public class WorkflowStepControlContainer : IWorkflowStepControlContainer
    {
        /// <summary>
        /// Gets the unique identifier that identifies this plugin.
        /// </summary>
        public Guid PluginGuid { get; private set; }

        /// <summary>
        /// Gets the control that is to be rendered in the plugin UI.
        /// </summary>
        public Control Control { get; private set; }

        public IWorkflowStep Step { get; private set; }

        /// <summary>
        /// Step and control are fixed here; the private setters mean outside code can only read
        /// them.
        /// </summary>
        public WorkflowStepControlContainer(IWorkflowStep step, Control control)
        {
            Control = control;
            Step = step;
        }
    }
}
