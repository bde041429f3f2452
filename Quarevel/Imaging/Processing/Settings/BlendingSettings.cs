/*
 * Holds the seven Adjust values of one blending method and maps them to and from named string
 * entries for the XmpSettings base. Every constructor chains into the four-argument one, which
 * hands the blending type as an int and the categories to the base and then zeroes the values. The
 * preset constructors then load a built-in preset file over those zeroed values, picking the file
 * by using the preset enum value as an index into one of the two static file arrays. WriteValues
 * and ReadValues use the same seven keys, so a saved setting reads back into the same field.
 */
using System.Collections.Generic;

namespace Quarevel.Imaging.Processing.Settings
{
    /// <summary>
    /// The settings of a blending method (EBlendingType): the seven Adjust values that
    /// AdjustSlidersControl edits. The built-in presets are files of BuiltinPresetFilesAdjust and
    /// builtinPresetFilesRealistic; a built-in preset enum value is the index of its file there.
    /// </summary>
    public class BlendingSettings : XmpSettings
    {
        /// <summary>
        /// Each value is an index into builtinPresetFilesAdjust: Monochrome is 0 and loads
        /// "ExposureFusionMonochrome.xmp", and MonochromeNatural is 3 and loads
        /// "ExposureFusionMonochromeNatural.xmp". A new value needs its file at the same position,
        /// or the preset constructor throws IndexOutOfRangeException.
        /// </summary>
        public enum EFusionAdjustBuiltinPreset
        {
            Monochrome, Monochrome2, Monochrome3, MonochromeNatural
        }

        /// <summary>
        /// Indexes builtinPresetFilesRealistic in the same way: Architecture is 0 and loads
        /// "RealisticArchitecture.xmp".
        /// </summary>
        public enum EFusionRealisticBuiltinPreset
        {
            Architecture
        }

        /// <summary>
        /// The order of this array must follow EFusionAdjustBuiltinPreset.
        /// </summary>
        private static readonly string[] builtinPresetFilesAdjust = new string[]
        {
            "ExposureFusionMonochrome.xmp", "ExposureFusionMonochrome2.xmp", "ExposureFusionMonochrome3.xmp",
            "ExposureFusionMonochromeNatural.xmp"
        };

        private static readonly string[] builtinPresetFilesRealistic = new string[]
        {
            "RealisticArchitecture.xmp"
        };

        private float adjustBlendingPoint;
        private float adjustAccentuation;
        private float adjustShadows;
        private float adjustWhiteClip;
        private float adjustBlackClip;
        private float adjustSharpness;
        private bool adjustIs360;

        public BlendingSettings(EBlendingType type)
            : this(type, ESettingsType.DEFAULTS, null)
        {
        }

        public BlendingSettings(EBlendingType type, string[] categories)
            : this(type, ESettingsType.DEFAULTS, categories)
        {
        }

        public BlendingSettings(EBlendingType type, ESettingsType settingsType)
            : this(type, settingsType, null)
        {
        }

        /// <summary>
        /// Every other constructor ends up here. SetDefault runs after the base constructor, so all
        /// seven fields are zero or false before any preset is loaded.
        /// </summary>
        public BlendingSettings(EBlendingType type, ESettingsType settingsType, string[] categories)
            : base((int)type, categories)
        {
            SetDefault();
        }

        public BlendingSettings(EBlendingType type, EFusionAdjustBuiltinPreset preset, string[] categories)
            : this(type, ESettingsType.DEFAULTS, categories)
        {
            // This runs after the chained constructor's SetDefault, so the preset file's values
            // are applied on top of zeroed fields.
            LoadBuiltinPreset(builtinPresetFilesAdjust[(int)preset]);
        }

        public BlendingSettings(EBlendingType type, EFusionRealisticBuiltinPreset preset, string[] categories)
            : this(type, ESettingsType.DEFAULTS, categories)
        {
            LoadBuiltinPreset(builtinPresetFilesRealistic[(int)preset]);
        }

        /// <summary>
        /// Returns the static array itself, not a copy, in the order of EFusionAdjustBuiltinPreset.
        /// </summary>
        public static string[] BuiltinPresetFilesAdjust
        {
            get { return builtinPresetFilesAdjust; }
        }

        /// <summary>
        /// Which exposures weigh most in the blend, -10 to 10.
        /// </summary>
        public float AdjustBlendingPoint
        {
            get { return adjustBlendingPoint; }
            set { adjustBlendingPoint = value; }
        }

        /// <summary>
        /// The local contrast, -10 to 10.
        /// </summary>
        public float AdjustAccentuation
        {
            get { return adjustAccentuation; }
            set { adjustAccentuation = value; }
        }

        public float AdjustShadows
        {
            get { return adjustShadows; }
            set { adjustShadows = value; }
        }

        public float AdjustWhiteClip
        {
            get { return adjustWhiteClip; }
            set { adjustWhiteClip = value; }
        }

        public float AdjustBlackClip
        {
            get { return adjustBlackClip; }
            set { adjustBlackClip = value; }
        }

        public float AdjustSharpness
        {
            get { return adjustSharpness; }
            set { adjustSharpness = value; }
        }

        /// <summary>
        /// The photos are a 360-degree panorama, whose left and right edges are blended together.
        /// </summary>
        public bool AdjustIs360
        {
            get { return adjustIs360; }
            set { adjustIs360 = value; }
        }

        public override bool DefaultSticky
        {
            get { return false; }
        }

        /// <summary>
        /// All six float values go to 0 and the 360 flag goes to false. For the two documented
        /// ranges of -10 to 10, 0 is the middle value.
        /// </summary>
        public override void SetDefault()
        {
            adjustBlendingPoint = 0f;
            adjustAccentuation = 0f;
            adjustShadows = 0f;
            adjustWhiteClip = 0f;
            adjustBlackClip = 0f;
            adjustSharpness = 0f;
            adjustIs360 = false;
        }

        /// <summary>
        /// These keys must match the ones ReadValues looks up. A key renamed on only one side would
        /// leave its value unread when settings are loaded.
        /// </summary>
        protected override void WriteValues(IDictionary<string, string> values)
        {
            values["AdjustBlendingPoint"] = FormatValue(adjustBlendingPoint);
            values["AdjustAccentuation"] = FormatValue(adjustAccentuation);
            values["AdjustShadows"] = FormatValue(adjustShadows);
            values["AdjustWhiteClip"] = FormatValue(adjustWhiteClip);
            values["AdjustBlackClip"] = FormatValue(adjustBlackClip);
            values["AdjustSharpness"] = FormatValue(adjustSharpness);
            values["AdjustIs360"] = FormatValue(adjustIs360);
        }

        /// <summary>
        /// Uses the same seven keys as WriteValues. Each lookup passes the field's current value
        /// along with its key.
        /// </summary>
        protected override void ReadValues(IDictionary<string, string> values)
        {
            adjustBlendingPoint = ReadValue(values, "AdjustBlendingPoint", adjustBlendingPoint);
            adjustAccentuation = ReadValue(values, "AdjustAccentuation", adjustAccentuation);
            adjustShadows = ReadValue(values, "AdjustShadows", adjustShadows);
            adjustWhiteClip = ReadValue(values, "AdjustWhiteClip", adjustWhiteClip);
            adjustBlackClip = ReadValue(values, "AdjustBlackClip", adjustBlackClip);
            adjustSharpness = ReadValue(values, "AdjustSharpness", adjustSharpness);
            adjustIs360 = ReadValue(values, "AdjustIs360", adjustIs360);
        }
    }
}
