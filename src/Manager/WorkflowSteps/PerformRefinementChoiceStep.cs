using System;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Workflow;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps
{
    public class PerformRefinementChoiceStep : ArrayTomoWorkflowStep
    {
        public bool SkipRefinement
        {
            get
            {
                return workflow.SkipRefinementProcess;
            }
            set
            {
                if (workflow.SkipRefinementProcess != value)
                {
                    workflow.SkipRefinementProcess = value;
                    TriggerChange(SkipRefinementChanged);
                }
            }
        }
        public event EventHandler SkipRefinementChanged;

        public PerformRefinementChoiceStep(IArrayTomoWorkflow workflow) : base("Perform Position Refinement", workflow)
        {
            IsCompleted = true;
        }
    }
}
