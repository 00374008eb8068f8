using System;
using System.Text;

namespace MediaManager.Utils
{
	/// <summary>
	/// Text of an exception for the log.
	/// </summary>
	public static class ExceptionHelper
	{
		/// <summary>
		/// The message of the exception and of each inner exception, one a line; with
		/// withStackTrace the stack trace of the outermost exception follows.
		/// </summary>
		public static string GetExceptionMessage(this Exception ex, bool withStackTrace)
		{
			if (ex == null)
				return string.Empty;

			var sb = new StringBuilder();
			for (Exception e = ex; e != null; e = e.InnerException)
			{
				if (sb.Length > 0)
					sb.AppendLine();
				sb.Append(e.GetType().Name).Append(": ").Append(e.Message);
			}
			if (withStackTrace && !string.IsNullOrEmpty(ex.StackTrace))
				sb.AppendLine().Append(ex.StackTrace);
			return sb.ToString();
		}
	}
}
