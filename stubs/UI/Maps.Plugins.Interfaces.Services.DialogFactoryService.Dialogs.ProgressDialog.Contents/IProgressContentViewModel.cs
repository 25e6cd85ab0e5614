// Stand-in for the host's progress dialog content (Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog.Contents).
namespace Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog.Contents
{
    /// <summary>What a progress dialog shows: a description and a progress value.</summary>
    public interface IProgressContentViewModel
    {
        string Description { get; set; }

        /// <summary>Sets the progress, in percent (0..100).</summary>
        void UpdateProgress(double progress);
    }
}
