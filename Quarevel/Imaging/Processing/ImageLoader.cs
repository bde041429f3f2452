using System;
using Quarevel.Misc.Exceptions;

namespace Quarevel.Imaging.Processing
{
    /// <summary>
    /// Turns photo file names into PhotoImages (samples, size, EXIF values), and checks that a
    /// set of them can be merged.
    /// </summary>
    public class ImageLoader
    {
        private PhotoImage[] outputPhotos = new PhotoImage[0];

        /// <summary>
        /// When set, the photos' samples go into buffers of MemoryManager.AllocOptimal, as the
        /// program's memory manager setting asks.
        /// </summary>
        public bool UseGlobalBuffer { get; set; }

        /// <summary>
        /// Set when the photos are loaded to be shown as thumbnails: CheckIntegrity then doesn't
        /// ask for their samples.
        /// </summary>
        public bool isThumbnail;

        /// <summary>
        /// Reads every file. A missing or unreadable file raises CantOpenImageException, and no
        /// photo of the set is kept.
        /// </summary>
        public void LoadInputPhotos(string[] fileNames)
        {
            PhotoImage[] photos = new PhotoImage[fileNames.Length];
            try
            {
                for (int i = 0; i < fileNames.Length; i++)
                {
                    photos[i] = new PhotoImage(fileNames[i]);
                    photos[i].UseOptimalBuffer = UseGlobalBuffer;
                    photos[i].LoadBuffer();
                }
            }
            catch (Exception)
            {
                foreach (PhotoImage photo in photos)
                    if (photo != null)
                        photo.Dispose();
                throw;
            }
            outputPhotos = photos;
        }

        public PhotoImage[] OutputPhotos
        {
            get { return outputPhotos; }
        }

        /// <summary>
        /// The first photo of the set, the one a program that works on a single photo takes; null
        /// when none is loaded.
        /// </summary>
        public PhotoImage OutputPhoto
        {
            get { return outputPhotos.Length > 0 ? outputPhotos[0] : null; }
        }

        /// <summary>
        /// Refuses a set that can't be merged: photos of different sizes, or (unless isThumbnail)
        /// a photo without samples.
        /// </summary>
        public void CheckIntegrity()
        {
            for (int i = 0; i < outputPhotos.Length; i++)
            {
                PhotoImage photo = outputPhotos[i];
                if (!isThumbnail && !photo.HasBuffer)
                    throw new InvalidOperationException(string.Format("{0} has no pixels loaded.", photo.ShortFileName));
                if (photo.Size != outputPhotos[0].Size)
                    throw new InvalidOperationException(string.Format(
                        "The photos must all have the same size: {0} is {1}x{2} pixels, {3} is {4}x{5}.",
                        outputPhotos[0].ShortFileName, outputPhotos[0].Width, outputPhotos[0].Height,
                        photo.ShortFileName, photo.Width, photo.Height));
            }
        }

        /// <summary>
        /// Whether every photo has its exposure data (exposure time, ExifBuffer slots 0 and 1),
        /// and whether two of them were taken with the same settings: the same exposure time,
        /// f-number and ISO (slots 0, 1, 2, 3 and 5).
        /// </summary>
        public EExposureInfo ExifMissing()
        {
            for (int i = 0; i < outputPhotos.Length; i++)
            {
                int[] exif = outputPhotos[i].ExifBuffer;
                if (exif == null || exif[0] <= 0 || exif[1] <= 0)
                    return EExposureInfo.InfoMissingAndCantEstimate;
            }

            for (int i = 0; i < outputPhotos.Length; i++)
                for (int j = i + 1; j < outputPhotos.Length; j++)
                {
                    int[] a = outputPhotos[i].ExifBuffer, b = outputPhotos[j].ExifBuffer;
                    if (a[0] == b[0] && a[1] == b[1] && a[2] == b[2] && a[3] == b[3] && a[5] == b[5])
                        return EExposureInfo.InfoSameExposures;
                }

            return EExposureInfo.InfoFine;
        }
    }
}
