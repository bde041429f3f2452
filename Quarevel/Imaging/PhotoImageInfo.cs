namespace Quarevel.Imaging
{
    /// <summary>
    /// Facts about a photo's file beyond its pixels (PhotoImage.Info).
    /// </summary>
    public class PhotoImageInfo
    {
        /// <summary>
        /// A DNG file whose main image is already in colour pixels (not the camera sensor's
        /// colour-filter data), so it can be read as quickly as an ordinary image. DNG files are
        /// refused here like other raw files, so no photo read here has it set.
        /// </summary>
        public bool IsNonRawDNG { get; set; }

        public PhotoImageInfo GetCopy()
        {
            return (PhotoImageInfo)MemberwiseClone();
        }
    }
}
