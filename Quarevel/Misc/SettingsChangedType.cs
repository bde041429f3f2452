namespace Quarevel.Misc
{
    /// <summary>
    /// Normal is 0, so a default-initialised value means Normal.
    /// </summary>
    public enum SettingsChangedType
    {
        Normal,
        PreviousSettings
    }
}
