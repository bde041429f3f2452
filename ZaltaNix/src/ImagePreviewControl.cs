/*
 * Shows a small thumbnail of an image file, plus an event carrying the image's details. LoadImage
 * resets the state and starts a Previewer. ImageLoaded copies the result into a fixed 120-by-120
 * backing bitmap, which OnPaint draws. The ImageInfo is then raised through ImagePropertiesChanged
 * on the UI thread. Until a preview arrives, or when none could be made, the control paints only
 * its background colour.
 */
using System.Drawing;
using System.Windows.Forms;
using Quarevel.Misc;
using Quarevel.Imaging;
using Quarevel.Utils;

namespace ZaltaNix
{
	public class ImagePreviewControl : System.Windows.Forms.Control
	{
		
		public delegate void ImagePropertyHandler(ImageInfo info);
		public event ImagePropertyHandler ImagePropertiesChanged;
		private void FireImagePropertiesChanged(ImageInfo info)
		{
			if (ImagePropertiesChanged != null)
				ImagePropertiesChanged(info);
		}
		
		/// <summary>
		/// OnPaint shows previewBitmap only when both flags are true.
		/// </summary>
		private bool loadingDone = false;
		private bool validImage = false;
		private PhotoImage photo = null;
		private Bitmap previewBitmap;
        private Previewer imagePreviewer = null;
		
        public ImagePreviewControl()
        {
            Width = 120;
            Height = 90;
            // The backing bitmap stays 120 by 120 whatever the control's later size. Each preview
            // is drawn into it at the preview's own pixel size, unscaled.
            previewBitmap = new Bitmap(120, 120);
        }
        
        public void LoadImage(string fileName)
        {
            // The preview is read on the previewer's own thread and handed to ImageLoaded, which
            // brings it to the UI thread. A previewer still busy with an earlier file is dropped.
            if (imagePreviewer != null)
                imagePreviewer.Dispose();

            // Clearing the flags and repainting blanks the old thumbnail while the new one loads.
            loadingDone = false;
            validImage = false;
            Refresh();

            // The previewer is asked for the control's size at the moment of the call.
            imagePreviewer = new Previewer(fileName, new Size(Width, Height));
            imagePreviewer.PreviewReady += delegate(Bitmap preview, ImageInfo info)
            {
                // Invoke waits until ImageLoaded has finished drawing, so the preview can be
                // disposed right after. A null info skips the event.
                ImageLoaded(preview);
                if (preview != null)
                    preview.Dispose();
                if (info == null)
                    return;
                if (InvokeRequired)
                    Invoke(new ImagePropertyHandler(FireImagePropertiesChanged), new object[] { info });
                else
                    FireImagePropertiesChanged(info);
            };
            imagePreviewer.Start();
        }

        private delegate void ImageLoadedHandler(Bitmap preview);
        private void ImageLoaded(Bitmap preview)
        {
            if (this.InvokeRequired)
            {
                Invoke(
                    new ImageLoadedHandler(ImageLoaded), 
                    new object[] { preview });

                return;
            }

            loadingDone = true;
            validImage = (preview != null);
            if (validImage)
            {
                Graphics gr = Graphics.FromImage(previewBitmap);
                using (SolidBrush backBrush = new SolidBrush(BackColor))
                    gr.FillRectangle(backBrush, 0, 0, Width, Height);
                gr.DrawImage(
                    preview,
                    new Rectangle(0, 0, preview.Width, preview.Height),
                    0, 0, preview.Width, preview.Height,
                    GraphicsUnit.Pixel);
                gr.Dispose();
            }

            Refresh();
        }


		
		// -------------------------------- OVERRIDES ---------------------------------

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (loadingDone && validImage)
            {
                e.Graphics.DrawImage(previewBitmap, new Point(0, 0));
            }
            else
            {
                using (SolidBrush backBrush = new SolidBrush(BackColor))
                    e.Graphics.FillRectangle(backBrush, 0, 0, Width, Height);
            }
        }
		
		protected override void Dispose(bool disposing)
		{
			// The previewer is released on both the explicit and the finalizer path, the backing
			// bitmap only on the explicit one.
			base.Dispose(disposing);

            if (imagePreviewer != null)
            {
                imagePreviewer.Dispose();
                imagePreviewer = null;
            }

            if (disposing)
                previewBitmap.Dispose();
		}
		// ------------------------------ END OVERRIDES -------------------------------
	}
}
