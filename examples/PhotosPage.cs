/*
 * Loads the photos named on the command line through an ImageLoader and builds a viewer around
 * them: a scrollable view of one photo, an ImageListBox of thumbnails, a luminance histogram, a
 * file preview, and zoom and crop buttons. The index of the shown photo lives in the local shown,
 * which show sets on each list selection and which Undo crop reads to restore that photo. The view
 * always receives a new PhotoImage built from the loaded one, so a crop acts on the view's copy
 * while photos, the thumbnails and the histogram keep the loaded pixels.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Quarevel.Imaging;
using Quarevel.Imaging.Processing;
using Quarevel.Misc.Exceptions;
using ZaltaNix;

static partial class Program
{
    /// <summary>
    /// The photos named on the command line: the first one in a scrollable view (drag to pan,
    /// Ctrl+wheel to zoom, keys 1, 2, 3 for the drawing modes), the list of all of them, the
    /// histogram of the shown one, a crop with an optional fixed ratio, and the file's preview.
    /// </summary>
    static void AddPhotosPage(TabControl tabs, string[] args)
    {
        FlowLayoutPanel page = AddPage(tabs, "Photos");
        Label status = new Label { AutoSize = true, Text = "Give photo file names on the command line to see them here." };
        // With no file names the page holds only the hint label; nothing else is built.
        if (args.Length == 0)
        {
            page.Controls.Add(status);
            return;
        }

        ImageLoader loader = new ImageLoader();
        // If any file can't be opened, the exception's message replaces the hint and the page
        // stops there, showing just that label.
        try
        {
            loader.LoadInputPhotos(args);
        }
        catch (CantOpenImageException e)
        {
            status.Text = e.Message;
            page.Controls.Add(status);
            return;
        }
        // photos is the array every later step indexes; show and Undo crop read it by the same
        // index as the list.
        PhotoImage[] photos = loader.OutputPhotos;
        status.Text = "Drag pans, Ctrl+wheel zooms, keys 1, 2, 3 pick the drawing mode.";
        // Updated by show, so Undo crop knows which loaded photo to put back.
        int shown = 0;

        ScrollableDisplayableImageControl view = new ScrollableDisplayableImageControl
        {
            Size = new Size(640, 480), AllowDragging = true, BackColor = Color.DimGray, NoImageColor = Color.DimGray
        };
        page.Controls.Add(view);

        FlowLayoutPanel side = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, Size = new Size(400, 640) };
        page.Controls.Add(side);
        // The status label moves into the side column, where the zoom handler later rewrites it.
        side.Controls.Add(status);

        // The list shows small copies of the photos; the view shows its own copy, which a crop changes.
        PhotoImage[] thumbnails = Array.ConvertAll(photos, p =>
        {
            PhotoImage thumbnail = new PhotoImage(p);
            // GetPreviewSize(160, 120) gives the size each thumbnail is shrunk to, worked out from
            // that photo's own size.
            thumbnail.Resize(p.GetPreviewSize(160, 120));
            return thumbnail;
        });
        // The list box keeps its light background whatever the skin, so its text stays dark.
        ImageListBox list = new ImageListBox { Text = "Photos", Images = thumbnails, ForeColor = SystemColors.ControlText };
        side.Controls.Add(list);

        HistogramControl histogram = new HistogramControl
        {
            Size = new Size(256, 110), BackColor = Color.Black, ForeColor = Color.LightGray, Border = 1,
            ValuesLegend = "Luminance", ImageValues = new float[] { 85, 170, 255 }
        };
        side.Controls.Add(histogram);

        ImagePreviewControl preview = new ImagePreviewControl { BackColor = Color.Black };
        side.Controls.Add(preview);

        CropController crop = new CropController(view);
        FlowLayoutPanel buttons = new FlowLayoutPanel { Size = new Size(390, 100) };
        side.Controls.Add(buttons);
        // Makes an auto-sized button in the buttons row, attaches click when it isn't null, and
        // returns the button so callers can relabel or disable it.
        Func<string, EventHandler, Button> button = (text, click) =>
        {
            Button b = new Button { Text = text, AutoSize = true };
            b.Click += click;
            buttons.Controls.Add(b);
            return b;
        };

        // Records the index, gives the view a new copy of the photo, and feeds the histogram and
        // preview from the loaded photo and its file.
        Action<int> show = index =>
        {
            shown = index;
            view.SetPhotoImage(new PhotoImage(photos[index]));
            histogram.ImageSize = photos[index].Size;
            histogram.Values = LuminanceHistogram(photos[index]);
            preview.LoadImage(photos[index].FileName);
        };
        list.SelectionChanged += delegate { show(list.SelectedImageIndex); };

        // The factor is shown as a percentage, e.g. 1.25 becomes "Zoom 125%".
        view.ZoomChanged += factor => status.Text = string.Format("Zoom {0:0}%", factor * 100);
        button("Fit", delegate { view.ZoomTo(Math.Max(view.ImageWidth / (float)view.Width, view.ImageHeight / (float)view.Height)); });
        button("100%", delegate { view.ZoomFactor = 1; });
        // Zoom in and Zoom out use the same 1.25 step, so one of each returns to the starting
        // factor, e.g. 1 to 1.25 and back to 1.
        button("Zoom in", delegate { view.ZoomFactor *= 1.25f; });
        button("Zoom out", delegate { view.ZoomFactor /= 1.25f; });

        bool cropping = false;
        // Created with no handler because its handler relabels cropButton itself, which it can
        // only refer to once the variable is assigned.
        Button cropButton = button("Crop", null);
        Button apply = button("Apply crop", delegate { crop.DoCrop(view.Photo, true); });
        // After UndoCrop the view gets a new copy of photos[shown], the photo as loaded.
        Button undo = button("Undo crop", delegate
        {
            crop.UndoCrop();
            view.SetPhotoImage(new PhotoImage(photos[shown]));
        });
        cropButton.Click += delegate
        {
            // Panning is turned off while crop mode is on and back on when it ends, so a drag in
            // the view goes to one of the two at a time.
            cropping = !cropping;
            view.AllowDragging = !cropping;
            if (cropping)
                crop.StartCropMode();
            else
                crop.StopCropMode();
            cropButton.Text = cropping ? "End crop" : "Crop";
        };
        ComboBox ratio = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 90 };
        ratio.Items.AddRange(new object[] { "Free", "3:2", "4:3", "1:1" });
        ratio.SelectedIndex = 0;
        // Entries line up index for index with the combo items, so "Free" passes 0 and "3:2"
        // passes 2/3.
        float[] ratios = { 0, 2f / 3, 3f / 4, 1 };
        ratio.SelectedIndexChanged += delegate { crop.SetRatio(ratios[ratio.SelectedIndex]); };
        buttons.Controls.Add(ratio);
        crop.CropStateChanged += delegate
        {
            apply.Enabled = crop.CanCrop;
            undo.Enabled = crop.CanUndo;
        };
        // Both start disabled; after that only CropStateChanged sets them, from CanCrop and
        // CanUndo.
        apply.Enabled = undo.Enabled = false;

        CheckBox overlays = new CheckBox { Text = "Overlays", AutoSize = true };
        overlays.CheckedChanged += delegate
        {
            // Points, a selection path, a ghosting box and a grid, placed in the photo's pixels.
            Size size = view.Photo.Size;
            view.ShowGrid = overlays.Checked;
            view.GridSpacing = 60;
            view.ShowBoxes = overlays.Checked;
            // Positions are fractions of the view's photo size, e.g. on a 3000 x 2000 photo the
            // red point is at (750, 500) and the lime one at (2250, 500).
            view.HighlightPoints = overlays.Checked ? new System.Collections.Generic.List<DisplayableImageControl.ColoredPoint>
            {
                new DisplayableImageControl.ColoredPoint(new Point(size.Width / 4, size.Height / 4), Color.Red),
                new DisplayableImageControl.ColoredPoint(new Point(size.Width * 3 / 4, size.Height / 4), Color.Lime)
            } : null;
            if (overlays.Checked)
            {
                System.Drawing.Drawing2D.GraphicsPath ghost = new System.Drawing.Drawing2D.GraphicsPath();
                // On that 3000 x 2000 photo the ellipse's box starts at (1500, 1000) and is 1000 x
                // 666.
                ghost.AddEllipse(size.Width / 2, size.Height / 2, size.Width / 3, size.Height / 3);
                view.AddGhostingBox(ghost);
                view.ShowPath(new[] { new Point(size.Width / 8, size.Height * 3 / 4), new Point(size.Width / 3, size.Height / 2),
                                      new Point(size.Width / 2, size.Height * 7 / 8), new Point(size.Width * 2 / 3, size.Height * 2 / 3) });
            }
            else
            {
                // Unchecking removes the ghosting box at index 0 and hides the path;
                // HighlightPoints was already set to null above.
                view.RemoveGhostingBox(0);
                view.HidePath();
            }
        };
        buttons.Controls.Add(overlays);

        // Set after every handler is attached, so the SelectionChanged handler that calls show is
        // already in place.
        list.SelectedImageIndex = 0;
    }

    /// <summary>
    /// How many pixels of the photo have each luminance 0..255.
    /// </summary>
    static int[] LuminanceHistogram(PhotoImage photo)
    {
        int[] counts = new int[256];
        using (Bitmap bitmap = photo.GetAsBitmap())
        {
            // In Format24bppRgb each pixel is three bytes in blue, green, red order, and each row
            // takes Stride bytes, which may include padding past 3 * Width.
            BitmapData data = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            byte[] row = new byte[data.Stride];
            for (int y = 0; y < bitmap.Height; y++)
            {
                // A whole row is copied, but only its first 3 * Width bytes are read below.
                Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, data.Stride);
                // The weights 114 (blue), 587 (green) and 299 (red) add to 1000, and +500 rounds
                // the division; white gives (255000 + 500) / 1000 = 255, so the index stays within
                // 0..255.
                for (int x = 0; x < bitmap.Width; x++)
                    counts[(114 * row[3 * x] + 587 * row[3 * x + 1] + 299 * row[3 * x + 2] + 500) / 1000]++;
            }
            // Unlocked inside the using block, before the bitmap is disposed.
            bitmap.UnlockBits(data);
        }
        return counts;
    }
}
