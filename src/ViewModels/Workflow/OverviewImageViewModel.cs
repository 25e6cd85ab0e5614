/*
 * Wraps an overview image step for its view; it only keeps the step and exposes no properties or
 * commands.
 */
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.ViewModels.Workflow
{
    public class OverviewImageViewModel : BaseWorkflowStepViewModel
    {
        private OverviewImageStep step;

        public OverviewImageViewModel(OverviewImageStep step)
        {
            this.step = step;
        }
    }
}
