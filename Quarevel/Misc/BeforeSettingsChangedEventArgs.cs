using System.ComponentModel;

namespace Quarevel.Misc
{
    /// <summary>
    /// Raised before new settings are applied; a handler sets Cancel to keep the current ones.
    /// </summary>
    public class BeforeSettingsChangedEventArgs : CancelEventArgs
    {
        public SettingsChangedType EventType { get; set; }
    }
}
