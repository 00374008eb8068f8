/*
 * Routes task dialog requests to one of two ITaskDialog implementations and offers shortcut
 * overloads that fill a TaskDialogOptions copy from plain text, buttons and icon. Every overload
 * ends in Show(TaskDialogOptions, bool?), which picks the implementation. OldTaskDialogImpl adapts
 * the options to TaskDialogInterop, shows that dialog and maps its result back into this
 * namespace's types. GetButtonIndexForCommonButton separately turns a raw button id into a
 * position within a common-button set.
 */
using System;
using System.Drawing;
using System.Windows;

namespace IxroVex.TaskDialogs
{
    public static class TaskDialog
    {
        /// <summary>
        /// Used whenever the new implementation is not chosen or not assigned; if this is set to
        /// null, Show returns null in that case.
        /// </summary>
        public static ITaskDialog OldTaskDialogImpl { get; set; } = new OldTaskDialogImpl();
        /// <summary>
        /// Starts out null, so until it is assigned every Show call falls back to OldTaskDialogImpl
        /// whatever UseNewImplementation says.
        /// </summary>
        public static ITaskDialog NewTaskDialogImpl { get; set; }

        public static bool UseNewImplementation { get; set; } = true;

        public static TaskDialogResult Show(TaskDialogOptions options, bool? useNewImplementation = null)
        {
            // The argument overrides the global switch only when it is non-null. Example:
            // useNewImplementation false uses the old implementation even if NewTaskDialogImpl is
            // set; null with UseNewImplementation true uses the new one only if NewTaskDialogImpl
            // is non-null.
            var impl = (useNewImplementation ?? UseNewImplementation) && NewTaskDialogImpl != null ? NewTaskDialogImpl : OldTaskDialogImpl;
            return impl?.Show(options);
        }

        public static TaskDialogSimpleResult Show(IxroVex.Common.MainInstructionAndContent mainInstructionAndContentText, bool? useNewImplementation = null)
        {
            // TaskDialogOptions is a struct, so this is a copy and the assignments below leave
            // TaskDialogOptions.Default unchanged.
            TaskDialogOptions tdop = TaskDialogOptions.Default;
            tdop.MainInstruction = mainInstructionAndContentText.MainInstruction;
            tdop.Content = mainInstructionAndContentText.Content;
            // Only the simple button result is returned; command, custom, radio and verification
            // results are dropped.
            return Show(tdop, useNewImplementation).Result;
        }

        public static TaskDialogSimpleResult Show(IxroVex.Common.MainInstructionAndContent mainInstructionAndContentText, TaskDialogCommonButtons commonButtons, TaskDialogIcon icon, bool? useNewImplementation = null)
        {
            TaskDialogOptions tdop = TaskDialogOptions.Default;
            tdop.MainInstruction = mainInstructionAndContentText.MainInstruction;
            tdop.Content = mainInstructionAndContentText.Content;
            tdop.CommonButtons = commonButtons;
            tdop.MainIcon = icon;
            return Show(tdop, useNewImplementation).Result;
        }

        /// <summary>
        /// The ShowMessage overloads chain down to the five-argument form, filling the default
        /// title, the Close button and no icon wherever the caller gave none.
        /// </summary>
        public static TaskDialogSimpleResult ShowMessage(string messageText, Window owner = null)
        {
            return ShowMessage(messageText, TaskDialogOptions.Default.Title, owner);
        }

        public static TaskDialogSimpleResult ShowMessage(string messageText, TaskDialogCommonButtons buttons, Window owner = null)
        {
            return ShowMessage(messageText, TaskDialogOptions.Default.Title, buttons, TaskDialogIcon.None, owner);
        }

        public static TaskDialogSimpleResult ShowMessage(string messageText, string title, Window owner = null)
        {
            return ShowMessage(messageText, title, TaskDialogCommonButtons.Close, owner);
        }

        public static TaskDialogSimpleResult ShowMessage(string messageText, string title, TaskDialogCommonButtons buttons, Window owner = null)
        {
            return ShowMessage(messageText, title, buttons, TaskDialogIcon.None, owner);
        }

        public static TaskDialogSimpleResult ShowMessage(string messageText, string title, TaskDialogCommonButtons buttons, TaskDialogIcon icon, Window owner = null)
        {
            var tdop = TaskDialogOptions.Default;
            // Owner and title override the defaults only when given; a null or empty title keeps
            // Default's title.
            if (owner != null)
                tdop.Owner = owner;
            if (!String.IsNullOrEmpty(title))
                tdop.Title = title;
            tdop.Content = messageText;
            tdop.CommonButtons = buttons;
            tdop.MainIcon = icon;
            // No useNewImplementation argument is passed, so message boxes always follow the
            // global UseNewImplementation switch.
            return Show(tdop).Result;
        }

        /// <summary>
        /// Returns the zero-based position of buttonId within the given common-button set, or -1
        /// when the set or the id is not matched. Example: YesNoCancel with id 7 gives 1, and with
        /// id 2 gives 2; OKCancel with id 4 gives -1.
        /// </summary>
        public static int GetButtonIndexForCommonButton(TaskDialogCommonButtons commonButtons, int buttonId)
        {
            int index = -1;
            switch (commonButtons)
            {
                // Single-button sets return 0 for any id.
                case TaskDialogCommonButtons.Close:
                    index = 0;
                    break;
                case TaskDialogCommonButtons.OKCancel:
                    switch (buttonId)
                    {
                        case 1:
                            index = 0;
                            break;
                        case 2:
                            index = 1;
                            break;
                    }
                    break;
                case TaskDialogCommonButtons.RetryCancel:
                    switch (buttonId)
                    {
                        case 4:
                            index = 0;
                            break;
                        case 2:
                            index = 1;
                            break;
                    }
                    break;
                case TaskDialogCommonButtons.YesNo:
                    switch (buttonId)
                    {
                        case 6:
                            index = 0;
                            break;
                        case 7:
                            index = 1;
                            break;
                    }
                    break;
                case TaskDialogCommonButtons.YesNoCancel:
                    switch (buttonId)
                    {
                        case 6:
                            index = 0;
                            break;
                        case 7:
                            index = 1;
                            break;
                        case 2:
                            index = 2;
                            break;
                    }
                    break;
                case TaskDialogCommonButtons.Cancel:
                    index = 0;
                    break;
                // OK, None and any combined flag value fall here and give -1, since cases match
                // exact values only.
                default:
                    index = -1;
                    break;
            }
            return index;
        }
    }

    /// <summary>
    /// Converts TaskDialogOptions to TaskDialogInterop options, shows the interop dialog
    /// synchronously and converts its result back.
    /// </summary>
    public class OldTaskDialogImpl : ITaskDialog
    {
        public TaskDialogResult Show(TaskDialogOptions options)
        {
            var oldResult = TaskDialogInterop.TaskDialog.Show(ConvertToOldTaskDialogOptions(options));
            return ConvertToNewTaskDialogResult(oldResult);
        }

        /// <summary>
        /// Only the properties copied here reach the interop dialog; the rest of TaskDialogOptions,
        /// such as MinWidth, SecondaryInstruction, the text box settings and Callback, are not
        /// passed on.
        /// </summary>
        private static TaskDialogInterop.TaskDialogOptions ConvertToOldTaskDialogOptions(TaskDialogOptions options)
        {
            var oldOptions = TaskDialogInterop.TaskDialogOptions.Default;
            oldOptions.Title = options.Title;
            oldOptions.Owner = options.Owner;
            oldOptions.MainInstruction = options.MainInstruction;
            oldOptions.Content = options.Content;
            oldOptions.CommonButtons = ConvertToOldCommonButtons(options.CommonButtons);
            oldOptions.CommandButtons = options.CommandButtons;
            oldOptions.CustomButtons = options.CustomButtons;
            oldOptions.RadioButtons = options.RadioButtons;
            oldOptions.DefaultButtonIndex = options.DefaultButtonIndex;
            oldOptions.MainIcon = ConvertToOldDialogIcon(options.MainIcon);
            // An explicit cast: null stays null, and an object that is not a System.Drawing.Icon
            // throws InvalidCastException.
            oldOptions.CustomMainIcon = (Icon)options.CustomMainIcon;
            oldOptions.ShowProgressBar = options.ShowProgressBar;
            // The indeterminate flag maps to the interop marquee setting.
            oldOptions.ShowMarqueeProgressBar = options.IsIndeterminateProgressBar;
            oldOptions.AllowDialogCancellation = options.AllowDialogCancellation;
            oldOptions.VerificationText = options.VerificationText;
            oldOptions.VerificationByDefault = options.VerificationByDefault;
            oldOptions.FooterText = options.FooterText;
            oldOptions.FooterIcon = ConvertToOldDialogIcon(options.FooterIcon);
            oldOptions.CustomFooterIcon = (Icon)options.CustomFooterIcon;
            return oldOptions;
        }

        private static TaskDialogInterop.TaskDialogCommonButtons ConvertToOldCommonButtons(TaskDialogCommonButtons commonButton)
        {
            switch (commonButton)
            {
                case TaskDialogCommonButtons.Close: return TaskDialogInterop.TaskDialogCommonButtons.Close;
                case TaskDialogCommonButtons.YesNo: return TaskDialogInterop.TaskDialogCommonButtons.YesNo;
                case TaskDialogCommonButtons.YesNoCancel: return TaskDialogInterop.TaskDialogCommonButtons.YesNoCancel;
                case TaskDialogCommonButtons.OKCancel: return TaskDialogInterop.TaskDialogCommonButtons.OKCancel;
                case TaskDialogCommonButtons.RetryCancel: return TaskDialogInterop.TaskDialogCommonButtons.RetryCancel;
                case TaskDialogCommonButtons.Cancel: return TaskDialogInterop.TaskDialogCommonButtons.Cancel;
                // OK is shown as the interop Close button.
                case TaskDialogCommonButtons.OK: return TaskDialogInterop.TaskDialogCommonButtons.Close;
                default: return TaskDialogInterop.TaskDialogCommonButtons.None;
            }
        }

        private static TaskDialogInterop.VistaTaskDialogIcon ConvertToOldDialogIcon(TaskDialogIcon newIcon)
        {
            switch (newIcon)
            {
                case TaskDialogIcon.Warning: return TaskDialogInterop.VistaTaskDialogIcon.Warning;
                case TaskDialogIcon.Error: return TaskDialogInterop.VistaTaskDialogIcon.Error;
                case TaskDialogIcon.Information: return TaskDialogInterop.VistaTaskDialogIcon.Information;
                case TaskDialogIcon.Shield: return TaskDialogInterop.VistaTaskDialogIcon.Shield;
                default: return TaskDialogInterop.VistaTaskDialogIcon.None;
            }
        }

        /// <summary>
        /// TextBoxResult is not set here and stays null.
        /// </summary>
        private static TaskDialogResult ConvertToNewTaskDialogResult(TaskDialogInterop.TaskDialogResult taskDialogResult)
        {
            return new TaskDialogResult
            {
                CommandButtonResult = taskDialogResult.CommandButtonResult,
                CustomButtonResult = taskDialogResult.CustomButtonResult,
                RadioButtonResult = taskDialogResult.RadioButtonResult,
                VerificationChecked = taskDialogResult.VerificationChecked,
                Result = ConvertToNewTaskDialogSimpleResult(taskDialogResult.Result)
            };
        }

        private static TaskDialogSimpleResult ConvertToNewTaskDialogSimpleResult(TaskDialogInterop.TaskDialogSimpleResult taskDialogSimpleResult)
        {
            switch (taskDialogSimpleResult)
            {
                case TaskDialogInterop.TaskDialogSimpleResult.Ok: return TaskDialogSimpleResult.Ok;
                case TaskDialogInterop.TaskDialogSimpleResult.Cancel: return TaskDialogSimpleResult.Cancel;
                case TaskDialogInterop.TaskDialogSimpleResult.Retry: return TaskDialogSimpleResult.Retry;
                case TaskDialogInterop.TaskDialogSimpleResult.Yes: return TaskDialogSimpleResult.Yes;
                case TaskDialogInterop.TaskDialogSimpleResult.No: return TaskDialogSimpleResult.No;
                case TaskDialogInterop.TaskDialogSimpleResult.Close: return TaskDialogSimpleResult.Close;
                case TaskDialogInterop.TaskDialogSimpleResult.Command: return TaskDialogSimpleResult.Command;
                case TaskDialogInterop.TaskDialogSimpleResult.Custom: return TaskDialogSimpleResult.Custom;
                default: return TaskDialogSimpleResult.None;
            }
        }
    }
}
