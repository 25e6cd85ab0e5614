/*
 * Adapts a SectionRefinementStep for a WPF view. Most properties forward the step's state, and the
 * Can* flags combine that state into enablement rules. Each step event is mapped to
 * PropertyChanged for every property derived from it. Thirteen commands call straight into the
 * step, except the reset, which also refreshes CanStartRefinement, and the animation toggle, which
 * this class handles itself. Result browsing uses the step's zero-based index plus a one-based,
 * clamped TagetSectionIndex. While animation is on, a 100 ms timer steps that index in a loop. The
 * current result and target images are cached here from the step's image-changed event.
 */
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps.Refinement;
using Maps.Plugins.Interfaces;
using Maps.Plugins.ViewModels;
using System;
using System.Timers;
using System.Windows.Media.Imaging;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.ViewModels.Workflow
{
    public class SectionRefinementStepViewModel : ViewModelBase
    {
        private readonly SectionRefinementStep step;
        /// <summary>
        /// Started and stopped only by TogglePlayResults, and disposed in OnDispose.
        /// </summary>
        private readonly Timer animationTimer;
        private bool animationPlaying;
        /// <summary>
        /// Set from CurrentRefinementResultImageChanged rather than read from the step, so they
        /// change only when that event fires.
        /// </summary>
        private BitmapSource refinementResultImage;
        private BitmapSource refinementTargetImage;

        public BitmapSource RefinementTemplateImage
        {
            get
            {
                return step.RefinementTemplateImage;
            }
        }

        public ISectionRefinementData SectionRefinementData
        {
            get
            {
                return step.SelectedRefinementSection;
            }
        }

        /// <summary>
        /// Grabbing a new pattern image is blocked during a manual adjustment or a running
        /// refinement.
        /// </summary>
        public bool CanGrabPatternImage
        {
            get
            {
                return !AdjustmentInProgress && !step.RefinementIsRunning;
            }
        }

        /// <summary>
        /// RefinementProgress is scaled to percent, so 100.0 means the step reported 1.0. A
        /// finished refinement cannot be started again until it is reset.
        /// </summary>
        public bool CanStartRefinement
        {
            get
            {
                return !AdjustmentInProgress &&
                    RefinementTemplateImage != null &&
                    !step.RefinementIsRunning &&
                    RefinementProgress != 100.0;
            }
        }

        /// <summary>
        /// Reset needs a template image, no adjustment or run in progress, and a run recorded by
        /// the step's RefinementHasRun flag.
        /// </summary>
        public bool CanResetRefinement
        {
            get
            {
                return RefinementTemplateImage != null &&
                    !AdjustmentInProgress &&
                    !RefinementIsRunning &&
                    step.RefinementHasRun;
            }
        }

        /// <summary>
        /// With no selected section the null-conditional gives null, which is not
        /// MarkedForDeletion, so the result is false.
        /// </summary>
        public bool SectionMarkedForDeletion
        {
            get
            {
                return SectionRefinementData?.State == RefinementState.MarkedForDeletion;
            }
        }

        public bool HasRefinementRunAtAll
        {
            get
            {
                return step.RefinementHasRun;
            }
        }

        public bool AdjustmentInProgress
        {
            get
            {
                return step.AdjustmentInProgress;
            }
        }

        public bool CanAdjustSection
        {
            get
            {
                return !AdjustmentInProgress && step.SelectedRefinementSection != null;
            }
        }
        public bool RefinementIsRunning
        {
            get
            {
                return step.RefinementIsRunning;
            }
        }

        /// <summary>
        /// The step reports progress as a fraction; for example, 0.375 becomes 37.5 here.
        /// </summary>
        public double RefinementProgress
        {
            get
            {
                return step.RefinementProgress * 100.0;
            }
        }
        /// <summary>
        /// Truncates rather than rounds, so 37.5 shows as "37 %" and 99.9 as "99 %". The number is
        /// formatted with the current culture.
        /// </summary>
        public string RefinementProgressUserFriendly
        {
            get
            {
                return Math.Truncate(RefinementProgress).ToString() + " %";
            }
        }

        /// <summary>
        /// Compares the raw fraction with exactly 1.0, the same condition as RefinementProgress
        /// reaching 100.0.
        /// </summary>
        public bool CanApplyRefinementResults
        {
            get
            {
                return !RefinementIsRunning && !AdjustmentInProgress && step.RefinementProgress == 1.0;
            }
        }

        public int TotalSectionCount
        {
            get
            {
                return step.TotalSectionCount;
            }
        }

        /// <summary>
        /// The highest zero-based index; for example, 31 sections give a slider range of 0 to 30.
        /// </summary>
        public int MaxValueForSlider
        {
            get
            {
                return step.TotalSectionCount - 1;
            }
        }
        /// <summary>
        /// Keeps the tick count near 50. A maximum of 30 gives a step of 1.0; a maximum of 200
        /// gives 200 / 50.0 = 4.0, which is 50 intervals.
        /// </summary>
        public double TickFrequency
        {
            get
            {
                if (MaxValueForSlider <= 50)
                {
                    return 1.0;
                }
                else
                {
                    return MaxValueForSlider / 50.0;
                }
            }
        }

        public int CurrentRefinementResultImageIndex
        {
            get
            {
                return step.CurrentRefinementResultImageIndex;
            }
            set
            {
                // Writes through to the step only when the value changes, and raises both index
                // properties because TagetSectionIndex is derived from the same value.
                if (step.CurrentRefinementResultImageIndex != value)
                {
                    step.CurrentRefinementResultImageIndex = value;
                    OnPropertyChanged(nameof(CurrentRefinementResultImageIndex));
                    OnPropertyChanged(nameof(TagetSectionIndex));
                }
            }
        }
        /// <summary>
        /// One-based view of the step's zero-based index; for example, index 4 is shown as 5.
        /// </summary>
        public int TagetSectionIndex
        {
            get
            {
                return step.CurrentRefinementResultImageIndex + 1;
            }
            set
            {
                // Clamps to 1..TotalSectionCount before converting. With 10 sections, 0 becomes 1
                // (index 0) and 15 becomes 10 (index 9).
                if (value <= 0)
                {
                    value = 1;
                }
                else if (value > TotalSectionCount)
                {
                    value = TotalSectionCount;
                }
                // The animation timer also writes through this setter; the equality check keeps an
                // unchanged value from raising notifications.
                if (step.CurrentRefinementResultImageIndex != value - 1)
                {
                    step.CurrentRefinementResultImageIndex = value - 1;
                    OnPropertyChanged(nameof(CurrentRefinementResultImageIndex));
                    OnPropertyChanged(nameof(TagetSectionIndex));
                }
            }

        }

        /// <summary>
        /// Backed by animationPlaying. TogglePlayResults starts or stops the timer and then flips
        /// this flag.
        /// </summary>
        public bool Animating
        {
            get
            {
                return animationPlaying;
            }
            set
            {
                animationPlaying = value;
                OnPropertyChanged(nameof(Animating));
            }
        }
        public BitmapSource RefinementResultImage
        {
            get
            {
                return refinementResultImage;
            }
            set
            {
                refinementResultImage = value;
                OnPropertyChanged(nameof(RefinementResultImage));
            }
        }

        public BitmapSource RefinementTargetImage
        {
            get
            {
                return refinementTargetImage;
            }
            set
            {
                refinementTargetImage = value;
                OnPropertyChanged(nameof(RefinementTargetImage));
            }
        }


        public IMapsCommand BringViewToSectionCommand { get; }
        public IMapsAsyncCommand GrabPatternImageCommand { get; }
        public IMapsAsyncCommand RunRefinementCommand { get; }
        public IMapsCommand StopSectionRefinementCommand { get; }
        public IMapsCommand ResetRefinementResultsCommand { get; }
        public IMapsCommand AdjustCurrentSectionPlacementCommand { get; }
        public IMapsCommand SaveAdjustmentCommand { get; }
        public IMapsAsyncCommand SaveAdjustmentAndContinueCommand { get; }
        public IMapsCommand CancelAdjustmentCommand { get; }
        public IMapsCommand MarkSectionForDeletionCommand { get; }
        public IMapsCommand RestoreSectionCommand { get; }
        public IMapsCommand ApplyRefinementResultsCommand { get; }
        public IMapsCommand TogglePlayResultAnimationCommand { get; }
        /// <summary>
        /// No can-execute delegate is passed to these commands. The Can* properties above hold the
        /// matching conditions, and the step handlers below refresh them.
        /// </summary>
        public SectionRefinementStepViewModel(SectionRefinementStep step)
        {
            this.step = step;

            BringViewToSectionCommand = new MapsCommand(_ => step.BringViewToFirstSection(), nameof(BringViewToSectionCommand), false);
            GrabPatternImageCommand = new MapsAsyncCommand(_ => step.GrabPatternImage(), nameof(GrabPatternImageCommand), false);
            RunRefinementCommand = new MapsAsyncCommand(_ => step.RunRefinement(), nameof(RunRefinementCommand), false);
            StopSectionRefinementCommand = new MapsCommand(_ => step.StopRefinement(), nameof(StopSectionRefinementCommand), false);
            // Raises CanStartRefinement directly after the step resets its results.
            ResetRefinementResultsCommand = new MapsCommand(_ =>
            {
                step.ResetAllRefinementResults();
                OnPropertyChanged(nameof(CanStartRefinement));
            }, nameof(ResetRefinementResultsCommand), false);
            AdjustCurrentSectionPlacementCommand = new MapsCommand(_ => step.AdjustSectionPlacement(), nameof(AdjustCurrentSectionPlacementCommand), false);
            SaveAdjustmentCommand = new MapsCommand(_ => step.SaveAdjustment(), nameof(SaveAdjustmentCommand), false);
            SaveAdjustmentAndContinueCommand = new MapsAsyncCommand(_ => step.SaveAdjustmentAndContinue(), nameof(SaveAdjustmentAndContinueCommand), false);
            CancelAdjustmentCommand = new MapsCommand(_ => step.CancelAdjustment(), nameof(CancelAdjustmentCommand), false);
            MarkSectionForDeletionCommand = new MapsCommand(_ => step.MarkSectionForDeletion(), nameof(MarkSectionForDeletionCommand), false);
            RestoreSectionCommand = new MapsCommand(_ => step.RestoreSection(), nameof(RestoreSectionCommand), false);
            ApplyRefinementResultsCommand = new MapsCommand(_ => step.ApplyRefinementResults(), nameof(ApplyRefinementResultsCommand), false);
            TogglePlayResultAnimationCommand = new MapsCommand(_ => TogglePlayResults(), nameof(TogglePlayResultAnimationCommand), false);

            // Each handler raises every property whose getter reads the changed step value. A new
            // derived property must be added to the matching handler, or its bindings will not
            // update.
            this.step.RefinementTemplateImageChanged += (sender, args) =>
            {
                OnPropertyChanged(nameof(RefinementTemplateImage));
                OnPropertyChanged(nameof(CanStartRefinement));
                OnPropertyChanged(nameof(CanResetRefinement));
            };
            this.step.RefinementIsRunningChanged += (sender, args) =>
            {
                OnPropertyChanged(nameof(RefinementIsRunning));
                OnPropertyChanged(nameof(CanStartRefinement));
                OnPropertyChanged(nameof(CanResetRefinement));
                OnPropertyChanged(nameof(CanApplyRefinementResults));
                OnPropertyChanged(nameof(CanGrabPatternImage));
            };
            this.step.SelectedRefinementSectionChanged += (sender, args) =>
            {
                OnPropertyChanged(nameof(SectionRefinementData));
                OnPropertyChanged(nameof(CanAdjustSection));
                OnPropertyChanged(nameof(SectionMarkedForDeletion));
            };
            this.step.RefinementProgressChanged += (sender, args) =>
            {
                OnPropertyChanged(nameof(RefinementProgress));
                OnPropertyChanged(nameof(CanStartRefinement));
                OnPropertyChanged(nameof(CanApplyRefinementResults));
                OnPropertyChanged(nameof(RefinementProgressUserFriendly));
            };
            this.step.AdjustmentInProgressChanged += (sender, args) =>
            {
                OnPropertyChanged(nameof(AdjustmentInProgress));
                OnPropertyChanged(nameof(CanStartRefinement));
                OnPropertyChanged(nameof(CanAdjustSection));
                OnPropertyChanged(nameof(CanResetRefinement));
                OnPropertyChanged(nameof(CanApplyRefinementResults));
                OnPropertyChanged(nameof(CanGrabPatternImage));
                OnPropertyChanged(nameof(SectionMarkedForDeletion));
            };
            // Whether refinement has run can affect the section count and current index, so the
            // slider range, tick spacing and both index properties are refreshed together.
            this.step.RefinementHasRunChanged += (sender, args) =>
            {
                OnPropertyChanged(nameof(CanResetRefinement));
                OnPropertyChanged(nameof(CanApplyRefinementResults));
                OnPropertyChanged(nameof(CanStartRefinement));
                OnPropertyChanged(nameof(TotalSectionCount));
                OnPropertyChanged(nameof(MaxValueForSlider));
                OnPropertyChanged(nameof(TickFrequency));
                OnPropertyChanged(nameof(CurrentRefinementResultImageIndex));
                OnPropertyChanged(nameof(TagetSectionIndex));
                OnPropertyChanged(nameof(HasRefinementRunAtAll));

                // When the step reports that refinement has not run, a playing animation is
                // stopped. It goes through the same toggle the command uses, which also clears
                // Animating.
                if (!HasRefinementRunAtAll)
                {
                    if (Animating)
                    {
                        TogglePlayResults();
                    }
                }
            };
            // The step passes the images for the current index; null clears both cached images.
            this.step.CurrentRefinementResultImageChanged += UpdateRefinementResultImage;

            // Created stopped. After Start, System.Timers.Timer raises Elapsed every 100 ms,
            // because AutoReset defaults to true.
            animationTimer = new Timer(100.0);
            animationPlaying = false;
            animationTimer.Elapsed += AnimationTimer_Elapsed;
        }

        /// <summary>
        /// Advances one section and wraps after the last one; with 5 sections, section 5 is
        /// followed by 1.
        /// </summary>
        private void AnimationTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            int nextValue = TagetSectionIndex + 1;
            if (nextValue > TotalSectionCount)
            {
                nextValue = 1;
            }
            TagetSectionIndex = nextValue;
        }

        /// <summary>
        /// On null it clears both images and returns without raising the index properties.
        /// </summary>
        private void UpdateRefinementResultImage(object sender, RefinementResultImages results)
        {
            if (results == null)
            {
                RefinementResultImage = null;
                RefinementTargetImage = null;
                return;
            }
            RefinementResultImage = results.ResultImage;
            RefinementTargetImage = results.TargetImage;

            // Raised after the images are stored, so index bindings re-read the step whenever a
            // new image set arrives.
            OnPropertyChanged(nameof(CurrentRefinementResultImageIndex));
            OnPropertyChanged(nameof(TagetSectionIndex));
        }

        /// <summary>
        /// Stops the timer when playing and starts it otherwise, then inverts Animating, which
        /// raises PropertyChanged for it.
        /// </summary>
        private void TogglePlayResults()
        {
            if (Animating)
            {
                animationTimer.Stop();
            }
            else
            {
                animationTimer.Start();
            }
            Animating = !Animating;
        }

        /// <summary>
        /// The timer is disposed only when disposing is true; the base class then completes
        /// disposal.
        /// </summary>
        protected override void OnDispose(bool disposing)
        {
            if (disposing)
            {
                animationTimer.Dispose();
            }
            base.OnDispose(disposing);
        }
    }
}
