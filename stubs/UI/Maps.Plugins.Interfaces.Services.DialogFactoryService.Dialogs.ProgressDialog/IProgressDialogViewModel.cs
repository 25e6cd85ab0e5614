// Stand-in for the host's progress dialog (Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog).
using System;
using System.Threading;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog.Contents;

namespace Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog
{
    /// <summary>A progress (waiting) dialog; disposing it closes it.</summary>
    public interface IProgressDialogViewModel<out T> : IDisposable
        where T : IProgressContentViewModel
    {
        T Content { get; }

        /// <summary>Whether the dialog shows a Cancel button.</summary>
        bool IsCancelVisible { get; set; }

        /// <summary>Whether ShowDialog blocks until the dialog is closed.</summary>
        bool IsSynchronous { get; set; }

        /// <summary>Cancelled when the user presses Cancel.</summary>
        CancellationToken CancellationToken { get; }

        /// <summary>Shows the dialog; returns how it was closed (true: completed, false: cancelled).</summary>
        bool? ShowDialog();

        void Close();
    }
}
