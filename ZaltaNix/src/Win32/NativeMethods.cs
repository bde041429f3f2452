using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZaltaNix.Win32
{
    /// <summary>
    /// What the controls ask of the window system, done with Windows Forms calls so that it works
    /// wherever Windows Forms runs.
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// The handle of the innermost visible, enabled control of this program under the mouse
        /// cursor, or IntPtr.Zero when the cursor is over none of its forms. Forms opened later
        /// are taken to lie above earlier ones.
        /// </summary>
        public static IntPtr GetWindowUnderCursor()
        {
            Point position = Control.MousePosition;

            for (int i = Application.OpenForms.Count - 1; i >= 0; i--)
            {
                Form form = Application.OpenForms[i];
                if (!form.Visible || !form.Bounds.Contains(position))
                    continue;

                Control control = form;
                Control child;
                while ((child = control.GetChildAtPoint(control.PointToClient(position),
                            GetChildAtPointSkip.Invisible | GetChildAtPointSkip.Disabled)) != null)
                    control = child;
                return control.Handle;
            }
            return IntPtr.Zero;
        }
    }
}
