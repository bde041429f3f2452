/*
 * Supplies the fixed colours of the dark and light skins and the extension and search pattern of
 * preset files, each read through a static property. Each getter builds its value again on every
 * read rather than keeping it in a field.
 */
using System.Drawing;

namespace Quarevel.Misc
{
    /// <summary>
    /// The colours of the dark and light skins and the preset file names.
    /// </summary>
    public static class QuarevelConstants
    {
        /// <summary>
        /// Color.FromArgb with three arguments gives an opaque colour from red, green and blue.
        /// </summary>
        public static Color ColorBackDark { get { return Color.FromArgb(45, 45, 48); } }
        public static Color ColorBackDarkList { get { return Color.FromArgb(37, 37, 40); } }
        public static Color ColorBackPanelLight { get { return Color.FromArgb(230, 230, 232); } }
        public static Color ColorBackTextBoxDark { get { return Color.FromArgb(62, 62, 66); } }
        public static Color ColorForeDark { get { return Color.FromArgb(30, 30, 30); } }
        public static Color ColorForeDarkDisabled { get { return Color.FromArgb(150, 150, 150); } }
        public static Color ColorForeLight { get { return Color.FromArgb(240, 240, 240); } }
        public static Color ColorForeLight2 { get { return Color.FromArgb(120, 120, 124); } }
        public static Color ColorForeLight3 { get { return Color.FromArgb(200, 200, 204); } }
        public static Color ColorForeLightActionButtons { get { return Color.White; } }

        /// <summary>
        /// Has no leading dot, whereas the search pattern below includes one.
        /// </summary>
        public static string XmpDefaultExtension { get { return "xmp"; } }
        /// <summary>
        /// Builds a new one-item array on every read, so a caller that changes it leaves other
        /// callers' arrays untouched.
        /// </summary>
        public static string[] XmpExtensions { get { return new[] { "xmp" }; } }
        /// <summary>
        /// A wildcard pattern that matches names ending in ".xmp", the same extension as above.
        /// </summary>
        public static string XmpSearchFilter { get { return "*.xmp"; } }
    }
}
