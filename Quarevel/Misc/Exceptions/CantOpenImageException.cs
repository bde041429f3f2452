using System;

namespace Quarevel.Misc.Exceptions
{
    /// <summary>
    /// A photo file that is missing or that can't be read as an image.
    /// </summary>
    public class CantOpenImageException : Exception
    {
        public string FileName { get; private set; }

        public CantOpenImageException(string fileName, string reason)
            : this(fileName, reason, null)
        {
        }

        public CantOpenImageException(string fileName, string reason, Exception innerException)
            : base(string.Format("Can't open the image {0}: {1}", fileName, reason), innerException)
        {
            FileName = fileName;
        }
    }
}
