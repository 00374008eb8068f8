using System.Windows;

namespace IxroVex.TaskDialogs
{
    /// <summary>
    /// Defines all options that can be specified to configure the task dialog.
    /// </summary>
    public struct TaskDialogOptions
    {
        /// <summary>
        /// Default options.
        /// </summary>
        public static TaskDialogOptions Default;

        /// <summary>
        /// Dialog Owner
        /// </summary>
        public Window Owner { get; set; }

        /// <summary>
        /// Minimum width of the dialog.
        /// </summary>
        public double MinWidth { get; set; }

        /// <summary>
        /// Maximum width of the dialog.
        /// </summary>
        public double MaxWidth { get; set; }

        /// <summary>
        /// Used to set the main dialog icon.
        /// </summary>
        public TaskDialogIcon MainIcon { get; set; }

        /// <summary>
        /// Used to specify a custom main dialog icon.
        /// </summary>
        public object CustomMainIcon { get; set; }

        /// <summary>
        /// This text is displayed in the title bar of the dialog.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Primary text in bold.
        /// </summary>
        public string MainInstruction { get; set; }

        /// <summary>
        /// Secondary text.
        /// </summary>
        public string SecondaryInstruction { get; set; }

        /// <summary>
        /// The Content is the dialog content.
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// This text is used to set the label of the verification checkbox.
        /// </summary>
        public string VerificationText { get; set; }

        /// <summary>
        /// Used to set the initial checked state of the verification checkbox.
        /// </summary>
        public bool VerificationByDefault { get; set; }

        /// <summary>
        /// Used to specify the footer text.
        /// </summary>
        public string FooterText { get; set; }

        /// <summary>
        /// Used to set the footer icon.
        /// </summary>
        public TaskDialogIcon FooterIcon { get; set; }

        /// <summary>
        /// Used to specify a custom footer icon.
        /// </summary>
        public object CustomFooterIcon { get; set; }

        /// <summary>
        /// Common push buttons shown in the dialog.
        /// </summary>
        public TaskDialogCommonButtons CommonButtons { get; set; }

        /// <summary>
        /// List of string values that define the custom buttons.
        /// </summary>
        public string[] CustomButtons { get; set; }

        /// <summary>
        /// List of string values that define the command buttons.
        /// </summary>
        public string[] CommandButtons { get; set; }

        /// <summary>
        /// List of string values that define the radio buttons.
        /// </summary>
        public string[] RadioButtons { get; set; }

        /// <summary>
        /// Controls the index of the default button.
        /// </summary>
        public int? DefaultButtonIndex { get; set; }

        /// <summary>
        /// Controls the index of the default radio button.
        /// </summary>
        public int? DefaultRadioButtonIndex { get; set; }

        /// <summary>
        /// Controls whether the dialog can be cancelled.
        /// </summary>
        public bool AllowDialogCancellation { get; set; }

        /// <summary>
        /// Used to enable the standard progress bar.
        /// </summary>
        public bool ShowProgressBar { get; set; }

        /// <summary>
        /// Used to enable the marquee mode of the progress bar.
        /// </summary>
        public bool IsIndeterminateProgressBar { get; set; }

        /// <summary>
        /// Used to display a text box within the dialog.
        /// </summary>
        public bool ShowTextBox { get; set; }

        /// <summary>
        /// The default string content that will appear on the editable text box.
        /// </summary>
        public string TextBoxContent { get; set; }

        /// <summary>
        /// The content of the text box button.
        /// </summary>
        public object TextBoxButtonContent { get; set; }

        /// <summary>
        /// Used to set the link for the help icon.
        /// </summary>
        public string HelpSection { get; set; }

        /// <summary>
        /// Carries no summary; this class never reads it, so its effect depends on the
        /// implementation that shows the dialog.
        /// </summary>
        public bool EnableCallbackTimer { get; set; }

        /// <summary>
        /// Arbitrary callback used for validation and event processing.
        /// </summary>
        public TaskDialogCallback Callback { get; set; }

        /// <summary>
        /// An empty static constructor stops the type from being marked beforefieldinit, so static
        /// fields such as Default are set up only when the type is first used.
        /// </summary>
        static TaskDialogOptions()
        {
        }
    }
}
