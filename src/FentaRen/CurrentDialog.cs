namespace FentaRen
{
    /// <summary>
    /// The panel of the converter view that is shown (ucVideoConvert.getCurrentDialog).
    /// </summary>
    public enum CurrentDialog
    {
        Converter,
        Downloader,
        AdvancedSettings,
        Progress
    }
}
