namespace IxroVex
{
	/// <summary>
	/// The pages of the options dialog (the same pages as OptionsPageTypes).
	/// </summary>
	public enum EOptionsPages
	{
		None = OptionsPageTypes.None,
		General = OptionsPageTypes.General,
		AccountLicence = OptionsPageTypes.AccountLicence,
		UserInterface = OptionsPageTypes.UserInterface,
		Player = OptionsPageTypes.Player,
		RadioWish = OptionsPageTypes.RadioWish,
		MusicServices = OptionsPageTypes.MusicServices,
		MusicStreaming = OptionsPageTypes.MusicStreaming,
		VideoStreaming = OptionsPageTypes.VideoStreaming,
		TelevisionChannels = OptionsPageTypes.TelevisionChannels,
		StorageOutput = OptionsPageTypes.StorageOutput
	}
}
