// Stand-in for the host's progress dialog (Maps.Plugins.ViewModels.ViewModels): nothing is drawn, and ShowDialog returns at once.
using System.Threading;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog.Contents;

namespace Maps.Plugins.ViewModels.ViewModels
{
    /// <summary>A progress dialog that never blocks: the caller's work runs at once beside it.</summary>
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

        public bool IsCancelVisible { get; set; }

        public bool IsSynchronous { get; set; }

        public CancellationToken CancellationToken => cancellation.Token;

        /// <summary>Returns at once: false when it has been cancelled, true otherwise.</summary>
        public bool? ShowDialog()
        {
            return !cancellation.IsCancellationRequested;
        }

        public void Close()
        {
        }
    }
}
