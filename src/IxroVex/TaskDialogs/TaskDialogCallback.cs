/*
 * Callback invoked with task dialog notifications, returning a callback result.
 */
namespace IxroVex.TaskDialogs
{
    public delegate TaskDialogCallbackResult TaskDialogCallback(TaskDialogNotificationArgs e);
}
