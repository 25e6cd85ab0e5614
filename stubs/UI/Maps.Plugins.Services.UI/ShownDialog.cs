// Part of the stand-in dialog service (Maps.Plugins.Services.UI): the record of one dialog it showed.
using System;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;

namespace Maps.Plugins.Services.UI
{
    /// <summary>One dialog the stand-in dialog service showed, with the answer it gave.</summary>
    public class ShownDialog
    {
        public ShownDialog(ShownDialogKind kind, string title, string message)
        {
            Kind = kind;
            Title = title;
            Message = message;
        }

        public ShownDialogKind Kind { get; }

        public string Title { get; }

        public string Message { get; }

        public MessageDialog.ButtonPreset ButtonPreset { get; set; }

        /// <summary>The answer given (None for dialogs that answer nothing).</summary>
        public MessageDialog.Result Result { get; set; }

        /// <summary>The exception of ShowUnexpectedError.</summary>
        public Exception Exception { get; set; }

        /// <summary>The view model shown: the content of a custom dialog, or the progress dialog itself.</summary>
        public object Content { get; set; }

        /// <summary>The text or folder a prompt answered.</summary>
        public string Value { get; set; }

        public override string ToString()
        {
            return $"{Kind}: {Title}: {Message} -> {Result}";
        }
    }
}
