namespace Quarevel.Misc
{
    /// <summary>
    /// The size variant of a skinned control's images.
    /// </summary>
    public enum ECustomControlSize
    {
        Normal,
        Standard,
        Small,
        SmallHighlighted
    }
}
