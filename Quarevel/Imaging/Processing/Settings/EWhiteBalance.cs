namespace Quarevel.Imaging.Processing.Settings
{
    /// <summary>
    /// How the white balance of a photo is set. The int values are the sentinels that the
    /// white balance panel keeps in its temperature: 0 for automatic, -1 for neutral, and
    /// -2 for a temperature, whose kelvin value is held beside it. None of them is positive, so
    /// none shows as a temperature.
    /// </summary>
    public enum EWhiteBalance
    {
        Automatic = 0,
        Neutral = -1,
        Temperature = -2
    }
}
