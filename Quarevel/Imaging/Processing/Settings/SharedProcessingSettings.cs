/*
 * Builds the five built-in presets of the photogrammetry mode: four tone mapping methods and
 * exposure fusion, each at its method's defaults and listed under one category text. It also
 * builds a parallel array of thumbnail labels whose positions match the presets.
 */
using Quarevel.Misc;

namespace Quarevel.Imaging.Processing.Settings
{
    /// <summary>
    /// The built-in presets of the photogrammetry mode: the plain defaults of each method, which
    /// keep the photos as they are, with their labels index for index.
    /// </summary>
    public static class SharedProcessingSettings
    {
        /// <summary>
        /// Returns new settings objects in a new array on each call, so a caller may change them
        /// without affecting the next caller. The order must stay in step with
        /// LabelsTextPhotogrammetry, index for index.
        /// </summary>
        public static XmpSettings[] GetPhotogrammetryBuiltinSettings(EHdrDocumentType docType)
        {
            return new XmpSettings[]
            {
                new ToneMappingSettings(EToneMappingMethod.DetailsEnhancer, XmpSettings.ESettingsType.DEFAULTS, docType,
                    new string[] { LocalText.TextBuiltinPresetsDetailsEnhancer }),
                new ToneMappingSettings(EToneMappingMethod.ContrastOptimizer, XmpSettings.ESettingsType.DEFAULTS, docType,
                    new string[] { LocalText.TextBuiltinPresetsContrastOptimizer }),
                new ToneMappingSettings(EToneMappingMethod.ToneBalancer, XmpSettings.ESettingsType.DEFAULTS, docType,
                    new string[] { LocalText.TextBuiltinPresetsToneBalancer }),
                new ToneMappingSettings(EToneMappingMethod.ToneCompressor, XmpSettings.ESettingsType.DEFAULTS, docType,
                    new string[] { LocalText.TextBuiltinPresetsToneCompressor }),
                new BlendingSettings(EBlendingType.ExposureFusion, XmpSettings.ESettingsType.DEFAULTS,
                    new string[] { LocalText.TextBuiltinPresetsExposureFusion })
            };
        }

        /// <summary>
        /// Builds a new array each time. Entry i labels entry i of
        /// GetPhotogrammetryBuiltinSettings, so adding or reordering a preset means changing both
        /// lists.
        /// </summary>
        public static string[] LabelsTextPhotogrammetry
        {
            get
            {
                return new string[]
                {
                    LocalText.TextPresetThumbnailsEnhancerDefault,
                    LocalText.TextPresetThumbnailsContrastOptimizerDefault,
                    LocalText.TextPresetThumbnailsToneBalancerDefault,
                    LocalText.TextPresetThumbnailsCompressorDefault,
                    LocalText.TextPresetThumbnailsFusionDefault
                };
            }
        }
    }
}
