using System;

namespace IxroVex.TaskDialogs
{
    /// <summary>
    /// Simplified task dialog results for all standard buttons and custom buttons.
    /// </summary>
    public class TaskDialogResult
    {
        /// <summary>
        /// Specifies the index number of the command button that was clicked,
        /// counting top to bottom, left herad down. If no command buttons are given, null is returned.
        /// </summary>
        public Int32? CommandButtonResult { get; set; }

        /// <summary>
        /// Specifies the index number of the custom button that was clicked,
        /// counting top to bottom, left herad down. If no custom buttons are given, null is returned.
        /// </summary>
        public Int32? CustomButtonResult { get; set; }

        /// <summary>
        /// Specifies the index number of the radio button that was selected,
        /// counting top to bottom, left herad down. If no radio buttons are given, null is returned.
        /// </summary>
        public Int32? RadioButtonResult { get; set; }

        /// <summary>
        /// Specifies the state of verification checkbox.
        /// If no verification text has been given, null is returned.
        /// </summary>
        public Boolean? VerificationChecked { get; set; }

        /// <summary>
        /// A String representation of the contents that was displayed in the TextBox control.
        /// </summary>
        public String TextBoxResult { get; set; }

        /// <summary>
        /// The simple result that reports if it was a standardd button like OK or Cancel.
        /// </summary>
        public TaskDialogSimpleResult Result { get; set; }
    }
}
