/*
 * Supplies every text that the controls show as a read-only property that returns a fixed English
 * literal, and reports whether the user interface's culture is English. The literals are not
 * looked up per culture, so each text reads the same whatever IsDefaultLanguage says. A few texts
 * pack several names into one string separated by ':', and others are composite format strings
 * whose {0} and {1} take the first and second arguments given to string.Format.
 */
using System.Globalization;

namespace Quarevel.Misc
{
    /// <summary>
    /// The texts that the controls show, in English.
    /// </summary>
    public static class LocalText
    {
        /// <summary>
        /// True when the texts are those of the user interface's own language.
        /// </summary>
        public static bool IsDefaultLanguage
        {
            // Compares only the two-letter language code, so any English culture counts: "en-GB"
            // and "en-US" both give "en" and true, "de-DE" gives "de" and false, and the invariant
            // culture's code "iv" also gives false.
            get { return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "en"; }
        }

        /// <summary>
        /// Every getter here returns its literal and nothing else, so reading a property has no
        /// side effects and gives the same text on each read.
        /// </summary>
        public static string TextAllPresets { get { return "All presets"; } }
        public static string TextBatchPreviousSessionItem { get { return "Preset of the previous session"; } }
        public static string TextBatchSelectOnePresetItem { get { return "Select one preset"; } }
        /// <summary>
        /// Four preset names in one string separated by ':'; none of the names holds a colon, so
        /// splitting on ':' gives exactly these four, in this order.
        /// </summary>
        public static string TextBuiltinPresetNamesAdjust { get { return "Monochrome:Monochrome 2:Monochrome 3:Monochrome Natural"; } }
        /// <summary>
        /// Five names separated by ':', each already carrying the "Contrast Optimizer" prefix in
        /// full.
        /// </summary>
        public static string TextBuiltinPresetNamesContrastOptimizer { get { return "Contrast Optimizer Natural:Contrast Optimizer Vibrant:Contrast Optimizer Enhanced:Contrast Optimizer Interior:Contrast Optimizer Monochrome"; } }
        /// <summary>
        /// Six names separated by ':'; unlike the neighbouring lists these carry no prefix naming
        /// their method.
        /// </summary>
        public static string TextBuiltinPresetNamesDetailsEnhancer { get { return "Natural:Painterly:Enhanced:Smooth:Grunge:Black and White"; } }
        /// <summary>
        /// Four names separated by ':', each starting with "Tone Balancer".
        /// </summary>
        public static string TextBuiltinPresetNamesToneBalancer { get { return "Tone Balancer Realistic:Tone Balancer Interior:Tone Balancer Vibrant:Tone Balancer Monochrome"; } }
        /// <summary>
        /// Only two names separated by ':', so a split gives two entries.
        /// </summary>
        public static string TextBuiltinPresetNamesToneCompressor { get { return "Tone Compressor Deep:Tone Compressor Monochrome"; } }
        /// <summary>
        /// From here on each category text is a single name, with no ':' separators.
        /// </summary>
        public static string TextBuiltinPresetsArchitecture { get { return "Architecture"; } }
        public static string TextBuiltinPresetsArtistic { get { return "Artistic"; } }
        public static string TextBuiltinPresetsBlackAndWhite { get { return "Black and white"; } }
        public static string TextBuiltinPresetsContrastOptimizer { get { return "Contrast Optimizer"; } }
        public static string TextBuiltinPresetsDetailsEnhancer { get { return "Details Enhancer"; } }
        public static string TextBuiltinPresetsExposureFusion { get { return "Exposure Fusion"; } }
        public static string TextBuiltinPresetsFavorite { get { return "Favorites"; } }
        public static string TextBuiltinPresetsRealistic { get { return "Realistic"; } }
        public static string TextBuiltinPresetsShortList { get { return "Short list"; } }
        public static string TextBuiltinPresetsToneBalancer { get { return "Tone Balancer"; } }
        public static string TextBuiltinPresetsToneCompressor { get { return "Tone Compressor"; } }
        /// <summary>
        /// A full sentence with no placeholders, so it is used as it stands.
        /// </summary>
        public static string TextEntryEVFormMissingMetadata { get { return "The exposure information is missing from the photos. Choose the exposure values below."; } }
        /// <summary>
        /// Just the abbreviation, with no space or number around it.
        /// </summary>
        public static string TextEntryEVFormMissingMetadataAbreviationOfSecond { get { return "s"; } }
        public static string TextEntryEVFormMissingMetadataEstimationInfo { get { return "If the exposures differ, the values were estimated from the photos."; } }
        public static string TextExportDefaultProgram { get { return "Default Viewer"; } }
        public static string TextLabelReadFromExif { get { return "Exposure"; } }
        public static string TextMergeCancelToLoadSingle { get { return "Cancel to load a single photo."; } }
        public static string TextMergeLoadsPhotoBelow { get { return "Merging loads the photos checked below."; } }
        public static string TextMergeRequiresAtLeast2Photos { get { return "Merging requires at least 2 photos."; } }
        /// <summary>
        /// The \" escapes put real quote marks into the text; formatting it with the argument Sky
        /// gives: Delete the preset "Sky"?
        /// </summary>
        public static string TextMsgDeletePreset { get { return "Delete the preset \"{0}\"?"; } }
        /// <summary>
        /// Takes one argument in {0}, quoted in the same way as the text above.
        /// </summary>
        public static string TextMsgErrDeletePreset { get { return "The preset \"{0}\" could not be deleted."; } }
        public static string TextMsgErrDeletePresetFolderDoesntExist { get { return "The presets folder does not exist."; } }
        /// <summary>
        /// Ends with a colon and a space and has no placeholder, so any text joined after it
        /// follows on directly.
        /// </summary>
        public static string TextMsgErrLoad { get { return "The photos could not be loaded: "; } }
        /// <summary>
        /// Its one placeholder {0} sits inside quote marks, so formatting it with photo.txt gives:
        /// The file "photo.txt" can't be read as a preset.
        /// </summary>
        public static string TextMsgErrNotAPreset { get { return "The file \"{0}\" can't be read as a preset."; } }
        public static string TextMsgErrorFusionPreset { get { return "This preset is for Exposure Fusion and can't be used here."; } }
        /// <summary>
        /// Ten words separated by ':' whose position matches the number they name: a split on ':'
        /// puts "no" at index 0, "one" at index 1 and "nine" at index 9.
        /// </summary>
        public static string TextNumberWords { get { return "no:one:two:three:four:five:six:seven:eight:nine"; } }
        public static string TextPresetThumbnailsCompressorDeep { get { return "Deep"; } }
        public static string TextPresetThumbnailsCompressorDefault { get { return "Tone Compressor"; } }
        public static string TextPresetThumbnailsCompressorMonochromePhotographic { get { return "Monochrome Photographic"; } }
        public static string TextPresetThumbnailsContrastOptimizerDefault { get { return "Contrast Optimizer"; } }
        public static string TextPresetThumbnailsEnhancerBlackAndWhite { get { return "Black and White"; } }
        public static string TextPresetThumbnailsEnhancerBlackAndWhite2 { get { return "Black and White 2"; } }
        public static string TextPresetThumbnailsEnhancerCreative { get { return "Creative"; } }
        public static string TextPresetThumbnailsEnhancerCreative2 { get { return "Creative 2"; } }
        public static string TextPresetThumbnailsEnhancerCreative3 { get { return "Creative 3"; } }
        public static string TextPresetThumbnailsEnhancerDefault { get { return "Details Enhancer"; } }
        public static string TextPresetThumbnailsEnhancerEnhanced { get { return "Enhanced"; } }
        public static string TextPresetThumbnailsEnhancerGrunge { get { return "Grunge"; } }
        public static string TextPresetThumbnailsEnhancerGrunge2 { get { return "Grunge 2"; } }
        public static string TextPresetThumbnailsEnhancerMonochromeArtistic { get { return "Monochrome Artistic"; } }
        public static string TextPresetThumbnailsEnhancerPainterly { get { return "Painterly"; } }
        public static string TextPresetThumbnailsEnhancerPainterly2 { get { return "Painterly 2"; } }
        public static string TextPresetThumbnailsEnhancerPainterly3 { get { return "Painterly 3"; } }
        public static string TextPresetThumbnailsEnhancerPainterly4 { get { return "Painterly 4"; } }
        public static string TextPresetThumbnailsEnhancerPainterly5 { get { return "Painterly 5"; } }
        public static string TextPresetThumbnailsEnhancerSmooth { get { return "Smooth"; } }
        public static string TextPresetThumbnailsEnhancerSmooth2 { get { return "Smooth 2"; } }
        public static string TextPresetThumbnailsEnhancerSmooth3 { get { return "Smooth 3"; } }
        public static string TextPresetThumbnailsEnhancerSoft { get { return "Soft"; } }
        public static string TextPresetThumbnailsEnhancerSoft2 { get { return "Soft 2"; } }
        public static string TextPresetThumbnailsEnhancerSoft3 { get { return "Soft 3"; } }
        public static string TextPresetThumbnailsEnhancerSoft4 { get { return "Soft 4"; } }
        public static string TextPresetThumbnailsEnhancerSurreal { get { return "Surreal"; } }
        public static string TextPresetThumbnailsEnhancerSurreal2 { get { return "Surreal 2"; } }
        /// <summary>
        /// Labels of single presets, one name each with no separators or placeholders.
        /// </summary>
        public static string TextPresetThumbnailsFusionAuto { get { return "Fusion Auto"; } }
        public static string TextPresetThumbnailsFusionDefault { get { return "Exposure Fusion"; } }
        public static string TextPresetThumbnailsFusionMonochromeNatural { get { return "Monochrome Natural"; } }
        public static string TextPresetThumbnailsOptimizerBlackAndWhite3 { get { return "Black and White 3"; } }
        public static string TextPresetThumbnailsOptimizerEnhanced2 { get { return "Enhanced 2"; } }
        public static string TextPresetThumbnailsOptimizerVibrant { get { return "Vibrant"; } }
        public static string TextPresetThumbnailsRealisticDefault { get { return "Realistic"; } }
        public static string TextPresetThumbnailsRealisticInterior2 { get { return "Interior 2"; } }
        public static string TextPresetThumbnailsRealisticInterior3 { get { return "Interior 3"; } }
        /// <summary>
        /// The leading and trailing spaces are part of the text and pad it on both sides.
        /// </summary>
        public static string TextPresetThumbnailsTabMyPresets { get { return " My presets "; } }
        public static string TextPresetThumbnailsToneBalancerDefault { get { return "Tone Balancer"; } }
        public static string TextPresetThumbnailsToneBalancerInterior4 { get { return "Interior 4"; } }
        public static string TextPresetThumbnailsToneBalancerRealistic2 { get { return "Realistic 2"; } }
        public static string TextPresetThumbnailsToneBalancerRealisticBW { get { return "Realistic Black and White"; } }
        public static string TextPresetThumbnailsToneBalancerVibrant2 { get { return "Vibrant 2"; } }
        /// <summary>
        /// {0} and {1} are printed around an "x", so the arguments 1920 and 1080 give "Custom size
        /// (1920 x 1080)".
        /// </summary>
        public static string TextResizeOptionCustom { get { return "Custom size ({0} x {1})"; } }
        /// <summary>
        /// Has no placeholders, unlike the other resize texts, so it needs no arguments.
        /// </summary>
        public static string TextResizeOptionCustomNoSizeSpecified { get { return "Custom size..."; } }
        /// <summary>
        /// Takes the same two arguments as the custom size text, shown in the same "a x b" form.
        /// </summary>
        public static string TextResizeOptionHalfSize { get { return "Half size ({0} x {1})"; } }
        public static string TextResizeOptionKeepOriginal { get { return "Original size ({0} x {1})"; } }
        public static string TextResizeOptionLowRes1024 { get { return "Low resolution ({0} x {1})"; } }
        public static string TextResizeOptionLowRes800 { get { return "Low resolution ({0} x {1})"; } }
        /// <summary>
        /// Each tooltip names its setting first and then says what it does, after a colon.
        /// </summary>
        public static string TextToolTipAdjustAccentuation { get { return "Accentuation: how strongly the local contrast is accentuated."; } }
        public static string TextToolTipAdjustBlackClip { get { return "Black clip: the share of the darkest pixels that are clipped to black."; } }
        public static string TextToolTipAdjustBlendingPoint { get { return "Blending point: which exposures weigh most in the blend."; } }
        public static string TextToolTipAdjustShadows { get { return "Shadows: lightens or darkens the shadows."; } }
        public static string TextToolTipAdjustSharpness { get { return "Sharpness: the sharpening of details."; } }
        public static string TextToolTipAdjustWhiteClip { get { return "White clip: the share of the brightest pixels that are clipped to white."; } }
        public static string TextTxtAve { get { return "Average"; } }
        /// <summary>
        /// Takes the lowest and highest allowed values in {0} and {1}: the arguments 2000 and 50000
        /// give "between 2000 and 50000".
        /// </summary>
        public static string TextWhiteBalanceTempCantParse { get { return "The temperature must be a number between {0} and {1}."; } }
        /// <summary>
        /// {0} appears twice and {1} once: the arguments 50000 and 60000 give "can't be above
        /// 50000: 60000 was set to 50000."
        /// </summary>
        public static string TextWhiteBalanceTempTooHigh { get { return "The temperature can't be above {0}: {1} was set to {0}."; } }
        /// <summary>
        /// Uses the same placeholder pattern as the text above, with the lower limit in {0}.
        /// </summary>
        public static string TextWhiteBalanceTempTooLow { get { return "The temperature can't be below {0}: {1} was set to {0}."; } }
        /// <summary>
        /// A full sentence with no placeholders.
        /// </summary>
        public static string TooltipChkPano { get { return "Check for a 360-degree panorama, so that its left and right edges are blended together."; } }
    }
}
