namespace Quarevel.Misc
{
    /// <summary>
    /// The colour scheme that a skinned control draws its images and text in.
    /// </summary>
    public enum ECustomControlColorScheme
    {
        Default,
        Normal,
        Inverted,
        Dark,
        Light,
        White,
        kBright,
        kDark
    }
}
