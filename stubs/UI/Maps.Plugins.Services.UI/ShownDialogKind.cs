// Part of the stand-in dialog service (Maps.Plugins.Services.UI): which kind of dialog was shown.
namespace Maps.Plugins.Services.UI
{
    /// <summary>The IDialogService / IDialogFactoryService call that showed a dialog.</summary>
    public enum ShownDialogKind
    {
        Message,
        UnexpectedError,
        WaitingDialog,
        ProgressDialog,
        StringPrompt,
        DirectoryPrompt,
        CustomContentDialog,
        CustomDialog,
    }
}
