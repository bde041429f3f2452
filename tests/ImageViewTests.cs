using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Quarevel.Imaging;
using Quarevel.Imaging.Processing;
using Quarevel.Misc;
using Xunit;
using ZaltaNix;
using ZaltaNix.Win32;

/// <summary>
/// The image view (zoom, pan, drawing modes, overlays), its scrollable form, cropping, the
/// histogram and the image list, on photos loaded from PNG files whose pixel (x, y) is red x,
/// green y, blue 77, so that a pixel on screen tells which photo pixel it shows.
/// </summary>
public class ImageViewTests : IDisposable
{
    const int WM_KEYDOWN = 0x100, WM_MOUSEMOVE = 0x200, WM_LBUTTONDOWN = 0x201, WM_LBUTTONUP = 0x202, WM_MOUSEWHEEL = 0x20A;
    static readonly MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);

    readonly string folder = Path.Combine(Path.GetTempPath(), "ImageViewTests-" + Guid.NewGuid().ToString("N"));
    readonly Form form = new Form { ClientSize = new Size(400, 300) };

    public ImageViewTests()
    {
        Directory.CreateDirectory(folder);
    }

    public void Dispose()
    {
        form.Dispose();
        Directory.Delete(folder, true);
    }

    PhotoImage Photo(int width, int height, Func<int, int, Color> color = null)
    {
        string path = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".png");
        using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb))
        {
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    bitmap.SetPixel(x, y, color == null ? Color.FromArgb(x, y, 77) : color(x, y));
            bitmap.Save(path, ImageFormat.Png);
        }
        ImageLoader loader = new ImageLoader();
        loader.LoadInputPhotos(new[] { path });
        return loader.OutputPhoto;
    }

    T Show<T>(T control) where T : Control
    {
        form.Controls.Add(control);
        form.Show();
        Application.DoEvents();
        return control;
    }

    /// <summary>
    /// The photo pixel (red, green) that the control shows at (x, y).
    /// </summary>
    static Point PhotoPixelAt(Control control, int x, int y)
    {
        using (Bitmap shown = SkinnedControlTests.Draw(control))
        {
            Color c = shown.GetPixel(x, y);
            Assert.Equal(77, c.B);
            return new Point(c.R, c.G);
        }
    }

    internal static void Send(Control c, int msg, int wParam, int x = 0, int y = 0)
    {
        wndProc.Invoke(c, new object[] { Message.Create(c.Handle, msg, (IntPtr)wParam, (IntPtr)((y << 16) | (x & 0xFFFF))) });
        Application.DoEvents();
    }

    static void Drag(Control c, int fromX, int fromY, int toX, int toY)
    {
        Send(c, WM_MOUSEMOVE, 0, fromX, fromY);
        Send(c, WM_LBUTTONDOWN, 1, fromX, fromY);
        Send(c, WM_MOUSEMOVE, 1, toX, toY);
        Send(c, WM_LBUTTONUP, 0, toX, toY);
    }

    [Fact]
    public void ViewShowsThePhotoZoomsFitsPansAndSwitchesDrawingModesWithTheKeys()
    {
        DisplayableImageControl view = Show(new DisplayableImageControl { Size = new Size(120, 90) });
        Send(view, WM_KEYDOWN, (int)Keys.D2);   // the mode keys on an empty view
        Send(view, WM_KEYDOWN, (int)Keys.D1);
        view.SetPhotoImage(Photo(240, 180));
        Assert.Equal(new Point(10, 20), PhotoPixelAt(view, 10, 20));

        List<float> zooms = new List<float>();
        view.ZoomChanged += zooms.Add;
        view.ZoomFactor = 2;
        Assert.Equal(new Point(5, 10), PhotoPixelAt(view, 10, 20));
        // Fit: ZoomTo divides the zoom by how many times the scaled photo outgrows the view.
        view.ZoomTo(Math.Max(view.ImageWidth / (float)view.Width, view.ImageHeight / (float)view.Height));
        Assert.Equal(0.5f, view.ZoomFactor);
        Assert.Equal(new Point(238, 178), PhotoPixelAt(view, 119, 89));
        Assert.Equal(new[] { 2f, 0.5f }, zooms);

        view.ZoomFactor = 1;
        int moved = 0;
        view.ImagePositionChanged += delegate { moved++; };
        view.SetNewImagePosition(50, 40);
        Assert.Equal(1, moved);
        Assert.Equal(new Point(50, 40), PhotoPixelAt(view, 0, 0));
        Assert.Equal(new Point(169, 129), PhotoPixelAt(view, 119, 89));
        view.SetZoomAndImagePosition(1, 60, 30);            // painted at once, as Screen2Pixel shows
        Assert.Equal(new Point(60, 30), view.Screen2Pixel(Point.Empty));
        view.SetNewImagePosition(50, 40);

        foreach (Keys key in new[] { Keys.D2, Keys.D3, Keys.D1 })
        {
            Send(view, WM_KEYDOWN, (int)key);
            Assert.Equal((DisplayableImageControl.EDrawingMode)(key - Keys.D1), view.DrawingMode);
            Assert.Equal(new Point(50, 40), PhotoPixelAt(view, 0, 0));
            Assert.Equal(new Point(169, 129), PhotoPixelAt(view, 119, 89));
        }
    }

    [Fact]
    public void AnEditedAreaOfAPhotoLargerThanTheScreenIsShown()
    {
        DisplayableImageControl view = Show(new DisplayableImageControl { Size = new Size(120, 90) });
        Size screen = Screen.PrimaryScreen.Bounds.Size;
        PhotoImage photo = Photo(screen.Width + 100, screen.Height + 100, (x, y) => Color.FromArgb(x % 256, y % 256, 77));
        view.SetPhotoImage(photo);
        view.SetPhotoImage(photo, new Rectangle(0, 0, photo.Width, 200));
        Assert.Equal(new Point(10, 20), PhotoPixelAt(view, 10, 20));
        view.DrawingMode = DisplayableImageControl.EDrawingMode.DrawDIB;
        view.SetPhotoImage(photo, new Rectangle(0, 0, photo.Width, 200));
        Assert.Equal(new Point(10, 20), PhotoPixelAt(view, 10, 20));
    }

    [Fact]
    public void OverlaysAreDrawnOverThePhotoWhereTheirPhotoPixelsAre()
    {
        DisplayableImageControl view = Show(new DisplayableImageControl { Size = new Size(120, 90) });
        view.SetPhotoImage(Photo(240, 180, (x, y) => Color.FromArgb(20, 20, 20)));
        view.ZoomFactor = 0.5f;

        view.HighlightPoints = new List<DisplayableImageControl.ColoredPoint>();
        view.AddHighlightPoint(new Point(20, 20), Color.Red);
        view.ShowRectangleBox(new Rectangle(60, 60, 100, 60));
        GraphicsPath ghost = new GraphicsPath();
        ghost.AddRectangle(new Rectangle(20, 140, 60, 30));
        view.AddGhostingBox(ghost);
        view.ShowBoxes = true;
        view.ShowPathLines(new[] { new Point(180, 20), new Point(230, 20) });
        view.GridSpacing = 40;
        view.ShowGrid = true;
        view.Refresh();

        using (Bitmap shown = SkinnedControlTests.Draw(view))
        {
            Assert.Equal(Color.Red.ToArgb(), shown.GetPixel(10, 10).ToArgb());        // point (20, 20) at half size
            Assert.Equal(Color.Black.ToArgb(), shown.GetPixel(7, 10).ToArgb());       // its frame
            Assert.InRange(Enumerable.Range(31, 28).Count(y => shown.GetPixel(30, y).R == 0xDD), 14, 28); // the dashed crop box
            Assert.Equal(0xDD, shown.GetPixel(25, 70).R);                             // the ghosting box's top
            // The path is white or black, whichever stands out from what the screen shows there.
            Assert.InRange(Enumerable.Range(91, 24).Count(x => shown.GetPixel(x, 10).R % 0xFF == 0), 8, 24);
            Assert.Equal(0xB4, shown.GetPixel(80, 20).R);                             // a grid line (x = 0, 40, 80)
            Assert.Equal(20, shown.GetPixel(70, 20).R);                               // the photo between them
        }
    }

    [Fact]
    public void ScrollBarsFollowTheZoomAndMoveThePhotoAndTheWheelScrolls()
    {
        ScrollableDisplayableImageControl view = Show(new ScrollableDisplayableImageControl { Size = new Size(135, 105) });
        view.SetPhotoImage(Photo(240, 180));
        KScrollBar horizontal = view.HorizontalScrollbar, vertical = view.VerticalScrollbar;
        Assert.True(view.HasHorizontalScrollbar && view.HasVerticalScrollbar);
        Assert.Equal(new[] { 240, 120, 180, 90 }, new[] { horizontal.Maximum, horizontal.LargeChange, vertical.Maximum, vertical.LargeChange });

        // The bar's last value shows the photo's last column at the view's right edge.
        horizontal.Value = 1000;
        Assert.Equal(120, horizontal.Value);
        Assert.Equal(new Point(239, 0), PhotoPixelAt(view, 119, 0));
        Assert.Equal(new Point(120, 0), PhotoPixelAt(view, 0, 0));

        // Without Ctrl the wheel scrolls the vertical bar, 120 units a notch towards the user.
        Send(view, WM_MOUSEWHEEL, -120 << 16, 50, 50);
        Assert.Equal(90, vertical.Value);
        Assert.Equal(new Point(120, 90), PhotoPixelAt(view, 0, 0));
        Send(view, WM_MOUSEWHEEL, 120 << 16, 50, 50);
        Assert.Equal(0, vertical.Value);

        // Dragging moves the photo with the pointer, by the distance from where the drag began.
        view.AllowDragging = true;
        Send(view, WM_LBUTTONDOWN, 1, 40, 40);
        Send(view, WM_MOUSEMOVE, 1, 50, 35);
        Send(view, WM_MOUSEMOVE, 1, 60, 30);
        Send(view, WM_LBUTTONUP, 0, 60, 30);
        Assert.Equal(new Point(100, 10), PhotoPixelAt(view, 0, 0));

        // Fitted from the top left, the photo needs no bars, and the rows where they were show the photo too.
        horizontal.Value = 0;
        view.ZoomTo(Math.Max(view.ImageWidth / 135f, view.ImageHeight / 105f));
        Assert.False(view.HasHorizontalScrollbar || view.HasVerticalScrollbar);
        Assert.Equal(174, PhotoPixelAt(view, 60, 100).Y);
        view.ZoomFactor = 2;
        Assert.Equal(new[] { 480, 360 }, new[] { horizontal.Maximum, vertical.Maximum });
    }

    [Fact]
    public void ATouchPanScrollsTheViewAndIsReportedInPhotoPixels()
    {
        ScrollableDisplayableImageControl view = Show(new ScrollableDisplayableImageControl { Size = new Size(135, 105) });
        view.SetPhotoImage(Photo(240, 180));
        view.AllowDragging = true;
        List<TouchPanEventArgs> reported = new List<TouchPanEventArgs>();
        view.ImageAbsoluteTouchPan += (sender, e) => reported.Add(e);
        view.TouchPanBehaviour = ScrollableDisplayableImageControl.TouchPanBehaviourType.Scroll;

        // A one-finger pan from (60, 50) to (40, 30), as TouchSupport reports Windows' WM_GESTURE.
        object touch = typeof(DisplayableImageControl).GetField("touchSupport", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view);
        TouchPanEventHandler pan = (TouchPanEventHandler)typeof(TouchSupport).GetField("TouchPan", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(touch);
        pan(view, new TouchPanEventArgs(new Point(40, 30), new Point(-20, -20), false, true));
        Assert.Equal(new[] { 20, 20 }, new[] { view.HorizontalScrollbar.Value, view.VerticalScrollbar.Value });
        Assert.Equal(new Point(20, 20), PhotoPixelAt(view, 0, 0));
        Assert.Equal(new Point(40, 30), Assert.Single(reported).NewPosition);
        Assert.Equal(new Point(-20, -20), reported[0].Offset);
    }

    [Fact]
    public void CropDrawsResizesAndMovesTheRectangleKeepsTheRatioCropsAndUndoes()
    {
        DisplayableImageControl view = Show(new DisplayableImageControl { Size = new Size(240, 180) });
        PhotoImage original = Photo(240, 180);
        view.SetPhotoImage(new PhotoImage(original));
        CropController crop = new CropController(view);
        int changes = 0;
        crop.CropStateChanged += delegate { changes++; };

        crop.StartCropMode();
        Assert.Equal(1, changes);
        Drag(view, 20, 30, 120, 90);       // a new rectangle 20, 30, 100 x 60
        Assert.True(crop.CanCrop);
        Drag(view, 120, 90, 140, 110);     // its bottom right corner: 120 x 80
        Drag(view, 80, 70, 90, 75);        // from inside: moved to 30, 35
        crop.SetRatio(0.5f);               // height half the width: 120 x 60
        Assert.True(changes > 4);

        crop.DoCrop(view.Photo, true);
        Assert.True(crop.IsCropped && crop.CanUndo);
        Assert.Equal(new Rectangle(30, 35, 120, 60), crop.CropRectangle);
        Assert.Equal(new Size(120, 60), view.Photo.Size);
        Assert.Equal(new Point(30, 35), PhotoPixelAt(view, 60, 60));
        Assert.Equal(new Point(148, 93), PhotoPixelAt(view, 60 + 118, 60 + 58));

        changes = 0;
        crop.UndoCrop();
        Assert.False(crop.IsCropped);
        Assert.Equal(Rectangle.Empty, crop.CropRectangle);
        Assert.Equal(1, changes);
        view.SetPhotoImage(original);
        Assert.Equal(new Point(0, 0), PhotoPixelAt(view, 0, 0));

        // A smaller photo is centred; a rectangle drawn from left of it outwards is clipped to
        // no width, and cropping to it changes nothing.
        crop.StopCropMode();
        view.SetPhotoImage(Photo(120, 90));
        crop.StartCropMode();
        crop.SetRatio(0);
        Drag(view, 40, 60, 10, 100);
        crop.DoCrop(view.Photo, true);
        Assert.False(crop.IsCropped);
        Assert.Equal(new Size(120, 90), view.Photo.Size);
    }

    [Fact]
    public void HistogramDrawsBarsOfItsValuesWithTicksLegendAndLimit()
    {
        HistogramControl histogram = Show(new HistogramControl
        {
            Size = new Size(256, 100), BackColor = Color.Navy, ForeColor = Color.White,
            ImageValues = new float[] { 128, 256 }, ValuesLegend = "EV"
        });
        int[] values = new int[300];
        values[64] = 100;
        values[192] = 50;
        values[290] = 1000;                 // past the limit of 256 bins
        histogram.Values = values;
        int high = 100 - 10 - histogram.Font.Height;

        using (Bitmap shown = SkinnedControlTests.Draw(histogram))
        {
            int white = Color.White.ToArgb(), navy = Color.Navy.ToArgb();
            Assert.Equal(white, shown.GetPixel(64, 0).ToArgb());                     // the highest bin fills the height
            Assert.Equal(navy, shown.GetPixel(192, high / 2 - 3).ToArgb());
            Assert.Equal(white, shown.GetPixel(192, high / 2 + 3).ToArgb());
            Assert.Equal(white, shown.GetPixel(10, high - 1).ToArgb());               // an empty bin's line
            Assert.Equal(navy, shown.GetPixel(10, high - 3).ToArgb());
            Assert.Equal((RegistryAccess.UseLightUISkin ? Color.Black : QuarevelConstants.ColorForeLight3).ToArgb(),
                         shown.GetPixel(128, high + 5).ToArgb());                     // the tick of 128
            Assert.Contains(Enumerable.Range(0, 12).SelectMany(x => Enumerable.Range(high + 10, 100 - high - 10)
                                .Select(y => shown.GetPixel(x, y))), c => c.R > 150);   // the legend
        }

        // Shorter arrays than the limit leave the values as they were.
        histogram.Values = new int[10];
        Assert.Equal(100, histogram.Values[64]);
        // With the photo's size known, bins of 2% of its pixels or more stay out of the scale.
        histogram.ImageSize = new Size(40, 40);
        values[64] = 32;
        values[192] = 31;
        histogram.Values = values;
        using (Bitmap shown = SkinnedControlTests.Draw(histogram))
            Assert.Equal(Color.White.ToArgb(), shown.GetPixel(192, 0).ToArgb());

        // A limit raised after the values draws the bins kept; a view shorter than the ticks
        // draws no bars.
        histogram.ValuesLimit = 300;
        using (Bitmap shown = SkinnedControlTests.Draw(histogram))
            Assert.Equal(Color.White.ToArgb(), shown.GetPixel(192, 0).ToArgb());
        histogram.Height = 20;
        using (Bitmap shown = SkinnedControlTests.Draw(histogram))
            Assert.Equal(Color.Navy.ToArgb(), shown.GetPixel(60, 2).ToArgb());
    }

    [Fact]
    public void ImageListShowsThePickedPhotoAndRaisesSelectionChanged()
    {
        PhotoImage[] photos = { Photo(16, 12, (x, y) => Color.Red), Photo(16, 12, (x, y) => Color.Blue) };
        ImageListBox list = Show(new ImageListBox(photos, 1) { Text = "Photos" });
        ListBox names = list.Controls.OfType<ListBox>().Single();
        PictureBox preview = list.Controls.OfType<PictureBox>().Single();
        Assert.Equal(new[] { photos[0].ShortFileName, photos[1].ShortFileName }, names.Items.Cast<object>().Select(i => i.ToString()));
        Assert.Equal(1, list.SelectedImageIndex);

        int changes = 0;
        list.SelectionChanged += delegate { changes++; };
        names.SelectedIndex = 0;            // what a click on the first name does
        Assert.Equal(1, changes);
        Assert.Equal(0, list.SelectedImageIndex);
        Assert.Same(photos[0], list.SelectedImage);
        using (Bitmap shown = SkinnedControlTests.Draw(preview))
            Assert.Equal(Color.Red.ToArgb(), shown.GetPixel(40, 28).ToArgb());

        // Choosing from the program shows the photo without raising the event, as does refilling.
        list.SelectedImage = photos[1];
        list.Images = photos;
        Assert.Equal(1, changes);
        using (Bitmap shown = SkinnedControlTests.Draw(preview))
            Assert.Equal(Color.Blue.ToArgb(), shown.GetPixel(40, 28).ToArgb());
    }
}
