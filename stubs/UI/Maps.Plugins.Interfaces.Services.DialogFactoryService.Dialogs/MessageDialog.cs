// Stand-in for the host's message dialog (Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs): its button presets, icons and results.
namespace Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs
{
    /// <summary>
    /// The host's message dialog. src uses its nested enums (MessageDialog.ButtonPreset.YesNo, MessageDialog.Result.Ok...).
    /// Where src spells a value two ways (Ok/OK, OkCancel/OKAndCancel) both names carry the same value.
    /// </summary>
    public static class MessageDialog
    {
        /// <summary>The buttons a message dialog shows; the first button named is the default answer.</summary>
        public enum ButtonPreset
        {
            Ok,
            OK = Ok,
            OkCancel,
            OKAndCancel = OkCancel,
            YesNo,
            YesNoCancel,
        }

        public enum DialogIcon
        {
            None,
            Info,
            Question,
            Warning,
            Exclamation,
            Error,
        }

        /// <summary>The button the user pressed.</summary>
        public enum Result
        {
            None,
            Ok,
            OK = Ok,
            Cancel,
            Yes,
            No,
        }
    }
}
