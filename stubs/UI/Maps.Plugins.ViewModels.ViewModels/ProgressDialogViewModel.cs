// Stand-in for the host's progress dialog (Maps.Plugins.ViewModels.ViewModels): nothing is drawn; the dialog is "open"
// from ShowDialog (or from IDialogService.ShowWaitingDialog) until it is closed or disposed, and ShowDialog returns at once.
using System.Threading;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog.Contents;

namespace Maps.Plugins.ViewModels.ViewModels
{
    /// <summary>A progress dialog that never blocks: the caller's work runs at once beside it. A test can press Cancel.</summary>
    public class ProgressDialogViewModel : ViewModelBase, IProgressDialogViewModel<IProgressContentViewModel>
    {
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        private readonly ProgressContentViewModel content;

        public ProgressDialogViewModel(string title, string message)
        {
            Title = title;
            content = new ProgressContentViewModel(message);
        }

        public string Title { get; }

        public IProgressContentViewModel Content => content;

        /// <summary>The content with its recorded progress.</summary>
        public ProgressContentViewModel ProgressContent => content;

        public bool IsCancelVisible { get; set; }

        public bool IsSynchronous { get; set; }

        public CancellationToken CancellationToken => cancellation.Token;

        /// <summary>True between ShowDialog (or ShowWaitingDialog) and Close/Dispose.</summary>
        public bool IsOpen { get; private set; }

        /// <summary>True once the dialog has been shown.</summary>
        public bool WasShown { get; private set; }

        /// <summary>Opens the dialog and returns at once: false when it has been cancelled, true otherwise.</summary>
        public bool? ShowDialog()
        {
            Open();
            return !cancellation.IsCancellationRequested;
        }

        public void Close()
        {
            IsOpen = false;
        }

        /// <summary>What the user's Cancel button does: cancels CancellationToken.</summary>
        public void Cancel()
        {
            cancellation.Cancel();
        }

        /// <summary>Marks the dialog shown and open (what ShowWaitingDialog does).</summary>
        public void Open()
        {
            WasShown = true;
            IsOpen = true;
        }

        protected override void OnDispose(bool disposing)
        {
            Close();
            base.OnDispose(disposing);
        }
    }
}
