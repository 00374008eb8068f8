namespace Dialog_API
{
    /// <summary>The web panel of the Music Zoom view; filled from the update block's MusicZoomInfo.</summary>
    public class MusicZoomWebCtrlDataModel : WebCtrlDataModel
    {
    }
}
