/*
 * Holds the six values of one tone mapping method and moves them between its fields and the
 * name-to-text maps of preset files and sticky packets. Every constructor chains to the one that
 * calls SetDefault. The preset constructors then read a built-in file over those defaults through
 * LoadBuiltinPreset, picking the file by casting the preset enum to an index into the method's
 * full file list. WriteValues and ReadValues use the same six keys, which the base class relies on
 * for saving, comparing in Equals and sticky values.
 */
using System.Collections.Generic;

namespace Quarevel.Imaging.Processing.Settings
{
    /// <summary>
    /// The settings of a tone mapping method (EToneMappingMethod): strength, saturation,
    /// smoothing, gamma and the white and black clips. The built-in presets of each method are
    /// files of the BuiltinPresetFiles* lists; a built-in preset enum value is the index of its
    /// file in the method's full list.
    /// </summary>
    public class ToneMappingSettings : XmpSettings
    {
        /// <summary>
        /// Member order must match builtinPresetFilesDetailsEnhancer entry for entry, since the
        /// constructor uses the value as an index: Painterly is 7, which picks
        /// DetailsEnhancerPainterly.xmp.
        /// </summary>
        public enum EDetailsEnhancerBuiltinPreset
        {
            Natural, Vivid, Soft2, Soft3, Smooth, Smooth2, Smooth3, Painterly, Painterly2, Painterly3, Painterly4,
            Surreal, Grunge, Grunge2, Creative, Creative2, Creative3, Enhanced, BlackAndWhite, BlackAndWhite2, MonochromeArtistic
        }

        /// <summary>
        /// Kept in the order of builtinPresetFilesContrastOptimizer, so Interior (3) selects
        /// ContrastOptimizerInterior.xmp.
        /// </summary>
        public enum EContrastOptimizerBuiltinPreset
        {
            Natural, Vibrant, Enhanced, Interior, Monochrome
        }

        /// <summary>
        /// Kept in the order of builtinPresetFilesToneBalancer, for the same indexing.
        /// </summary>
        public enum EToneBalancerBuiltinPreset
        {
            Realistic, Interior, Vibrant, Monochrome
        }

        /// <summary>
        /// Kept in the order of builtinPresetFilesToneCompressor: Deep is 0 and Monochrome is 1.
        /// </summary>
        public enum EToneCompressorBuiltinPreset
        {
            Deep, Monochrome
        }

        /// <summary>
        /// The full list that EDetailsEnhancerBuiltinPreset indexes; its 21 entries line up with
        /// the 21 enum members.
        /// </summary>
        private static readonly string[] builtinPresetFilesDetailsEnhancer = new string[]
        {
            "DetailsEnhancerNatural.xmp", "DetailsEnhancerVivid.xmp", "DetailsEnhancerSoft2.xmp", "DetailsEnhancerSoft3.xmp",
            "DetailsEnhancerSmooth.xmp", "DetailsEnhancerSmooth2.xmp", "DetailsEnhancerSmooth3.xmp", "DetailsEnhancerPainterly.xmp",
            "DetailsEnhancerPainterly2.xmp", "DetailsEnhancerPainterly3.xmp", "DetailsEnhancerPainterly4.xmp", "DetailsEnhancerSurreal.xmp",
            "DetailsEnhancerGrunge.xmp", "DetailsEnhancerGrunge2.xmp", "DetailsEnhancerCreative.xmp", "DetailsEnhancerCreative2.xmp",
            "DetailsEnhancerCreative3.xmp", "DetailsEnhancerEnhanced.xmp", "DetailsEnhancerBlackAndWhite.xmp",
            "DetailsEnhancerBlackAndWhite2.xmp", "DetailsEnhancerMonochromeArtistic.xmp"
        };

        /// <summary>
        /// The first file is the natural look, which the Details Enhancer's own default item
        /// stands for.
        /// </summary>
        private static readonly string[] builtinPresetFilesDetailsEnhancerShortList = new string[]
        {
            "DetailsEnhancerNatural.xmp", "DetailsEnhancerPainterly.xmp", "DetailsEnhancerEnhanced.xmp",
            "DetailsEnhancerSmooth.xmp", "DetailsEnhancerGrunge.xmp", "DetailsEnhancerBlackAndWhite.xmp"
        };

        private static readonly string[] builtinPresetFilesContrastOptimizer = new string[]
        {
            "ContrastOptimizerNatural.xmp", "ContrastOptimizerVibrant.xmp", "ContrastOptimizerEnhanced.xmp",
            "ContrastOptimizerInterior.xmp", "ContrastOptimizerMonochrome.xmp"
        };

        /// <summary>
        /// Short lists are subsets in their own order, so a position in one is not a preset enum
        /// value. ContrastOptimizerVibrant sits at 1 in both lists, but DetailsEnhancerPainterly is
        /// 1 in its short list and 7 in the full one.
        /// </summary>
        private static readonly string[] builtinPresetFilesContrastOptimizerShortList = new string[]
        {
            "ContrastOptimizerNatural.xmp", "ContrastOptimizerVibrant.xmp"
        };

        private static readonly string[] builtinPresetFilesToneBalancer = new string[]
        {
            "ToneBalancerRealistic.xmp", "ToneBalancerInterior.xmp", "ToneBalancerVibrant.xmp", "ToneBalancerMonochrome.xmp"
        };

        private static readonly string[] builtinPresetFilesToneBalancerShortList = new string[]
        {
            "ToneBalancerRealistic.xmp"
        };

        private static readonly string[] builtinPresetFilesToneCompressor = new string[]
        {
            "ToneCompressorDeep.xmp", "ToneCompressorMonochrome.xmp"
        };

        /// <summary>
        /// All six start at the values of SetDefault; no setter here checks a range.
        /// </summary>
        private float strength;
        private float saturation;
        private float smoothing;
        private float gamma;
        private float whiteClip;
        private float blackClip;

        public ToneMappingSettings(EToneMappingMethod method)
            : this(method, ESettingsType.DEFAULTS, EHdrDocumentType.LdrToneMap, null)
        {
        }

        /// <summary>
        /// Every other constructor ends up here, so the base stores the method number and the
        /// fields reach their defaults before any preset values are laid over them.
        /// </summary>
        public ToneMappingSettings(EToneMappingMethod method, ESettingsType settingsType, EHdrDocumentType docType, string[] categories)
            : base((int)method, categories)
        {
            SetDefault();
        }

        /// <summary>
        /// Defaults come first, then the file: keys absent from the file keep their default, and
        /// the file's full path becomes InitialXmpFileName and LastFileNameLoaded. A value outside
        /// the enum's range fails on the array index.
        /// </summary>
        public ToneMappingSettings(EToneMappingMethod method, EDetailsEnhancerBuiltinPreset preset, EHdrDocumentType docType, string[] categories)
            : this(method, ESettingsType.DEFAULTS, docType, categories)
        {
            LoadBuiltinPreset(builtinPresetFilesDetailsEnhancer[(int)preset]);
        }

        public ToneMappingSettings(EToneMappingMethod method, EContrastOptimizerBuiltinPreset preset, EHdrDocumentType docType, string[] categories)
            : this(method, ESettingsType.DEFAULTS, docType, categories)
        {
            LoadBuiltinPreset(builtinPresetFilesContrastOptimizer[(int)preset]);
        }

        public ToneMappingSettings(EToneMappingMethod method, EToneBalancerBuiltinPreset preset, EHdrDocumentType docType, string[] categories)
            : this(method, ESettingsType.DEFAULTS, docType, categories)
        {
            LoadBuiltinPreset(builtinPresetFilesToneBalancer[(int)preset]);
        }

        public ToneMappingSettings(EToneMappingMethod method, EToneCompressorBuiltinPreset preset, EHdrDocumentType docType, string[] categories)
            : this(method, ESettingsType.DEFAULTS, docType, categories)
        {
            LoadBuiltinPreset(builtinPresetFilesToneCompressor[(int)preset]);
        }

        /// <summary>
        /// Returns the shared static array itself, not a copy, so a caller that writes into it
        /// changes the list for every later caller.
        /// </summary>
        public static string[] BuiltinPresetFilesDetailsEnhancerShortList
        {
            get { return builtinPresetFilesDetailsEnhancerShortList; }
        }

        public static string[] BuiltinPresetFilesContrastOptimizer
        {
            get { return builtinPresetFilesContrastOptimizer; }
        }

        public static string[] BuiltinPresetFilesContrastOptimizerShortList
        {
            get { return builtinPresetFilesContrastOptimizerShortList; }
        }

        public static string[] BuiltinPresetFilesToneBalancer
        {
            get { return builtinPresetFilesToneBalancer; }
        }

        public static string[] BuiltinPresetFilesToneBalancerShortList
        {
            get { return builtinPresetFilesToneBalancerShortList; }
        }

        public static string[] BuiltinPresetFilesToneCompressor
        {
            get { return builtinPresetFilesToneCompressor; }
        }

        /// <summary>
        /// Casts the base method number back, so new
        /// ToneMappingSettings(EToneMappingMethod.ToneBalancer).Method is ToneBalancer again.
        /// </summary>
        public EToneMappingMethod Method
        {
            get { return (EToneMappingMethod)MethodNumber; }
        }

        public float Strength
        {
            get { return strength; }
            set { strength = value; }
        }

        public float Saturation
        {
            get { return saturation; }
            set { saturation = value; }
        }

        public float Smoothing
        {
            get { return smoothing; }
            set { smoothing = value; }
        }

        public float Gamma
        {
            get { return gamma; }
            set { gamma = value; }
        }

        /// <summary>
        /// The share of the brightest pixels clipped to white, in percent.
        /// </summary>
        public float WhiteClip
        {
            get { return whiteClip; }
            set { whiteClip = value; }
        }

        /// <summary>
        /// The share of the darkest pixels clipped to black, in percent.
        /// </summary>
        public float BlackClip
        {
            get { return blackClip; }
            set { blackClip = value; }
        }

        /// <summary>
        /// True for every tone mapping method, so each one starts from its sticky values rather
        /// than from SetDefault alone.
        /// </summary>
        public override bool DefaultSticky
        {
            get { return true; }
        }

        /// <summary>
        /// Also run by XmpSettings.SetSticky before a sticky packet is read, so any value the
        /// packet lacks falls back to these.
        /// </summary>
        public override void SetDefault()
        {
            strength = 50f;
            saturation = 50f;
            smoothing = 0f;
            gamma = 1f;
            whiteClip = 0f;
            blackClip = 0f;
        }

        /// <summary>
        /// Keys are the names used in presets and sticky packets and must match ReadValues.
        /// FormatValue writes round-trip invariant text, so 0.1f is written with a dot in any
        /// culture and reads back as the same float, which keeps Equals exact.
        /// </summary>
        protected override void WriteValues(IDictionary<string, string> values)
        {
            values["Strength"] = FormatValue(strength);
            values["Saturation"] = FormatValue(saturation);
            values["Smoothing"] = FormatValue(smoothing);
            values["Gamma"] = FormatValue(gamma);
            values["WhiteClip"] = FormatValue(whiteClip);
            values["BlackClip"] = FormatValue(blackClip);
        }

        /// <summary>
        /// A missing key keeps the field's current value: a preset holding only Strength 70 yields
        /// 70, 50, 0, 1, 0, 0 after defaults. Text that is not a number throws FormatException,
        /// which GetSettingsForFile turns into XmpSettingsException.
        /// </summary>
        protected override void ReadValues(IDictionary<string, string> values)
        {
            strength = ReadValue(values, "Strength", strength);
            saturation = ReadValue(values, "Saturation", saturation);
            smoothing = ReadValue(values, "Smoothing", smoothing);
            gamma = ReadValue(values, "Gamma", gamma);
            whiteClip = ReadValue(values, "WhiteClip", whiteClip);
            blackClip = ReadValue(values, "BlackClip", blackClip);
        }
    }
}
