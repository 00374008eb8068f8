/*
 * Carry data between a task dialog and its callback: TaskDialogNotificationArgs describes one
 * notification together with the active dialog and its options, and TaskDialogCallbackResult holds
 * the flags and error text a callback hands back.
 */
using System;

namespace IxroVex.TaskDialogs
{
    public class TaskDialogNotificationArgs
    {
        public TaskDialogNotificationArgs(TaskDialogNotificationType notification)
        {
            Notification = notification;
        }

        public IActiveTaskDialog Dialog { get; set; }

        public TaskDialogOptions Config { get; set; }

        /// <summary>
        /// Fixed by the constructor; every other property is settable and holds its type's default
        /// until assigned.
        /// </summary>
        public TaskDialogNotificationType Notification { get; }

        public Int32 ButtonIndex { get; set; }

        public String Hyperlink { get; set; }

        public String TextBoxContent { get; set; }

        public UInt32 TimerTickCount { get; set; }

        public Boolean VerificationFlagChecked { get; set; }
    }

    public class TaskDialogCallbackResult
    {
        public Boolean PreventClose { get; set; }

        public Boolean PreventHyperlinkNavigate { get; set; }

        public Boolean ResetTimer { get; set; }

        public String TextBoxErrorMessage { get; set; }
    }
}
