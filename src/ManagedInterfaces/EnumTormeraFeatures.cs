namespace ManagedInterfaces
{
    /// <summary>
    /// Licence-checked features. The numeric values are the feature ids of the rows in the feature
    /// matrices (FeatureLimitations and the test tool's buy-now matrix), grouped by hundreds:
    /// 1-4 and 99xx buy-now, 1xx radio, 2xx search, 3xx wishlist, 4xx capture, 6xx convert and
    /// DVD, 7xx codecs, 9xx TV. Names that callers use for the same feature are aliases.
    /// </summary>
    public enum EnumTormeraFeatures
    {
        UNDEFINED = 0,
        None = UNDEFINED,

        #region Buy-now group
        /// <summary>Start-up dialog.</summary>
        FEATURE_AOS = 1,
        /// <summary>Close-down dialog.</summary>
        FEATURE_AOE = 2,
        /// <summary>Buy-now button set; invisible hides the button.</summary>
        FEATURE_BTNSET = 3,
        BuyNow = 9900,
        #endregion

        #region Radio group
        /// <summary>Recording from radio; limited to a demo count.</summary>
        RadioBrowserDownload_Direct = 100,
        RecordAndRipping = RadioBrowserDownload_Direct,
        EAppRecordFunctionality = RadioBrowserDownload_Direct,
        AudioManagement_StationsDownload = 101,
        #endregion

        #region Search group
        InternetSearch_Download = 200,
        InternetSearch_RadioScan_Secondary = 201,
        /// <summary>Saving a search result as video.</summary>
        FEATURE_ONLINE_VIDEO = 202,
        #endregion

        #region Wishlist group
        Wishlist_CoverAPI = 300,
        Wishlist_ImportTunegenie = 301,
        Wishlist_Export = 302,
        #endregion

        #region Capture groups
        AudioCapture_StandardCapturing = 400,
        VideoCapture_VirtualizedCapturing = 401,
        VideoCapture_StandardCapturing = 402,
        AudioCapture_SilenceRemoving = 406,
        VirtualCapture_FilesizeTimelimit = 409,
        VirtualCapture_Timelimit = 410,
        VideoCapture_FileStreamCapturing = 411,
        AudioCapture_AutoSkimming = 412,
        AudioCapture_ID3_Tagging = 413,
        #endregion

        #region Convert and DVD groups
        Conversion_mp4 = 600,
        Conversion_avi = 601,
        Conversion_3GP = 602,
        Conversion_wmv = 604,
        Conversion_ogg = 605,
        Conversion_flv = 606,
        Conversion_mov = 610,
        Codec_DivX_All = 611,
        #endregion

        #region Codecs group
        Codec_mp3 = 700,
        Codec_AAC = 701,
        Codec_OGG = 702,
        Codec_WindowsMedia_Audio = 703,
        Codec_WindowsMedia_Video = 704,
        Codec_WindowsMedia_All = 705,
        Codec_QuickTime_Audio = 706,
        Codec_FLAC = 708,
        Codec_wav = 709,
        Codec_QuickTime_Video = 710,
        Codec_QuickTime_All = 711,
        #endregion

        #region TV group
        TV_ProgramGuideDownloadMax = 900,
        #endregion

        Command_WriteLineToClipboard = 1100,
    }
}
