namespace MOP
{
	/// <summary>
	/// State of the "anywhere" (remote access) connection shown by the LED in the organizer.
	/// Off is 0, so a default-initialised status reads as off.
	/// </summary>
	public enum EAnywhereStatus
	{
		Off,
		Connecting,
		Connected,
		Error
	}
}
