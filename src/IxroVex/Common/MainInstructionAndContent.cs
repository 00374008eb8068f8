using System;

namespace IxroVex.Common
{
	/// <summary>
	/// Splits one message text into the task dialog's main instruction (the first part) and its
	/// content (the rest), at the first separator. A text without the separator is only a main
	/// instruction.
	/// </summary>
	public class MainInstructionAndContent
	{
		public enum Separator
		{
			/// <summary>An empty line: "\n\n" (or "\r\n\r\n").</summary>
			EmptyLine,
			/// <summary>A line break.</summary>
			NewLine
		}

		public string MainInstruction { get; private set; }

		public string Content { get; private set; }

		public MainInstructionAndContent(string text) : this(text, Separator.EmptyLine)
		{
		}

		public MainInstructionAndContent(string text, Separator separator)
		{
			text = (text ?? string.Empty).Replace("\r\n", "\n");
			string sep = separator == Separator.EmptyLine ? "\n\n" : "\n";
			int index = text.IndexOf(sep, StringComparison.Ordinal);
			if (index < 0)
			{
				MainInstruction = text.Trim();
				Content = string.Empty;
			}
			else
			{
				MainInstruction = text.Substring(0, index).Trim();
				Content = text.Substring(index + sep.Length).Trim();
			}
		}

		public MainInstructionAndContent(string mainInstruction, string content)
		{
			MainInstruction = mainInstruction ?? string.Empty;
			Content = content ?? string.Empty;
		}
	}
}
