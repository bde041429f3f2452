using System;
using System.Diagnostics;
using System.Globalization;

namespace Quarevel.Utils
{
    public static class MiscUtils
    {
        public static bool StringIsSet(string s)
        {
            // Null, empty and whitespace-only strings all count as not set.
            return s != null && s.Trim().Length > 0;
        }

        public static void TraceMsg(string format, params object[] args)
        {
            // With no arguments, the text is written unformatted, so braces need no escaping. With
            // arguments, a lone brace throws FormatException.
            Trace.WriteLine(args.Length == 0 ? format : string.Format(format, args));
        }

        public static void TraceInDebugForm(string format, params object[] args)
        {
            TraceMsg(format, args);
        }

        /// <summary>
        /// The EV step of a spacing entry: "1/3" gives 0.333, "2" gives 2, "+1.5 EV" gives 1.5,
        /// "1 1/3 EV" gives 1.333.
        /// </summary>
        public static float DetermineValueEV(string text)
        {
            // Only uppercase "EV" is removed; "ev" stays and makes float.Parse throw.
            string value = text.Replace("EV", "").Trim();
            int slash = value.IndexOf('/');
            int space = value.LastIndexOf(' ');
            // A space before the slash marks a mixed number such as "1 1/3": whole 1, part 0.333.
            if (space > 0 && slash > space)
            {
                // A whole number before the fraction carries the sign: "-1 1/2" gives -1.5.
                float whole = float.Parse(value.Substring(0, space), CultureInfo.InvariantCulture);
                float part = DetermineValueEV(value.Substring(space + 1));
                return value.StartsWith("-") ? whole - part : whole + part;
            }
            // This is float division, so "1/0" gives infinity, not an exception.
            if (slash > 0)
                return float.Parse(value.Substring(0, slash), CultureInfo.InvariantCulture)
                    / float.Parse(value.Substring(slash + 1), CultureInfo.InvariantCulture);
            return float.Parse(value, CultureInfo.InvariantCulture);
        }

        public static unsafe void memcpy(IntPtr dest, IntPtr src, UIntPtr count)
        {
            // The arguments are in C order, destination first, while Buffer.MemoryCopy takes the
            // source first. Count also serves as the destination size.
            Buffer.MemoryCopy(src.ToPointer(), dest.ToPointer(), (long)count.ToUInt64(), (long)count.ToUInt64());
        }

        /// <summary>
        /// The file dialog filter of the image files that the library reads.
        /// </summary>
        public static string GetImagesFiterString()
        {
            // Label|patterns pairs, with the patterns of one pair separated by semicolons.
            return "Image files (*.jpg;*.jpeg;*.png;*.tif;*.tiff;*.bmp)|*.jpg;*.jpeg;*.png;*.tif;*.tiff;*.bmp|All files (*.*)|*.*";
        }
    }
}
