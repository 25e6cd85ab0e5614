/*
 * Adapts a SectionPreviewStep for a WPF view. Read-only properties forward the step's state, and
 * events from the step and the lock service become PropertyChanged and CanExecuteChanged
 * notifications. Six commands call into the step, each guarded by a can-execute check that
 * combines the step's state with the system lock. The target-section text follows the selected
 * section until a template section preview exists; after that, only template-preview changes
 * update it.
 */
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Services;
using Maps.Plugins.ViewModels;
using System.Linq;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.ViewModels.Workflow
{
    public class SectionPreviewStepViewModel : ViewModelBase
    {
        private readonly SectionPreviewStep step; 
        public IMapsCommand AcquireRemainingPreviewsCommand { get; }
        public IMapsCommand CenterViewOnSectionCommand { get; }
        public IMapsCommand CreateSectionPreviewCommand { get; }
        public IMapsCommand ResetPreviewsCommand { get; }
        public IMapsCommand AcquireSectionPreviewCommand { get; }
        public IMapsCommand ResetSectionPreviewCommand { get; }
        private readonly ISystemLockService systemLockService;

        public double AllPreviewsProgress
        {
            get
            {
                return step.AllPreviewsProgress;
            }
        }

        public bool IsRunning
        {
            get
            {
                return step.IsRunning;
            }
        }

        public bool FirstSectionPreviewCompleted
        {
            get
            {
                return step.FirstSectionPreviewCompleted;
            }
        }
        public bool AllSectionPreviewsCompleted
        {
            get
            {
                return step.AllPreviewsCompleted;
            }
        }

        public bool CanAcquirePreviews
        {
            get
            {
                return step.CanAcquirePreviews;
            }
        }

        /// <summary>
        /// Read live from the lock service on each query.
        /// </summary>
        public bool IsToolLocked
        {
            get
            {
                return systemLockService.IsLocked;
            }
        }

        private string selectedSectionText;
        public string SelectedSectionText
        {
            get
            {
                return selectedSectionText;
            }
            set
            {
                selectedSectionText = value;
                OnPropertyChanged(nameof(SelectedSectionText));
            }
        }

        public SectionPreviewStepViewModel(SectionPreviewStep step, ISystemLockService systemLockService)
        {
            this.step = step;
            this.systemLockService = systemLockService;
            // These handlers read the command properties when they run, and the commands are
            // assigned further down this constructor, so the step and the lock service must not
            // raise these events before construction finishes.
            this.step.AllPreviewsProgressChanged += (sender, args) => OnPropertyChanged(nameof(AllPreviewsProgress));
            this.step.IsRunningChanged += (sender, args) => OnPropertyChanged(nameof(IsRunning));
            // A lock change can flip every guard that reads IsToolLocked, so these commands
            // re-query CanExecute.
            systemLockService.IsLockedChanged += (sender, args) =>
            {
                AcquireSectionPreviewCommand.RaiseCanExecuteChanged();
                AcquireRemainingPreviewsCommand.RaiseCanExecuteChanged();
                CenterViewOnSectionCommand.RaiseCanExecuteChanged();
                ResetSectionPreviewCommand.RaiseCanExecuteChanged();
                ResetPreviewsCommand.RaiseCanExecuteChanged();
            };

            this.step.TemplateSectionPreviewChanged += (sender, args) => UpdateTargetSectionText();
            // Completing the first section preview changes the guards that depend on
            // FirstSectionPreviewCompleted or on the template preview's acquisition state, so
            // those commands re-query, and the property is raised for bindings.
            this.step.FirstSectionPreviewCompletedChanged += (sender, args) => {
                AcquireSectionPreviewCommand.RaiseCanExecuteChanged();
                CreateSectionPreviewCommand.RaiseCanExecuteChanged();
                AcquireRemainingPreviewsCommand.RaiseCanExecuteChanged();
                ResetSectionPreviewCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(nameof(FirstSectionPreviewCompleted));
            };
            this.step.AllPreviewsCompletedChanged += (sender, args) => ResetPreviewsCommand.RaiseCanExecuteChanged();
            // CreateSectionPreviewCommand is raised again here because CheckIfASectionIsSelected
            // skips its own raises once a template preview exists.
            this.step.SelectedSectionChanged += (sender, args) =>
            {
                CheckIfASectionIsSelected();
                CreateSectionPreviewCommand.RaiseCanExecuteChanged();
            };

            // Guards are re-evaluated when the handlers above, or CheckIfASectionIsSelected, raise
            // CanExecuteChanged.
            AcquireRemainingPreviewsCommand = new MapsCommand(_ => step.AcquireRemainingPreviews(), CanAcquireRemainingPreviews, nameof(AcquireRemainingPreviewsCommand), false);
            CreateSectionPreviewCommand = new MapsCommand(_ => step.CreateTemplateSectionPreview(), CanCreateSectionPreview, nameof(CreateSectionPreviewCommand), false);
            CenterViewOnSectionCommand = new MapsCommand(_ => step.CenterViewOnSection(), () => { return !IsToolLocked && step.SelectedSection != null; }, nameof(CenterViewOnSectionCommand), false);
            ResetPreviewsCommand = new MapsCommand(_ => step.DeletePreviews(), CanResetPreviews, nameof(ResetPreviewsCommand), false);
            AcquireSectionPreviewCommand = new MapsCommand(_ => step.AcquireSectionPreview(), () => CanAcquireSectionPreview(), nameof(AcquireSectionPreviewCommand), false);
            ResetSectionPreviewCommand = new MapsCommand(_ => step.ResetSectionPreview(), CanResetSectionPreview, nameof(ResetSectionPreviewCommand), false);

            // Must run after the commands exist, because it raises CanExecuteChanged on three of
            // them; it sets the initial prompt or target text.
            CheckIfASectionIsSelected();
        }


        /// <summary>
        /// Requires no lock and a selected section. In addition, either no template preview exists
        /// yet, or the existing one is not fully acquired and the current section is not linked to
        /// the template layer. For example, a fully acquired template preview always blocks this
        /// command.
        /// </summary>
        private bool CanCreateSectionPreview()
        {
            return !IsToolLocked && step.SelectedSection != null && (step.TemplateSectionPreview == null ||
                 (!step.TemplateSectionPreview.AllTilesAreAcquired && !step.IsCurrentSectionLinkedToTemplateLayer()));
        }

        /// <summary>
        /// Leaves the previous text in place when no section is selected.
        /// </summary>
        private void UpdateTargetSectionText()
        {
            if (step.SelectedSection == null)
            {
                return;
            }
            SelectedSectionText = "Target Section: " + step.SelectedSection.DisplayName;
        }

        private void CheckIfASectionIsSelected()
        {
            // Once a template preview exists, UpdateTargetSectionText owns the text, so selection
            // changes neither rewrite it nor raise the three commands below.
            if (step.TemplateSectionPreview != null)
            {
                return;
            }
            if (step.SelectedSection != null)
            {
                SelectedSectionText = "Target Section: " + step.SelectedSection.DisplayName;
            }
            else
            {
                SelectedSectionText = "Please select a section in the viewer to continue.";
            }
            CenterViewOnSectionCommand.RaiseCanExecuteChanged();
            CreateSectionPreviewCommand.RaiseCanExecuteChanged();
            AcquireSectionPreviewCommand.RaiseCanExecuteChanged();
        }
        /// <summary>
        /// True when at least one remaining preview has acquired tiles; an empty RemainingPreviews
        /// gives false.
        /// </summary>
        private bool CanResetPreviews()
        {
            return step.RemainingPreviews.Any(p => p.HasAcquiredTiles);
        }
        private bool CanAcquireRemainingPreviews()
        {
            return FirstSectionPreviewCompleted && !AllSectionPreviewsCompleted && !IsToolLocked;
        }

        /// <summary>
        /// The template preview can be reset only while RemainingPreviews is empty. For example, a
        /// template with tiles and three remaining previews cannot be reset here.
        /// </summary>
        private bool CanResetSectionPreview()
        {
            return step.TemplateSectionPreview != null && step.TemplateSectionPreview.HasAcquiredTiles && step.RemainingPreviews.Count == 0;
        }

        /// <summary>
        /// Requires that the step permits acquisition, no run is in progress, the tool is unlocked,
        /// and a template preview exists with tiles still to acquire.
        /// </summary>
        private bool CanAcquireSectionPreview()
        {
            return CanAcquirePreviews && !IsRunning && !IsToolLocked && step.TemplateSectionPreview != null && !step.TemplateSectionPreview.AllTilesAreAcquired;
        }
    }
}
