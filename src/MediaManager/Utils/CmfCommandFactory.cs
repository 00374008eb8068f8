using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace MediaManager.Utils
{
	/// <summary>
	/// Commands of the media organizer's lists. An array command takes one item or a list of
	/// items (for example the selected rows) as its parameter and runs its action for each item
	/// of the command's type.
	/// </summary>
	public static class CmfCommandFactory
	{
		public static ICommand CreateArrayCommand<T>(Action<T> execute, Func<T, bool> canExecute = null)
		{
			return new ArrayCommand<T>(execute, canExecute);
		}

		private class ArrayCommand<T> : ICommand
		{
			private readonly Action<T> execute;
			private readonly Func<T, bool> canExecute;

			public ArrayCommand(Action<T> execute, Func<T, bool> canExecute)
			{
				this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
				this.canExecute = canExecute;
			}

			public event EventHandler CanExecuteChanged;

			private static List<T> items(object parameter)
			{
				if (parameter is T)
					return new List<T> { (T)parameter };
				var list = parameter as IEnumerable;
				if (list != null && !(parameter is string))
					return list.OfType<T>().ToList();
				return new List<T>();
			}

			/// <summary>
			/// True when the parameter holds at least one item the command can act on.
			/// </summary>
			public bool CanExecute(object parameter)
			{
				var list = items(parameter);
				return list.Count > 0 && (canExecute == null || list.Any(canExecute));
			}

			public void Execute(object parameter)
			{
				// A copy, so the action may change the list it came from (e.g. remove the item).
				foreach (var item in items(parameter))
				{
					if (canExecute == null || canExecute(item))
						execute(item);
				}
			}
		}
	}
}
