// Stand-in for the host's dialog factory (Maps.Plugins.Interfaces.Services.DialogFactoryService): creates dialogs the caller shows itself.
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog.Contents;

namespace Maps.Plugins.Interfaces.Services.DialogFactoryService
{
    /// <summary>Creates dialogs without showing them.</summary>
    public interface IDialogFactoryService
    {
        /// <summary>Creates a progress dialog; the caller sets it up, then calls ShowDialog, and disposes it when done.</summary>
        IProgressDialogViewModel<IProgressContentViewModel> CreateProgressDialog(string title, string message);
    }
}
