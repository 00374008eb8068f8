/*
 * Value sets for the task dialog wrapper: progress bar states, common button groups, icons,
 * notification kinds and simple results. ProgressBarState starts at 1 and TaskDialogSimpleResult
 * has gaps, so their numbers are set explicitly and do not follow member order.
 */
namespace IxroVex.TaskDialogs
{
    public enum ProgressBarState
    {
        Normal = 1,
        Error = 2,
        Paused = 3
    }

    public enum TaskDialogCommonButtons
    {
        None,
        Close,
        YesNo,
        YesNoCancel,
        OKCancel,
        RetryCancel,
        Cancel,
        OK
    }

    /// <summary>
    /// Backed by uint rather than int, so values convert to unsigned without a cast of sign.
    /// </summary>
    public enum TaskDialogIcon : uint
    {
        None,
        Warning,
        Error,
        Information,
        Shield,
        Question
    }

    public enum TaskDialogNotificationType
    {
        Loaded,
        CommonButtonClicked,
        CustomButtonClicked,
        CommandButtonClicked,
        RadioButtonClicked,
        HyperlinkClicked,
        Timer,
        Closed,
        Closing,
        VerificationClicked,
        ExpandoButtonClicked,
        TextChanged,
        TextFocused,
        TextBoxButtonClicked
    }

    public enum TaskDialogSimpleResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
        Retry = 4,
        Yes = 6,
        No = 7,
        Close = 8,
        Command = 20,
        Custom = 21
    }
}
