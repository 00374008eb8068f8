using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace IxroVex.TaskDialogs
{
	/// <summary>
	/// The program's own task dialog: a WPF window built in code with title, main instruction,
	/// content, radio buttons, text box, progress bar, command buttons, custom and common buttons,
	/// verification check box and footer. It reports to TaskDialogOptions.Callback (loaded, button
	/// clicks, timer, text changes, closing) and lets the callback change the open dialog
	/// (IActiveTaskDialog). Blocks until the dialog closes.
	/// </summary>
	public class NewTaskDialogImpl : ITaskDialog
	{
		public TaskDialogResult Show(TaskDialogOptions options)
		{
			DialogWindow window = new DialogWindow(options);
			window.ShowDialog();
			return window.Result;
		}

		private class CommonButton
		{
			public string Text;
			public TaskDialogSimpleResult Result;
			public int Id;
		}

		private static List<CommonButton> commonButtonsOf(TaskDialogCommonButtons buttons)
		{
			CommonButton ok = new CommonButton { Text = "OK", Result = TaskDialogSimpleResult.Ok, Id = 1 };
			CommonButton cancel = new CommonButton { Text = "Cancel", Result = TaskDialogSimpleResult.Cancel, Id = 2 };
			CommonButton retry = new CommonButton { Text = "Retry", Result = TaskDialogSimpleResult.Retry, Id = 4 };
			CommonButton yes = new CommonButton { Text = "Yes", Result = TaskDialogSimpleResult.Yes, Id = 6 };
			CommonButton no = new CommonButton { Text = "No", Result = TaskDialogSimpleResult.No, Id = 7 };
			CommonButton close = new CommonButton { Text = "Close", Result = TaskDialogSimpleResult.Close, Id = 8 };
			switch (buttons)
			{
				case TaskDialogCommonButtons.Close: return new List<CommonButton> { close };
				case TaskDialogCommonButtons.YesNo: return new List<CommonButton> { yes, no };
				case TaskDialogCommonButtons.YesNoCancel: return new List<CommonButton> { yes, no, cancel };
				case TaskDialogCommonButtons.OKCancel: return new List<CommonButton> { ok, cancel };
				case TaskDialogCommonButtons.RetryCancel: return new List<CommonButton> { retry, cancel };
				case TaskDialogCommonButtons.Cancel: return new List<CommonButton> { cancel };
				case TaskDialogCommonButtons.OK: return new List<CommonButton> { ok };
				default: return new List<CommonButton>();
			}
		}

		private class DialogWindow : Window, IActiveTaskDialog
		{
			private readonly TaskDialogOptions options;
			private readonly TextBlock mainInstruction = new TextBlock { FontSize = 15, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) };
			private readonly TextBlock content = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) };
			private readonly ProgressBar progressBar = new ProgressBar { Height = 14, Minimum = 0, Maximum = 100, Margin = new Thickness(0, 0, 0, 8) };
			private readonly TextBox textBox = new TextBox { Margin = new Thickness(0, 0, 0, 8) };
			private readonly CheckBox verification = new CheckBox { Margin = new Thickness(0, 8, 0, 0) };
			private readonly List<Button> buttons = new List<Button>();
			private readonly List<RadioButton> radioButtons = new List<RadioButton>();
			private readonly DispatcherTimer timer;
			private DateTime timerStart = DateTime.Now;
			private bool closingByCode;

			public TaskDialogResult Result { get; } = new TaskDialogResult { Result = TaskDialogSimpleResult.None };

			public DialogWindow(TaskDialogOptions options)
			{
				this.options = options;
				Title = options.Title ?? string.Empty;
				if (options.Owner != null)
				{
					Owner = options.Owner;
					WindowStartupLocation = WindowStartupLocation.CenterOwner;
				}
				else
				{
					WindowStartupLocation = WindowStartupLocation.CenterScreen;
				}
				SizeToContent = SizeToContent.WidthAndHeight;
				ResizeMode = ResizeMode.NoResize;
				MinWidth = options.MinWidth > 0 ? options.MinWidth : 320;
				MaxWidth = options.MaxWidth > 0 ? options.MaxWidth : 560;

				StackPanel panel = new StackPanel { Margin = new Thickness(12) };
				mainInstruction.Text = options.MainInstruction ?? string.Empty;
				if (!string.IsNullOrEmpty(mainInstruction.Text))
					panel.Children.Add(mainInstruction);
				string contentText = options.Content ?? string.Empty;
				if (!string.IsNullOrEmpty(options.SecondaryInstruction))
					contentText = options.SecondaryInstruction + (contentText.Length > 0 ? "\n\n" + contentText : string.Empty);
				content.Text = contentText;
				if (!string.IsNullOrEmpty(contentText))
					panel.Children.Add(content);

				if (options.RadioButtons != null)
				{
					for (int i = 0; i < options.RadioButtons.Length; i++)
					{
						int index = i;
						RadioButton rb = new RadioButton { Content = options.RadioButtons[i], GroupName = "tdRadio", Margin = new Thickness(0, 2, 0, 2) };
						rb.IsChecked = options.DefaultRadioButtonIndex.HasValue ? options.DefaultRadioButtonIndex.Value == i : i == 0;
						rb.Checked += (s, e) => notify(new TaskDialogNotificationArgs(TaskDialogNotificationType.RadioButtonClicked) { ButtonIndex = index });
						radioButtons.Add(rb);
						panel.Children.Add(rb);
					}
				}

				if (options.ShowTextBox)
				{
					textBox.Text = options.TextBoxContent ?? string.Empty;
					textBox.TextChanged += (s, e) => notify(new TaskDialogNotificationArgs(TaskDialogNotificationType.TextChanged) { TextBoxContent = textBox.Text });
					panel.Children.Add(textBox);
				}

				if (options.ShowProgressBar)
				{
					progressBar.IsIndeterminate = options.IsIndeterminateProgressBar;
					panel.Children.Add(progressBar);
				}

				if (options.CommandButtons != null)
				{
					for (int i = 0; i < options.CommandButtons.Length; i++)
					{
						int index = i;
						Button b = new Button { Content = options.CommandButtons[i], HorizontalContentAlignment = HorizontalAlignment.Left, Padding = new Thickness(8, 4, 8, 4), Margin = new Thickness(0, 2, 0, 2) };
						b.Click += (s, e) => onButton(TaskDialogNotificationType.CommandButtonClicked, index, () => { Result.CommandButtonResult = index; Result.Result = TaskDialogSimpleResult.Command; });
						if (options.DefaultButtonIndex == i)
							b.IsDefault = true;
						buttons.Add(b);
						panel.Children.Add(b);
					}
				}

				StackPanel buttonRow = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
				if (options.CustomButtons != null)
				{
					for (int i = 0; i < options.CustomButtons.Length; i++)
					{
						int index = i;
						Button b = new Button { Content = options.CustomButtons[i], MinWidth = 75, Margin = new Thickness(4, 0, 0, 0) };
						b.Click += (s, e) => onButton(TaskDialogNotificationType.CustomButtonClicked, index, () => { Result.CustomButtonResult = index; Result.Result = TaskDialogSimpleResult.Custom; });
						if (options.CommandButtons == null && options.DefaultButtonIndex == i)
							b.IsDefault = true;
						buttons.Add(b);
						buttonRow.Children.Add(b);
					}
				}
				List<CommonButton> common = commonButtonsOf(options.CommonButtons);
				for (int i = 0; i < common.Count; i++)
				{
					CommonButton cb = common[i];
					int index = i;
					Button b = new Button { Content = cb.Text, MinWidth = 75, Margin = new Thickness(4, 0, 0, 0) };
					if (cb.Result == TaskDialogSimpleResult.Cancel || cb.Result == TaskDialogSimpleResult.Close)
						b.IsCancel = true;
					b.Click += (s, e) => onButton(TaskDialogNotificationType.CommonButtonClicked, cb.Id, () => { Result.Result = cb.Result; });
					buttons.Add(b);
					buttonRow.Children.Add(b);
				}
				if (buttonRow.Children.Count > 0)
					panel.Children.Add(buttonRow);

				if (!string.IsNullOrEmpty(options.VerificationText))
				{
					verification.Content = options.VerificationText;
					verification.IsChecked = options.VerificationByDefault;
					verification.Click += (s, e) => notify(new TaskDialogNotificationArgs(TaskDialogNotificationType.VerificationClicked) { VerificationFlagChecked = verification.IsChecked == true });
					panel.Children.Add(verification);
				}
				if (!string.IsNullOrEmpty(options.FooterText))
				{
					panel.Children.Add(new Separator { Margin = new Thickness(0, 8, 0, 4) });
					panel.Children.Add(new TextBlock { Text = options.FooterText, TextWrapping = TextWrapping.Wrap });
				}
				Content = panel;

				if (options.EnableCallbackTimer && options.Callback != null)
				{
					timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
					timer.Tick += (s, e) =>
					{
						TaskDialogCallbackResult r = notify(new TaskDialogNotificationArgs(TaskDialogNotificationType.Timer) { TimerTickCount = (uint)(DateTime.Now - timerStart).TotalMilliseconds });
						if (r != null && r.ResetTimer)
							timerStart = DateTime.Now;
					};
				}

				Loaded += (s, e) =>
				{
					timerStart = DateTime.Now;
					timer?.Start();
					notify(new TaskDialogNotificationArgs(TaskDialogNotificationType.Loaded));
				};
				Closing += (s, e) =>
				{
					if (closingByCode)
						return;
					// closed with the window's X (or Escape): only when cancelling is allowed
					if (!options.AllowDialogCancellation && common.Count > 0 && !common.Exists(c => c.Result == TaskDialogSimpleResult.Cancel || c.Result == TaskDialogSimpleResult.Close))
					{
						e.Cancel = true;
						return;
					}
					Result.Result = common.Exists(c => c.Result == TaskDialogSimpleResult.Close) ? TaskDialogSimpleResult.Close : TaskDialogSimpleResult.Cancel;
					TaskDialogCallbackResult r = notify(new TaskDialogNotificationArgs(TaskDialogNotificationType.Closing));
					if (r != null && r.PreventClose)
						e.Cancel = true;
					else
						fillResult();
				};
				Closed += (s, e) =>
				{
					timer?.Stop();
					notify(new TaskDialogNotificationArgs(TaskDialogNotificationType.Closed));
				};
			}

			private void onButton(TaskDialogNotificationType type, int index, Action setResult)
			{
				TaskDialogCallbackResult r = notify(new TaskDialogNotificationArgs(type) { ButtonIndex = index });
				if (r != null && r.PreventClose)
					return;
				setResult();
				fillResult();
				closingByCode = true;
				Close();
			}

			private void fillResult()
			{
				if (radioButtons.Count > 0)
				{
					int selected = radioButtons.FindIndex(rb => rb.IsChecked == true);
					Result.RadioButtonResult = selected >= 0 ? selected : (int?)null;
				}
				if (!string.IsNullOrEmpty(options.VerificationText))
					Result.VerificationChecked = verification.IsChecked == true;
				if (options.ShowTextBox)
					Result.TextBoxResult = textBox.Text;
			}

			private TaskDialogCallbackResult notify(TaskDialogNotificationArgs args)
			{
				if (options.Callback == null)
					return null;
				args.Dialog = this;
				args.Config = options;
				return options.Callback(args);
			}

			#region IActiveTaskDialog

			public void SetWindowTitle(string title) { Title = title ?? string.Empty; }
			public void SetMainInstruction(string text) { mainInstruction.Text = text ?? string.Empty; }
			public void SetContent(string text) { content.Text = text ?? string.Empty; }
			public void SetProgressBarPosition(int position) { progressBar.IsIndeterminate = false; progressBar.Value = Math.Max(0, Math.Min(100, position)); }

			public void SetProgressBarState(ProgressBarState state)
			{
				progressBar.Foreground = state == ProgressBarState.Error ? System.Windows.Media.Brushes.Red
					: state == ProgressBarState.Paused ? System.Windows.Media.Brushes.Goldenrod : System.Windows.Media.Brushes.Green;
			}

			public void EnableButton(int buttonIndex, bool enable)
			{
				if (buttonIndex >= 0 && buttonIndex < buttons.Count)
					buttons[buttonIndex].IsEnabled = enable;
			}

			public void ClickButton(int buttonIndex)
			{
				if (buttonIndex >= 0 && buttonIndex < buttons.Count)
					buttons[buttonIndex].RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
			}

			#endregion
		}
	}
}
