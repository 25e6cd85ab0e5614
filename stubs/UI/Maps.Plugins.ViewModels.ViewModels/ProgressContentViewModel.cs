// Stand-in for the host's progress dialog content (Maps.Plugins.ViewModels.ViewModels): keeps the description and progress it is given.
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog.Contents;

namespace Maps.Plugins.ViewModels.ViewModels
{
    /// <summary>The content of a stand-in progress dialog: a description and a progress value a test can read.</summary>
    public class ProgressContentViewModel : ViewModelBase, IProgressContentViewModel
    {
        private string description;
        private double progress;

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

        /// <summary>The last progress given to UpdateProgress, in percent.</summary>
        public double Progress
        {
            get => progress;
            private set
            {
                progress = value;
                OnPropertyChanged(nameof(Progress));
            }
        }

        public void UpdateProgress(double progress)
        {
            Progress = progress;
        }
    }
}
