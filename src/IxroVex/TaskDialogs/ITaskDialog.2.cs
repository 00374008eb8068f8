namespace IxroVex.TaskDialogs
{
    public interface ITaskDialog
    {
        TaskDialogResult Show(TaskDialogOptions options);
    }

    /// <summary>
    /// Receives TaskDialogNotificationArgs for each notification; TaskDialogNotificationType lists
    /// the kinds.
    /// </summary>
    public delegate TaskDialogCallbackResult TaskDialogCallback(TaskDialogNotificationArgs e);
}
