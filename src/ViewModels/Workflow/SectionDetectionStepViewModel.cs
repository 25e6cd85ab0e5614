/*
 * Shows whether the section detection step is in auto or manual mode and lets the view switch
 * options. Both flags are read-only here and are refreshed only by the step's own change events.
 */
using System.Windows.Input;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps;
using Maps.Plugins.ViewModels;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.ViewModels.Workflow
{
    public class SectionDetectionStepViewModel : BaseWorkflowStepViewModel
    {
        private SectionDetectionModeStep step;
        
        public ICommand SelectOptionCommand { get; set; }

        public bool IsAutoMode
        {
            get { return step.IsAutoMode; }
        }

        public bool IsManualMode
        {
            get { return step.IsManualMode; }
        }

        public SectionDetectionStepViewModel(SectionDetectionModeStep step)
        {
            this.step = step;
            
            this.step.IsAutoModeChanged += (sender, args) =>
            {
                OnPropertyChanged("IsAutoMode");
            };
            
            this.step.IsManualModeChanged += (sender, args) =>
            {
                OnPropertyChanged("IsManualMode");
            };
            
            // The command parameter goes to ChangeOption unchanged, so the view decides which
            // option value it sends.
            SelectOptionCommand = new MapsCommand(step.ChangeOption, "SelectOptionCommand");
        }
    }
}
