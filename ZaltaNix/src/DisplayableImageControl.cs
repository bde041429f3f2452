/*
 * Shows a PhotoImage inside a WinForms control at an adjustable zoom and scroll position, and
 * paints editing overlays on top of it. Native InteropPM routines turn the image's pixels into a
 * 24-bit device-independent bitmap, and GDI blits it. In Standard mode the buffer is the size of
 * the primary screen, and it is refilled for the visible area when the position or size changes or
 * a refresh is forced. The DrawDIB and StretchDIB modes convert the whole image once and let GDI
 * scale it. Public setters change fields, set forceRefresh and call Refresh; OnPaint consumes
 * those flags and records what it drew in currentX, currentY, currentFactor and currentDrawSize.
 * OnPaint also stores the screen offsets that Pixel2Screen, Screen2Pixel and the other conversions
 * read, so those conversions reflect the most recent paint, and calls made off the UI thread are
 * re-sent through Invoke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using Color=System.Drawing.Color;
using Point=System.Drawing.Point;
using Rectangle=System.Drawing.Rectangle;
using Brush=System.Drawing.Brush;
using Pen=System.Drawing.Pen;
using Size = System.Drawing.Size;
using Brushes=System.Drawing.Brushes;
using Microsoft.Win32;

using Quarevel.Imaging;
using Quarevel.Imaging.Utils;
using Quarevel.Utils;
using Quarevel.Misc;
using ZaltaNix;
using ZaltaNix.Utils;
using ZaltaNix.Win32;

namespace ZaltaNix
{
	public class DisplayableImageControl : Control, IDisplayableImage
	{
        /// <summary>
        /// Receives every window message first (see WndProc); the TouchPanned and TouchZoomed
        /// events and AllowPanInertia are forwarded straight to it rather than stored here.
        /// </summary>
        TouchSupport touchSupport;
        public event TouchPanEventHandler TouchPanned
        {
            add { touchSupport.TouchPan += value; }
            remove { touchSupport.TouchPan -= value; }
        }

        public event TouchZoomEventHandler TouchZoomed
        {
            add { touchSupport.TouchZoom += value; }
            remove { touchSupport.TouchZoom -= value; }
        }

        protected bool AllowPanInertia
        {
            get { return touchSupport.AllowPanInertia; }
            set { touchSupport.AllowPanInertia = value; }
        }

        //
        // Define static imports of WinAPI
        //
		[DllImport("gdi32.dll", SetLastError = true)]
		private static extern int StretchDIBits(
			IntPtr hdc,
			int XDest,
			int YDest,
			int nDestWidth,
			int nDestHeight,
			int XSrc,
			int YSrc,
			int nSrcWidth,
			int nSrcHeight,
			IntPtr lpBits,
			IntPtr lpBitsInfo,
			uint iUsage,
			uint dwRop
		);

        /// <summary>
        /// Marshalled by Marshal.StructureToPtr into unmanaged memory. The first eleven fields form
        /// the 40-byte BITMAPINFOHEADER and colors is a single trailing color-table slot, which is
        /// why biSize is set to the class size minus one int (44 - 4 = 40).
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class BITMAPINFO
        {
            public Int32 biSize;
            public Int32 biWidth;
            public Int32 biHeight;
            public Int16 biPlanes;
            public Int16 biBitCount;
            public Int32 biCompression;
            public Int32 biSizeImage;
            public Int32 biXPelsPerMeter;
            public Int32 biYPelsPerMeter;
            public Int32 biClrUsed;
            public Int32 biClrImportant;
            public Int32 colors;
        }

        /// <summary>
        /// Unmanaged copy of the BITMAPINFO that describes pixelBuf. Both Create methods allocate
        /// it with AllocHGlobal; DeleteDibDrawableBitmap and Dispose free it. IntPtr.Zero means
        /// none exists.
        /// </summary>
        private IntPtr bitMapInfoPtr = IntPtr.Zero;

        /// <summary>
        /// Values of the GDI stretch modes passed to SetStretchBltMode; OnPaint uses HALFTONE when
        /// GDI scales the image and DELETESCANS for the unscaled Standard blit.
        /// </summary>
        private enum StretchMode : int
        {
            STRETCH_ANDSCANS = 0x01,
            STRETCH_ORSCANS = 0x02,
            STRETCH_DELETESCANS = 0x03,
            STRETCH_HALFTONE = 0x04,
        }

        [DllImport("Gdi32.dll", EntryPoint = "SetStretchBltMode", SetLastError = true)]
        private static extern int SetStretchBltMode(
            IntPtr hdc,
            StretchMode iStretchMode);

        /// <summary>
        /// GDI raster operation that copies source pixels to the destination unchanged; passed as
        /// dwRop to StretchDIBits.
        /// </summary>
        public const int SRCCOPY = 0x00CC0020;

        /// <summary>
        /// Video for Windows DrawDib call used by the DrawDIB mode; OnPaint passes
        /// GraphicsUtils.DrawDIBHandle as the DrawDib handle and no flags.
        /// </summary>
        [DllImport("Msvfw32.dll", SetLastError = true)]
        private static extern bool DrawDibDraw(
            IntPtr hdd,
            IntPtr hdc,
            int xDst,
            int yDst,
            int dxDst,
            int dyDst,
            IntPtr lpbi,
            IntPtr lpBits,
            int xSrc,
            int ySrc,
            int dxSrc,
            int dySrc,
            uint wFlags);

        /// <summary>
        /// RtlMoveMemory imported under the name CopyMemory; it takes raw byte pointers, so any
        /// caller needs an unsafe context.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        public static unsafe extern void CopyMemory(byte* pDest, byte* pSrc, int length);

        /// <summary>
        /// Converted 24-bit pixels that GDI draws from. The layout depends on DrawingMode: in the
        /// DIB modes it holds the whole image bottom-up, and in Standard mode it is a top-down
        /// window the size of the primary screen.
        /// </summary>
        private PBuffer pixelBuf;
        private PBuffer colorManagedBuf;
        /// <summary>
        /// Bytes per row of pixelBuf, passed to the native copy so it can address rows; set
        /// together with pixelBuf by both Create methods.
        /// </summary>
        private int pixelBufRowStride;

        /// <summary>
        /// Zoom factor before DPI scaling; ScaledFactor derives the value actually used for
        /// geometry.
        /// </summary>
        private float factor = 1.0f;

        /// <summary>
        /// Clamp range applied by SetZoomWithoutRefresh; SetPhotoImage(PhotoImage, float) writes
        /// factor directly and is not clamped.
        /// </summary>
        private float minFactor = 0.1f;
        private float maxFactor = 10.0f;

		private bool centerImageHorizontal = true;
		private bool centerImageVertial = true;
		private bool boxHidden;
        /// <summary>
        /// Selection rectangle in image pixel coordinates; it is converted to screen coordinates
        /// only while painting and in PointInSelectBox.
        /// </summary>
        private Rectangle selectBox = Rectangle.Empty;
        /// <summary>
        /// Brush footprint in image pixel coordinates; brushInnerRadius is measured inward from its
        /// edges.
        /// </summary>
        private Rectangle brushBox = Rectangle.Empty;
        private bool isBrushRound = true;
        private Color selectedPathColor = Color.FromArgb(0xdd, 0xdd, 0xdd);
        /// <summary>
        /// Ghosting outlines, each a GraphicsPath in image pixel coordinates; painted only while
        /// ShowBoxes is on.
        /// </summary>
        private List<GhostingRectangle> boxes = new List<GhostingRectangle>();
        /// <summary>
        /// Fill for the bands left around the image in Standard mode; the DIB modes use BackColor
        /// for the same bands.
        /// </summary>
        private Color noImageColor;

		private Container components = null;

		protected PictureBox pictureBox;

        /// <summary>
        /// Returns the index of the first ghosting path whose interior contains the point, or -1.
        /// The path is tested as stored, in image pixel coordinates, without the screen transform
        /// used for painting. A screen point must first go through Screen2Pixel to hit the outline
        /// the user sees.
        /// </summary>
        public int GetContainingGhostingBoxIndex(Point containedPoint)
        {
            for (int ix = 0; boxes != null && ix < boxes.Count; ix++)
            {
                GhostingRectangle ghostBox = boxes[ix];
                GraphicsPath boxPath = ghostBox.GhostingRect;

                if (boxPath.IsVisible(containedPoint))
                {
                    MiscUtils.TraceMsg("GetContainingGhostingBoxIndex: ghost box rect = {0} -> {1} ",
                        ghostBox.GhostingRect, boxPath);
                    return ix;
                }
            }

            return -1;
        }

        /// <summary>
        /// Tests a control-space point against the selection box converted to screen coordinates.
        /// Example with ScaledFactor 2, currentX 100 and screenImageOffsetLeft 10: a box at pixel X
        /// 80 and 50 wide starts at screen X 70 and is 100 wide.
        /// </summary>
        public bool PointInSelectBox(Point containedPoint)
        {
           Rectangle screenSelectBox = new Rectangle(Pixel2Screen(selectBox.Location), new Size((int)(selectBox.Width * ScaledFactor), (int)(selectBox.Height * ScaledFactor)));
 
          return screenSelectBox.Contains(containedPoint);
        }

        /// <summary>
        /// Unlike PointInSelectBox, the path is tested untransformed, so the point must be in image
        /// pixel coordinates; the result is false when no path is set.
        /// </summary>
        public bool PointInSelectPath(Point containedPoint)
        {
            return selectPath != null && selectPath.IsVisible(containedPoint);
        }

        /// <summary>
        /// TouchSupport sees each message first; a message it reports as handled never reaches the
        /// base control.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (touchSupport.HandleEvent(ref m))
                return;

            base.WndProc(ref m);
        }

        /// <summary>
        /// Visibility switches read by OnPaint; each overlay is drawn only while its switch is on
        /// and its data is present.
        /// </summary>
        private bool showBox;
	    private bool showPath;
        private bool showBrushOverlay;
        private bool showBrushes = true;

        private int brushInnerRadius = 0;
        private GraphicsPath selectPath;
        private bool showBoxes;

        /// <summary>
        /// Tells the next Standard-mode paint to reconvert the buffer even if position and size are
        /// unchanged; OnPaint resets it once it has painted an image.
        /// </summary>
        protected bool forceRefresh = true;

        /// <summary>
        /// Requested scroll position in screen (scaled) pixels. OnPaint divides these by
        /// ScaledFactor to find the first source pixel and copies them into currentX and currentY
        /// once drawn.
        /// </summary>
        private int x;
        private int y;

        private Pen boxPen;
        /// <summary>
        /// Also enters the Standard-mode conversion block but, unlike forceRefresh, does not by
        /// itself trigger the copy; it is cleared together with forceRefresh.
        /// </summary>
        protected bool refreshBox;
        /// <summary>
        /// Primary screen size read once here. The Standard-mode buffer is allocated at this size,
        /// so resizing the control never needs a new buffer, and later display changes do not
        /// resize it.
        /// </summary>
        private int maxWidth;
        private int maxHeight;

        private bool showCrosshairs = false;
        private Point crosshairLocation = new Point(0, 0);
        /// <summary>
        /// Null until HighlightPoints is assigned; AddHighlightPoint and RemoveHighlightPoint need
        /// a list to have been assigned first.
        /// </summary>
        private List<ColoredPoint> highlightPointList = null;

        /// <summary>
        /// The getter hands out a copy, so OnPaint iterates a snapshot even if the list changes.
        /// The setter keeps the caller's list object itself and forces a repaint.
        /// </summary>
        public List<ColoredPoint> HighlightPoints
        {
            get
            {
                return highlightPointList == null ? null : new List<ColoredPoint>(highlightPointList);
            }

            set
            {
                highlightPointList = value;
                forceRefresh = true;
                Refresh();
            }
        }

        /// <summary>
        /// Appends to the stored list and repaints at once; a duplicate point is added again and
        /// OnPaint draws it twice.
        /// </summary>
        public void AddHighlightPoint(Point pt, Color color)
        {
            highlightPointList.Add(new ColoredPoint(pt, color));
            forceRefresh = true;
            Refresh();
        }

        public void RemoveHighlightPoint(Point pt, Color color)
        {
            // ColoredPoint is a struct compared field by field, so only the first entry with an
            // equal point and an equal Color is removed; no match leaves the list as it is.
            highlightPointList.Remove(new ColoredPoint(pt, color));
            forceRefresh = true;
            Refresh();
        }

        /// <summary>
        /// Image pixel position paired with the fill color for its marker; OnPaint converts the
        /// point with Pixel2Screen.
        /// </summary>
        public struct ColoredPoint
        {
            public Point Point;
            public Color Color;

            public ColoredPoint(Point point, Color color)
            {
                Point = point;
                Color = color;
            }
        }

        byte[] tBuffer;
        private bool border = false;

		private Color borderColor = Color.White;
        private int borderWidth = 2;

		public DisplayableImageControl()
		{
			InitializeComponent();

            // Passing base.WndProc lets TouchSupport forward messages to the default handling
            // without re-entering this class's WndProc override.
            touchSupport = new TouchSupport(this, base.WndProc);
            touchSupport.ConstrainPanDirection = false;

            noImageColor = Color.FromArgb(196, 196, 196);

		    maxWidth = Screen.PrimaryScreen.Bounds.Width;
		    maxHeight = Screen.PrimaryScreen.Bounds.Height;

            // Opaque together with AllPaintingInWmPaint keeps WinForms from erasing the background
            // first, because OnPaint paints the image and the surrounding bands itself.
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.Opaque, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);

            SetStyle(ControlStyles.UserPaint, true);

            // Chooses the older DoubleBuffer style on XP or lower and OptimizedDoubleBuffer
            // otherwise. This is separate from EnableDoubleBuffering, which controls OnPaint's own
            // offscreen bitmap.
            if (RegistryAccess.IsXpOrLower)
            {
                SetStyle(ControlStyles.DoubleBuffer, true);
            }
            else
            {
                SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            }

            boxPen = new Pen(
                new HatchBrush(HatchStyle.WideUpwardDiagonal, Color.Gray, Color.Transparent), 1);
		}

		public bool HasBorder
		{
			get { return this.border; }
			set { this.border = value; }
		}

		public Color BorderColor
		{
			get { return this.borderColor; }
			set { this.borderColor = value; }
		}

		public int BorderWidth
		{
            // Returns the stored width scaled by GraphicsUtils.DpiRatioX, so 2 at a ratio of 1.5
            // gives 3; DrawBorderAroundImage uses the stored value directly.
            get { return (int)(this.borderWidth * GraphicsUtils.DpiRatioX); }
			set { this.borderWidth = value; }
		}

		/// <summary>
		/// When true, OnPaint renders into its own bitmap and copies it to the screen at the end;
		/// the selection-box darkening masks are drawn only in this mode.
		/// </summary>
		public bool EnableDoubleBuffering { get; set; }

		[Browsable(false)]
		public virtual float ZoomFactor 
		{
			get { return this.factor; }
			set { SetZoom(value); }
		}

        public bool IsDPIAware { get; set; }

        /// <summary>
        /// Factor used by every conversion and paint calculation. With IsDPIAware, zoom 1.0 on a
        /// display with DpiRatioY 1.25 maps one image pixel to 1.25 screen pixels.
        /// </summary>
        protected float ScaledFactor
        {
            get { return IsDPIAware ? factor * GraphicsUtils.DpiRatioY : factor; }
        }

        // Used by Slider controls to update zoom value without repainting
        protected void SetZoomWithoutRefresh(float factor)
        {
            // Clamps the value into [minFactor, maxFactor]; with the defaults, a request of 12
            // becomes 10 and 0.05 becomes 0.1.
            if (factor < minFactor) factor = minFactor;
            if (factor > maxFactor) factor = maxFactor;

            // Marks the buffer for reconversion at the next paint, whenever that comes, and then
            // tells ZoomChanged listeners the clamped value without repainting.
            this.factor = factor;
            this.forceRefresh = true;

            if (ZoomChanged != null)
                ZoomChanged(factor);
        }

        public float MinimumZoomFactor
        {
            get { return minFactor; }
            set { minFactor = value; }
        }

        public float MaximumZoomFactor
        {
            get { return maxFactor; }
            set { maxFactor = value; }
        }

        /// <summary>
        /// Image size in screen pixels at the current zoom, rounded by SizeF.ToSize; needs a photo
        /// to be set.
        /// </summary>
        public Size ScaledSize
        {
            get
            {                
               return new SizeF(photoImage.Width * ScaledFactor, photoImage.Height * ScaledFactor).ToSize();
            }

        }

		public bool IsBoxHidden
		{
			get { return boxHidden; }
			set { boxHidden = value; }
		}

        public Color NoImageColor
        {
            get { return this.noImageColor; }
            set { noImageColor = value; }
        }

        public bool CenterImageHorizontal
        {
            get { return centerImageHorizontal; }
            set { centerImageHorizontal = value; }
        }

        public bool CenterImageVertical
        {
            get { return centerImageVertial; }
            set { centerImageVertial = value; }
        }

		private void SetZoom(float factor)
		{
			// Changes smaller than 0.001 are ignored, so repeated equal slider values do not
			// repaint. The test uses the unclamped request, so asking for 12 while at 10 still
			// passes it and repaints at 10.
			if (Math.Abs(this.factor - factor) < .001)
				return;

			// Re-enters on the UI thread and returns; the work then runs from the marshalled call.
			if (InvokeRequired)
			{
				Invoke(
					new SetZoomHandler(SetZoom),
					new object[] { factor, }
					);
				return;
			}

            this.SetZoomWithoutRefresh(factor);

			// SetZoomWithoutRefresh already set forceRefresh; Refresh paints synchronously before
			// SetZoom returns.
			forceRefresh = true;
			Refresh();
		}

		/// <summary>
		/// Sets the zoom to the current factor divided by the argument: at zoom 2, ZoomTo(4) gives
		/// 0.5, and SetZoom then clamps and repaints.
		/// </summary>
		public void ZoomTo(float factor)
		{
			this.ZoomFactor = this.factor / factor;
		}

		/// <summary>
		/// OnPaint uses this only on an axis whose centering is off, as a shift from the draw
		/// area's left or top edge.
		/// </summary>
		public Point ImageOffset { get; set; }

        public void SetZoomAndImagePosition(float factor, int x, int y)
        {
            if (InvokeRequired)
            {
                Invoke(
                    new ZoomAndPanHandler(SetZoomAndImagePosition),
                    new object[] { factor, x, y }
                );
                return;
            }

            // The position is compared before it is assigned. The event fires after the repaint
            // at the new position, which SetZoom skips when the factor stays.
            bool fireImagePositionChangedEvent = (this.x != x || this.y != y);

            this.x = x;
            this.y = y;

            if (fireImagePositionChangedEvent && Math.Abs(this.factor - factor) < .001)
                Refresh();

            // x and y are already stored, so SetZoom's forced repaint converts the buffer at the
            // new origin and the new factor in a single paint.
            SetZoom(factor);
            
            if (fireImagePositionChangedEvent)
                FireImagePositionChangedEvent();
            

        }

        /// <summary>
        /// Screen rectangle of the image inside the draw area as last computed by OnPaint; empty
        /// before the first paint that sets it.
        /// </summary>
        public Rectangle ImageBounds
        {
            get { return imageBounds; }
        }

        /// <summary>
        /// Selects the solid crop frame whose color is chosen by luminance in OnPaint, instead of
        /// the grey dashed one.
        /// </summary>
        public bool EnableHdrCropBox { get; set; }

	    /// <summary>
	    /// Stores the pixel-space selection and repaints with the box shown; IsBoxHidden can still
	    /// suppress it, and an empty rectangle is never drawn.
	    /// </summary>
	    public void ShowRectangleBox(Rectangle pixelRect)
		{
            if (pixelRect != selectBox)
            {
                MiscUtils.TraceMsg("------------> ShowRectangleBox: rect={0}", pixelRect);
                selectBox = pixelRect;
            }

            showBox = true;
            DrawBox();
		}

        /// <summary>
        /// Drawn unscaled at OverlayPosition, which is in control coordinates and does not follow
        /// zoom or scroll.
        /// </summary>
        public Bitmap OverlayBitmap { get; set; }
        public Point OverlayPosition { get; set; }
        public Color SelectedPathColor { get { return selectedPathColor; } set { selectedPathColor = value; } }

        /// <summary>
        /// Keeps the current brush shape and resets the inner radius to 0, so no inner outline is
        /// drawn.
        /// </summary>
        public void ShowBrushOverlay(Rectangle pixelRect)
        {
            ShowBrushOverlay(isBrushRound, pixelRect, 0);
        }

        public int BrushInnerRadius
        {
            get { return brushInnerRadius; }
            set { brushInnerRadius = value; }
        }

        /// <summary>
        /// Stores the shape, the pixel-space rectangle and the inner radius, then repaints; the
        /// overlay only appears while ShowBrushes is also true.
        /// </summary>
        public void ShowBrushOverlay(bool isBrushRound, Rectangle pixelRect, int innerRadius)
        {
            if (pixelRect != brushBox)
            {
                MiscUtils.TraceMsg("------------> ShowRectangleBox: rect={0}", pixelRect);
                brushBox = pixelRect;
            }

            showBrushOverlay = true;
            brushInnerRadius = innerRadius;
            this.isBrushRound = isBrushRound;
            DrawBrushOverlay();
        }

        /// <summary>
        /// Drops the path but leaves showPath set, so a later ShowPath(GraphicsPath) shows the new
        /// path without switching it on again.
        /// </summary>
        public void ResetPath()
        {
            selectPath = null;
            Refresh();
        }

        /// <summary>
        /// Takes the caller's path object without cloning it; later changes to that object show at
        /// the next paint.
        /// </summary>
        public void ShowPath(GraphicsPath drawPath)
        {
            showPath = true;
            selectPath = drawPath;

            Refresh();
        }

        /// <summary>
        /// Builds a Bezier path from points in image pixel coordinates. AddBeziers needs one start
        /// point plus three per curve, so the last point is repeated until the count is 4 + 3k: 5
        /// points become 7, and 2 become 4. With one point or none, the displayed path is left as
        /// it was.
        /// </summary>
        public void ShowPath(Point[] pathPoints)
        {
            GraphicsPath selectPath = new GraphicsPath();
            List<Point> pathPointList = new List<Point>(pathPoints);

            if (pathPointList == null || pathPointList.Count <= 1)
            {
                return;
            }

            while (pathPointList.Count < 4 || (pathPointList.Count - 4) % 3 != 0)
            {
                pathPointList.Add(pathPointList[pathPointList.Count - 1]);
            }

            selectPath.AddBeziers(pathPointList.ToArray());

            ShowPath(selectPath);
        }

        /// <summary>
        /// Uses the same padding as ShowPath(Point[]), though AddLines needs no particular count;
        /// the repeated end points add only zero-length segments, so the polyline's shape is
        /// unchanged.
        /// </summary>
        public void ShowPathLines(Point[] pathPoints)
        {
            GraphicsPath selectPath = new GraphicsPath();
            List<Point> pathPointList = new List<Point>(pathPoints);

            if (pathPointList == null || pathPointList.Count <= 1)
            {
                return;
            }

            while (pathPointList.Count < 4 || (pathPointList.Count - 4) % 3 != 0)
            {
                pathPointList.Add(pathPointList[pathPointList.Count - 1]);
            }

            selectPath.AddLines(pathPointList.ToArray());

            ShowPath(selectPath);
        }

        /// <summary>
        /// Shows the stored path again, for instance after HidePath; when none is stored, nothing
        /// is drawn.
        /// </summary>
        public void ShowPath()
        {
            ShowPath(selectPath);
        }

	    /// <summary>
	    /// Keeps selectPath, so PointInSelectPath still answers against the hidden path.
	    /// </summary>
	    public void HidePath()
	    {
			showPath = false;
			Refresh();
	    }

		public void HideRectangleBox()
		{
			UnDrawBox();
		}

        public void HideBrushOverlay()
        {
            showBrushOverlay = false;
            Refresh();
        }

		/// <summary>
		/// Does nothing when the position is unchanged, even with force set. The force argument is
		/// assigned to forceRefresh rather than combined with it, so false also clears a forced
		/// refresh that was requested earlier but not yet painted.
		/// </summary>
		public void SetNewImagePosition(int x, int y, bool force)
		{
            if (this.x != x || this.y != y)
            {
                if (InvokeRequired)
                {
                    Invoke(
                        new SetImagePositionHandler(SetNewImagePosition),
                        new object[] { x, y, force }
                        );
                    return;
                }

                this.x = x;
                this.y = y;

                forceRefresh = force;
                Refresh();

                // Fired after the synchronous repaint, so listeners see the new position already
                // drawn.
                FireImagePositionChangedEvent();
            }
		}

        public void SetNewImagePosition(int x, int y)
        {
            this.SetNewImagePosition(x, y, false);
        }

        public void SetNewImagePosition()
        {
            this.SetNewImagePosition(x, y, true);
        }

        /// <summary>
        /// Screen rectangle of the last painted selection box; it stays empty until one has been
        /// painted, which makes UnDrawBox do nothing.
        /// </summary>
        private Rectangle prevDrawRect = Rectangle.Empty;

		/// <summary>
		/// Hides the selection box and repaints only when a box has been painted before and is
		/// currently shown; otherwise there is no repaint.
		/// </summary>
		public void UnDrawBox()
		{
			if (!this.prevDrawRect.IsEmpty)
			{
                if (showBox)
                {
					showBox = false;
                    Refresh();
                }
			}
		}

        /// <summary>
        /// Replaces the path at an existing index; the index must lie within the list, because the
        /// List indexer does not grow it.
        /// </summary>
        public void SetGhostingBox(int index, GraphicsPath boxPath)
        {
            boxes[index] = new GhostingRectangle(boxPath, true);

            Refresh();
        }

        /// <summary>
        /// Requires at least one ghosting box. Passing false for refresh lets a caller replace the
        /// path several times and repaint once.
        /// </summary>
        public void UpdateLastGhostingPath(GraphicsPath newPath, bool refresh)
        {
            boxes[boxes.Count - 1] = new GhostingRectangle(newPath, true);

            if (refresh)
                Refresh();
        }

        public void AddGhostingBox(GraphicsPath boxPath)
        {
            boxes.Add(new GhostingRectangle(boxPath, true));

            Refresh();
        }

        public void RemoveGhostingBox(int index)
        {
            boxes.RemoveAt(index);

            Refresh();
        }

        /// <summary>
        /// Removes the first ghosting box whose path has the same number of points, with identical
        /// coordinates in the same order. Object identity is not used, so an equal copy matches;
        /// without a match nothing changes and no repaint happens.
        /// </summary>
        public void RemoveGhostingBoxWithPath(GraphicsPath boxPath)
        {
            int index = 0;
            for (; index < boxes.Count; index++)
            {
                GraphicsPath path = boxes[index].GhostingRect;

                if (path.PointCount == boxPath.PointCount)
                {
                    int pointIndex = 0;
                    for (; pointIndex < path.PointCount; pointIndex++)
                    {
                        if (path.PathPoints[pointIndex].X != boxPath.PathPoints[pointIndex].X
                            || path.PathPoints[pointIndex].Y != boxPath.PathPoints[pointIndex].Y)
                            break;
                    }

                    // The inner loop reaches the end only if every point matched.
                    if (pointIndex == path.PointCount)
                        break;
                }
            }

            if (index < boxes.Count)
            {
                RemoveGhostingBox(index);
            }
        }

		/// <summary>
		/// Sets the flag and repaints; the box also needs a non-empty selectBox to be drawn.
		/// </summary>
		public void DrawBox()
		{
            showBox = true;
			Refresh();
		}

        public void DrawBrushOverlay()
        {
            showBrushOverlay = true;
            Refresh();
        }

		public void DrawBox(Bitmap image)
		{
            DrawBox();
        }

        /// <summary>
        /// Controls the ghosting outlines. Turning it off also clears the selection-box flag
        /// without a repaint, so the box disappears at the next paint and needs ShowRectangleBox or
        /// DrawBox to return.
        /// </summary>
        public bool ShowBoxes
        {
            get { return showBoxes; }
            set 
            { 
                showBoxes = value;

                if (!value)
                {
                    showBox = false;
                }
            }
        }

        public bool ShowBrushes
        {
            get { return showBrushes; }
            set
            {
                showBrushes = value;

                if (!value)
                {
                    showBrushes = false;
                }
            }
        }

        /// <summary>
        /// Each path is transformed to screen coordinates on a clone, leaving the stored pixel path
        /// intact. An exception is traced and ends the loop, so outlines after the failing one are
        /// skipped for this paint.
        /// </summary>
        private void DrawGhostingBoxes(Graphics g)
        {
            try
            {
                Pen ghostingPen = new Pen(Color.FromArgb(0xdd, 0xdd, 0xdd), 2);
                {
                    foreach (GhostingRectangle rect in boxes)
                    {
                        GraphicsPath ghostingRect = rect.GhostingRect;

                        ghostingPen.DashStyle = DashStyle.Solid;
                        g.DrawPath(ghostingPen, PixelPath2Screen(ghostingRect));
                    }
                }

                ghostingPen.Dispose();
            }
            catch (Exception err)
            {
                MiscUtils.TraceMsg("!!!!!!!!!!Got error drawing ghosting rectangle: " + err);
            }
        }

        /// <summary>
        /// GDI+ centers a pen on the outline, so the rectangle is inset by half the width to keep
        /// the stroke inside. Example: borderWidth 4, offsets 10 and 10, a 500 by 400 draw area and
        /// zero BorderBounds put the frame at (12, 12) with size 476 by 376.
        /// </summary>
        private void DrawBorderAroundImage(Graphics g, Rectangle imageDrawRect)
        {
            if (border)
            {
                Pen borderPen = new Pen(borderColor, borderWidth);
                int halfBorderWidth = borderWidth >> 1;
                g.DrawRectangle(borderPen,
                    screenImageOffsetLeft + halfBorderWidth,
                    screenImageOffsetTop + halfBorderWidth,
                    imageDrawRect.Width - 2 * screenImageOffsetLeft + BorderBounds.Horizontal - borderWidth,
                    imageDrawRect.Height - 2 * screenImageOffsetTop + BorderBounds.Vertical - borderWidth);
            }
        }

        /// <summary>
        /// Pairs a path in image pixel coordinates with a dash flag; the constructor turns a null
        /// path into an empty GraphicsPath, so drawing and hit tests get a path object.
        /// </summary>
        public class GhostingRectangle
        {
            private GraphicsPath bezierPath;
            private bool showDashed;

            public GraphicsPath GhostingRect
            {
                get { return bezierPath; }
                set { bezierPath = value; }
            }
            public bool ShowDashed
            {
                get { return showDashed; }
                set { showDashed = value; }
            }

            public GhostingRectangle(GraphicsPath initPath, bool dashed)
            {
                bezierPath = (initPath != null) ? initPath : new GraphicsPath();
                showDashed = dashed;
            }

        }

        public void SetPhotoImageCopy(PhotoImage photoImage)
        {
            SetPhotoImageCopy(photoImage, Rectangle.Empty);
        }

        /// <summary>
        /// Passing the caller's object when it is already the displayed one keeps SetPhotoImage
        /// from disposing it, because disposal only happens when a different object replaces the
        /// current one.
        /// </summary>
        public void SetPhotoImageCopy(PhotoImage photoImage, Rectangle updateArea)
        {
            if (this.photoImage != photoImage)
            {
                this.SetPhotoImage(photoImage.GetNewRef(), updateArea);
            }
            else
                this.SetPhotoImage(photoImage, updateArea);
        }

        public virtual void SetPhotoImage(PhotoImage photoImage)
        {
            SetPhotoImage(photoImage, Rectangle.Empty);
        }

        public virtual void SetPhotoImage(PhotoImage photoImage, Rectangle updateArea)
        {
            // The marshalled call binds to the (PhotoImage, float) overload through
            // SetPhotoHandler, passing the current factor; that overload calls back here with an
            // empty update area.
            if (InvokeRequired)
            {
                Invoke( 
                    new SetPhotoHandler(SetPhotoImage),
                    new object[] { photoImage, factor}
                    );
                return;
            }

            bool fireImagePositionChangedEvent;

            // A replacement of the same size keeps the scroll position. Any other change,
            // including null, scrolls back to the origin, and the position-changed event fires
            // only if the position really moved away from (0, 0).
            if (photoImage != null && this.photoImage != null && photoImage.Size == this.photoImage.Size)            
            {
                fireImagePositionChangedEvent = false;
            }
            else
            {
                fireImagePositionChangedEvent = (x != 0 || y != 0);

                currentX = 0;
                currentY = 0;
                x = 0;
                y = 0;
            }

            // Dispose old photo
            if (this.photoImage != null && this.photoImage != photoImage)
            {
                // The displayed photo is owned here: the outgoing one is disposed, so callers must
                // not keep using it. Passing the same object again skips this.
                this.photoImage.Dispose();
            }

			this.photoImage = photoImage;
            tBuffer = null;

			// In the DIB modes an empty update area rebuilds the whole-image buffer. A non-empty
			// one reconverts only that rectangle into the existing buffer, which must therefore
			// already match this image's size.
			if (DrawingMode != EDrawingMode.Standard)
			{
                if (updateArea == Rectangle.Empty)
                {
                    DeleteDibDrawableBitmap();

                    if (this.photoImage != null)
                    {
                        CreateDibDrawableBitmap();
                    }
                }
                else
                    UpdateDibDrawableBitmap(updateArea);
			}
            else
            {
                // In Standard mode the buffer is window-sized and filled during painting. The
                // forceRefresh below makes the next paint convert it in full, so an update area
                // needs no conversion here.
                if (updateArea == Rectangle.Empty)
                {
                    DeleteDibDrawableBitmap();

                    if (this.photoImage != null)
                    {
                        CreateWindowSizedDibDrawableBitmap();
                    }
                }
            }

			// The events fire after the synchronous repaint, so handlers see the new image already
			// drawn.
			forceRefresh = true;
			Refresh();

			FireImageChangedEvent(photoImage);

            if (fireImagePositionChangedEvent)
                FireImagePositionChangedEvent();
        }

        /// <summary>
        /// Writes factor directly, so the value is not clamped and ZoomChanged does not fire.
        /// </summary>
        public virtual void SetPhotoImage(PhotoImage photoImage, float factor)
        {
            this.factor = factor;
            SetPhotoImage(photoImage);
        }

		private bool FastDrawingRecommended
		{
            get { return true; }
		}

		public enum EDrawingMode
		{
			Standard,
			DrawDIB,
			StretchDIB
		}

		private EDrawingMode drawingMode = EDrawingMode.Standard;

		public EDrawingMode DrawingMode
		{
			get { return drawingMode; }
			set
			{
				if (drawingMode != value)
				{
					drawingMode = value;

					// Each mode needs its own buffer layout, so switching frees the old buffer and
					// builds the new one before forcing a full repaint.
					if (drawingMode != EDrawingMode.Standard)
					{
						DeleteDibDrawableBitmap();

						if (this.photoImage != null)
						{
							CreateDibDrawableBitmap();
						}
					}
					else
					{
                        DeleteDibDrawableBitmap();

                        if (this.photoImage != null)
                        {
                            CreateWindowSizedDibDrawableBitmap();
                        }
                    }

					forceRefresh = true;
					Refresh();
				}
			}
		}

        /// <summary>
        /// Frees both buffers and resets the fields, so a second call finds nothing to free.
        /// </summary>
        private void DeleteDibDrawableBitmap()
        {
            if (pixelBuf != null)
            {
                pixelBuf.Dispose();
                pixelBuf = null;
            }

            if (bitMapInfoPtr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(bitMapInfoPtr);
                bitMapInfoPtr = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Converts the whole image once into a pixelBuf of rowStride times height bytes at full
        /// resolution; GDI then does all the scaling at paint time. The native call gets the source
        /// and target strides, the exposure scale PixelAverage * exposureLevel and, only for HDR
        /// images, the exponent table. It also gets the image's ICC profile and the display profile
        /// name of the control's screen, which is empty when none is found. Needs a photo.
        /// </summary>
        private void CreateDibDrawableBitmap()
        {
            MiscUtils.TraceMsg("Start CreateDibDrawableBitmap");

            DeleteDibDrawableBitmap();
            int origRowStride = photoImage.RowStride;
            int rowStride = QuarevelLib.CalcRowStride(photoImage.Width, photoImage.SamplesPerPixel);

            pixelBuf = MemoryManager.AllocOptimal(rowStride * photoImage.Height, true);
            pixelBufRowStride = rowStride;

            string displayProfile = QuarevelLib.GetDefaultDisplayProfileName(Screen.FromControl(this)) ?? "";

            InteropPM.createDibDrawableBitmap(
                                            photoImage.Width,
                                            photoImage.Height,
                                            origRowStride,
                                            rowStride,
                                            photoImage.SamplesPerPixel,
                                            photoImage.BitsPerSample,
                                            photoImage.PixelAverage * exposureLevel,
                                            PreCalculated.Instance.ScalingRatios,
                                            photoImage.IsHdr ? PreCalculated.Instance.ExponentsOfTwo : null,
                                            photoImage.IccProfile, photoImage.ProfileLen, displayProfile,
                                            photoImage.ImageBuffer, pixelBuf);


            BITMAPINFO bitMapInfo = new BITMAPINFO();

            bitMapInfo.biSize = Marshal.SizeOf(typeof(BITMAPINFO)) - Marshal.SizeOf(typeof(int));
            bitMapInfo.biWidth = photoImage.Width;
            // A positive height declares a bottom-up DIB, which is why the StretchDIB paint path
            // counts its source Y from the bottom.
            bitMapInfo.biHeight = photoImage.Height;
            bitMapInfo.biPlanes = 1;
            // 24 bits per pixel with biCompression 0 (BI_RGB): plain packed pixels without a color
            // table.
            bitMapInfo.biBitCount = 24;
            bitMapInfo.biCompression = 0;
            bitMapInfo.biSizeImage = 0;
            bitMapInfo.biXPelsPerMeter = bitMapInfo.biYPelsPerMeter = 0;
            bitMapInfo.biClrUsed = bitMapInfo.biClrImportant = 0;
            bitMapInfo.colors = 0;

            // The header is copied to unmanaged memory because both GDI imports take it as an
            // IntPtr; it stays allocated until DeleteDibDrawableBitmap or Dispose.
            bitMapInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BITMAPINFO)));
            Marshal.StructureToPtr(bitMapInfo, bitMapInfoPtr, false);

            MiscUtils.TraceMsg("End CreateDibDrawableBitmap");
        }

        /// <summary>
        /// Reconverts only updateArea into the existing whole-image pixelBuf, using the same stride
        /// calculation as CreateDibDrawableBitmap so the rows line up; the exposure scale is not
        /// part of this call.
        /// </summary>
        private void UpdateDibDrawableBitmap(Rectangle updateArea)
        {
            int origRowStride = photoImage.RowStride;
            int rowStride = QuarevelLib.CalcRowStride(photoImage.Width, photoImage.SamplesPerPixel);
            string displayProfile = Quarevel.Imaging.QuarevelLib.GetDefaultDisplayProfileName(Screen.FromControl(this)) ?? "";

            InteropPM.updateDibDrawableBitmap(
                                             photoImage.Width,
                                             photoImage.Height,
                                             origRowStride,
                                             rowStride,
                                             photoImage.SamplesPerPixel,
                                             photoImage.BitsPerSample,
                                             updateArea.Left,
                                             updateArea.Width,
                                             updateArea.Top,
                                             updateArea.Height,
                                             photoImage.IccProfile, photoImage.ProfileLen, displayProfile,
                                             photoImage.ImageBuffer, pixelBuf);
        }

        /// <summary>
        /// Allocates the Standard-mode buffer at primary-screen size, whatever the image size; the
        /// native copy fills it during OnPaint. It does not free an earlier buffer itself, and the
        /// callers in this class call DeleteDibDrawableBitmap first. Needs a photo for
        /// SamplesPerPixel.
        /// </summary>
        public void CreateWindowSizedDibDrawableBitmap()
        {
            int rowStride = QuarevelLib.CalcRowStride(maxWidth, photoImage.SamplesPerPixel);

            pixelBuf = MemoryManager.AllocOptimal(rowStride * maxHeight, true);
            pixelBufRowStride = rowStride;

            BITMAPINFO bitMapInfo = new BITMAPINFO();

            bitMapInfo.biSize = Marshal.SizeOf(typeof(BITMAPINFO)) - Marshal.SizeOf(typeof(int));
            bitMapInfo.biWidth = maxWidth;
            // A negative height makes the DIB top-down, so buffer row 0 is the top screen row and
            // the Standard blit can read from source origin (0, 0).
            bitMapInfo.biHeight = -maxHeight;
            bitMapInfo.biPlanes = 1;
            bitMapInfo.biBitCount = 24;
            bitMapInfo.biCompression = 0;
            bitMapInfo.biSizeImage = 0;
            bitMapInfo.biXPelsPerMeter = bitMapInfo.biYPelsPerMeter = 0;
            bitMapInfo.biClrUsed = bitMapInfo.biClrImportant = 0;
            bitMapInfo.colors = 0;

            bitMapInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BITMAPINFO)));
            Marshal.StructureToPtr(bitMapInfo, bitMapInfoPtr, false);
        }

		public PhotoImage Photo
		{
			get { return photoImage; }
			// Goes through SetPhotoImage, so the previous photo is disposed and the scroll is
			// reset unless the size matches.
			set { SetPhotoImage(value); }
		}

		public int ImageWidth
		{
			 // The scaled size is truncated to an int: width 1001 at 0.5 gives 500.
			 get { return (int) (photoImage.Width * ScaledFactor); }
		}

		public int ImageHeight
		{
			 get { return (int) (photoImage.Height * ScaledFactor); }
		}

		private PhotoImage photoImage;
		/// <summary>
		/// What pixelBuf last held in Standard mode: the scroll origin, factor and draw size of the
		/// previous paint. OnPaint compares them with x, y and the draw area to decide whether to
		/// reconvert, and Pixel2Screen and its siblings use currentX and currentY as the scroll
		/// offset.
		/// </summary>
		private int currentX;
		private int currentY;
        private float currentFactor;
        private Size currentDrawSize;

		/// <summary>
		/// Where the image starts inside the draw area, set by OnPaint from centering or
		/// ImageOffset; 0 when the image fills that axis without an offset.
		/// </summary>
		private int screenImageOffsetLeft = 0;
		private int screenImageOffsetTop = 0;

        /// <summary>
        /// Screen rectangle of the crop frame, rebuilt during each paint that shows the box.
        /// </summary>
        private Rectangle cropRect = Rectangle.Empty;
		protected Rectangle imageBounds;

        public bool ShowCrosshairs
        {
            get { return showCrosshairs; }
            // Each set forces a reconversion and repaints at once; CrosshairLocation is in image
            // pixel coordinates.
            set { showCrosshairs = value; forceRefresh = true; Refresh(); }
        }

        public Point CrosshairLocation
        {
            get { return crosshairLocation; }
            set { crosshairLocation = value; forceRefresh = true; Refresh(); }
        }

        /// <summary>
        /// Scales the pixel position, subtracts the scroll origin and adds the image's offset in
        /// the draw area, truncating after the subtraction. Example: ScaledFactor 2, currentX 100
        /// and screenImageOffsetLeft 10 turn pixel X 80 into 80*2 - 100 + 10 = 70.
        /// </summary>
        public Point Pixel2Screen(Point pixelPoint)
        {
            int sx = (int)(pixelPoint.X * ScaledFactor - currentX) + screenImageOffsetLeft;
            int sy = (int)(pixelPoint.Y * ScaledFactor - currentY) + screenImageOffsetTop;

            return new Point(sx, sy);
        }

        /// <summary>
        /// Inverse of Pixel2Screen: screen X 70 with the same values gives (70 + 100 - 10) / 2 =
        /// 80. The cast truncates toward zero, so a result between -1 and 0 becomes column 0.
        /// </summary>
        public Point Screen2Pixel(Point screenPoint)
        {
            int imagePosX = (int)((screenPoint.X + currentX - screenImageOffsetLeft) / ScaledFactor);
            int imagePosY = (int)((screenPoint.Y + currentY - screenImageOffsetTop) / ScaledFactor);

            return new Point(imagePosX, imagePosY);
        }

        /// <summary>
        /// Works on a clone, so the stored path keeps pixel coordinates. Scaling comes before
        /// translation so that the scroll and offset are applied in screen units; in the other
        /// order the offset would be multiplied by the zoom.
        /// </summary>
        public GraphicsPath PixelPath2Screen(GraphicsPath path)
        {
            GraphicsPath retPath = (GraphicsPath)path.Clone();

            Matrix scaleMatrix = new Matrix();
            scaleMatrix.Scale(ScaledFactor, ScaledFactor);
            retPath.Transform(scaleMatrix);

            Matrix translateMatrix = new Matrix();
            translateMatrix.Translate(-currentX + screenImageOffsetLeft, -currentY + screenImageOffsetTop);
            retPath.Transform(translateMatrix);

            return retPath;
        }

        /// <summary>
        /// Undoes PixelPath2Screen in reverse order: it first translates back into scaled image
        /// space, then divides by the factor.
        /// </summary>
        public GraphicsPath Screen2PixelPath(GraphicsPath path)
        {
            GraphicsPath returnPath = (GraphicsPath)path.Clone();

            Matrix translateMatrix = new Matrix();
            translateMatrix.Translate(currentX - screenImageOffsetLeft, currentY - screenImageOffsetTop);
            returnPath.Transform(translateMatrix);

            Matrix scaleMatrix = new Matrix();
            scaleMatrix.Scale(1 / ScaledFactor, 1 / ScaledFactor);
            returnPath.Transform(scaleMatrix);

            return returnPath;
        }

        public Size Size2Screen(Size pixelSize)
        {
            // Truncates, so small sizes can vanish: 3 pixels at 0.3 become 0.
            int width = (int)(pixelSize.Width * ScaledFactor);
            int height = (int)(pixelSize.Height * ScaledFactor);

            return new Size(width, height);
        }

        public Size Screen2Size(Size screenSize)
        {
            int width = (int)(screenSize.Width / ScaledFactor);
            int height = (int)(screenSize.Height / ScaledFactor);

            return new Size(width, height);
        }

        public Rectangle Rectangle2Screen(Rectangle pixelRect)
        {
            return new Rectangle(Pixel2Screen(pixelRect.Location),
                Size2Screen(pixelRect.Size));
        }

        public Rectangle Screen2Rectangle(Rectangle screenRect)
        {
            return new Rectangle(Screen2Pixel(screenRect.Location),
                Screen2Size(screenRect.Size));
        }

        /// <summary>
        /// Gives the same result as Rectangle2Screen.
        /// </summary>
        public Rectangle PixelRectToScreen(Rectangle pixRect)
        {
            return new Rectangle(Pixel2Screen(pixRect.Location), new Size((int)(pixRect.Width * ScaledFactor), (int)(pixRect.Height * ScaledFactor)));
        }

        /// <summary>
        /// Turns a screen location and a screen size into a pixel rectangle clipped to the image.
        /// Example at ScaledFactor 2, with no scroll or offset and an image 1000 wide: location X
        /// 1900 gives column 950 and width 400 becomes 200. The overflow 950 + 200 - 1000 = 150
        /// then trims the width to 50.
        /// </summary>
        public Rectangle GetImageRectangle(Point location, Size size)
        {
            Rectangle selectRect = new Rectangle();

            int sourceX = (int)((location.X + currentX - screenImageOffsetLeft) / ScaledFactor);
            int sourceY = (int)((location.Y + currentY - screenImageOffsetTop) / ScaledFactor);

            // Only positions strictly inside the image are taken; otherwise the coordinate keeps
            // its default 0.
            if (sourceX > 0 && sourceX < photoImage.Width)
            {
                selectRect.X = sourceX;
            }
            if (sourceY > 0 && sourceY < photoImage.Height)
            {
                selectRect.Y = sourceY;
            }

            selectRect.Size = size;
            selectRect.Size =
                new Size((int)(selectRect.Width / ScaledFactor), (int)(selectRect.Height / ScaledFactor));

            // A location left of or above the image shortens the size by the overshoot: X -20 at
            // factor 2 gives -10, so 10 columns are removed.
            if (sourceX < 0)
            {
                selectRect.Width -= Math.Abs(sourceX);
            }
            if (sourceY < 0)
            {
                selectRect.Height -= Math.Abs(sourceY);
            }

            if (selectRect.X + selectRect.Width >= photoImage.Width)
            {
                selectRect.Width -= (selectRect.X + selectRect.Width) - photoImage.Width;
            }
            if (selectRect.Y + selectRect.Height >= photoImage.Height)
            {
                selectRect.Height -= (selectRect.Y + selectRect.Height) - photoImage.Height;
            }

            return selectRect;
        }

        /// <summary>
        /// A point outside the image yields Point.Empty, the same value as pixel (0, 0).
        /// </summary>
        public Point GetImagePoint(Point mousePoint)
        {
            Point imagePoint = System.Drawing.Point.Empty;

            int sourceX = (int)((mousePoint.X + currentX - screenImageOffsetLeft) / ScaledFactor);
            int sourceY = (int)((mousePoint.Y + currentY - screenImageOffsetTop) / ScaledFactor);

            if (sourceX >= 0 && sourceX < photoImage.Width &&
                sourceY >= 0 && sourceY < photoImage.Height)
            {
                imagePoint = new Point(sourceX, sourceY);
            }

            return imagePoint;
        }

        /// <summary>
        /// Paints in layers: the image (reconverted only when needed in Standard mode), then the
        /// background bands and border, then highlight markers, selection box, brush overlay, path,
        /// overlay bitmap, ghosting outlines, crosshairs and grid. The overlays are placed with the
        /// coordinate conversions, which read the offsets and origin set earlier in this same
        /// paint.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
		{
			// Clip drawing to our area
			Region oldClip = e.Graphics.Clip;

            Rectangle imageDrawRect = DrawingRectangle;

            // Replaces the clip with the draw area, so the size checks and the offscreen bitmap
            // below are sized from the draw area rather than from the invalid region.
            Region clippedRegion = new Region(imageDrawRect);
            e.Graphics.Clip = clippedRegion;

            // A draw area with no width or height, as when the margins exceed the control, leaves
            // nothing to paint.
            if ((int)e.Graphics.ClipBounds.Width == 0 || (int)e.Graphics.ClipBounds.Height == 0)
            {
                return;
            }

            // Without a photo only the background is painted, since the buffers may not exist
            // then.
            if (photoImage == null)
            {
                e.Graphics.Clear(BackColor);
                return;
            }

			// Draw window background
            using (Bitmap clippedBitmap = new Bitmap((int)e.Graphics.ClipBounds.Width, (int)e.Graphics.ClipBounds.Height))
            {
                // Either a surface on the offscreen bitmap or the screen itself; the bitmap is
                // allocated either way but copied only when EnableDoubleBuffering is on.
                Graphics g = EnableDoubleBuffering ? Graphics.FromImage(clippedBitmap) : e.Graphics;

                // These locals shadow the scroll fields: below, this.x and this.y are the scroll
                // position, while x and y are where the image is drawn.
                int x = 0, y = 0;

                try
                {
                    if (photoImage == null)
                    {
                        MiscUtils.TraceMsg("Image for {0} is null!!!!", Name);
                        g.FillRectangle(new SolidBrush(BackColor), e.ClipRectangle);
                        return;
                    }
                    
                    // Source window in image pixels. Example: scroll 300, ScaledFactor 2 and an
                    // 800-wide draw area give srcX 150 and srcWidth 400.
                    int srcX = (int)(this.x / ScaledFactor);
                    int srcY = (int)(this.y / ScaledFactor);
                    int dstWidth = imageDrawRect.Width;
                    int dstHeight = imageDrawRect.Height;
                    int srcWidth = (int)(imageDrawRect.Width / ScaledFactor);
                    int srcHeight = (int)(imageDrawRect.Height / ScaledFactor);

                    float clip;

                    // The window passes the right edge. Continuing the example with an image 500
                    // wide, 350 columns remain and clip is 0.875. Without a border the window
                    // shrinks to 350 and dstWidth to 700. With a border the window slides left by
                    // the 50-column overhang to srcX 100 and keeps 400 columns, so clip becomes 1
                    // and dstWidth stays 800; if sliding reaches column 0 or below, the first
                    // ratio is kept.
                    if (srcWidth > photoImage.Width - srcX)
                    {
                        clip = (float)(photoImage.Width - srcX) / srcWidth;

                        if (HasBorder)
                        {
                            srcX -= srcWidth - (photoImage.Width - srcX);
                            if (srcX > 0)
                            {
                                srcWidth = photoImage.Width - srcX;
                                clip = (float)(photoImage.Width - srcX) / srcWidth;
                            }

                            dstWidth = (int)(dstWidth * clip);
                        }
                        else
                        {
                            srcWidth = photoImage.Width - srcX;
                            dstWidth = (int)(dstWidth * clip);
                        }
                    }
                    // The same rule for rows against the bottom edge.
                    if (srcHeight > photoImage.Height - srcY)
                    {
                        clip = (float)(photoImage.Height - srcY) / srcHeight;

                        if (HasBorder)
                        {
                            srcY -= srcHeight - (photoImage.Height - srcY);
                            if (srcY > 0)
                            {
                                srcHeight = photoImage.Height - srcY;
                                clip = (float)(photoImage.Height - srcY) / srcHeight;
                            }

                            dstHeight = (int)(dstHeight * clip);
                        }
                        else
                        {
                            srcHeight = photoImage.Height - srcY;
                            dstHeight = (int)(dstHeight * clip);
                        }
                    }


                    x = imageDrawRect.Left;
                    y = imageDrawRect.Top;

                    // A narrower image is centered: draw width 800 and dstWidth 700 put it at Left
                    // + 50. With centering off, the axis uses ImageOffset instead.
                    if (centerImageHorizontal)
                    {
                        if (dstWidth < imageDrawRect.Width)
                        {
                            x = imageDrawRect.Left + (imageDrawRect.Width - dstWidth) / 2;
                        }
                    }
                    else
                    {
                        x += ImageOffset.X;
                    }

                    if (centerImageVertial)
                    {
                        if (dstHeight < imageDrawRect.Height)
                        {
                            y = imageDrawRect.Top + (imageDrawRect.Height - dstHeight) / 2;
                        }
                    }
                    else
                    {
                        y += ImageOffset.Y;
                    }

                    // Stored for the conversions and the overlay code, which need to know where
                    // the image starts inside the draw area.
                    screenImageOffsetLeft = x;
                    screenImageOffsetTop = y;

                   Console.WriteLine("DispImage: imageDrawRect: Width={0} Height={1} dstWidth={2} dstHeight={3} New top-left=({4},{5})", imageDrawRect.Width, imageDrawRect.Height, dstWidth, dstHeight, x, y);


                    // DIB modes: GDI scales the full-resolution buffer from the source window to
                    // the destination size at every paint, so zoom and scroll need no reconversion
                    // here.
                    if (DrawingMode != EDrawingMode.Standard)
                    {
                        Graphics g2 = g;
                        // GDI+ calls on g2 fail while the HDC is held, so it is released in
                        // finally before the background bands are drawn.
                        IntPtr winDC = g2.GetHdc();

                        try
                        {
                            if (DrawingMode == EDrawingMode.DrawDIB)
                            {
                                DrawDibDraw(GraphicsUtils.DrawDIBHandle, winDC,
                                            imageDrawRect.Left + x,
                                            imageDrawRect.Top + y, dstWidth, dstHeight,
                                            bitMapInfoPtr, pixelBuf.Address, srcX, srcY,
                                            srcWidth, srcHeight,
                                            0);
                            }
                            else
                            {
                                // HALFTONE averages source pixels when shrinking, which gives
                                // smoother zoomed-out views than the default mode.
                                SetStretchBltMode(winDC, StretchMode.STRETCH_HALFTONE);
                                // The buffer is bottom-up, so the source Y is counted from the
                                // bottom row: image height 1000, srcY 100 and srcHeight 300 give
                                // 1000 - 100 - 300 = 600.
                                StretchDIBits(winDC,
                                              imageDrawRect.Left + x,
                                              imageDrawRect.Top + y,
                                              dstWidth,
                                              dstHeight,
                                              srcX,
                                              photoImage.Height - srcY - srcHeight,
                                              srcWidth,
                                              srcHeight,
                                              pixelBuf.Address,
                                              bitMapInfoPtr,
                                              (UInt32)0, (UInt32)SRCCOPY);
                            }
                        }
                        finally
                        {
                            g2.ReleaseHdc(winDC);
                        }

                        // Draw background around drawing if image doesn't fill control                 
                        if (dstWidth < imageDrawRect.Width || dstHeight < imageDrawRect.Height)
                        {
                            Brush backgroundBrush = new SolidBrush(BackColor);
                            if (dstWidth < imageDrawRect.Width)
                            {
                                g2.FillRectangle(backgroundBrush, imageDrawRect.Left, imageDrawRect.Top, x, imageDrawRect.Height);
                                g2.FillRectangle(backgroundBrush, dstWidth + imageDrawRect.Left + x, imageDrawRect.Top, imageDrawRect.Width - dstWidth - x, imageDrawRect.Height);
                            }
                            if (dstHeight < imageDrawRect.Height)
                            {
                                g2.FillRectangle(backgroundBrush, imageDrawRect.Left, imageDrawRect.Top, imageDrawRect.Width, y);
                                g2.FillRectangle(backgroundBrush, imageDrawRect.Left, dstHeight + imageDrawRect.Top + y, imageDrawRect.Width, imageDrawRect.Height - dstHeight - y);
                            }
                            backgroundBrush.Dispose();

                            // Assumes the image is centered, so the margin on the far side equals
                            // the offset: draw width 800 with offset 50 gives a 700-wide image
                            // rectangle.
                            imageBounds = new Rectangle(
                                screenImageOffsetLeft, screenImageOffsetTop,
                                imageDrawRect.Width - (2 * screenImageOffsetLeft),
                                imageDrawRect.Height - (2 * screenImageOffsetTop));

                            DrawBorderAroundImage(g2, imageDrawRect);
                        }
                    }
                    else // Standard DrawingMode
                    {
                        // currentX, currentY, currentFactor and currentDrawSize describe what
                        // pixelBuf already holds from the previous paint. The native copy receives
                        // both the old and the new origin.
                        bool hasMoved = (currentX != this.x || currentY != this.y || currentDrawSize != imageDrawRect.Size);

                        // Conversion needs both the image's own buffer and pixelBuf.
                        if (photoImage != null && photoImage.HasBuffer != false && pixelBuf != null)
                        {
                            if (hasMoved || forceRefresh || refreshBox)
                            {
                                // A default profile is assigned first so the native copy has an
                                // ICC profile to convert from.
                                if (photoImage.IccProfile == null)
                                {
                                    photoImage.SetDefaultColorProfile();
                                }

                                if (forceRefresh || hasMoved)
                                {
                                    MiscUtils.TraceMsg("-------Image moved or was resized.  Redrawing.");

                                    Rectangle bounds = new Rectangle(0, 0, imageDrawRect.Width,
                                                                     imageDrawRect.Height);

                                    MiscUtils.TraceMsg("Rectangle for {0} is {1}", photoImage.ShortFileName, bounds);

                                    try
                                    {
                                        byte[,] scalingRatios = PreCalculated.Instance.ScalingRatios;
                                        byte[] iccProfile = photoImage.IccProfile;
                                        float[] exponentsOfTwo = PreCalculated.Instance.ExponentsOfTwo;

                                        // When both the origin and the factor changed, this call
                                        // first passes the previous origin as both the old and the
                                        // new origin, together with the new factor, before the
                                        // move itself is handed over below.
                                        if (this.x != currentX || this.y != currentY)
                                        {
                                            if (factor != currentFactor)
                                            {
                                                InteropPM.CopyScaledBitmapFromBufferOptimized(
                                                    imageDrawRect.Width,
                                                    imageDrawRect.Height,
                                                    photoImage.Width,
                                                    photoImage.Height,
                                                    pixelBufRowStride,
                                                    photoImage.RowStride,
                                                    photoImage.SamplesPerPixel,
                                                    photoImage.BitsPerSample,
                                                    currentX,
                                                    currentY,
                                                    currentX,
                                                    currentY,
                                                    factor,
                                                    photoImage.PixelAverage * exposureLevel,
                                                    pixelBuf,
                                                    photoImage.ImageBuffer,
                                                    scalingRatios,
                                                    photoImage.IsHdr ? exponentsOfTwo : null,
                                                    iccProfile,
                                                    photoImage.ProfileLen,
                                                    QuarevelLib.GetDefaultDisplayProfileName(Screen.FromControl(this)) ?? "");
                                            }
                                        }
                                        // A diagonal move is split into two single-axis copies:
                                        // first horizontally at the old row origin, then
                                        // vertically from there. A move along one axis, a resize
                                        // or a forced refresh goes through a single call with the
                                        // old and new origins.
                                        if (this.x != currentX && this.y != currentY)
                                        {
                                            InteropPM.CopyScaledBitmapFromBufferOptimized(
                                                imageDrawRect.Width,
                                                imageDrawRect.Height,
                                                photoImage.Width,
                                                photoImage.Height,
                                                pixelBufRowStride,
                                                photoImage.RowStride,
                                                photoImage.SamplesPerPixel,
                                                photoImage.BitsPerSample,
                                                currentX,
                                                currentY,
                                                this.x,
                                                currentY,
                                                ScaledFactor,
                                                photoImage.PixelAverage * exposureLevel,
                                                pixelBuf,
                                                photoImage.ImageBuffer,
                                                scalingRatios,
                                                photoImage.IsHdr ? exponentsOfTwo : null,
                                                iccProfile,
                                                photoImage.ProfileLen,
                                                QuarevelLib.GetDefaultDisplayProfileName(Screen.FromControl(this)) ?? "");

                                            InteropPM.CopyScaledBitmapFromBufferOptimized(
                                                imageDrawRect.Width,
                                                imageDrawRect.Height,
                                                photoImage.Width,
                                                photoImage.Height,
                                                pixelBufRowStride,
                                                photoImage.RowStride,
                                                photoImage.SamplesPerPixel,
                                                photoImage.BitsPerSample,
                                                this.x,
                                                currentY,
                                                this.x,
                                                this.y,
                                                ScaledFactor,
                                                photoImage.PixelAverage * exposureLevel,
                                                pixelBuf,
                                                photoImage.ImageBuffer,
                                                scalingRatios,
                                                photoImage.IsHdr ? exponentsOfTwo : null,
                                                iccProfile,
                                                photoImage.ProfileLen,
                                                QuarevelLib.GetDefaultDisplayProfileName(Screen.FromControl(this)) ?? "");
                                        }
                                        else
                                        {
                                            InteropPM.CopyScaledBitmapFromBufferOptimized(
                                                imageDrawRect.Width,
                                                imageDrawRect.Height,
                                                photoImage.Width,
                                                photoImage.Height,
                                                pixelBufRowStride,
                                                photoImage.RowStride,
                                                photoImage.SamplesPerPixel,
                                                photoImage.BitsPerSample,
                                                currentX,
                                                currentY,
                                                this.x,
                                                this.y,
                                                ScaledFactor,
                                                photoImage.PixelAverage * exposureLevel,
                                                pixelBuf,
                                                photoImage.ImageBuffer,
                                                scalingRatios,
                                                photoImage.IsHdr ? exponentsOfTwo : null,
                                                iccProfile,
                                                photoImage.ProfileLen,
                                                QuarevelLib.GetDefaultDisplayProfileName(Screen.FromControl(this)) ?? "");

                                        }
                                    }

                                    catch (Exception err)
                                    {
                                        // A failed conversion is traced with an image dump, and
                                        // painting continues with the buffer as it stands.
                                        MiscUtils.TraceMsg("ControlDisplay Caught:\n {0}", err);
                                        MiscUtils.TraceMsg("Image Dump is:\n{0}", photoImage.GetDebugDump());
                                    }
                                }
                            }
                        }
                    }

                    // Consumes the flags and records what the buffer now represents, so the next
                    // paint compares against these values; they are updated in every mode, not
                    // only Standard.
                    forceRefresh = false;
				    refreshBox = false;

                    currentX = this.x;
                    currentY = this.y;
                    currentFactor = factor;
                    currentDrawSize = imageDrawRect.Size;
                }
                catch (Exception err)
                {
                    MiscUtils.TraceMsg("Error repainting background:\n{0}", err);
                }


			    // Standard mode blits the buffer window unscaled: source and destination both have
			    // the draw area's size, so the stretch mode has no scaling to do. The top-down
			    // rows let the source start at (0, 0).
			    if (DrawingMode == EDrawingMode.Standard)
			    {
					Graphics g2 = g;
					IntPtr winDC = g2.GetHdc();

                    try
                    {
					    SetStretchBltMode(winDC, StretchMode.STRETCH_DELETESCANS);

					    StretchDIBits(winDC,
								      imageDrawRect.Left + screenImageOffsetLeft,
								      imageDrawRect.Top + screenImageOffsetTop,
								      imageDrawRect.Width,
								      imageDrawRect.Height,
								      0,
								      0, 
								      imageDrawRect.Width,
								      imageDrawRect.Height, 
								      pixelBuf.Address,
                                      bitMapInfoPtr,
								      (UInt32)0, (UInt32)SRCCOPY);
                    }
                    finally
                    {
                        g2.ReleaseHdc(winDC);
                    }

                    // Draw background around draw window if image is too small to FILL control
                    Brush backgroundBrush2 = new SolidBrush(noImageColor);
                    // The band on the far side is one pixel wider, so it overlaps the image edge
                    // by a pixel.
                    if (screenImageOffsetLeft > 0)
                    {
                        g.FillRectangle(backgroundBrush2, imageDrawRect.Left, imageDrawRect.Top, screenImageOffsetLeft, imageDrawRect.Height);
                        g.FillRectangle(backgroundBrush2, imageDrawRect.Width - screenImageOffsetLeft - 1, imageDrawRect.Top, screenImageOffsetLeft + 1, imageDrawRect.Height);
                    }
                    if (screenImageOffsetTop > 0)
                    {
                        g.FillRectangle(backgroundBrush2, imageDrawRect.Left, imageDrawRect.Top, imageDrawRect.Width, screenImageOffsetTop);
                        g.FillRectangle(backgroundBrush2, imageDrawRect.Left, imageDrawRect.Height - screenImageOffsetTop - 1, imageDrawRect.Width, screenImageOffsetTop + 1);
                    }
                    backgroundBrush2.Dispose();

                    imageBounds = new Rectangle(
                        screenImageOffsetLeft, screenImageOffsetTop,
                        imageDrawRect.Width - (2 * screenImageOffsetLeft),
                        imageDrawRect.Height - (2 * screenImageOffsetTop));

                    DrawBorderAroundImage(g, imageDrawRect);
                }

                // Reading HighlightPoints copies the list, so the loop runs on a snapshot. Markers
                // more than 6 pixels outside the draw area are skipped; each marker is a 5-pixel
                // colored square inside a black outline 7 pixels across.
                if (HighlightPoints != null)
                {
                    foreach (var highlight in HighlightPoints)
                    {
                        var sPt = Pixel2Screen(highlight.Point);

                        if (sPt.X + 6 >= 0 && sPt.Y + 6 >= 0
                            && sPt.X - 6 < imageDrawRect.Width && sPt.Y - 6 < imageDrawRect.Height)
                        {
                            using (SolidBrush brush = new SolidBrush(highlight.Color))
                                g.FillRectangle(brush, sPt.X - 2, sPt.Y - 2, 5, 5);
                            g.DrawRectangle(Pens.Black, sPt.X - 3, sPt.Y - 3, 6, 6);
                        }
                    }
                }

                // Painted only for a non-empty selection that is flagged as shown and not hidden.
                if (showBox && selectBox != Rectangle.Empty && !IsBoxHidden)
				{
					cropRect = new Rectangle(selectBox.Location, selectBox.Size);

                    // The darkening masks are built in pixel space around the crop: full-height
                    // strips on the left and right, and top and bottom strips across the crop
                    // width plus one. For a 1000 by 800 image and crop (100, 50, 300, 200) they
                    // are (0, 0, 100, 800), (400, 0, 600, 800), (100, 0, 301, 50) and (100, 250,
                    // 301, 550).
                    Rectangle leftMask = new Rectangle(0, 0, cropRect.Left, photoImage.Height);
                    Rectangle rightMask = new Rectangle(cropRect.Right, 0, photoImage.Width - cropRect.Right, photoImage.Height);
                    Rectangle topMask = new Rectangle(cropRect.Left, 0, cropRect.Width + 1, cropRect.Top);
                    Rectangle bottomMask = new Rectangle(cropRect.Left, cropRect.Bottom, cropRect.Width + 1, photoImage.Height - cropRect.Bottom);

                    cropRect = PixelRectToScreen(cropRect);

                    leftMask = PixelRectToScreen(leftMask);
                    rightMask = PixelRectToScreen(rightMask);
                    topMask = PixelRectToScreen(topMask);
                    bottomMask = PixelRectToScreen(bottomMask);

					// Recorded so UnDrawBox knows a box has been painted.
					prevDrawRect = cropRect;

					try
					{
                        Pen dashedPen;

                        // The frame color comes from the luminance 3 pixels inside the frame's
                        // top-left corner: above 192 (256 * 0.75) the frame is black, otherwise
                        // white, drawn 3 pixels wide.
                        if (EnableHdrCropBox)
                        {
                            PMControlUtils.ColorFinder colorFinder = new PMControlUtils.ColorFinder(this);

                            int borderWidth = 3;
                            int lum = colorFinder.GetLuminanceAtPoint(new Point(cropRect.Left + borderWidth, cropRect.Top + borderWidth));
                            colorFinder.Dispose();

                            Color borderColor = Color.White;
                            if (lum > 256 * 0.75)
                                borderColor = Color.Black;

                            dashedPen = new Pen(borderColor, borderWidth);
                        }
                        else
                        {
                            dashedPen = new Pen(Color.FromArgb(0xdd, 0xdd, 0xdd), 1);
                            dashedPen.DashStyle = DashStyle.Dash;
                        }

						g.DrawRectangle(dashedPen, cropRect);

                        // The masks darken the outside at alpha 76 and are drawn only onto the
                        // offscreen bitmap.
                        if (EnableDoubleBuffering)
                        {
                            Brush paleOut = new SolidBrush(Color.FromArgb(76, 0, 0, 0));
                            g.FillRectangle(paleOut, leftMask);
                            g.FillRectangle(paleOut, rightMask);
                            g.FillRectangle(paleOut, topMask);
                            g.FillRectangle(paleOut, bottomMask);
                            paleOut.Dispose();
                        }

						dashedPen.Dispose();
					}
					catch (Exception err)
					{
						MiscUtils.TraceMsg("!!!!!!!!!!Got error drawing rectangle: " + err);
					}
				}


                // Example: brushBox (50, 50, 40, 40) with inner radius 5 gives an inner rectangle
                // of (55, 55, 30, 30). Both go through PixelRectToScreen, and the 10-pixel cross
                // marks the inner rectangle's center in screen pixels.
                if (showBrushes && showBrushOverlay && brushBox != Rectangle.Empty)
                {
                    Rectangle pixOuterCircle = brushBox;
                    Rectangle pixInnerCircle = new Rectangle(brushBox.X + brushInnerRadius, brushBox.Y + brushInnerRadius, brushBox.Width - 2 * brushInnerRadius, brushBox.Height - 2 * brushInnerRadius);

                    pixOuterCircle = PixelRectToScreen(pixOuterCircle);
                    pixInnerCircle = PixelRectToScreen(pixInnerCircle);

                    try
                    {
                        SmoothingMode oldMode = g.SmoothingMode;
                        g.SmoothingMode = SmoothingMode.AntiAlias;
                        
                        Pen oPen = new Pen(Color.FromArgb(0xdd, 0xdd, 0xdd), 1);

                        oPen.DashStyle = DashStyle.Solid;

                        if (isBrushRound)
                        {
                            g.DrawEllipse(oPen, pixOuterCircle);
                        }
                        else
                        {
                            g.DrawRectangle(oPen, pixOuterCircle);
                        }

                        Point center = new Point(pixInnerCircle.X + pixInnerCircle.Width / 2, pixInnerCircle.Y + pixInnerCircle.Height / 2);
                        g.DrawLine(oPen, new Point(center.X - 5, center.Y), new Point(center.X + 5, center.Y));
                        g.DrawLine(oPen, new Point(center.X, center.Y - 5), new Point(center.X, center.Y + 5));


                        // The dashed inner outline, 3 on and 3 off, appears only for a positive
                        // radius; the pen returns to solid afterwards.
                        if (brushInnerRadius > 0)
                        {
                            oPen.DashStyle = DashStyle.Dash;
                            oPen.DashPattern = new float[] {3, 3};

                            if (isBrushRound)
                            {
                                g.DrawEllipse(oPen, pixInnerCircle);
                            }
                            else
                            {
                                g.DrawRectangle(oPen, pixInnerCircle);
                            }

                            oPen.DashStyle = DashStyle.Solid;
                        }

                        g.SmoothingMode = oldMode;
                        oPen.Dispose();


                    }
                    catch (Exception err)
                    {
                        MiscUtils.TraceMsg("!!!!!!!!!!Got error drawing brush overlay: " + err);
                    }
                }

                // The color comes from the average luminance under the path's screen points: above
                // 192 black, otherwise white. SelectedPathColor is kept only when the path has no
                // points.
                if (showPath && selectPath != null)
                {
                    try
                    {
                        SmoothingMode oldMode = g.SmoothingMode;
                        g.SmoothingMode = SmoothingMode.AntiAlias;

                        GraphicsPath screenPath = PixelPath2Screen(selectPath);

                        int[] lums = new int[screenPath.PathData.Points.Length];
                        int index = 0;

                        Color pathColor = selectedPathColor;
                        PMControlUtils.ColorFinder colorFinder = new PMControlUtils.ColorFinder(this);

                        float lumSum = 0.0f;
                        foreach (PointF point in screenPath.PathData.Points)
                        {
                            int lum = colorFinder.GetLuminanceAtPoint(Point.Ceiling(point));

                            lums[index++] = lum;

                            lumSum += lum;
                        }
                        colorFinder.Dispose();

                        if (index > 0)
                        {
                            if (lumSum / index > 256 * 0.75)
                                pathColor = Color.Black;
                            else
                                pathColor = Color.White;
                        }

                        Pen oPen = new Pen(pathColor, 2);
                        oPen.DashStyle = DashStyle.Custom;
                        oPen.DashPattern = new float[] { 2.5f, 2.5f };

                        g.DrawPath(oPen, PixelPath2Screen(selectPath));

                        g.SmoothingMode = oldMode;

                        oPen.Dispose();
                    }
                    catch (Exception err)
                    {
                        MiscUtils.TraceMsg("!!!!!!!!!!Got error drawing rectangle: " + err);
                    }
                }


                if (OverlayBitmap != null)
                {
                    Rectangle bounds = new Rectangle(OverlayPosition, OverlayBitmap.Size);
                    bounds.Inflate(new Size(1, 1));
                    g.DrawRectangle(Pens.White, bounds);

                    g.DrawImage(OverlayBitmap, OverlayPosition);
                }

                // Antialiasing is switched on only for the outlines and restored afterwards.
                if (showBoxes)
                {
                    var oldmode = g.SmoothingMode;
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    DrawGhostingBoxes(g);
                    g.SmoothingMode = oldmode;
                }


                // The lines run across the whole image, from pixel row 0 to its height and from
                // column 0 to its width, at the current zoom and scroll.
                if (ShowCrosshairs)
                {
                    Point p1 = Pixel2Screen(new Point(crosshairLocation.X, 0));
                    Point p2 = Pixel2Screen(new Point(crosshairLocation.X, photoImage.Height));

                    Point p3 = Pixel2Screen(new Point(0, crosshairLocation.Y));
                    Point p4 = Pixel2Screen(new Point(photoImage.Width, crosshairLocation.Y));

                    Pen pen = new Pen(Color.FromArgb(255, 0, 0), 1);
                    g.DrawLine(pen, p1, p2);
                    g.DrawLine(pen, p3, p4);
                    pen.Dispose();
                }

                // The grid is in control coordinates and ignores zoom and scroll. The leftover
                // space is split evenly: width 505 with spacing 50 leaves 5, so lines start at X
                // 2.
                if (ShowGrid && GridSpacing > 0)
                {
                    int horizLines = Width / GridSpacing;
                    int vertLines = Height / GridSpacing;

                    int leftOffset = (Width - (horizLines * GridSpacing)) / 2;
                    int topOffset = (Height - (vertLines * GridSpacing)) / 2;

                    var pen = new Pen(Color.FromArgb(0xb4, 0xb4, 0xb4), 1);
                    for (int i = leftOffset; i < Width; i += GridSpacing)
                        g.DrawLine(pen, new Point(i, 0), new Point(i, Height));

                    for (int i = topOffset; i < Height; i += GridSpacing)
                        g.DrawLine(pen, new Point(0, i), new Point(Width, i));

                    pen.Dispose();
                }

                // Copies the finished bitmap at the control's origin and disposes the Graphics
                // made for it; the screen Graphics belongs to the paint event and is not disposed.
                if (EnableDoubleBuffering)
                {
                    e.Graphics.DrawImage(clippedBitmap, Point.Empty);
                    g.Dispose();
                }
			}

            // Restores the clip received from the paint event.
            e.Graphics.Clip = oldClip;
		}

        public bool ShowGrid { get; set; }
        public int GridSpacing { get; set; }

        /// <summary>
        /// Subclasses override this to reserve space around the image; DrawingRectangle subtracts
        /// these margins from the control size.
        /// </summary>
        protected virtual Padding DrawingMargins
        {
            get 
            {
                return new Padding(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Extra size added to the border frame in DrawBorderAroundImage; zero here.
        /// </summary>
        protected virtual Padding BorderBounds
        {
            get 
            {
                return new Padding(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Example: a 472 by 336 control with margins of 10 on every side gives (10, 10, 452, 316).
        /// </summary>
        protected Rectangle DrawingRectangle
        {
            get 
            {
                return new Rectangle(DrawingMargins.Left, DrawingMargins.Top, 
                    Width - DrawingMargins.Left - DrawingMargins.Right, Height - DrawingMargins.Top - DrawingMargins.Bottom);
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
		{
			base.OnPaintBackground(e);
		}

		/// <summary>
		/// Number keys 1, 2 and 3 switch to Standard, DrawDIB and StretchDIB; the DrawingMode
		/// setter rebuilds the buffer and repaints.
		/// </summary>
		protected override void OnKeyDown( KeyEventArgs e )
		{
			if (e.KeyCode == Keys.D1)
			{
				DrawingMode = EDrawingMode.Standard;
			}
			else if (e.KeyCode == Keys.D2)
			{
				DrawingMode = EDrawingMode.DrawDIB;
			}
			else if (e.KeyCode == Keys.D3)
			{
				DrawingMode = EDrawingMode.StretchDIB;
			}
						
			base.OnKeyDown (e);

		}

		public delegate void ZoomChangedHandler(float factor);

		/// <summary>
		/// Raised by SetZoomWithoutRefresh with the clamped factor, on the thread that set it.
		/// </summary>
		public event ZoomChangedHandler ZoomChanged;

        /// <summary>
        /// Forwards to MouseMove; handlers receive control coordinates, which Screen2Pixel or
        /// GetImagePoint turn into image pixels.
        /// </summary>
        public event MouseEventHandler ImageMouseMove
        {
            add { MouseMove += value; }
            remove { MouseMove -= value; }
        }

        public delegate void DisplayImageChangedHandler(PhotoImage photo);
		public event DisplayImageChangedHandler DisplayImageChanged;

		public delegate void ZoomAndPanHandler(float factor, int x, int y);

        /// <summary>
        /// Handlers receive the new photo, which may be null.
        /// </summary>
        private void FireImageChangedEvent(PhotoImage newPhoto)
		{
			if (DisplayImageChanged != null)
			{
				DisplayImageChanged(newPhoto);
			}

		}

		/// <summary>
		/// Delegates used with Invoke to re-run the setters on the UI thread.
		/// </summary>
		private delegate void SetImagePositionHandler(int x, int y, bool force);
		private delegate void SetZoomHandler(float factor);
		private delegate void SetPhotoHandler(PhotoImage image, float factor);

		/// <summary>
		/// Raised after a scroll change has been painted, and by SetPhotoImage when a new image
		/// resets a non-zero scroll.
		/// </summary>
		public event EventHandler ImagePositionChanged;

		protected void FireImagePositionChangedEvent()
		{
			if (ImagePositionChanged != null)
			{
			    ImagePositionChanged(this, new EventArgs());
			}
		}

		/// <summary>
		/// The photo and components are managed objects and are released only when disposing;
		/// pixelBuf and the unmanaged header are freed on both paths.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if( components != null )
				{
					components.Dispose();
				}

				if (photoImage != null)
				{
					photoImage.Dispose();
					photoImage = null;
				}
			}

            if (pixelBuf != null)
            {
                pixelBuf.Dispose();
                pixelBuf = null;
            }

            if (bitMapInfoPtr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(bitMapInfoPtr);
                bitMapInfoPtr = IntPtr.Zero;
            }

            if (colorManagedBuf != null)
            {
                colorManagedBuf.Dispose();
            }

			base.Dispose( disposing );
		}

        /// <summary>
        /// Passing true forces reconversion at the next paint; false leaves an earlier pending
        /// request in place rather than clearing it.
        /// </summary>
        public void Refresh(bool force)
		{
			MiscUtils.TraceMsg("In DisplayableImageControl.Refresh(). force={0}", force.ToString());

			if (force)
			{
				forceRefresh = true;
			}

			Refresh();
		}

		#region Variables

		/// <summary>
		/// Multiplier applied to PixelAverage in the native conversions.
		/// </summary>
		private float exposureLevel = 1.0f;

		public float ExposureLevel
		{
			// In Standard mode the forced refresh reconverts with the new value. In the DIB modes
			// the buffer keeps the exposure used when it was built, until SetPhotoImage or a mode
			// switch rebuilds it.
			set
			{
				exposureLevel = value;
				forceRefresh = true;
				Refresh();
			}
			get
			{
				return exposureLevel;
			}
		}

		/// <summary>
		/// Halves the level through the setter, so 1.0 becomes 0.5 and each call repaints.
		/// </summary>
		public void ExposureUp()
		{
            ExposureLevel /= 2.0f;
		}

		/// <summary>
		/// Doubles the level through the setter, so 1.0 becomes 2.0 and each call repaints.
		/// </summary>
		public void ExposureDown()
		{
            ExposureLevel *= 2.0f;
		}

		# endregion



		#region Tooltips

		protected override void OnMouseHover(EventArgs e)
		{
			base.OnMouseHover(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
		}
		#endregion		
	

		
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.Size = new System.Drawing.Size(472, 336);
		}
		#endregion

    }



}
