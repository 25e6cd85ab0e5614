// Stand-in for the host's progress dialog content (Maps.Plugins.ViewModels.ViewModels): keeps the description it is given.
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog.Contents;

namespace Maps.Plugins.ViewModels.ViewModels
{
    /// <summary>The content of a stand-in progress dialog: a description; the progress is not kept.</summary>
    public class ProgressContentViewModel : ViewModelBase, IProgressContentViewModel
    {
        private string description;

        public ProgressContentViewModel(string description)
        {
            this.description = description;
        }

        public string Description
        {
            get => description;
            set
            {
                description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public void UpdateProgress(double progress)
        {
        }
    }
}
