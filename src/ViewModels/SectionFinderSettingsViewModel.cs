/*
 * Edits the section finder's search threshold and found-section limit on a SectionDefinitionStep
 * through an OK/Cancel dialog. ShowSettings copies the step's values into this view model, shows
 * the view model as the dialog content, and copies the values back only when the result is OK.
 * Cancel therefore leaves the step untouched. The constructor registers the dialog view for this
 * view-model type and forwards the step's change events as property notifications.
 */
using System;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Views;
using static Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.Interfaces.Services.ViewLookupService;
using Maps.Plugins.ViewModels;
using Maps.Plugins.Views.Services.DialogFactoryService.Dialogs.MessageDialog;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.ViewModels
{
    public class SectionFinderSettingsViewModel : ViewModelBase
    {
        private readonly IDialogService dialogService;
        private readonly IATLoggingService loggingService;
        private SectionDefinitionStep step;
        private double searchThreshold;
        private int foundSectionsLimit;

        public double SearchThreshold
        {
            get => searchThreshold;
            set
            {
                searchThreshold = value;
                OnPropertyChanged(nameof(SearchThreshold));
            }
        }

        public int FoundSectionsLimit
        {
            get => foundSectionsLimit;
            set
            {
                foundSectionsLimit = value;
                OnPropertyChanged(nameof(FoundSectionsLimit));
            }
        }

        public System.Windows.Input.ICommand ResetSearchDefaultsCommand { get; }
        
        public SectionFinderSettingsViewModel(SectionDefinitionStep step, IViewLookupService viewLookupService, IDialogService dialogService,
            IATLoggingService loggingService)
        {
            this.step = step;
            this.dialogService = dialogService;
            this.loggingService = loggingService;
            // These handlers only raise notifications. The backing fields are not refreshed from
            // the step; that copy happens in ShowSettings.
            this.step.SearchThresholdChanged += (sender, args) => OnPropertyChanged(nameof(SearchThreshold));
            this.step.FoundSectionsLimitChanged += (sender, args) => OnPropertyChanged(nameof(FoundSectionsLimit));

            ResetSearchDefaultsCommand = new MapsCommand(_ => ResetToSearchDefaults(), nameof(ResetSearchDefaultsCommand));
            // Maps this view-model type to its dialog view so the dialog service can build the
            // view for it.
            viewLookupService.RegisterView<SectionFinderSettingsViewModel>(() => new SectionFinderSettingsDialog());
        }

        public void ShowSettings()
        {
            try
            {
                // The step's current values are loaded first, so edits left over from a cancelled
                // dialog are discarded.
                FoundSectionsLimit = step.FoundSectionsLimit;
                SearchThreshold = step.SearchThreshold;
                var dialogVm = new MessageDialogViewModel<SectionFinderSettingsViewModel>
                {
                    Content = this,
                    Title = "Section Finder Settings"
                };
                dialogVm.SetButtonPreset(ButtonPreset.OkCancel);
                dialogService.ShowCustomDialog(dialogVm);
                // Result is read right after ShowCustomDialog returns. Any result other than OK
                // skips the copy back to the step.
                if (dialogVm.Result == Result.Ok)
                {
                    step.FoundSectionsLimit = FoundSectionsLimit;
                    step.SearchThreshold = SearchThreshold;
                }
            }
            catch (Exception exception)
            {
                var message = "Error occurred while changing section finder settings.";
                loggingService.Error(message, exception);
                dialogService.ShowUnexpectedError(message, exception, true);
            }
        }
        
        /// <summary>
        /// The defaults change only this view model's values. They reach the step only if the open
        /// dialog is then confirmed with OK.
        /// </summary>
        private void ResetToSearchDefaults()
        {
            try
            {
                SearchThreshold = 0.6;
                FoundSectionsLimit = 300;
            }
            catch (Exception ex)
            {
                var message = "Error trying to reset section finder settings to default settings.";
                loggingService.Error(message, ex);
                dialogService.ShowUnexpectedError(message, ex, true);
            }
        }
    }
}
