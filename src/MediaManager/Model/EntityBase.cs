namespace MediaManager.Model
{
	/// <summary>
	/// Anything the media database stores: it has an id that is unique in the database and a
	/// display name.
	/// </summary>
	public abstract class EntityBase
	{
		public string Id { get; set; }
		public virtual string Name { get; set; }

		public override string ToString()
		{
			return Name ?? Id ?? base.ToString();
		}
	}
}
