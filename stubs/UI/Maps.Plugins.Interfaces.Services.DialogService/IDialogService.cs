// Stand-in for the host's dialog service (Maps.Plugins.Interfaces.Services.DialogService): message boxes, prompts,
// waiting dialogs and custom dialogs.
using System;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog.Contents;
using Maps.Plugins.Interfaces.Services.DialogService.DialogResults;
using Maps.Plugins.Views.Services.DialogFactoryService.Dialogs.MessageDialog;

namespace Maps.Plugins.Interfaces.Services.DialogService
{
    /// <summary>Shows the host's dialogs; each call returns when the user has answered.</summary>
    public interface IDialogService
    {
        /// <summary>Shows a message box and returns the button pressed.</summary>
        MessageDialog.Result ShowMessage(string title, string message,
            MessageDialog.ButtonPreset buttonPreset = MessageDialog.ButtonPreset.Ok,
            MessageDialog.DialogIcon icon = MessageDialog.DialogIcon.Info);

        /// <summary>Tells the user about an unexpected error.</summary>
        void ShowUnexpectedError(string message, Exception exception, bool showDetails = false);

        /// <summary>Opens a waiting dialog with a progress bar; disposing it closes it.</summary>
        IProgressDialogViewModel<IProgressContentViewModel> ShowWaitingDialog(string message, string title);

        /// <summary>Asks for a line of text.</summary>
        StringPromptResults PromptForString(string title, string message, string defaultValue);

        /// <summary>Asks for a folder.</summary>
        DirectoryPromptResults PromptForDirectory(string initialPath, string description, bool showNewFolderButton,
            Environment.SpecialFolder rootFolder);

        /// <summary>Shows a view model (its view found by IViewLookupService) in a dialog with the given title.</summary>
        void ShowCustomContentDialog(string title, object content, bool isModal);

        /// <summary>Shows a message dialog with custom content and sets its Result to the button pressed.</summary>
        void ShowCustomDialog<T>(MessageDialogViewModel<T> dialog);
    }
}
