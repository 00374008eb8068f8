/*
 * Identifiers for options pages, with None first so it is the zero default.
 */
namespace IxroVex
{
    public enum OptionsPageTypes
    {
        None,
        General,
        AccountLicence,
        UserInterface,
        Player,
        RadioWish,
        MusicServices,
        MusicStreaming,
        VideoStreaming,
        TelevisionChannels,
        StorageOutput
    }
}
