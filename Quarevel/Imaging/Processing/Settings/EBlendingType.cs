namespace Quarevel.Imaging.Processing.Settings
{
    /// <summary>
    /// The blending methods of bracketed photos. They are numbered from ExposureFusion (10) upward,
    /// after the numbers of EToneMappingMethod, so every method number of 10 and above is a
    /// blending one, which needs more than one photo.
    /// </summary>
    public enum EBlendingType
    {
        ExposureFusion = 10,
        RealisticType3 = 11,
        /// <summary>The automatic fusion ("Fusion Auto").</summary>
        FUSION_REALISTIC_STRONG = 12,
        /// <summary>The weighted average of the photos.</summary>
        FUSION_NATURAL_SUBTLE = 14,

        EXPOSURE_FUSION = ExposureFusion,
        FUSION_MOSTLYUSED_SUBTLE = ExposureFusion,
        FUSION_MOSTLYUSED_STRONG = RealisticType3
    }
}
