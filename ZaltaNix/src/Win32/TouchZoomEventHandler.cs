namespace ZaltaNix.Win32
{
    /// <summary>
    /// Handles a zoom gesture step reported by TouchSupport.TouchZoom.
    /// </summary>
    public delegate void TouchZoomEventHandler(object sender, TouchZoomEventArgs args);
}
