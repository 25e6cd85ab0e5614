// Stand-in for the host's message dialog view model (Maps.Plugins.Views.Services.DialogFactoryService.Dialogs.MessageDialog):
// a dialog with a title, custom content, a button preset and the result the user chose.
using Maps.Plugins.ViewModels;
using MessageDialogType = Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;

namespace Maps.Plugins.Views.Services.DialogFactoryService.Dialogs.MessageDialog
{
    /// <summary>A message dialog showing a view model as its content; shown by IDialogService.ShowCustomDialog.</summary>
    public class MessageDialogViewModel<T> : ViewModelBase
    {
        private MessageDialogType.Result result;

        public T Content { get; set; }

        public string Title { get; set; }

        /// <summary>The buttons the dialog shows (Ok until SetButtonPreset is called).</summary>
        public MessageDialogType.ButtonPreset ButtonPreset { get; private set; }

        /// <summary>The button the user pressed; None until the dialog has been shown.</summary>
        public MessageDialogType.Result Result
        {
            get => result;
            set
            {
                result = value;
                OnPropertyChanged(nameof(Result));
            }
        }

        public void SetButtonPreset(MessageDialogType.ButtonPreset buttonPreset)
        {
            ButtonPreset = buttonPreset;
        }
    }
}
