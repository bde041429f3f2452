namespace Quarevel.Misc
{
    /// <summary>
    /// The delegates of the events that the controls raise.
    /// </summary>
    public class QuarevelEvents
    {
        public delegate void SettingsChangedHandler(bool manual);

        public delegate void SettingsChangingHandler(bool manual);

        public delegate void BeforeSettingsChangedHandler(object sender, BeforeSettingsChangedEventArgs e);

        public delegate void SettingsSavedHandler(string fileName);

        public delegate void ControlScaledHandler(object sender, ControlScaledEventArgs args);
    }
}
