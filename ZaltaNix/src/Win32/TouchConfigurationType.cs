namespace ZaltaNix.Win32
{
    /// <summary>
    /// The gestures that a touch configuration turns on or off.
    /// </summary>
    public enum TouchConfigurationType
    {
        Zoom,
        Pan,
        Rotate
    }
}
