using System;

namespace Quarevel.Misc.Exceptions
{
    /// <summary>
    /// Raised when a file can't be read as a preset; its message is shown to the user as it is.
    /// </summary>
    public class XmpSettingsException : Exception
    {
        public XmpSettingsException(string message)
            : base(message)
        {
        }

        public XmpSettingsException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
