namespace ZaltaNix
{
    /// <summary>
    /// The direction in which a KScrollBar runs.
    /// </summary>
    public enum EScrollbarOrientation
    {
        Vertical,
        Horizontal
    }
}
