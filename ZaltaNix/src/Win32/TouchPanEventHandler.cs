namespace ZaltaNix.Win32
{
    /// <summary>
    /// Handles a pan gesture step reported by TouchSupport.TouchPan.
    /// </summary>
    public delegate void TouchPanEventHandler(object sender, TouchPanEventArgs args);
}
