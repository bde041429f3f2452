using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ZaltaNix.Win32
{
    /// <summary>
    /// Windows touch gestures for a control. The control's WndProc hands every message to
    /// HandleEvent first: it sets up the gestures on WM_GESTURENOTIFY, consumes the pan and zoom
    /// steps of WM_GESTURE and reports them as TouchPan and TouchZoom, and returns false for every
    /// other message, which then goes on to the control's base WndProc. Only Windows sends these
    /// messages; elsewhere HandleEvent returns false for all of them.
    /// </summary>
    public class TouchSupport
    {
        /// <summary>
        /// The base WndProc of the control, to which consumed set-up messages are passed on.
        /// </summary>
        public delegate void WndProcHandler(ref Message m);

        private const int WM_GESTURE = 0x0119;
        private const int WM_GESTURENOTIFY = 0x011A;
        private const int GID_ZOOM = 3;
        private const int GID_PAN = 4;
        private const int GF_BEGIN = 1;
        private const int GF_END = 4;
        private const int GC_ZOOM = 1;
        private const int GC_PAN = 1;
        private const int GC_PAN_WITH_SINGLE_FINGER_VERTICALLY = 2;
        private const int GC_PAN_WITH_SINGLE_FINGER_HORIZONTALLY = 4;
        private const int GC_PAN_WITH_GUTTER = 8;
        private const int GC_PAN_WITH_INERTIA = 0x10;

        [StructLayout(LayoutKind.Sequential)]
        private struct GESTUREINFO
        {
            public int cbSize;
            public int dwFlags;
            public int dwID;
            public IntPtr hwndTarget;
            public short x;
            public short y;
            public int dwInstanceID;
            public int dwSequenceID;
            public long ullArguments;
            public int cbExtraArgs;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct GESTURECONFIG
        {
            public int dwID;
            public int dwWant;
            public int dwBlock;
        }

        [DllImport("user32.dll")]
        private static extern bool GetGestureInfo(IntPtr hGestureInfo, ref GESTUREINFO info);

        [DllImport("user32.dll")]
        private static extern bool CloseGestureInfoHandle(IntPtr hGestureInfo);

        [DllImport("user32.dll")]
        private static extern bool SetGestureConfig(IntPtr hwnd, int reserved, int count, GESTURECONFIG[] config, int size);

        private Control control;
        private WndProcHandler baseWndProc;
        private Point lastPanPoint;
        private int lastZoomDistance;

        public event TouchPanEventHandler TouchPan;
        public event TouchZoomEventHandler TouchZoom;

        public TouchSupport(Control control, WndProcHandler baseWndProc)
        {
            this.control = control;
            this.baseWndProc = baseWndProc;
            AllowPanInertia = true;
            ConstrainPanDirection = true;
        }

        /// <summary>
        /// Whether a pan goes on gliding after the finger leaves. Applied when the next gesture
        /// starts.
        /// </summary>
        public bool AllowPanInertia { get; set; }

        /// <summary>
        /// Whether a single-finger pan keeps to the direction it started in (the Windows gutter).
        /// Applied when the next gesture starts.
        /// </summary>
        public bool ConstrainPanDirection { get; set; }

        /// <summary>
        /// Returns true when the message was a gesture message that this consumed.
        /// </summary>
        public bool HandleEvent(ref Message m)
        {
            if ((m.Msg != WM_GESTURE && m.Msg != WM_GESTURENOTIFY) || Environment.OSVersion.Platform != PlatformID.Win32NT)
                return false;

            if (m.Msg == WM_GESTURENOTIFY)
            {
                ConfigureGestures();
                baseWndProc(ref m);
                return true;
            }

            GESTUREINFO info = new GESTUREINFO();
            info.cbSize = Marshal.SizeOf(typeof(GESTUREINFO));
            if (!GetGestureInfo(m.LParam, ref info))
                return false;

            bool begin = (info.dwFlags & GF_BEGIN) != 0;
            bool end = (info.dwFlags & GF_END) != 0;
            Point p = control.PointToClient(new Point(info.x, info.y));
            // For a pan the arguments hold the distance between two fingers, for a zoom the
            // distance between the fingers now.
            int distance = (int)(info.ullArguments & 0xFFFFFFFF);

            if (info.dwID == GID_PAN)
            {
                if (begin)
                    lastPanPoint = p;
                Point offset = new Point(p.X - lastPanPoint.X, p.Y - lastPanPoint.Y);
                lastPanPoint = p;
                if (TouchPan != null)
                    TouchPan(control, new TouchPanEventArgs(p, offset, distance != 0, end));
            }
            else if (info.dwID == GID_ZOOM)
            {
                // Each step reports the ratio of the finger distance to that of the step before.
                if (!begin && TouchZoom != null)
                {
                    double factor = (distance > 0 && lastZoomDistance > 0) ? (double)distance / lastZoomDistance : 1.0;
                    TouchZoom(control, new TouchZoomEventArgs(p, factor, end));
                }
                lastZoomDistance = distance;
            }
            else
            {
                // Begin, end and other gestures go to the default handling, which frees the info.
                return false;
            }

            CloseGestureInfoHandle(m.LParam);
            m.Result = IntPtr.Zero;
            return true;
        }

        private void ConfigureGestures()
        {
            int panWant = GC_PAN | GC_PAN_WITH_SINGLE_FINGER_VERTICALLY | GC_PAN_WITH_SINGLE_FINGER_HORIZONTALLY;
            int panBlock = 0;
            if (ConstrainPanDirection)
                panWant |= GC_PAN_WITH_GUTTER;
            else
                panBlock |= GC_PAN_WITH_GUTTER;
            if (AllowPanInertia)
                panWant |= GC_PAN_WITH_INERTIA;
            else
                panBlock |= GC_PAN_WITH_INERTIA;

            GESTURECONFIG[] config = new GESTURECONFIG[2];
            config[0].dwID = GID_ZOOM;
            config[0].dwWant = GC_ZOOM;
            config[1].dwID = GID_PAN;
            config[1].dwWant = panWant;
            config[1].dwBlock = panBlock;
            SetGestureConfig(control.Handle, 0, config.Length, config, Marshal.SizeOf(typeof(GESTURECONFIG)));
        }
    }
}
