using MediaManager.Model;

namespace MediaManager.ViewModel
{
	/// <summary>
	/// View model of an entity of the media database (a file, a playlist) or of a group of files
	/// (artist, album, genre, category; Entity is null for those).
	/// </summary>
	public class EntityVm : ManagedInterfaces.BindableObject
	{
		public EntityVm(EntityBase entity, string name)
		{
			Entity = entity;
			this.name = name ?? entity?.Name ?? string.Empty;
		}

		public EntityBase Entity { get; private set; }

		private string name;
		public string Name
		{
			get { return name; }
			set { SetAndNotify(ref name, value, nameof(Name)); }
		}

		private bool isSelected;
		public bool IsSelected
		{
			get { return isSelected; }
			set { SetAndNotify(ref isSelected, value, nameof(IsSelected)); }
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
