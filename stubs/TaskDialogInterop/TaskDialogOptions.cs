// Replaces TaskDialogInterop.TaskDialogOptions of the public TaskDialogInterop library (not served): what a task
// dialog shows.
using System.Drawing;
using System.Windows;

namespace TaskDialogInterop
{
    public struct TaskDialogOptions
    {
        /// <summary>Options of an empty dialog (Default.Title is the title a dialog without own title gets).</summary>
        public static TaskDialogOptions Default = new TaskDialogOptions { Title = "Tormera", AllowDialogCancellation = true };

        public Window Owner;
        public string Title;
        public VistaTaskDialogIcon MainIcon;
        public Icon CustomMainIcon;
        public string MainInstruction;
        public string Content;
        public string ExpandedInfo;
        public bool ExpandedByDefault;
        public string VerificationText;
        public bool VerificationByDefault;
        public string FooterText;
        public VistaTaskDialogIcon FooterIcon;
        public Icon CustomFooterIcon;
        public TaskDialogCommonButtons CommonButtons;
        /// <summary>Big buttons, one per line, each with its text.</summary>
        public string[] CommandButtons;
        /// <summary>Buttons of the bottom row with own texts.</summary>
        public string[] CustomButtons;
        public string[] RadioButtons;
        /// <summary>Index of the button that has the focus (custom / command buttons first, then common ones).</summary>
        public int? DefaultButtonIndex;
        public bool AllowDialogCancellation;
        public bool ShowProgressBar;
        public bool ShowMarqueeProgressBar;
    }
}
