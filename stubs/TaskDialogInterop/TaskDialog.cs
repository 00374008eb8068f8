// Replaces TaskDialogInterop.TaskDialog of the public TaskDialogInterop library (not served): shows a task
// dialog (title, main instruction, content, radio buttons, command buttons, custom and common buttons,
// verification check box, progress bar, footer) as a modal WPF window and reports how it was closed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TaskDialogInterop
{
    /// <summary>
    /// Builds every task dialog as a WPF window on the application's UI thread and reads back the
    /// chosen radio button, the verification box and the clicked button after ShowDialog returns.
    /// The progress bar is only added, never updated, and no callback is raised, so a non-marquee
    /// bar stays at zero for as long as the dialog is open. The native Windows task dialog differs
    /// here: it sets its progress position through messages sent from a callback while the dialog
    /// is open.
    /// </summary>
    public static class TaskDialog
    {
        /// <summary>A text whose first paragraph is the main instruction and the rest the content.</summary>
        public class CombinedMainInstructionAndContent
        {
            public CombinedMainInstructionAndContent(string text)
            {
                text = (text ?? string.Empty).Replace("\r\n", "\n");
                int split = text.IndexOf("\n\n", StringComparison.Ordinal);
                if (split < 0)
                    split = text.IndexOf('\n');
                if (split < 0)
                {
                    MainInstruction = text;
                    Content = string.Empty;
                }
                else
                {
                    MainInstruction = text.Substring(0, split).Trim();
                    Content = text.Substring(split).Trim();
                }
            }

            public CombinedMainInstructionAndContent(string mainInstruction, string content)
            {
                MainInstruction = mainInstruction;
                Content = content;
            }

            public string MainInstruction { get; private set; }
            public string Content { get; private set; }
        }

        /// <summary>Shows the text with a Close button.</summary>
        public static TaskDialogSimpleResult Show(CombinedMainInstructionAndContent text)
        {
            return Show(text, TaskDialogCommonButtons.Close, VistaTaskDialogIcon.None);
        }

        public static TaskDialogSimpleResult Show(CombinedMainInstructionAndContent text, TaskDialogCommonButtons buttons, VistaTaskDialogIcon icon)
        {
            var options = TaskDialogOptions.Default;
            options.MainInstruction = text != null ? text.MainInstruction : null;
            options.Content = text != null ? text.Content : null;
            options.CommonButtons = buttons;
            options.MainIcon = icon;
            return Show(options).Result;
        }

        /// <summary>Shows a message with the buttons.</summary>
        public static TaskDialogSimpleResult ShowMessage(Window owner, string messageText, string caption = null,
            TaskDialogCommonButtons buttons = TaskDialogCommonButtons.Close, VistaTaskDialogIcon icon = VistaTaskDialogIcon.None)
        {
            var options = TaskDialogOptions.Default;
            options.Owner = owner;
            if (!string.IsNullOrEmpty(caption))
                options.Title = caption;
            options.Content = messageText;
            options.CommonButtons = buttons;
            options.MainIcon = icon;
            return Show(options).Result;
        }

        /// <summary>Shows the dialog modally (on the UI thread) and returns how it was closed.</summary>
        public static TaskDialogResult Show(TaskDialogOptions options)
        {
            var app = Application.Current;
            if (app != null && !app.Dispatcher.CheckAccess())
                return app.Dispatcher.Invoke(new Func<TaskDialogResult>(() => ShowOnUiThread(options)));
            return ShowOnUiThread(options);
        }

        private static TaskDialogResult ShowOnUiThread(TaskDialogOptions options)
        {
            var result = new TaskDialogResult();
            var window = new Window
            {
                Title = options.Title ?? TaskDialogOptions.Default.Title ?? string.Empty,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = options.Owner == null,
                MinWidth = 360,
                MaxWidth = 640,
                WindowStartupLocation = options.Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
            };
            if (options.Owner != null && options.Owner.IsLoaded)
                window.Owner = options.Owner;

            var root = new DockPanel { LastChildFill = true };
            var body = new StackPanel { Margin = new Thickness(12) };

            // header: icon and main instruction
            var header = new DockPanel();
            var icon = IconImage(options.MainIcon, options.CustomMainIcon, 32);
            if (icon != null)
            {
                icon.Margin = new Thickness(0, 0, 10, 0);
                icon.VerticalAlignment = VerticalAlignment.Top;
                DockPanel.SetDock(icon, Dock.Left);
                header.Children.Add(icon);
            }
            var texts = new StackPanel();
            if (!string.IsNullOrEmpty(options.MainInstruction))
                texts.Children.Add(new TextBlock { Text = options.MainInstruction, FontSize = 15, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) });
            if (!string.IsNullOrEmpty(options.Content))
                texts.Children.Add(new TextBlock { Text = options.Content, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) });
            if (!string.IsNullOrEmpty(options.ExpandedInfo))
                texts.Children.Add(new Expander { Header = "Details", IsExpanded = options.ExpandedByDefault, Content = new TextBlock { Text = options.ExpandedInfo, TextWrapping = TextWrapping.Wrap } });
            header.Children.Add(texts);
            body.Children.Add(header);

            // radio buttons
            var radios = new List<RadioButton>();
            if (options.RadioButtons != null)
            {
                for (int i = 0; i < options.RadioButtons.Length; i++)
                {
                    var rb = new RadioButton { Content = options.RadioButtons[i], GroupName = "TaskDialogRadio", Margin = new Thickness(42, 2, 0, 2), IsChecked = i == 0 };
                    radios.Add(rb);
                    body.Children.Add(rb);
                }
            }

            // progress bar
            if (options.ShowProgressBar || options.ShowMarqueeProgressBar)
                body.Children.Add(new ProgressBar { Height = 14, Margin = new Thickness(42, 6, 0, 6), IsIndeterminate = options.ShowMarqueeProgressBar });

            var focusable = new List<Button>();

            // command buttons
            if (options.CommandButtons != null)
            {
                for (int i = 0; i < options.CommandButtons.Length; i++)
                {
                    int index = i;
                    var button = new Button
                    {
                        Content = new TextBlock { Text = options.CommandButtons[i], TextWrapping = TextWrapping.Wrap, FontSize = 13 },
                        HorizontalContentAlignment = HorizontalAlignment.Left,
                        Padding = new Thickness(8, 6, 8, 6),
                        Margin = new Thickness(42, 3, 0, 3),
                    };
                    button.Click += (s, e) =>
                    {
                        result.Result = TaskDialogSimpleResult.Command;
                        result.CommandButtonResult = index;
                        window.DialogResult = true;
                    };
                    focusable.Add(button);
                    body.Children.Add(button);
                }
            }

            // bottom row: verification, custom and common buttons
            var bottom = new DockPanel { Background = SystemColors.ControlBrush, LastChildFill = false };
            CheckBox verification = null;
            if (!string.IsNullOrEmpty(options.VerificationText))
            {
                verification = new CheckBox { Content = options.VerificationText, IsChecked = options.VerificationByDefault, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(12, 8, 12, 8) };
                DockPanel.SetDock(verification, Dock.Left);
                bottom.Children.Add(verification);
            }
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(8) };
            DockPanel.SetDock(buttons, Dock.Right);
            bottom.Children.Add(buttons);
            if (options.CustomButtons != null)
            {
                for (int i = 0; i < options.CustomButtons.Length; i++)
                {
                    int index = i;
                    var button = new Button { Content = options.CustomButtons[i], MinWidth = 80, Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(4, 0, 0, 0) };
                    button.Click += (s, e) =>
                    {
                        result.Result = TaskDialogSimpleResult.Custom;
                        result.CustomButtonResult = index;
                        window.DialogResult = true;
                    };
                    focusable.Add(button);
                    buttons.Children.Add(button);
                }
            }
            var common = CommonButtons(options.CommonButtons);
            if (common.Count == 0 && focusable.Count == 0)
                common.Add(TaskDialogSimpleResult.Close);
            bool cancellable = options.AllowDialogCancellation || common.Contains(TaskDialogSimpleResult.Cancel) || common.Contains(TaskDialogSimpleResult.Close);
            foreach (var simple in common)
            {
                var value = simple;
                var button = new Button { Content = CommonButtonText(value), MinWidth = 80, Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(4, 0, 0, 0), IsCancel = value == TaskDialogSimpleResult.Cancel || (value == TaskDialogSimpleResult.Close && !common.Contains(TaskDialogSimpleResult.Cancel)) };
                button.Click += (s, e) =>
                {
                    result.Result = value;
                    window.DialogResult = true;
                };
                focusable.Add(button);
                buttons.Children.Add(button);
            }

            if (!string.IsNullOrEmpty(options.FooterText))
            {
                var footer = new DockPanel { Margin = new Thickness(12, 6, 12, 8) };
                var footerIcon = IconImage(options.FooterIcon, options.CustomFooterIcon, 16);
                if (footerIcon != null)
                {
                    footerIcon.Margin = new Thickness(0, 0, 6, 0);
                    DockPanel.SetDock(footerIcon, Dock.Left);
                    footer.Children.Add(footerIcon);
                }
                footer.Children.Add(new TextBlock { Text = options.FooterText, TextWrapping = TextWrapping.Wrap });
                DockPanel.SetDock(footer, Dock.Bottom);
                root.Children.Add(footer);
            }
            DockPanel.SetDock(bottom, Dock.Bottom);
            root.Children.Add(bottom);
            root.Children.Add(body);
            window.Content = root;

            window.Closing += (s, e) =>
            {
                if (result.Result == TaskDialogSimpleResult.None)
                {
                    if (!cancellable)
                    {
                        e.Cancel = true;
                        return;
                    }
                    result.Result = common.Contains(TaskDialogSimpleResult.Close) && !common.Contains(TaskDialogSimpleResult.Cancel)
                        ? TaskDialogSimpleResult.Close : TaskDialogSimpleResult.Cancel;
                }
            };
            window.Loaded += (s, e) =>
            {
                int index = options.DefaultButtonIndex ?? 0;
                if (index >= 0 && index < focusable.Count)
                    focusable[index].Focus();
                else if (focusable.Count > 0)
                    focusable[0].Focus();
            };

            window.ShowDialog();

            for (int i = 0; i < radios.Count; i++)
                if (radios[i].IsChecked == true)
                    result.RadioButtonResult = i;
            if (verification != null)
                result.VerificationChecked = verification.IsChecked == true;
            return result;
        }

        private static List<TaskDialogSimpleResult> CommonButtons(TaskDialogCommonButtons buttons)
        {
            switch (buttons)
            {
                case TaskDialogCommonButtons.Close: return new List<TaskDialogSimpleResult> { TaskDialogSimpleResult.Close };
                case TaskDialogCommonButtons.YesNo: return new List<TaskDialogSimpleResult> { TaskDialogSimpleResult.Yes, TaskDialogSimpleResult.No };
                case TaskDialogCommonButtons.YesNoCancel: return new List<TaskDialogSimpleResult> { TaskDialogSimpleResult.Yes, TaskDialogSimpleResult.No, TaskDialogSimpleResult.Cancel };
                case TaskDialogCommonButtons.OKCancel: return new List<TaskDialogSimpleResult> { TaskDialogSimpleResult.Ok, TaskDialogSimpleResult.Cancel };
                case TaskDialogCommonButtons.RetryCancel: return new List<TaskDialogSimpleResult> { TaskDialogSimpleResult.Retry, TaskDialogSimpleResult.Cancel };
                case TaskDialogCommonButtons.Cancel: return new List<TaskDialogSimpleResult> { TaskDialogSimpleResult.Cancel };
                default: return new List<TaskDialogSimpleResult>();
            }
        }

        private static string CommonButtonText(TaskDialogSimpleResult button)
        {
            switch (button)
            {
                case TaskDialogSimpleResult.Ok: return "OK";
                case TaskDialogSimpleResult.Yes: return "_Yes";
                case TaskDialogSimpleResult.No: return "_No";
                case TaskDialogSimpleResult.Retry: return "_Retry";
                case TaskDialogSimpleResult.Cancel: return "Cancel";
                default: return "_Close";
            }
        }

        private static Image IconImage(VistaTaskDialogIcon icon, System.Drawing.Icon custom, int size)
        {
            System.Drawing.Icon source = custom;
            if (source == null)
            {
                switch (icon)
                {
                    case VistaTaskDialogIcon.Warning: source = System.Drawing.SystemIcons.Warning; break;
                    case VistaTaskDialogIcon.Error: source = System.Drawing.SystemIcons.Error; break;
                    case VistaTaskDialogIcon.Information: source = System.Drawing.SystemIcons.Information; break;
                    case VistaTaskDialogIcon.Shield: source = System.Drawing.SystemIcons.Shield; break;
                    default: return null;
                }
            }
            try
            {
                var bitmap = Imaging.CreateBitmapSourceFromHIcon(source.Handle, Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(size, size));
                return new Image { Source = bitmap, Width = size, Height = size };
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
