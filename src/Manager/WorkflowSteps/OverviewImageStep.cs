/*
 * Marks the overview imaging step of the array-tomography workflow as completed unconditionally.
 * The workflow is passed to the base constructor and also assigned to the inherited field again.
 */
using System.Linq;
using System.Windows;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Maps.Common.Services;
using Maps.Logging.LogHelper;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;
using Maps.Plugins.ViewModels.ViewModels;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.ServiceLocator;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Workflow;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps
{
    public class OverviewImageStep : ArrayTomoWorkflowStep
    {
        public OverviewImageStep(IArrayTomoWorkflow workflow) : base("Overview Imaging", workflow)
        {
            this.workflow = workflow;
        }

        /// <summary>
        /// Unlike the section steps, this step never checks layers or sections before reporting
        /// completion.
        /// </summary>
        public override void DetermineStepState()
        {
            IsCompleted = true; //we can always move on to collection from here, so should always be valid
        }
    }
}
