// Stand-in for the host's answer to a text prompt (Maps.Plugins.Interfaces.Services.DialogService.DialogResults).
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;

namespace Maps.Plugins.Interfaces.Services.DialogService.DialogResults
{
    /// <summary>What IDialogService.PromptForString answers: the button pressed and the text entered.</summary>
    public class StringPromptResults
    {
        public StringPromptResults(MessageDialog.Result result, string value)
        {
            Result = result;
            Value = value;
        }

        public MessageDialog.Result Result { get; }

        public string Value { get; }
    }
}
