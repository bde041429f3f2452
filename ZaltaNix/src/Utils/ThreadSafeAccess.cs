using System.Windows.Forms;

namespace ZaltaNix.Utils
{
    /// <summary>
    /// Calls on controls that may come from a thread other than the one that created them.
    /// </summary>
    public static class ThreadSafeAccess
    {
        /// <summary>
        /// Repaints the control at once, on its own thread when called from another one.
        /// </summary>
        public static void InvokeRefresh(Control control)
        {
            if (control.InvokeRequired)
                control.Invoke(new MethodInvoker(control.Refresh));
            else
                control.Refresh();
        }
    }
}
