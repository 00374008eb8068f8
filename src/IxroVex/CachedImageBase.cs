using System.Windows.Media;
using ManagedInterfaces;

namespace IxroVex
{
	/// <summary>
	/// An image kept in a local cache file (Path) and loaded from its source (Uri) on first use.
	/// </summary>
	public abstract class CachedImageBase : BindableObject
	{
		protected CachedImageBase()
		{
		}

		/// <summary>
		/// The cache file.
		/// </summary>
		public string Path { get; protected set; } = string.Empty;

		/// <summary>
		/// Where the image comes from.
		/// </summary>
		public string Uri { get; protected set; } = string.Empty;

		public abstract ImageSource Image { get; protected set; }
	}
}
