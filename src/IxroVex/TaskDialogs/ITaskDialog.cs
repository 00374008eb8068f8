namespace IxroVex.TaskDialogs
{
    /// <summary>
    /// Each implementation shows the dialog and blocks until it closes.
    /// </summary>
    public interface ITaskDialog
    {
        /// <summary>
        /// Shows a custom task dialog.
        /// </summary>
        /// <param name="options">The config for the task dialog.</param>
        /// <returns>The result of the task dialog.</returns>
        TaskDialogResult Show(TaskDialogOptions options);
    }
}
