// Stand-in for the host's answer to a directory prompt (Maps.Plugins.Interfaces.Services.DialogService).
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;

namespace Maps.Plugins.Interfaces.Services.DialogService
{
    /// <summary>What IDialogService.PromptForDirectory answers: the button pressed and the chosen folder.</summary>
    public class DirectoryPromptResults
    {
        public DirectoryPromptResults(MessageDialog.Result result, string selectedPath)
        {
            Result = result;
            SelectedPath = selectedPath;
        }

        public MessageDialog.Result Result { get; }

        public string SelectedPath { get; }
    }
}
