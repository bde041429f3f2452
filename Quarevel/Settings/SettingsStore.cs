using Microsoft.Win32;

namespace Quarevel.Settings
{
    /// <summary>
    /// Reads and writes the named values of the settings under HKEY_CURRENT_USER\Software\Quarevel.
    /// </summary>
    public static class SettingsStore
    {
        private const string KeyPath = @"Software\Quarevel";

        public static object GetValue(string name, object defaultValue)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath))
            {
                // A missing key or name gives back defaultValue; a read never creates the key.
                return key == null ? defaultValue : key.GetValue(name, defaultValue);
            }
        }

        public static void SetValue(string name, object value)
        {
            // CreateSubKey creates the key on first write and opens it writable. The value's .NET
            // type sets the registry kind, e.g. int gives DWORD.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                key.SetValue(name, value);
            }
        }
    }
}
