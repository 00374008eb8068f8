using System.Windows;
using System.Windows.Controls;

namespace IxroVex
{
	/// <summary>
	/// A small modal window that asks for one text (plain or hidden, e.g. a password).
	/// <see cref="Ask"/> returns the text, or null when the user cancelled.
	/// </summary>
	public class TextInputWindow : Window
	{
		private readonly TextBox textBox = new TextBox { MinWidth = 260, Margin = new Thickness(0, 4, 0, 8) };
		private readonly PasswordBox passwordBox = new PasswordBox { MinWidth = 260, Margin = new Thickness(0, 4, 0, 8) };
		private readonly bool hidden;

		public TextInputWindow(string title, string prompt, string initialText, bool hideText, Window owner)
		{
			hidden = hideText;
			Title = title ?? string.Empty;
			SizeToContent = SizeToContent.WidthAndHeight;
			ResizeMode = ResizeMode.NoResize;
			if (owner != null)
			{
				Owner = owner;
				WindowStartupLocation = WindowStartupLocation.CenterOwner;
			}
			else
			{
				WindowStartupLocation = WindowStartupLocation.CenterScreen;
			}

			StackPanel panel = new StackPanel { Margin = new Thickness(12) };
			panel.Children.Add(new TextBlock { Text = prompt ?? string.Empty, TextWrapping = TextWrapping.Wrap, MaxWidth = 360 });
			if (hidden)
			{
				passwordBox.Password = initialText ?? string.Empty;
				panel.Children.Add(passwordBox);
			}
			else
			{
				textBox.Text = initialText ?? string.Empty;
				panel.Children.Add(textBox);
			}
			StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
			Button ok = new Button { Content = "OK", MinWidth = 75, IsDefault = true, Margin = new Thickness(4, 0, 0, 0) };
			ok.Click += (s, e) => { DialogResult = true; };
			Button cancel = new Button { Content = "Cancel", MinWidth = 75, IsCancel = true, Margin = new Thickness(4, 0, 0, 0) };
			buttons.Children.Add(ok);
			buttons.Children.Add(cancel);
			panel.Children.Add(buttons);
			Content = panel;
			Loaded += (s, e) => { if (hidden) passwordBox.Focus(); else textBox.Focus(); };
		}

		public string Text => hidden ? passwordBox.Password : textBox.Text;

		public static string Ask(string title, string prompt, string initialText, bool hideText, Window owner)
		{
			TextInputWindow w = new TextInputWindow(title, prompt, initialText, hideText, owner);
			return w.ShowDialog() == true ? w.Text : null;
		}
	}
}
