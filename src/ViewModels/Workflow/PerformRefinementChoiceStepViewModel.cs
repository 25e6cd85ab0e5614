/*
 * Mirrors the step's skip-refinement flag for the view and offers a command that sets the flag
 * from a command parameter. The binding is refreshed by the step's change event.
 */
using System.Windows.Input;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps;
using Maps.Plugins.ViewModels;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.ViewModels.Workflow
{
    public class PerformRefinementChoiceStepViewModel : BaseWorkflowStepViewModel
    {
        private PerformRefinementChoiceStep step;
        
        public bool SkipRefinement
        {
            get
            {
                return step.SkipRefinement;
            }
            // Does not raise PropertyChanged; the handler on the step's SkipRefinementChanged does
            // that.
            set
            {
                step.SkipRefinement = value;
            }
        }
        public ICommand ChangeSkipRefinementCommand { get; }

        public PerformRefinementChoiceStepViewModel(PerformRefinementChoiceStep step)
        {
            this.step = step;

            this.step.SkipRefinementChanged += (sender, args) =>
            {
                OnPropertyChanged("SkipRefinement");
            };
            
            ChangeSkipRefinementCommand = new MapsCommand(ChangeSkipRefinement, "ChangeSkipRefinementCommand");
        }

        /// <summary>
        /// The parameter must be a boxed bool, because a null or any other type makes the unboxing
        /// cast throw. Example: a parameter of true sets SkipRefinement to true.
        /// </summary>
        private void ChangeSkipRefinement(object parameter)
        {
            var skipRefinement = (bool) parameter;

            SkipRefinement = skipRefinement;
        }
    }
}
