// Replaces TaskDialogInterop.TaskDialogResult of the public TaskDialogInterop library (not served).
namespace TaskDialogInterop
{
    public class TaskDialogResult
    {
        public TaskDialogResult()
        {
            Result = TaskDialogSimpleResult.None;
        }

        public TaskDialogSimpleResult Result { get; set; }
        /// <summary>Index of the radio button checked when the dialog closed.</summary>
        public int? RadioButtonResult { get; set; }
        /// <summary>Index of the command button clicked.</summary>
        public int? CommandButtonResult { get; set; }
        /// <summary>Index of the custom button clicked.</summary>
        public int? CustomButtonResult { get; set; }
        public bool? VerificationChecked { get; set; }
    }
}
