// Replaces the enums of the public TaskDialogInterop library (not served) that the program's task dialog
// adapter (src/IxroVex/TaskDialogs) converts from and to.
namespace TaskDialogInterop
{
    /// <summary>The standard button sets.</summary>
    public enum TaskDialogCommonButtons
    {
        None = 0,
        Close,
        YesNo,
        YesNoCancel,
        OKCancel,
        RetryCancel,
        Cancel,
    }

    public enum VistaTaskDialogIcon
    {
        None = 0,
        Warning,
        Error,
        Information,
        Shield,
    }

    /// <summary>How the dialog was closed.</summary>
    public enum TaskDialogSimpleResult
    {
        None = 0,
        Ok,
        Cancel,
        Retry,
        Yes,
        No,
        Close,
        /// <summary>A command button was clicked (TaskDialogResult.CommandButtonResult tells which).</summary>
        Command,
        /// <summary>A custom button was clicked (TaskDialogResult.CustomButtonResult tells which).</summary>
        Custom,
    }
}
