namespace Quarevel.Imaging.Processing
{
    /// <summary>
    /// What the EXIF data of a set of photos tells about their exposures (ImageLoader.ExifMissing).
    /// </summary>
    public enum EExposureInfo
    {
        /// <summary>Every photo has its exposure time, and no two were taken with the same settings.</summary>
        InfoFine,
        /// <summary>
        /// Every photo has its exposure time, but some were taken with the same settings (exposure
        /// time, f-number and ISO).
        /// </summary>
        InfoSameExposures,
        /// <summary>Some photo has no exposure time: the exposures can't be worked out from EXIF.</summary>
        InfoMissingAndCantEstimate
    }
}
