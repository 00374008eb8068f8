using System;

namespace IxroVex.TaskDialogs
{
    /// <summary>
    /// Common dialog buttons.
    /// </summary>
    [Flags]
    public enum TaskDialogCommonButtons
    {
        /// <summary>
        /// Non-specified action button.
        /// </summary>
        None,
        /// <summary>
        /// The Close button will be displayed.
        /// </summary>
        Close,
        /// <summary>
        /// The Yes and No buttons will be displayed.
        /// </summary>
        YesNo,
        /// <summary>
        /// The Yes, No and Cancel buttons will be displayed.
        /// </summary>
        YesNoCancel,
        /// <summary>
        /// The OK and Cancel buttons will be displayed.
        /// </summary>
        OKCancel,
        /// <summary>
        /// The Retry and Cancel buttons will be displayed.
        /// </summary>
        RetryCancel,
        /// <summary>
        /// The Cancel button be displayed.
        /// </summary>
        Cancel,
        /// <summary>
        /// The OK button will be displayed.
        /// </summary>
        OK
    }
}
