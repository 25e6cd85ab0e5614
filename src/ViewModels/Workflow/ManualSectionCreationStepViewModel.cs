/*
 * Binds the manual section creation step to its view. Two option flags write straight through to
 * the step. These flags and the section-defined state are re-announced to the view only when the
 * step raises its matching change events. Three commands forward, without arguments, to the step's
 * define-region, manual-place and auto-place actions.
 */
using System.Windows.Input;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps;
using Maps.Plugins.ViewModels;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.ViewModels.Workflow
{
    public class ManualSectionCreationStepViewModel : BaseWorkflowStepViewModel
    {
        private readonly ManualSectionCreationStep step;

        public ICommand DefineSectionRegionCommand { get; }
        public ICommand ManuallyPlaceSectionCommand { get; }
        
        public ICommand AutoPlaceSectionCommand { get; }
        
        /// <summary>
        /// The setter does not raise PropertyChanged itself; the view is told through the
        /// UseRotationalExtrapolationChanged handler in the constructor.
        /// </summary>
        public bool UseRotationalExtrapolation
        {
            get { return step.UseRotationalExtrapolation; }
            set { step.UseRotationalExtrapolation = value; }
        }

        /// <summary>
        /// Same write-through pattern as UseRotationalExtrapolation, refreshed by
        /// SnapViewOnCreationChanged.
        /// </summary>
        public bool SnapViewOnCreation
        {
            get { return step.SnapViewOnCreation; }
            set { step.SnapViewOnCreation = value; }
        }

        /// <summary>
        /// Read-only here: only the step can change it, and the view hears of it through
        /// SectionDefinedChanged.
        /// </summary>
        public bool SectionDefined
        {
            get { return step.SectionDefined; }
        }

        public ManualSectionCreationStepViewModel(ManualSectionCreationStep step)
        {
            this.step = step;

            this.step.UseRotationalExtrapolationChanged += (sender, args) =>
            {
                OnPropertyChanged("UseRotationalExtrapolation");
            };
            
            this.step.SnapViewOnCreationChanged += (sender, args) =>
            {
                OnPropertyChanged("SnapViewOnCreation");
            };
            
            this.step.SectionDefinedChanged += (sender, args) =>
            {
                OnPropertyChanged("SectionDefined");
            };
            
            // These commands ignore their parameter and just call the step.
            DefineSectionRegionCommand = new MapsCommand(_ => step.DefineSectionRegion(), "DefineSectionRegionCommand");
            
            ManuallyPlaceSectionCommand = new MapsCommand(_ => step.ManuallyPlaceSection(), "ManuallyPlaceSectionCommand");
            
            AutoPlaceSectionCommand = new MapsCommand(_ => step.AutoPlaceSection(), "AutoPlaceSectionCommand");
        }
    }
}
