/*
 * Exposes an adjust-found-sections step to its view. The view gets a found-section count that
 * follows the step's change event, a command that asks the step to add a section, and a lazily
 * built section hopper view model.
 */
using System.Windows.Input;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps;
using Maps.Plugins.ViewModels;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.ViewModels.Workflow
{
    public class AdjustFoundSectionsStepViewModel : BaseWorkflowStepViewModel
    {
        private AdjustFoundSectionsStep step;
        private SectionHopperViewModel sectionHopperViewModel;

        public ICommand AddSectionCommand { get; set; }

        public int FoundSectionCount
        {
            get { return step.FoundSectionCount; }
        }

        /// <summary>
        /// Created on first read and the same instance is returned afterwards.
        /// </summary>
        public SectionHopperViewModel SectionHopperViewModel { get { return sectionHopperViewModel ??= new SectionHopperViewModel(); } }

        public AdjustFoundSectionsStepViewModel(AdjustFoundSectionsStep step)
        {
            this.step = step;

            // The count has no setter, so this relay is the only way the view learns that it
            // changed.
            this.step.FoundSectionCountChanged += (sender,  args) =>
            {
                OnPropertyChanged("FoundSectionCount");
            };
            
            AddSectionCommand = new MapsCommand(_ => step.AddSection(), "AddSectionCommand");
        }
    }
}
