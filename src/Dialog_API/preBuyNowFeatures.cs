namespace Dialog_API
{
    /// <summary>
    /// Which pre-buy dialog to show before the buy-now page: the feature limit reached (radio,
    /// search, capture downloads ...) or one of the page templates T5..T32.
    /// </summary>
    public enum preBuyNowFeatures
    {
        not_set = 0,
        Default,
        radio3Downloads,
        radio20Downloads,
        radioAllDownloads,
        search3Downloads,
        search10Downloads,
        searchAllDownloads,
        tvDirectDownloadMax,
        capture3Tracks,
        capture20Tracks,
        captureAllTracksAudio,
        captureAllTracksVideo,
        T5, T6, T7, T8, T10, T11, T16, T17, T24, T24_Download, T28_demo, T28_standard, T29, T30, T32
    }
}
