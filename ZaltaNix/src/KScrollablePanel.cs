/*
 * Hosts child controls inside two nested panels and scrolls them with custom KScrollBar controls
 * instead of native scroll bars. Controls added to this panel are moved into pnlInner, which sizes
 * itself to its content inside pnlOuter, and pnlOuter does the actual scrolling through
 * AutoScrollPosition. The scroll bars, touch pans and OnPaint all read or set that position, and
 * prevScroll holds the last position the code synced, so OnPaint can tell when the panel moved
 * some other way. Resizing recomputes the bars' ranges in pnlInnerResize and their visibility and
 * placement in SetEnability.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel.Design;

using Quarevel.Utils;
using Quarevel.Misc;

using ZaltaNix.Win32;

namespace ZaltaNix {
    public partial class KScrollablePanel : Panel {

        /// <summary>
        /// Inner layer that swallows mouse wheel input and never scrolls to reveal a focused child,
        /// because ScrollToControl returns the current display location.
        /// </summary>
        private class KNonScrollablePanel : Panel {
            protected override void OnMouseWheel(MouseEventArgs e){
            }
            protected override Point ScrollToControl(Control activeControl) {
                return DisplayRectangle.Location;
            }
        }
        
        public bool VerticalScrollEnabled { get; set; }
        public bool HorizontalScrollEnabled { get; set; }
        public bool Flipped { get; set; }

        public KScrollablePanel() {
            VerticalScrollEnabled = true;
            HorizontalScrollEnabled = true;
            InitializeComponent();

            // A pan moves each visible bar against the pan offset, e.g. an offset of Y=+20 lowers
            // the vertical value by 20.
            touchSupport = new TouchSupport (this, base.WndProc);
            touchSupport.TouchPan += delegate(Object sender, TouchPanEventArgs args) {
                if(VerticalScrollVisible)
                    scrollVertical.Value -= args.Offset.Y;
                if(HorizontalScrollVisible)
                    scrollHorizontal.Value -= args.Offset.X;
            };

            this.ResizeRedraw = true;
            ControlAdded += new ControlEventHandler(KScrollablePanel_ControlAdded);
            
            Flipped = false;
        }

        protected override void WndProc(ref Message m) {
            // Touch messages go to touchSupport first; only messages it does not consume reach the
            // base handler.
            if (touchSupport.HandleEvent (ref m)) {
                // touch handling have occured and consumed this message
                return;
            }
            base.WndProc(ref m);
        }

        private Win32.TouchSupport touchSupport;

        /// <summary>
        /// Every control added at run time is reparented into pnlInner, so callers can use
        /// Controls.Add on this panel directly; in design mode children stay on this panel.
        /// </summary>
        void KScrollablePanel_ControlAdded (object sender, ControlEventArgs e) {
            if (DesignMode) return;
            pnlInner.Controls.Add (e.Control);
            Controls.Remove (e.Control);
        }
        
        void KScrollablePanel_ControlRemoved (object sender, ControlEventArgs e) {
            if (DesignMode) return;
            pnlInner.Controls.Remove (e.Control);
        }

        /// <summary>
        /// Applies the bars' positive values to pnlOuter, whose AutoScrollPosition reads back as
        /// negative, and stores that read-back in prevScroll so OnPaint does not treat this move as
        /// outside scrolling. Refresh and DoEvents repaint at once while a bar is dragged.
        /// </summary>
        private void ScrollChanged(Object sender, EventArgs e) {
            pnlOuter.AutoScrollPosition = new Point (scrollHorizontal.Value, scrollVertical.Value);
            prevScroll = pnlOuter.AutoScrollPosition;
            scrollVertical.Invalidate ();
            scrollHorizontal.Invalidate ();
            Refresh ();
            Application.DoEvents ();
        }
        
        private void pnlInnerResize(Object sender, EventArgs e) {
            
            // eventsCounter increments on every call, so only the first call after OnResize resets
            // it, while resizeEvent is still set, returns early; one inner resize per OnResize is
            // skipped.
            if (eventsCounter++ == 0 && resizeEvent) return;
            
            prevScroll = new Point (pnlOuter.AutoScrollPosition.X, pnlOuter.AutoScrollPosition.Y);

            scrollVertical.Minimum = 0;
            // The vertical range spans the content height with a page of the visible height, e.g.
            // content 900 and Height 300 give a range of 0 to 900 with a page of 300. Value is the
            // magnitude of the negative scroll offset.
            scrollVertical.Maximum = pnlInner.Height;

            scrollVertical.LargeChange = Height;
            scrollVertical.SmallChange = pnlOuter.VerticalScroll.SmallChange;

            scrollVertical.Value = Math.Abs (pnlOuter.AutoScrollPosition.Y);
            

            scrollHorizontal.Minimum = 0;
            // The horizontal range is the content width less 34, with a page of the control width.
            scrollHorizontal.Maximum = pnlInner.Width - 34;

            scrollHorizontal.LargeChange = Width;
            scrollHorizontal.SmallChange = pnlOuter.HorizontalScroll.SmallChange;

            scrollHorizontal.Value = Math.Abs (pnlOuter.AutoScrollPosition.X);

            SetEnability ();
        }
        
        // OnPaint used to track mouse scrolling
        protected override void OnPaint(PaintEventArgs e) {
            // A position that differs from prevScroll moved without ScrollChanged, so both bars
            // take its magnitude, e.g. (-40,-120) sets horizontal 40 and vertical 120.
            base.OnPaint (e);
            Point p = new Point (pnlOuter.AutoScrollPosition.X, pnlOuter.AutoScrollPosition.Y);
            if (p.X != prevScroll.X || p.Y != prevScroll.Y) {
                scrollVertical.Value = Math.Abs (p.Y);
                scrollHorizontal.Value = Math.Abs (p.X);
                prevScroll = p;
            }
        }

        /// <summary>
        /// A bar shows only when content overflows on its axis and the matching enabled flag is
        /// true. The horizontal test allows 50 pixels of padding: Width 300 with content 340 stays
        /// hidden, since 340 &lt;= 350. AutoScroll is turned on for any overflow and is not turned
        /// off here.
        /// </summary>
        private void SetEnability() {

            if (pnlInner.Height <= Height) {
                scrollVertical.Visible = false;
            } else {
                pnlOuter.AutoScroll = true;
                if(VerticalScrollEnabled) {
                    scrollVertical.Visible = true;
                } else {
                    scrollVertical.Visible = false;
                }
            }

            if (pnlInner.Width <= (Width + 50)) {
                scrollHorizontal.Visible = false;
            } else {
                pnlOuter.AutoScroll = true;
                if(HorizontalScrollEnabled) {
                    scrollHorizontal.Visible = true;
                } else {
                    scrollHorizontal.Visible = false;
                }
            }
            
            // The bars are placed along the right and bottom edges of the client area only when
            // some axis overflows.
            if (pnlInner.Height > Height || pnlInner.Width > (Width + 50)) {
                scrollVertical.Size = new Size(scrollVertical.Thickness, ClientRectangle.Height);
                scrollVertical.Location = new Point(ClientRectangle.Width - scrollVertical.Thickness, 0);
                
                scrollHorizontal.Size = new Size(ClientRectangle.Width, scrollHorizontal.Thickness);
                scrollHorizontal.Location = new Point(0, ClientRectangle.Height - scrollHorizontal.Thickness + 6);
            }
        }

        
        protected override void OnResize(EventArgs eventargs) {
            
            // Layout stays suspended until OnSizeChanged resumes it, and the reset counter arms
            // the one-time skip in pnlInnerResize.
            SuspendLayout ();
            eventsCounter = 0;
            resizeEvent = true;
            
            base.OnResize(eventargs);
            
            // pnlInner grows by 150 each way. The pnlOuter padding scales with DPI, e.g. 75 pixels
            // at a ratio of 1.5.
            pnlInner.Size = new Size(pnlInner.Width + 150, pnlInner.Height + 150);
            // Add a 50 pixels padding on the right since the vertical scroll can disappear and add horizontal scroll
            pnlOuter.Size = new Size(Width + (int) (50 * GraphicsUtils.DpiRatioX), Height);
            
            resizeEvent = false;
            SetEnability ();
        }
        
        protected override void OnSizeChanged(EventArgs e) {
            base.OnSizeChanged (e);
            // Balances the SuspendLayout in OnResize, which the base call runs first.
            ResumeLayout ();
            eventsCounter = 0;
        }
        
        /// <summary>
        /// ClearControls, RemoveControl and Contains act on pnlInner, where added children actually
        /// live; Contains hides Control.Contains.
        /// </summary>
        public void ClearControls() {
            pnlInner.Controls.Clear ();
        }

        public void RemoveControl (Control control) {
            pnlInner.Controls.Remove (control);
        }
        
        public new bool Contains (Control control) {
            return pnlInner.Contains (control);
        }
        
        public KScrollBar VerticalScrollbar {
            get { return scrollVertical; }
        }
        
        public KScrollBar HorizontalScrollbar {
            get { return scrollHorizontal; }
        }
        
        public ECustomControlSize VerticalScrollSize {
            get { return scrollVertical.CustomControlSize; }
            set { scrollVertical.CustomControlSize = value; }
        }
        
        public int VerticalScrollThickness {
            get { return scrollVertical.Thickness; }
        }

        public ECustomControlSize HorizontalScrollSize {
            get { return scrollHorizontal.CustomControlSize; }
            set { scrollHorizontal.CustomControlSize = value; }
        }
        
        public int HorizontalScrollThickness {
            get { return scrollHorizontal.Thickness; }
        }
        
        public bool VerticalScrollVisible {
            get { return scrollVertical.Visible; }
            set { scrollVertical.Visible = value; }
        }

        public bool HorizontalScrollVisible {
            get { return scrollHorizontal.Visible; }
            set { scrollHorizontal.Visible = value; }
        }

        /// <summary>
        /// eventsCounter and resizeEvent let pnlInnerResize skip one resize per OnResize;
        /// prevScroll is the last pnlOuter position synced to the bars.
        /// </summary>
        private int eventsCounter = 0;
        private bool resizeEvent = false;
        private Point prevScroll = new Point (0, 0);
    }
}
