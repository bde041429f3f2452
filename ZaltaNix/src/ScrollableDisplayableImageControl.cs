/*
 * Shows an image inside a pair of custom scrollbars and a corner panel, and converts between
 * scrollbar positions and pixel offsets into the zoomed image. Wheel input comes either through
 * OnMouseWheel or through an application-wide message filter that forwards WM_MOUSEWHEEL to
 * RaiseMouseWheelEvent when the cursor is over this control; Ctrl+wheel and pinch gestures change
 * ZoomFactor, while a plain wheel moves one bar. Mouse and touch drags record a start point and
 * offset, then HandleDragging clamps the new offsets, writes them to the bars and moves the image.
 * SetScrollValues recomputes bar ranges, visibility and layout after photo, size or zoom changes,
 * and the ignoreScrollEvents and dragging flags stop ScrollValueChanged from repositioning the
 * image in the middle of those updates. Mouse and touch events are also raised again in image
 * pixel coordinates through the ImageAbsolute events.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using ZaltaNix.Win32;
using ZaltaNix.Win32.Dialogs;
using Quarevel.Imaging;
using Quarevel.Misc;
using Quarevel.Utils;
using System.Drawing.Printing;

namespace ZaltaNix
{
    /// <summary>
    /// The constructor registers a message filter with Application, and Dispose removes it.
    /// PropertyChanged is raised only from the ZoomFactor setter.
    /// </summary>
    public class ScrollableDisplayableImageControl : DisplayableImageControl, INotifyPropertyChanged
    {
        /// <summary>
        /// This reference is kept so that Dispose can remove the same filter instance it
        /// registered.
        /// </summary>
        private MouseMessageFilter eventPreFilter;
        /// <summary>
        /// A bar's Value is in bar units, from Minimum to Maximum - LargeChange. The
        /// ScrollHorizontalValue and ScrollVerticalValue properties convert those units to and from
        /// image pixel offsets.
        /// </summary>
        private KScrollBar scrollHorizontal;
        private KScrollBar scrollVertical;
        private System.Windows.Forms.Panel pnlCorner;
        private System.Windows.Forms.Label lblFactor;
        /// <summary>
        /// Controls whether OnMouseDown starts a drag and whether HandleDragging acts at all.
        /// </summary>
        private bool allowDragging;
        /// <summary>
        /// True from mouse down to mouse up, or during a touch pan. While it is set,
        /// ScrollValueChanged does not pan, because HandleDragging positions the image itself.
        /// </summary>
        private bool dragging;

        /// <summary>
        /// Records that a synthesized mouse-down has already been sent for the current touch
        /// gesture, so later pan events of that gesture send only moves.
        /// </summary>
        private bool touchPanning;
        private TouchPanBehaviourType touchPanBehaviour;

        /// <summary>
        /// The client point where the drag began. The movement is measured from this point together
        /// with dragImageX and dragImageY, not from the previous event.
        /// </summary>
        private Point dragPoint;
        /// <summary>
        /// Pixel offset at the start of the drag, in the same units as ScrollHorizontalValue, so
        /// that it can be combined directly with pointer movement.
        /// </summary>
        private int dragImageX;
        private int dragImageY;
        /// <summary>
        /// Set around bulk scrollbar updates so that intermediate Values do not pan the image.
        /// Every path that sets it clears it again in a finally block.
        /// </summary>
        private bool ignoreScrollEvents;

        /// <summary>
        /// Raised only by the Ctrl-zoom path of RaiseMouseWheelEvent, not by plain wheel scrolling
        /// and not by OnMouseWheel.
        /// </summary>
        public event EventHandler MouseWheelScrolled;

        // return true if mouse event is handled
        public bool RaiseMouseWheelEvent(MouseEventArgs e)
        {
            // The filter builds these args from the message's screen coordinates, so they are
            // converted to client coordinates here before the hit test.
            Point p = PointToClient(new Point(e.X, e.Y));

            // The pointer must be inside the image area, left of the vertical bar's Left and above
            // the horizontal bar's Top. Otherwise it returns false so the message goes through
            // normal dispatch. The bars' positions are used even when they are hidden.
            if (!AllowScrolling || p.X < 0 || p.X >= scrollVertical.Left || p.Y < 0 || p.Y >= scrollHorizontal.Top)
            {
                return false;
            }

            KScrollBar scrollbar = null;

            // Only Control on its own counts. Ctrl+Shift and other combinations fall through to
            // scrolling.
            bool ctrlZoom = ModifierKeys == Keys.Control;

            if (ctrlZoom)
            {
                int lineStep = SystemInformation.MouseWheelScrollLines;
                float product = 1.0f;

                // There is one step per full 120-unit notch, because of the integer division. A
                // Delta of 100 gives zero steps and leaves the zoom unchanged; a Delta of 200
                // gives one step.
                for (int cur = 0; cur < Math.Abs(e.Delta / 120); cur++)
                {
                    product *= (e.Delta < 0.0f) ? 1.1f : 0.9f;
                }

                // Wheel forward divides by 0.9 to zoom in, and wheel back divides by 1.1 to zoom
                // out. From zoom 2.0, +240 gives 2.0/0.81 ≈ 2.47 and -120 gives 2.0/1.1 ≈ 1.82.
                float newFactor = ZoomFactor / product;
                // The factor is clamped before assignment. If the clamped value is within 0.001 of
                // the current zoom, the ZoomFactor setter does nothing.
                if (newFactor < MinimumZoomFactor)
                    newFactor = MinimumZoomFactor;
                else if (newFactor > MaximumZoomFactor)
                    newFactor = MaximumZoomFactor;

                ZoomFactor = newFactor;

                if (MouseWheelScrolled != null)
                    MouseWheelScrolled(this, new EventArgs());
                return true;
            }


            else if (scrollHorizontal.Visible && !scrollVertical.Visible)
            {
                scrollbar = scrollHorizontal;
            }
            else if (!scrollHorizontal.Visible && scrollVertical.Visible)
            {
                scrollbar = scrollVertical;
            }
            else if (scrollHorizontal.Visible && scrollVertical.Visible)
            {
                scrollbar = scrollVertical;
            }

            if (scrollbar != null)
            {
                // The raw delta is used in bar units, so one notch moves the bar by 120. A
                // positive delta (wheel forward) lowers the Value, scrolling up or left.
                int change = e.Delta;

                int newVal = scrollbar.Value - change;

                if (newVal < scrollbar.Minimum)
                    newVal = scrollbar.Minimum;

                // Maximum - LargeChange is the highest Value that keeps the thumb inside the
                // track. SetHorizontalScrollValue and SetVerticalScrollValue keep the same limit.
                if (newVal > scrollbar.Maximum - scrollbar.LargeChange)
                    newVal = scrollbar.Maximum - scrollbar.LargeChange;

                // don't actually change the value if the client
                // size isn't smaller than the image size

                if (scrollbar.Visible)
                {
                    // The image follows through ScrollValueChanged, which InitializeComponent
                    // subscribes to each bar's ValueChanged.
                    scrollbar.Value = newVal;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Defaults to true. The setter also switches the bars' own wheel handling.
        /// </summary>
        private bool allowScrolling = true;

        /// <summary>
        /// The filter is added after InitializeComponent so that both bars exist before any
        /// forwarded wheel message reads them. ScrollFromTouchPan is subscribed here because the
        /// default TouchPanBehaviour value is Scroll.
        /// </summary>
        public ScrollableDisplayableImageControl()
        {
            InitializeComponent();

            eventPreFilter = new MouseMessageFilter(this);
            Application.AddMessageFilter(eventPreFilter);

            TouchPanned += new TouchPanEventHandler(ScrollFromTouchPan);
            // A pinch scales the current zoom by the gesture factor and clamps it. From zoom 2
            // with Factor 1.5 the result is 3, unless MaximumZoomFactor is lower.
            TouchZoomed += delegate(object sender, TouchZoomEventArgs args)
                               {
                                   float newFactor = ZoomFactor * (float)args.Factor;
                                   if (newFactor < MinimumZoomFactor)
                                       newFactor = MinimumZoomFactor;
                                   else if (newFactor > MaximumZoomFactor)
                                       newFactor = MaximumZoomFactor;

                                   ZoomFactor = newFactor;
                               };
        }

        /// <summary>
        /// Lays out a 488×336 control with 15-pixel bars on the right and bottom edges. Anchors
        /// keep the bars on those edges as the control resizes, and SetScrollValues or
        /// UpdateScrollsWithBorder later move and resize them. Both bars share one ValueChanged
        /// handler and one Scroll handler, and these read both values, so the sender does not
        /// matter.
        /// </summary>
        private void InitializeComponent()
        {
            this.scrollHorizontal = new ZaltaNix.KScrollBar();
            this.scrollVertical = new ZaltaNix.KScrollBar();
            this.pnlCorner = new System.Windows.Forms.Panel();
            this.lblFactor = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // scrollHorizontal
            // 
            this.scrollHorizontal.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right);
            this.scrollHorizontal.Location = new System.Drawing.Point(0, 321);
            this.scrollHorizontal.Name = "scrollHorizontal";
            this.scrollHorizontal.Size = new System.Drawing.Size(473, 15);
            this.scrollHorizontal.TabIndex = 5;
            this.scrollHorizontal.ValueChanged += new System.EventHandler(this.ScrollValueChanged);
            this.scrollHorizontal.Scroll += new System.Windows.Forms.ScrollEventHandler(this.ScrollScrolled);
            this.scrollHorizontal.Orientation = EScrollbarOrientation.Horizontal;
            // 
            // scrollVertical
            // 
            this.scrollVertical.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.scrollVertical.Location = new System.Drawing.Point(473, 0);
            this.scrollVertical.Name = "scrollVertical";
            this.scrollVertical.Size = new System.Drawing.Size(15, 321);
            this.scrollVertical.TabIndex = 4;
            this.scrollVertical.ValueChanged += new System.EventHandler(this.ScrollValueChanged);
            this.scrollVertical.Scroll += new System.Windows.Forms.ScrollEventHandler(this.ScrollScrolled);
            // 
            // pnlCorner
            // 
            this.pnlCorner.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.pnlCorner.Location = new System.Drawing.Point(473, 321);
            this.pnlCorner.Name = "pnlCorner";
            this.pnlCorner.Size = new System.Drawing.Size(15, 15);
            this.pnlCorner.TabIndex = 7;
            // 
            // ScrollableDisplayableImageControl
            // 
            this.Controls.Add(this.pnlCorner);
            this.Controls.Add(this.scrollHorizontal);
            this.Controls.Add(this.scrollVertical);
            this.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.Name = "ScrollableDisplayableImageControl2";
            this.Size = new System.Drawing.Size(488, 336);
            this.ImageMouseMove += new MouseEventHandler(TranslateImageMouseMove);
            this.MouseDown += new MouseEventHandler(TranslateImageMouseDown);
            this.MouseUp += new MouseEventHandler(TranslateImageMouseUp);
            this.TouchPanned += new TouchPanEventHandler(TranslateImagePan);
            this.SizeChanged += new EventHandler(ControlSizeChanged);
            this.ResumeLayout(false);

        }
        /// <summary>
        /// Recomputes ranges with pans suppressed, then PanTo applies the offsets read back under
        /// the new ranges, so the image and the bars agree. The read happens after SetScrollValues
        /// so that it sees the updated Maximum and LargeChange.
        /// </summary>
        public void UpdateScrollbars()
        {
            try
            {
                ignoreScrollEvents = true;
                SetScrollValues(false);
            }
            finally { ignoreScrollEvents = false; }
            PanTo(ScrollHorizontalValue, ScrollVerticalValue);
        }

        /// <summary>
        /// Reports the bar's actual Visible state, which SetHorizontalScrollValue and
        /// SetScrollValues maintain.
        /// </summary>
        public bool HasHorizontalScrollbar
        {
            get { return scrollHorizontal.Visible; }
        }

        public bool HasVerticalScrollbar
        {
            get { return scrollVertical.Visible; }
        }

        public KScrollBar VerticalScrollbar
        {
            get { return scrollVertical; }
        }

        public KScrollBar HorizontalScrollbar
        {
            get { return scrollHorizontal; }
        }

        /// <summary>
        /// When there is no border, SetScrollValues places a lone bar against the image's edge
        /// instead of the control's edge, and DrawingMargins reserves room only when the gap beside
        /// the image is too narrow.
        /// </summary>
        public bool ShowScrollbarsAtTheEdgeOfImage { get; set; }

        /// <summary>
        /// The getter passes through to the base. The setter ignores changes under 0.001 and leaves
        /// clamping to SetZoom, so PropertyChanged reports the requested value even when SetZoom
        /// clamps it.
        /// </summary>
        public override float ZoomFactor
        {
            get
            {
                return base.ZoomFactor;
            }
            set
            {
                if (Math.Abs(ZoomFactor - value) < 0.001f)
                    return;

                SetZoom(value);

                MiscUtils.TraceMsg("Setting Zoom to {0}", value);
                OnPropertyChanged(new PropertyChangedEventArgs("ZoomFactor"));
            }
        }

        /// <summary>
        /// Focus on either bar counts as focus on the control.
        /// </summary>
        public override bool Focused
        {
            get
            {
                return (base.Focused || scrollHorizontal.Focused || scrollVertical.Focused);
            }
        }

        public bool AllowDragging
        {
            get { return allowDragging; }
            set { allowDragging = value; }
        }

        /// <summary>
        /// Turning this off makes both wheel paths return early and also turns off the bars' own
        /// wheel handling.
        /// </summary>
        public bool AllowScrolling
        {
            get { return allowScrolling; }
            set
            {
                allowScrolling = value;
                scrollHorizontal.AllowMouseWheelEvents = value;
                scrollVertical.AllowMouseWheelEvents = value;
            }
        }

        /// <summary>
        /// Scroll moves the bars directly by the pan offsets, with inertia. MouseDrag replays the
        /// gesture as mouse down, move and up, without inertia.
        /// </summary>
        public enum TouchPanBehaviourType
        {
            Scroll,
            MouseDrag
        };

        public TouchPanBehaviourType TouchPanBehaviour
        {
            get
            {
                return touchPanBehaviour;
            }
            set
            {
                touchPanBehaviour = value;
                if (value == TouchPanBehaviourType.MouseDrag)
                {
                    // Removing a handler that isn't subscribed does nothing, so switching modes, or
                    // setting the mode it has, is safe from either state.
                    TouchPanned -= new TouchPanEventHandler(ScrollFromTouchPan);
                    TouchPanned -= new TouchPanEventHandler(SimulateMouseDragFromTouchPan);
                    TouchPanned += new TouchPanEventHandler(SimulateMouseDragFromTouchPan);
                    // Inertia is turned off so that the simulated drag ends when the finger lifts.
                    AllowPanInertia = false;
                }
                else
                {
                    TouchPanned -= new TouchPanEventHandler(SimulateMouseDragFromTouchPan);
                    TouchPanned -= new TouchPanEventHandler(ScrollFromTouchPan);
                    TouchPanned += new TouchPanEventHandler(ScrollFromTouchPan);
                    AllowPanInertia = true;
                }
            }
        }

        /// <summary>
        /// Returns this control typed as its base, which the layout code uses to read ScaledSize.
        /// </summary>
        public DisplayableImageControl DisplayImage
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// When true, SetZoom leaves the bar ranges untouched and the caller must call
        /// UpdateScrollbars itself. Setting it back to false recomputes the ranges at once.
        /// </summary>
        private bool manualScrollbarRefreshOnZoom;
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ManualScrollbarRefreshOnZoom
        {
            get
            {
                return manualScrollbarRefreshOnZoom;
            }
            set
            {
                manualScrollbarRefreshOnZoom = value;

                if (!manualScrollbarRefreshOnZoom)
                    SetScrollValues(false);
            }
        }

        /// <summary>
        /// The visible part of the photo in unzoomed image pixels: the scroll offset and the client
        /// area are each divided by the zoom and rounded to the nearest pixel. At zoom 2 with an
        /// offset of 300 and a client width of 400, X is 150 and Width is 200. A hidden bar gives
        /// an origin of 0 on that axis.
        /// </summary>
        public Rectangle ViewPort
        {
            get
            {
                // viewport is determined via the scroll window
                return new Rectangle(scrollHorizontal.Visible ? (int)((ScrollHorizontalValue / ZoomFactor) + .5) : 0,
                                     scrollVertical.Visible ? (int)((ScrollVerticalValue / ZoomFactor) + .5) : 0,
                                     (int)((ClientImageWidth / ZoomFactor) + .5),
                                     (int)((ClientImageHeight / ZoomFactor) + .5));
            }
        }

        /// <summary>
        /// Right and bottom padding that the base reserves for the bars. In edge-of-image mode the
        /// bar thickness is reserved only when the centred gap is thinner than the bar: with Width
        /// 500, a scaled image 480 wide gives a gap of 10, which is below 15, so 15 is reserved.
        /// Without that mode and without a border, the reserve is the visible bar's thickness minus
        /// one.
        /// </summary>
        protected override Padding DrawingMargins
        {
            get
            {
                if (!HasBorder && ShowScrollbarsAtTheEdgeOfImage)
                {

                    // With no photo the image counts as zero size, so the gap equals half the
                    // control size.
                    int imgHeight = Photo != null ? DisplayImage.ScaledSize.Height : 0;
                    int imgWidth = Photo != null ? DisplayImage.ScaledSize.Width : 0;

                    int vertSpace = (Height - imgHeight) / 2;
                    int horzSpace = (Width - imgWidth) / 2;

                    int widthAdjustment = scrollVertical.Visible ? (horzSpace < scrollVertical.Thickness ? scrollVertical.Thickness : 0) : 0;
                    int heightAdjustment = scrollHorizontal.Visible ? (vertSpace < scrollHorizontal.Thickness ? scrollHorizontal.Thickness : 0) : 0;

                    return new Padding(0, 0, widthAdjustment, heightAdjustment);
                }
                else if (!HasBorder)
                {
                    return new Padding(0, 0, scrollVertical.Visible ? scrollVertical.Thickness - 1 : 0,
                                                scrollHorizontal.Visible ? scrollHorizontal.Thickness - 1 : 0);
                }
                else
                {
                    return new Padding(0, 0, AllowScrolling ? Width : 0, 0);
                }
            }
        }

        /// <summary>
        /// Right and bottom insets equal to each visible bar's thickness minus one.
        /// ScrollFromTouchPan uses them to skip pans over the bars.
        /// </summary>
        protected Padding BorderBounds
        {
            get
            {
                if (HasBorder)
                {
                    return new Padding(0, 0, scrollVertical.Visible ? scrollVertical.Thickness - 1 : 0,
                                             scrollHorizontal.Visible ? scrollHorizontal.Thickness - 1 : 0);
                }
                else
                {
                    return new Padding(0, 0, scrollVertical.Visible ? scrollVertical.Thickness - 1 : 0,
                                             scrollHorizontal.Visible ? scrollHorizontal.Thickness - 1 : 0);
                }
            }
        }

        private delegate void SetPhotoHandler(PhotoImage image);
        /// <summary>
        /// Calls from other threads are marshalled with a blocking Invoke, and the method then
        /// returns. The scroll position survives only when the new photo has the same size as the
        /// current one; otherwise both bars go back to 0 before the base installs the photo. The
        /// ranges are then recomputed for the new photo.
        /// </summary>
        public override void SetPhotoImage(PhotoImage photoImage)
        {
            if (InvokeRequired)
            {
                Invoke(new SetPhotoHandler(SetPhotoImage), new object[] { photoImage });
                return;
            }

            if (photoImage == null || Photo == null || photoImage.Size != Photo.Size)
            {
                scrollHorizontal.Value = 0;
                scrollVertical.Value = 0;
            }

            base.SetPhotoImage(photoImage);
            SetScrollValues(false);
        }

        /// <summary>
        /// Handles wheel messages that reach the control itself, in client coordinates. When the
        /// message filter handles a wheel message it returns true and the message is not
        /// dispatched, so this runs only when the filter declined it. Unlike RaiseMouseWheelEvent,
        /// it does not raise MouseWheelScrolled, and the base handler runs only when the pointer is
        /// over the image area.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (!AllowScrolling || e.X < 0 || e.X >= scrollVertical.Left || e.Y < 0 || e.Y >= scrollHorizontal.Top)
            {
                return;
            }

            base.OnMouseWheel(e);

            KScrollBar scrollbar = null;

            bool ctrlZoom = ModifierKeys == Keys.Control;

            if (ctrlZoom)
            {
                int lineStep = SystemInformation.MouseWheelScrollLines;
                float product = 1.0f;

                // Uses the same one-step-per-120 rule as RaiseMouseWheelEvent: wheel forward zooms
                // in by dividing by 0.9.
                for (int cur = 0; cur < Math.Abs(e.Delta / 120); cur++)
                {
                    product *= (e.Delta < 0.0f) ? 1.1f : 0.9f;
                }

                float newFactor = ZoomFactor / product;
                if (newFactor < MinimumZoomFactor)
                    newFactor = MinimumZoomFactor;
                else if (newFactor > MaximumZoomFactor)
                    newFactor = MaximumZoomFactor;

                ZoomFactor = newFactor;

                return;
            }
            else if (scrollHorizontal.Visible && !scrollVertical.Visible)
            {
                scrollbar = scrollHorizontal;
            }
            else if (!scrollHorizontal.Visible && scrollVertical.Visible)
            {
                scrollbar = scrollVertical;
            }
            else if (scrollHorizontal.Visible && scrollVertical.Visible)
            {
                scrollbar = scrollVertical;
            }

            if (scrollbar != null)
            {
                int change = e.Delta;

                int newVal = scrollbar.Value - change;

                if (newVal < scrollbar.Minimum)
                    newVal = scrollbar.Minimum;

                // The Value is kept between Minimum and Maximum - LargeChange so the thumb stays
                // in the track.
                if (newVal > scrollbar.Maximum - scrollbar.LargeChange)
                    newVal = scrollbar.Maximum - scrollbar.LargeChange;

                // don't actually change the value if the client
                // size isn't smaller than the image size

                if (scrollbar.Visible)
                {
                    scrollbar.Value = newVal;
                }
            }
        }

        /// <summary>
        /// The base runs first, so MouseDown subscribers, including TranslateImageMouseDown, are
        /// notified even when dragging is disabled.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (!AllowDragging) return;

            dragging = true;
            dragPoint = new Point(e.X, e.Y);

            // The start offsets are pixel offsets, not bar Values, because OnMouseMove subtracts
            // pixel movement from them.
            dragImageX = ScrollHorizontalValue;
            dragImageY = ScrollVerticalValue;

            MiscUtils.TraceMsg("Point is: {0}", dragPoint);
            MiscUtils.TraceMsg("Horiz: {0}  Vert: {1}", ScrollHorizontalValue, ScrollVerticalValue);
        }

        /// <summary>
        /// Takes pixel offsets and clamps each to the range from the bar's Minimum up to the image
        /// extent minus the client extent. With an image 1000 wide and a client 400 wide, 650
        /// becomes 600. If dragging was disabled during the drag, the drag simply ends.
        /// </summary>
        private void HandleDragging(int newX, int newY)
        {
            if (!AllowDragging)
            {
                dragging = false;
                return;
            }

            if (newX > ScrollHorizontalMaximum)
                newX = ScrollHorizontalMaximum;

            else if (newX < scrollHorizontal.Minimum)
                newX = scrollHorizontal.Minimum;

            if (newY > ScrollVerticalMaximum)
                newY = ScrollVerticalMaximum;

            else if (newY < scrollVertical.Minimum)
                newY = scrollVertical.Minimum;

            // A disabled bar, whose image fits, is left at its current value.
            if (scrollHorizontal.Enabled)
                ScrollHorizontalValue = newX;

            if (scrollVertical.Enabled)
                ScrollVerticalValue = newY;

            MiscUtils.TraceMsg("Horiz: {0}  Vert: {1}", ScrollHorizontalValue, ScrollVerticalValue);

            // The image is positioned from the values read back, so it shares the rounding of the
            // pixel-to-bar conversion. PanToImpl is called directly because ScrollValueChanged
            // skips panning while dragging.
            PanToImpl(ScrollHorizontalValue, ScrollVerticalValue);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (dragging)
            {
                // Moving the pointer right lowers the scroll value, so the image follows the
                // pointer. The distance counts from the drag's start, so it applies to the start's
                // position.
                int newX = dragImageX - (e.X - dragPoint.X);
                // From a start offset of 200, moving the pointer from x=100 to x=130 gives newX =
                // 170.
                int newY = dragImageY - (e.Y - dragPoint.Y);
                HandleDragging(newX, newY);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Cleared after the base handlers, so MouseUp subscribers still see the drag as
            // active.
            dragging = false;
        }

        /// <summary>
        /// These carry positions converted by Screen2Pixel into image pixel coordinates.
        /// </summary>
        public event MouseEventHandler ImageAbsoluteMouseMove;
        public event MouseEventHandler ImageAbsoluteMouseDown;
        public event MouseEventHandler ImageAbsoluteMouseUp;
        public event TouchPanEventHandler ImageAbsoluteTouchPan;

        /// <summary>
        /// This forwards straight to MouseDown, so subscribers receive client coordinates, unlike
        /// ImageAbsoluteMouseDown.
        /// </summary>
        public event MouseEventHandler ImageMouseDown
        {
            add
            {
                MouseDown += value;
            }

            remove
            {
                MouseDown -= value;
            }
        }

        public event MouseEventHandler ImageMouseUp
        {
            add
            {
                MouseUp += value;
            }

            remove
            {
                MouseUp -= value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        /// <summary>
        /// A handler receives the target zoom and the current Size, and may replace NewSize.
        /// SetZoom applies NewSize before it measures the viewport.
        /// </summary>
        public class RequestControlSizeEventArgs : EventArgs
        {
            public float NewFactor;
            public Size NewSize;

            public RequestControlSizeEventArgs(float newFactor, Size newSize)
            {
                NewFactor = newFactor;
                NewSize = newSize;
            }
        };

        public delegate void RequestControlSizeEventHandler(object sender, RequestControlSizeEventArgs e);
        public event RequestControlSizeEventHandler RequestControlSize;
        protected void OnRequestControlSize(RequestControlSizeEventArgs e)
        {
            if (RequestControlSize != null)
                RequestControlSize(this, e);
        }

        /// <summary>
        /// Handles thumb and arrow interaction and pans even while ignoreScrollEvents is set.
        /// SetScrollbarPosition detaches it while it writes values.
        /// </summary>
        private void ScrollScrolled(object sender, ScrollEventArgs e)
        {
            PanToImpl(ScrollHorizontalValue, ScrollVerticalValue);
        }

        private void ScrollValueChanged(object sender, EventArgs e)
        {
            // Skipped while dragging, because HandleDragging pans itself, and during bulk updates.
            if (!dragging && !ignoreScrollEvents)
                PanToImpl(ScrollHorizontalValue, ScrollVerticalValue);
        }

        private void ControlSizeChanged(object sender, EventArgs e)
        {
            // With a border, resizeEvent is true, so SetScrollValues keeps the bar lengths,
            // leaving them to UpdateScrollsWithBorder, and forces a repaint. Without a border,
            // UpdateScrollsWithBorder returns at once and SetScrollValues sizes the bars.
            SetScrollValues(HasBorder);
            UpdateScrollsWithBorder(false);
        }

        /// <summary>
        /// Places the visible bars inside the border, using imageBounds. A bar whose new position
        /// would run past the control's edge is pulled back inside it. When both bars show, each is
        /// inset by the border and the image offset and shortened by the other bar's thickness.
        /// refresh forces a full repaint afterwards.
        /// </summary>
        public void UpdateScrollsWithBorder(bool refresh)
        {
            if (!HasBorder) return;

            if (scrollVertical.Visible && !scrollHorizontal.Visible)
            {
                // With imageBounds Left 10 and Width 300, a bar 15 wide and a border of 2, Left
                // becomes 293.
                scrollVertical.Left = ((imageBounds.Left + imageBounds.Width) - scrollVertical.Width) - BorderWidth;
                scrollVertical.Top = BorderWidth;
                scrollVertical.Height = Height - 2 * BorderWidth;

                if (scrollVertical.Right > Width)
                {
                    scrollVertical.Left = Width - scrollVertical.Width;
                }
            }
            else if (!scrollVertical.Visible && scrollHorizontal.Visible)
            {
                scrollHorizontal.Top = ((imageBounds.Top + imageBounds.Height) - scrollHorizontal.Height) - BorderWidth;
                scrollHorizontal.Left = BorderWidth;
                scrollHorizontal.Width = Width - 2 * BorderWidth;
                if (scrollHorizontal.Bottom > Height)
                {
                    scrollHorizontal.Top = Height - scrollHorizontal.Height;
                }
            }
            else if (scrollVertical.Visible && scrollHorizontal.Visible)
            {
                // The vertical gap shifts the bars only when the image is centred vertically;
                // otherwise they start at the top.
                int topOffset = CenterImageVertical ? imageBounds.Top : 0;

                scrollVertical.Left = ((Width - scrollVertical.Width) - BorderWidth) - imageBounds.Left;
                scrollVertical.Top = BorderWidth + topOffset;
                // When the DPI ratio is above 1.001, the bars lose a further 2 pixels and the
                // corner moves 4 pixels inward.
                scrollVertical.Height = ((Height - (2 * BorderWidth)) - scrollVertical.Thickness) - (2 * topOffset) - (GraphicsUtils.DpiRatioX > 1.001f ? 2 : 0);

                scrollHorizontal.Top = topOffset + ((Height - scrollHorizontal.Height) - BorderWidth);
                // On scaled displays the horizontal bar is placed against the image height rather
                // than the control height.
                if (GraphicsUtils.DpiRatioX > 1.001f)
                    scrollHorizontal.Top = topOffset + ((imageBounds.Height - scrollHorizontal.Height) - BorderWidth);

                scrollHorizontal.Left = BorderWidth + imageBounds.Left;
                scrollHorizontal.Width = ((Width - (2 * BorderWidth)) - scrollHorizontal.Thickness) - (2 * imageBounds.Left) - (GraphicsUtils.DpiRatioX > 1.001f ? 2 : 0);

                pnlCorner.Left = (Width - scrollVertical.Thickness) - BorderWidth - imageBounds.Left - (GraphicsUtils.DpiRatioX > 1.001f ? 4 : 0);
                pnlCorner.Top = (Height - scrollHorizontal.Thickness) - BorderWidth - topOffset - (GraphicsUtils.DpiRatioX > 1.001f ? 4 : 0);
            }

            if (refresh)
            {
                forceRefresh = true;
                Refresh();
            }
        }

        /// <summary>
        /// Copies the button, clicks and delta, and maps the position with Screen2Pixel. The
        /// event's subscriber list is passed as a value, so it is read when the call is made.
        /// </summary>
        void TranslateMouseEvent(MouseEventHandler evt, object sender, MouseEventArgs me)
        {
            Point pos = Screen2Pixel(new Point(me.X, me.Y));
            MouseEventArgs mev = new MouseEventArgs(me.Button, me.Clicks, pos.X, pos.Y, me.Delta);

            if (evt != null)
                evt(sender, mev);
        }

        void TranslateImageMouseMove(object sender, MouseEventArgs e)
        {
            Console.WriteLine("TranslateMouseMove: {0},{1}", e.X, e.Y);
            TranslateMouseEvent(ImageAbsoluteMouseMove, sender, e);
        }

        void TranslateImageMouseUp(object sender, MouseEventArgs e)
        {
            TranslateMouseEvent(ImageAbsoluteMouseUp, sender, e);
        }

        void TranslateImageMouseDown(object sender, MouseEventArgs e)
        {
            TranslateMouseEvent(ImageAbsoluteMouseDown, sender, e);
        }

        void TranslateImagePan(object sender, TouchPanEventArgs e)
        {
            // Only the position is converted; Offset stays in control pixels.
            TouchPanEventArgs ne = new TouchPanEventArgs(
                Screen2Pixel(new Point(e.NewPosition.X, e.NewPosition.Y)),
                e.Offset,
                e.TwoFinger,
                e.GestureFinished);

            if (ImageAbsoluteTouchPan != null)
                ImageAbsoluteTouchPan(sender, ne);

        }

        /// <summary>
        /// Handles a pan only inside the area that excludes the bars and a 2-pixel margin on the
        /// right and bottom. With Width 488 and BorderBounds.Right 14, X may reach 472. The first
        /// event of a gesture, while dragging is false, records the start point.
        /// </summary>
        void ScrollFromTouchPan(object sender, TouchPanEventArgs args)
        {
            if (BorderBounds.Left <= args.NewPosition.X && args.NewPosition.X <= Width - BorderBounds.Right - 2
                && BorderBounds.Top <= args.NewPosition.Y && args.NewPosition.Y <= Height - BorderBounds.Bottom - 2)
            {
                if (!dragging)
                {
                    dragPoint = args.StartPosition;
                }

                // Subtracting the finger's offset from the current Values moves the view opposite
                // to the finger, so the image follows it.
                int newHScrollValue = scrollHorizontal.Value - args.Offset.X;
                int newVScrollValue = scrollVertical.Value - args.Offset.Y;

                HandleDragging(newHScrollValue, newVScrollValue);

                if (args.GestureFinished)
                {
                    dragging = false;
                }
                else
                {
                    // Keeping dragging set stops ScrollValueChanged from panning a second time for
                    // each Value that HandleDragging writes.
                    dragging = true;
                }
            }
            // A gesture ending outside that area still ends the drag.
            else if (args.GestureFinished)
            {
                dragging = false;
            }
        }

        /// <summary>
        /// Calls OnMouseDown, OnMouseMove and OnMouseUp directly, so mouse subscribers and the drag
        /// logic both see the gesture. A drag starts only if AllowDragging is set.
        /// </summary>
        void SimulateMouseDragFromTouchPan(object sender, TouchPanEventArgs args)
        {
            MouseEventArgs me = new MouseEventArgs(MouseButtons.Left, 0, args.NewPosition.X, args.NewPosition.Y, 0);

            if (!touchPanning)
            {
                // On touch pan, we get a bunch of slightly overlapping events separated by small periods of time.
                // Simulate a general left mouse press/move/release over the whole set of events

                touchPanning = true;
                OnMouseDown(me);
            }

            OnMouseMove(me);

            if (args.GestureFinished)
            {
                touchPanning = false;
                OnMouseUp(me);
            }
        }

        private int ClientImageWidth
        {
            get
            {
                // Subtracts the vertical bar's width only while that bar is visible, and never
                // returns a negative value. A 488-wide client with a 15-wide bar gives 473.
                int clientWidth = ClientSize.Width - (scrollVertical.Visible ? scrollVertical.Width : 0);

                if (clientWidth <= 0)
                    return 0;

                return clientWidth;
            }
        }

        private int ClientImageHeight
        {
            get
            {
                int clientHeight = ClientSize.Height - (scrollHorizontal.Visible ? scrollHorizontal.Height : 0);

                if (clientHeight <= 0)
                    return 0;

                return clientHeight;
            }
        }

        /// <summary>
        /// Uses the visible image width when the horizontal bar shows, and otherwise the photo size
        /// plus a border on each side. Photo must be set whenever either bar is hidden, because
        /// that branch reads its size.
        /// </summary>
        public Size ClientImageSize
        {
            get
            {
                return new Size((HasHorizontalScrollbar) ? ClientImageWidth : (Photo.Width + (2 * BorderWidth)),
                        (HasVerticalScrollbar) ? ClientImageHeight : Photo.Height + (2 * BorderWidth));
            }
        }

        /// <summary>
        /// Maps the bar Value, from 0 to Maximum - LargeChange, to a pixel offset from 0 to
        /// ImageWidth - ClientImageWidth. Because SetHorizontalScrollValue sets Maximum to
        /// ImageWidth and LargeChange to ClientImageWidth, the map is 1:1 while those sizes are
        /// unchanged: with an image 1000 wide and a client 400 wide, Value 300 is offset 300.
        /// </summary>
        private int ScrollHorizontalValue
        {
            get
            {
                if (!scrollHorizontal.Visible)
                    return 0;

                if (ClientImageWidth <= ImageWidth)
                {
                    return (int)(((float)scrollHorizontal.Value * (ImageWidth - ClientImageWidth)) /
                                 (scrollHorizontal.Maximum - scrollHorizontal.LargeChange));
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                // This is the inverse map. It does not check Visible, so it also writes to a
                // hidden bar.
                if (ClientImageWidth <= ImageWidth)
                {
                    scrollHorizontal.Value = (int)(((float)value / (ImageWidth - ClientImageWidth)) *
                                                   (scrollHorizontal.Maximum - scrollHorizontal.LargeChange));
                }
                else
                {
                    scrollHorizontal.Value = 0;
                }
            }
        }

        private int ScrollHorizontalMaximum
        {
            get
            {
                // The largest pixel offset. It is negative when the image is narrower than the
                // client area.
                return ImageWidth - ClientImageWidth;
            }
        }

        private int ScrollVerticalValue
        {
            get
            {
                if (!scrollVertical.Visible)
                    return 0;

                if (ClientImageHeight <= ImageHeight)
                {
                    return (int)((float)scrollVertical.Value * (ImageHeight - ClientImageHeight) /
                                 (scrollVertical.Maximum - scrollVertical.LargeChange));
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                if (ClientImageHeight <= ImageHeight)
                {
                    scrollVertical.Value = (int)(((float)value / (ImageHeight - ClientImageHeight)) *
                                                 (scrollVertical.Maximum - scrollVertical.LargeChange));
                }
                else
                {
                    scrollVertical.Value = 0;
                }
            }
        }

        private int ScrollVerticalMaximum
        {
            get
            {
                return ImageHeight - ClientImageHeight;
            }
        }

        /// <summary>
        /// PanToImpl first moves the image to the requested offsets. SetScrollbarPosition then
        /// clamps them, writes the bars and pans again from the values read back, so the final
        /// image position matches the bars.
        /// </summary>
        public void PanTo(int x, int y)
        {
            try
            {
                ignoreScrollEvents = true;
                PanToImpl(x, y);
                SetScrollbarPosition(x, y);
            }
            finally { ignoreScrollEvents = false; }
        }

        private void SetScrollbarPosition(int x, int y)
        {
            if (x > ScrollHorizontalMaximum)
                x = ScrollHorizontalMaximum;

            else if (x < scrollHorizontal.Minimum)
                x = scrollHorizontal.Minimum;

            if (y > ScrollVerticalMaximum)
                y = ScrollVerticalMaximum;

            else if (y < scrollVertical.Minimum)
                y = scrollVertical.Minimum;

            // Scroll is detached while the bars are written and re-attached afterwards, so the
            // handler stays subscribed once.
            scrollHorizontal.Scroll -= new ScrollEventHandler(ScrollScrolled);
            scrollVertical.Scroll -= new ScrollEventHandler(ScrollScrolled);

            if (scrollHorizontal.Enabled)
                ScrollHorizontalValue = x;

            if (scrollVertical.Enabled)
                ScrollVerticalValue = y;

            PanToImpl(ScrollHorizontalValue, ScrollVerticalValue);

            scrollHorizontal.Scroll += new ScrollEventHandler(ScrollScrolled);
            scrollVertical.Scroll += new ScrollEventHandler(ScrollScrolled);
        }

        /// <summary>
        /// SetNewImagePosition takes pixel offsets into the zoomed image.
        /// </summary>
        private void PanToImpl(int x, int y)
        {
            SetNewImagePosition(x, y);
        }

        /// <summary>
        /// Shows the bar only when the zoomed image is wider than the client area. It sets the
        /// range so that the thumb's share of the track equals client width divided by image width,
        /// and pulls Value back if the range shrank: with an image 1000 wide and a client 400 wide,
        /// Value 700 becomes 600. The mirror field is what the layout in SetScrollValues reads.
        /// </summary>
        private void SetHorizontalScrollValue()
        {
            if (Photo != null && ClientImageWidth > 0 && ClientImageHeight > 0)
            {
                MiscUtils.TraceMsg("ImageWidth={0}, ClientWidth={1}", ImageWidth, ClientImageWidth);
                if (ImageWidth > ClientImageWidth)
                {
                    scrollHorizontal.Maximum = ImageWidth;
                    scrollHorizontal.LargeChange = ClientImageWidth;
                    scrollHorizontal.Enabled = true;
                    scrollHorizontal.Visible = true;
                    scrollHorizontalVisible = true;
                    if (scrollHorizontal.Value + scrollHorizontal.LargeChange > scrollHorizontal.Maximum)
                    {
                        scrollHorizontal.Value = scrollHorizontal.Maximum - scrollHorizontal.LargeChange;
                    }
                }
                else
                {
                    scrollHorizontal.Value = 0;
                    scrollHorizontal.Enabled = false;
                    scrollHorizontal.Visible = false;
                    scrollHorizontalVisible = false;
                }
            }
        }

        /// <summary>
        /// Sets each visible bar to half its largest pixel offset. The writes go through the pixel
        /// setters, and the ValueChanged handler pans the image.
        /// </summary>
        public void CenterPreviewInScrollbars()
        {
            if ((scrollVertical != null) && (scrollVertical.Visible))
                ScrollVerticalValue = ScrollVerticalMaximum / 2;
            if ((scrollHorizontal != null) && (scrollHorizontal.Visible))
                ScrollHorizontalValue = ScrollHorizontalMaximum / 2;
        }

        /// <summary>
        /// The vertical counterpart of SetHorizontalScrollValue. It has no Photo or client-size
        /// guard, so callers must supply it.
        /// </summary>
        private void SetVerticalScrollValue()
        {
            MiscUtils.TraceMsg("ImageHeight={0}, ClientHeight={1}", ImageHeight, ClientImageHeight);
            if (ImageHeight > ClientImageHeight)
            {
                scrollVertical.Maximum = ImageHeight;
                scrollVertical.LargeChange = ClientImageHeight;
                scrollVertical.Enabled = true;
                scrollVertical.Visible = true;
                scrollVerticalVisible = true;
                if (scrollVertical.Value + scrollVertical.LargeChange > scrollVertical.Maximum)
                {
                    scrollVertical.Value = scrollVertical.Maximum - scrollVertical.LargeChange;
                }
            }
            else
            {
                scrollVertical.Value = 0;
                scrollVertical.Enabled = false;
                scrollVertical.Visible = false;
                scrollVerticalVisible = false;
            }
        }

        public Color CornerBackColor
        {
            get { return pnlCorner.BackColor; }
            set { pnlCorner.BackColor = value; }
        }

        /// <summary>
        /// The two mirror fields are assigned alongside each bar's Visible state, and the placement
        /// branches in SetScrollValues test them. When disableSetScrollValues is set,
        /// SetScrollValues returns at once. scrollExpanded limits the bar resize step to the first
        /// run that has a photo.
        /// </summary>
        private bool scrollHorizontalVisible, scrollVerticalVisible;
        private bool disableSetScrollValues, scrollExpanded;
        private delegate void SetScrollValuesHandler(bool resizeEvent);
        /// <summary>
        /// Does nothing until there is a photo and a positive image area. Each axis is computed
        /// twice because showing one bar shrinks the other axis. For a 480×400 image in a 488×336
        /// control, the first pass hides the horizontal bar (480 ≤ 488) and shows the vertical one.
        /// The second pass then sees a width of 473 and shows the horizontal bar, and the vertical
        /// LargeChange drops from 336 to 321.
        /// </summary>
        private void SetScrollValues(bool resizeEvent)
        {
            if (disableSetScrollValues)
                return;

            if (InvokeRequired)
            {
                Invoke(new SetScrollValuesHandler(SetScrollValues), new object[] { resizeEvent });
                return;
            }

            if (Photo != null)
            {
                if (ClientImageWidth > 0 && ClientImageHeight > 0)
                {
                    if (!scrollExpanded)
                    {
                        if (!resizeEvent)
                        {
                            // Hack to force expansion of scrollbars
                            Graphics g = Graphics.FromHwnd(this.Handle);
                            float widthFactor = g.DpiX / 96;
                            float heightFactor = g.DpiY / 96;
                            g.Dispose();

                            scrollVertical.Width = scrollVertical.Width;
                            scrollHorizontal.Height = scrollHorizontal.Height;
                        }

                        scrollExpanded = true;
                    }

                    // Compares against the full ClientSize, so an image that fits without any bars
                    // starts the passes with both bars hidden.
                    if ((ImageHeight <= ClientSize.Height) && (ImageWidth <= ClientSize.Width))
                    {
                        scrollVertical.Value = 0;
                        scrollHorizontal.Value = 0;
                        scrollVertical.Enabled = scrollVertical.Visible = scrollVerticalVisible = false;
                        scrollHorizontal.Enabled = scrollHorizontal.Visible = scrollHorizontalVisible = false;
                    }

                    SetHorizontalScrollValue();
                    SetVerticalScrollValue();

                    // It takes running through it twice sometimes
                    SetHorizontalScrollValue();
                    SetVerticalScrollValue();

                    if (!HasBorder && ShowScrollbarsAtTheEdgeOfImage)
                    {
                        if (scrollHorizontalVisible || scrollVerticalVisible)
                        {
                            if (scrollHorizontalVisible && scrollVerticalVisible)
                            {
                                // With both bars visible, they are pinned to the control's right
                                // and bottom edges.
                                scrollVertical.Left = Width - scrollVertical.Thickness;
                                scrollHorizontal.Top = Height - scrollHorizontal.Thickness;
                            }
                            else
                            {
                                if (scrollHorizontalVisible)
                                {
                                    // A lone horizontal bar sits just under the scaled image. When
                                    // the image is centred, it moves down by the gap, or to the
                                    // control's bottom when the gap is thinner than the bar. With
                                    // Height 336 and an image 300 high, the gap is 18, so Top
                                    // becomes 318.
                                    int newTop = DisplayImage.ScaledSize.Height;
                                    if (CenterImageVertical)
                                    {
                                        int vertSpace = (Height - DisplayImage.ScaledSize.Height) / 2;
                                        if (vertSpace < scrollHorizontal.Thickness)
                                        {
                                            newTop = Height - scrollHorizontal.Thickness;
                                        }
                                        else
                                        {
                                            newTop += vertSpace;
                                        }
                                    }
                                    scrollHorizontal.Top = newTop;
                                }

                                if (scrollVerticalVisible)
                                {
                                    int newLeft = DisplayImage.ScaledSize.Width;
                                    if (CenterImageHorizontal)
                                    {
                                        int horzSpace = (Width - DisplayImage.ScaledSize.Width) / 2;
                                        if (horzSpace < scrollVertical.Thickness)
                                        {
                                            newLeft = Width - scrollVertical.Thickness;
                                        }
                                        else
                                        {
                                            newLeft += horzSpace;
                                        }
                                    }
                                    scrollVertical.Left = newLeft;
                                }
                            }
                        }
                    }

                    if (scrollHorizontalVisible && scrollVerticalVisible)
                    {
                        // The corner panel is the designer's 15 pixels scaled by the DPI ratio.
                        pnlCorner.Size = new Size((int)(15 * GraphicsUtils.DpiRatioX), (int)(15 * GraphicsUtils.DpiRatioY));

                        if (!resizeEvent)
                        {
                            // With a border, the bars are also shortened by the border on both
                            // ends.
                            int borderWidth = HasBorder ? 2 * BorderWidth : 0;

                            scrollVertical.Height = (ClientSize.Height - pnlCorner.Height) - borderWidth;
                            scrollHorizontal.Width = (ClientSize.Width - pnlCorner.Width) - borderWidth;

                            // The corner panel is placed where the two bars end.
                            pnlCorner.Left = scrollHorizontal.Right - borderWidth;
                            pnlCorner.Top = scrollVertical.Bottom - borderWidth;
                        }

                        pnlCorner.Visible = true;
                    }
                    else
                    {
                        pnlCorner.Visible = false;
                        if (scrollHorizontalVisible)
                        {
                            if (!resizeEvent)
                                scrollHorizontal.Width = ClientSize.Width;
                        }
                        else if (scrollVerticalVisible)
                        {
                            if (!resizeEvent)
                                scrollVertical.Height = ClientSize.Height;
                        }
                    }

                    // Only the resize path forces a full repaint here.
                    if (resizeEvent)
                    {
                        forceRefresh = true;
                        Refresh();
                    }

                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Application keeps registered filters, so without this removal it would keep routing
            // wheel messages to a disposed control.
            Application.RemoveMessageFilter(eventPreFilter);
            base.Dispose(disposing);
        }

        private delegate void SetZoomHandler(float factor);
        /// <summary>
        /// Keeps the same image point at the centre of the view. It takes the current viewport's
        /// centre in image pixels, scales the view size by old zoom divided by new zoom, and
        /// derives the new pixel offset. Viewport (100,50,200×150) at zoom 2 has centre (200,125);
        /// at factor 4 the view becomes 100×75 and the offsets become (600,350). The offsets are
        /// then clamped so the view stays inside the photo.
        /// </summary>
        private void SetZoom(float factor)
        {
            if (InvokeRequired)
            {
                Invoke(new SetZoomHandler(SetZoom), new object[] { factor });
                return;
            }

            SizeF viewSize = SizeF.Empty;

            int newXOffset = 0, newYOffset = 0;
            Point scaledPoint = Point.Empty;
            if (Photo != null)
            {
                // A host may resize the control for the new zoom before the viewport is measured.
                if (RequestControlSize != null)
                {
                    RequestControlSizeEventArgs e = new RequestControlSizeEventArgs(factor, this.Size);
                    OnRequestControlSize(e);

                    this.Size = e.NewSize;
                }

                PointF center = new PointF(ViewPort.Left + (ViewPort.Width / 2.0f),
                                           ViewPort.Top + (ViewPort.Height / 2.0f));

                viewSize = new SizeF(this.ViewPort.Width * this.ZoomFactor / factor,
                                     this.ViewPort.Height * this.ZoomFactor / factor);

                PointF scaledCenter = new PointF(center.X * factor, center.Y * factor);

                newXOffset = (int)((center.X - (viewSize.Width / 2)) * factor + .5f);
                newYOffset = (int)((center.Y - (viewSize.Height / 2)) * factor + .5f);

                if ((newXOffset / factor) + viewSize.Width > Photo.Width)
                    newXOffset = (int)((Photo.Width - (int)viewSize.Width) * factor);

                if ((newYOffset / factor) + viewSize.Height > Photo.Height)
                    newYOffset = (int)((Photo.Height - (int)viewSize.Height) * factor);

                if (newXOffset < 0)
                    newXOffset = 0;

                if (newYOffset < 0)
                    newYOffset = 0;
            }

            if (factor < MinimumZoomFactor)
                factor = MinimumZoomFactor;

            if (factor > MaximumZoomFactor)
                factor = MaximumZoomFactor;

            // The bars are recomputed for the new zoomed image size with pans suppressed, before
            // the offsets are applied.
            SetZoomWithoutRefresh(factor);

            if (Photo != null)
            {
                // we ignore scroll events until
                // we're done calculating the correct
                // scrollbar values
                ignoreScrollEvents = true;
                try
                {
                    if (!manualScrollbarRefreshOnZoom)
                    {
                        SetScrollValues(false);
                    }
                }
                finally
                {
                    ignoreScrollEvents = false;
                }

                SetZoomAndImagePosition(factor, newXOffset, newYOffset);
                // The base receives the zoom and position together, and PanTo then moves the bars
                // to the same offsets.
                PanTo(newXOffset, newYOffset);

                Refresh();
            }
            else
            {
                if (!manualScrollbarRefreshOnZoom)
                {
                    SetScrollValues(false);
                }
                // With no photo there is nothing to reposition, so only the base zoom is stored.
                base.ZoomFactor = factor;
            }
        }


        #region Private Classes

        /// <summary>
        /// An application-wide filter that sees every message in the application's message loop. It
        /// forwards wheel messages over this control to RaiseMouseWheelEvent, so the wheel works
        /// without the control having focus. Returning true consumes the message.
        /// </summary>
        private class MouseMessageFilter : IMessageFilter
        {
            private const int WM_KEYDOWN = 0x0100;
            private const int WM_MOUSEMOVE = 0x0200;
            private const int WM_MOUSEWHEEL = 0x020A;

            private Control control;

            public MouseMessageFilter(Control ctrl)
            {
                this.control = ctrl;
            }

            public bool PreFilterMessage(ref Message m)
            {
                // The filter ignores messages while the control is detached from a parent, while
                // its parent is hidden, or while the control is disabled.
                if (control == null || control.Parent == null)
                {
                    return false;
                }

                if (control.Parent.Visible == false || control.Enabled == false)
                {
                    return false;
                }

                if (m.Msg == WM_MOUSEWHEEL)
                {
                    // Forwards only when NativeMethods.GetWindowUnderCursor returns this control's
                    // own handle.
                    if (control.Handle == NativeMethods.GetWindowUnderCursor())
                    {
                        // For WM_MOUSEWHEEL, the low word of lParam is the screen x and the high
                        // word is the screen y.
                        int xmouse = m.LParam.ToInt32() & 0xFFFF;
                        int ymouse = m.LParam.ToInt32() >> 16;

                        Point screenPoint = control.PointToScreen(Point.Empty);
                        // The edge test is inclusive, so a point exactly on the right or bottom
                        // edge still counts.
                        if (xmouse >= screenPoint.X && ymouse >= screenPoint.Y &&
                            xmouse <= screenPoint.X + control.Width && ymouse <= screenPoint.Y + control.Height)
                        {
                            int delta;
                            // The wheel delta is the signed high word of wParam. On 64-bit it is
                            // read as a long, truncated to 32 bits and then shifted, so the sign
                            // carries into delta.
                            if (RegistryAccess.IsPlatform64Bits)
                                delta = (int)m.WParam.ToInt64() >> 16;
                            else
                                delta = m.WParam.ToInt32() >> 16;
                            MouseEventArgs me = new MouseEventArgs(MouseButtons.None, 0, xmouse, ymouse, delta);
                            // Whatever RaiseMouseWheelEvent returns decides whether the message is
                            // consumed or dispatched as usual.
                            return ((ScrollableDisplayableImageControl)control).RaiseMouseWheelEvent(me);
                        }
                    }
                }

                return false;
            }
        }

        #endregion
    }
}
