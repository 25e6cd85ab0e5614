// Stand-in for the host's dialog service and dialog factory (Maps.Plugins.Services.UI): nothing is drawn; every dialog is
// recorded in Dialogs and answered at once. Message dialogs answer with the next reply a test queued (EnqueueReply) or,
// when none is queued, with the first button of their preset (Ok, or Yes for the Yes/No presets). Progress dialogs run
// beside the caller's work without blocking. No WPF types: it runs under Mono.
using System;
using System.Collections.Generic;
using Maps.Plugins.Interfaces.Services.DialogFactoryService;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog.Contents;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.Interfaces.Services.DialogService.DialogResults;
using Maps.Plugins.ViewModels.ViewModels;
using Maps.Plugins.Views.Services.DialogFactoryService.Dialogs.MessageDialog;
using Rendario.Applications.Perseus.Base.Interfaces;

namespace Maps.Plugins.Services.UI
{
    /// <summary>A dialog service whose answers a test sets; it records every dialog it shows.</summary>
    public class ScriptedDialogService : IDialogService, IDialogFactoryService
    {
        private readonly object sync = new object();
        private readonly List<ShownDialog> dialogs = new List<ShownDialog>();
        private readonly Queue<MessageDialog.Result> replies = new Queue<MessageDialog.Result>();

        /// <summary>Every dialog shown so far, oldest first (a copy).</summary>
        public IList<ShownDialog> Dialogs
        {
            get
            {
                lock (sync)
                {
                    return dialogs.ToArray();
                }
            }
        }

        /// <summary>The text PromptForString answers; null answers the prompt's default value.</summary>
        public string StringReply { get; set; }

        /// <summary>The folder PromptForDirectory answers; null answers the prompt's initial folder.</summary>
        public string DirectoryReply { get; set; }

        /// <summary>Queues the answer of the next message dialog or prompt (first queued, first used).</summary>
        public void EnqueueReply(MessageDialog.Result reply)
        {
            lock (sync)
            {
                replies.Enqueue(reply);
            }
        }

        #region IDialogService

        public MessageDialog.Result ShowMessage(string title, string message,
            MessageDialog.ButtonPreset buttonPreset = MessageDialog.ButtonPreset.Ok,
            MessageDialog.DialogIcon icon = MessageDialog.DialogIcon.Info)
        {
            var shown = new ShownDialog(ShownDialogKind.Message, title, message)
            {
                ButtonPreset = buttonPreset,
                Result = NextReply(buttonPreset),
            };
            Record(shown);
            return shown.Result;
        }

        public void ShowUnexpectedError(string message, Exception exception, bool showDetails = false)
        {
            Record(new ShownDialog(ShownDialogKind.UnexpectedError, "Unexpected error", message)
            {
                Exception = exception,
            });
        }

        public IProgressDialogViewModel<IProgressContentViewModel> ShowWaitingDialog(string message, string title)
        {
            var dialog = new ProgressDialogViewModel(title, message);
            Record(new ShownDialog(ShownDialogKind.WaitingDialog, title, message) { Content = dialog });
            return dialog;
        }

        public StringPromptResults PromptForString(string title, string message, string defaultValue)
        {
            var shown = new ShownDialog(ShownDialogKind.StringPrompt, title, message)
            {
                ButtonPreset = MessageDialog.ButtonPreset.OkCancel,
                Result = NextReply(MessageDialog.ButtonPreset.OkCancel),
                Value = StringReply ?? defaultValue,
            };
            Record(shown);
            return new StringPromptResults(shown.Result, shown.Value);
        }

        public DirectoryPromptResults PromptForDirectory(string initialPath, string description, bool showNewFolderButton,
            Environment.SpecialFolder rootFolder)
        {
            var shown = new ShownDialog(ShownDialogKind.DirectoryPrompt, description, initialPath)
            {
                ButtonPreset = MessageDialog.ButtonPreset.OkCancel,
                Result = NextReply(MessageDialog.ButtonPreset.OkCancel),
                Value = DirectoryReply ?? initialPath,
            };
            Record(shown);
            return new DirectoryPromptResults(shown.Result, shown.Value);
        }

        /// <summary>Records the content; when it asks to close (IClosing.Closing) the dialog closes and tells it so.</summary>
        public void ShowCustomContentDialog(string title, object content, bool isModal)
        {
            if (content is IClosing closing)
            {
                EventHandler onClosing = null;
                onClosing = (sender, args) =>
                {
                    closing.Closing -= onClosing;
                    closing.SetClosed();
                };
                closing.Closing += onClosing;
            }

            Record(new ShownDialog(ShownDialogKind.CustomContentDialog, title, null) { Content = content });
        }

        /// <summary>Answers the dialog: sets its Result to the next queued reply or the first button of its preset.</summary>
        public void ShowCustomDialog<T>(MessageDialogViewModel<T> dialog)
        {
            var shown = new ShownDialog(ShownDialogKind.CustomDialog, dialog.Title, null)
            {
                ButtonPreset = dialog.ButtonPreset,
                Result = NextReply(dialog.ButtonPreset),
                Content = dialog.Content,
            };
            Record(shown);
            dialog.Result = shown.Result;
        }

        #endregion

        #region IDialogFactoryService

        /// <summary>Creates a progress dialog; its ShowDialog returns at once.</summary>
        public IProgressDialogViewModel<IProgressContentViewModel> CreateProgressDialog(string title, string message)
        {
            var dialog = new ProgressDialogViewModel(title, message);
            Record(new ShownDialog(ShownDialogKind.ProgressDialog, title, message) { Content = dialog });
            return dialog;
        }

        #endregion

        #region Private Methods

        private MessageDialog.Result NextReply(MessageDialog.ButtonPreset preset)
        {
            lock (sync)
            {
                if (replies.Count > 0)
                {
                    return replies.Dequeue();
                }
            }

            switch (preset)
            {
                case MessageDialog.ButtonPreset.YesNo:
                case MessageDialog.ButtonPreset.YesNoCancel:
                    return MessageDialog.Result.Yes;
                default:
                    return MessageDialog.Result.Ok;
            }
        }

        private void Record(ShownDialog shown)
        {
            lock (sync)
            {
                dialogs.Add(shown);
            }
        }

        #endregion
    }
}
