using System;

namespace IxroVex.TaskDialogs
{
    /// <summary>
    /// Simplified dialog result for standard buttons.
    /// </summary>
    [Flags]
    public enum TaskDialogSimpleResult
    {
        /// <summary>
        /// Reported when the dialog result has no matching standard button.
        /// </summary>
        None,
        /// <summary>
        /// OK button
        /// </summary>
        Ok,
        /// <summary>
        /// Cancel button
        /// </summary>
        Cancel,
        /// <summary>
        /// Retry button
        /// </summary>
        Retry,
        /// <summary>
        /// Yes button
        /// </summary>
        Yes,
        /// <summary>
        /// No button
        /// </summary>
        No,
        /// <summary>
        /// Close button
        /// </summary>
        Close,
        /// <summary>
        /// Command button.
        /// </summary>
        Command,
        /// <summary>
        /// Custom button (text button).
        /// </summary>
        Custom
    }
}
