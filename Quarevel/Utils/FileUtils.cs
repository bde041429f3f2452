using System.IO;

namespace Quarevel.Utils
{
    public static class FileUtils
    {
        public static string GetFileOnly(string fileName)
        {
            // "dir\preset.xmp" gives "preset.xmp".
            return Path.GetFileName(fileName);
        }

        public static string GetFilePath(string fileName)
        {
            // "dir\preset.xmp" gives "dir"; a root path gives null.
            return Path.GetDirectoryName(fileName);
        }
    }
}
