/*
 * Shared base for the workflow step view models: it gives each one a reporting name and a single
 * path that both logs an error and shows it in a dialog.
 */
using System;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.ViewModels.Workflow;
using Maps.Common.Services;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.ViewModels;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.ViewModels.Workflow
{
    public class BaseWorkflowStepViewModel : ViewModelBase
    {
        protected string ReportingName
        {
            // Uses the runtime type, so each subclass gets its own name, e.g.
            // SectionFinderStepViewModel.
            get { return GetType().Name; }
        }
        
        protected void ShowError(string message, Exception ex)
        {
            Log.Error(message, ex);
            MapsServices.GetService<IDialogService>().ShowUnexpectedError(message, ex);
        }
    }
    
}
