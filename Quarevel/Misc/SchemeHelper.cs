using System.Drawing;

namespace Quarevel.Misc
{
    /// <summary>
    /// Colours that follow the skin the user chose (light or dark).
    /// </summary>
    public static class SchemeHelper
    {
        /// <summary>
        /// The colour of ordinary text: dark on the light skin, light on the dark skin.
        /// </summary>
        public static Color StandardForeColor
        {
            get { return RegistryAccess.UseLightUISkin ? QuarevelConstants.ColorForeDark : QuarevelConstants.ColorForeLight; }
        }
    }
}
