namespace Quarevel.Imaging.Processing.Settings
{
    /// <summary>
    /// The tone mapping methods of a single image. Their numbers share one range with
    /// EBlendingType, whose numbers start at 10, so a method number tells the two apart; 0 is no
    /// method.
    /// </summary>
    public enum EToneMappingMethod
    {
        DetailsEnhancer = 1,
        ContrastOptimizer = 2,
        ToneBalancer = 3,
        ToneCompressor = 4,
        FUSION = 5,
        FUSION_BIMEF = 6,

        DETAILS_ENHANCER = DetailsEnhancer
    }
}
