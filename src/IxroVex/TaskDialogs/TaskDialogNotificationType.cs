/*
 * Lists the kinds of notification carried in TaskDialogNotificationArgs.Notification; the values
 * are implicit and count up from 0 in declaration order, so reordering them changes their numbers.
 */
namespace IxroVex.TaskDialogs
{
    /// <summary>
    /// Notifications from the task dialog.
    /// </summary>
    public enum TaskDialogNotificationType
    {
        Init,
        ButtonClicked,
        HyperlinkClicked,
        Timer,
        TextBoxModified,
        SetProgressBarState,
        SetProgressBarMarquee,
        SetProgressBarRange,
        SetProgressBarPosition,
        SetElementText,
        ClickRadioButton,
        EnableButton,
        EnableRadioButton,
        ShowProgressBarWhenDeferedShow,
        ShowTextBoxWhenDeferedShow,
        Destroyed
    }
}
