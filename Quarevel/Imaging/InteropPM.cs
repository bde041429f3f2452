using System.Collections.Generic;
using Quarevel.Hdr;
using Quarevel.Misc.Exceptions;

namespace Quarevel.Imaging
{
    /// <summary>
    /// The calls into the processing library that the controls make, written in C#.
    /// </summary>
    public static class InteropPM
    {
        /// <summary>
        /// Returns the method of a preset file, or notPresetMethod when the file is not a preset;
        /// values, when given, receive the preset's values by name.
        /// </summary>
        public static int ParseXmp(string xmpFileName, int notPresetMethod, IDictionary<string, string> values)
        {
            try
            {
                return XmpPresetFile.Read(xmpFileName, values);
            }
            catch (XmpSettingsException)
            {
                return notPresetMethod;
            }
        }
    }
}
