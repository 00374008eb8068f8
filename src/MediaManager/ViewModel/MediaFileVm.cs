/*
 * Exposes one media file's tag fields as read-only properties, each reading straight through to
 * the wrapped MediaFile on every get.
 */
using MediaManager.Model;

namespace MediaManager.ViewModel
{
	/// <summary>
	/// View model of one media file.
	/// </summary>
	public class MediaFileVm : EntityVm
	{
		public MediaFileVm(MediaFile file)
			: base(file, null)
		{
		}

		/// <summary>
		/// Hides the base Entity and returns it with its MediaFile type; the cast holds for the
		/// file passed to the constructor.
		/// </summary>
		public new MediaFile Entity
		{
			get { return (MediaFile)base.Entity; }
		}

		public string Artist { get { return Entity.Artist; } }
		public string Title { get { return Entity.Title; } }
		public string Album { get { return Entity.Album; } }
		public string Genre { get { return Entity.Genre; } }
		public System.TimeSpan Duration { get { return Entity.Duration; } }
		public bool IsVideo { get { return Entity.IsVideo; } }
	}
}
