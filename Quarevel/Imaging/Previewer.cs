using System;
using System.Drawing;
using System.Threading;
using Quarevel.Utils;

namespace Quarevel.Imaging
{
    /// <summary>
    /// Loads the preview of an image file on a thread of its own, so that the UI thread doesn't
    /// wait: PreviewReady comes on that thread with the preview, turned upright and fitted into
    /// the size asked for, and the file's properties; with null for both when the file can't be
    /// read. After Dispose nothing more is raised.
    /// </summary>
    public class Previewer : IDisposable
    {
        public delegate void PreviewReadyHandler(Bitmap preview, ImageInfo info);

        public event PreviewReadyHandler PreviewReady;

        private readonly string fileName;
        private readonly Size maxSize;
        private volatile bool disposed;
        private Thread thread;

        public Previewer(string fileName, Size maxSize)
        {
            this.fileName = fileName;
            this.maxSize = maxSize;
        }

        public void Start()
        {
            thread = new Thread(Load);
            thread.IsBackground = true;
            thread.Name = "Previewer";
            thread.Start();
        }

        private void Load()
        {
            Bitmap preview = null;
            ImageInfo info = null;
            try
            {
                using (PhotoImage photo = new PhotoImage(fileName))
                {
                    photo.LoadBuffer();
                    info = ImageInfo.FromPhoto(photo);
                    // Orientations 5 to 8 turn the photo a quarter, so it is fitted the other way.
                    photo.Resize(photo.Flip >= 5 ? photo.GetPreviewSize(maxSize.Height, maxSize.Width)
                                                 : photo.GetPreviewSize(maxSize.Width, maxSize.Height));
                    preview = photo.GetAsBitmap(true);
                }
            }
            catch (Exception ex)
            {
                MiscUtils.TraceMsg("No preview of {0}: {1}", fileName, ex.Message);
            }

            PreviewReadyHandler handler = PreviewReady;
            try
            {
                if (!disposed && handler != null)
                    handler(preview, info);
            }
            catch (Exception ex)
            {
                // An exception left on this thread would end the program; a handler whose control
                // went away meanwhile is the usual cause.
                MiscUtils.TraceMsg("Preview of {0} not taken: {1}", fileName, ex.Message);
            }
        }

        public void Dispose()
        {
            disposed = true;
        }
    }
}
