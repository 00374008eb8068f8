namespace MOP
{
	/// <summary>
	/// How the items of a list (for example the artists) are drawn.
	/// </summary>
	public enum ItemDisplayType
	{
		LargeImages,
		SmallImages,
		TextOnly
	}
}
