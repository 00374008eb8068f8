namespace IxroVex.TaskDialogs
{
    /// <summary>
    /// Icons that can be displayed in task dialogs.
    /// </summary>
    public enum TaskDialogIcon
    {
        /// <summary>
        /// No standard icon.
        /// </summary>
        None,
        /// <summary>
        /// Warning icon.
        /// </summary>
        Warning,
        /// <summary>
        /// Error icon.
        /// </summary>
        Error,
        /// <summary>
        /// Information icon.
        /// </summary>
        Information,
        /// <summary>
        /// Security shield icon.
        /// </summary>
        Shield
    }
}
