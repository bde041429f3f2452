namespace Quarevel.Imaging.Processing
{
    /// <summary>
    /// What the EXIF data of a set of photos tells about their exposures (ImageLoader.ExifMissing).
    /// </summary>
    public enum EExposureInfo
    {
        /// <summary>Every photo has its exposure time, and no two have the same exposure.</summary>
        InfoFine,
        /// <summary>Every photo has its exposure time, but some have the same exposure.</summary>
        InfoSameExposures,
        /// <summary>Some photo has no exposure time: the exposures can't be worked out from EXIF.</summary>
        InfoMissingAndCantEstimate
    }
}
