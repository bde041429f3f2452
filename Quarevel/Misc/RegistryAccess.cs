using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Quarevel.Settings;

namespace Quarevel.Misc
{
    /// <summary>
    /// The settings of the controls, kept by SettingsStore so that they survive a restart, and the
    /// facts of the machine that the controls ask for.
    /// </summary>
    public static class RegistryAccess
    {
        private static bool GetBool(string name)
        {
            return GetInt(name, 0) != 0;
        }

        private static int GetInt(string name, int defaultValue)
        {
            int value;
            return int.TryParse(Convert.ToString(SettingsStore.GetValue(name, defaultValue)), out value) ? value : defaultValue;
        }

        private static string GetString(string name, string defaultValue)
        {
            return SettingsStore.GetValue(name, defaultValue) as string ?? defaultValue;
        }

        public static bool UseLightUISkin
        {
            get { return GetBool("UseLightUISkin"); }
        }

        public static bool SaveSettingsWithImage
        {
            get { return GetBool("SaveSettingsWithImage"); }
            set { SettingsStore.SetValue("SaveSettingsWithImage", value ? 1 : 0); }
        }

        public static bool UseMemoryManager
        {
            get { return GetBool("UseMemoryManager"); }
        }

        public static bool UsePreviousSettings
        {
            get { return GetBool("UsePreviousSettings"); }
        }

        public static bool IsPhotogrammetryMode
        {
            get { return GetBool("PhotogrammetryMode"); }
        }

        public static bool IsRealEstateMode
        {
            get { return GetBool("RealEstateMode"); }
        }

        /// <summary>
        /// The file name (or built-in name) of the preset that the last processing used.
        /// </summary>
        public static string LastSettingsUsed
        {
            get { return GetString("LastSettingsUsed", ""); }
        }

        public static string LastOpenDirectoryForPresets
        {
            get { return GetString("LastOpenDirectoryForPresets", XmpSettingsPath); }
            set { SettingsStore.SetValue("LastOpenDirectoryForPresets", value); }
        }

        /// <summary>
        /// The favourite presets are stored as one list of names separated by ';'.
        /// </summary>
        public static bool IsFavoritePreset(string presetName)
        {
            return Array.IndexOf(GetString("FavoritePresets", "").Split(';'), presetName) >= 0;
        }

        /// <summary>
        /// The built-in presets ship in the folder Presets beside the library.
        /// </summary>
        public static string BuiltinSettingsPath
        {
            get { return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Presets"); }
        }

        /// <summary>
        /// The user's presets, with one level of sub-folders as categories; created when missing.
        /// It ends with a separator, as PresetControl.CheckFileMenuItem takes the file name after it.
        /// </summary>
        public static string XmpSettingsPath
        {
            get
            {
                string path = GetString("XmpSettingsPath",
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Quarevel", "Presets") + Path.DirectorySeparatorChar);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static bool IsXpOrLower
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major < 6; }
        }

        public static bool IsPlatform64Bits
        {
            get { return IntPtr.Size == 8; }
        }

        public static bool IsMachine64Bits
        {
            get { return Environment.Is64BitOperatingSystem; }
        }

        public static string ProgramFilesPathFor64Bits
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86); }
        }

        public static bool ExportEnabled
        {
            get { return GetBool("ExportEnabled"); }
            set { SettingsStore.SetValue("ExportEnabled", value ? 1 : 0); }
        }

        public static int ExportProgramsIndex
        {
            get { return GetInt("ExportProgramsIndex", 0); }
            set { SettingsStore.SetValue("ExportProgramsIndex", value); }
        }

        public static string ExportProgramsListString
        {
            get { return GetString("ExportProgramsList", ""); }
            set { SettingsStore.SetValue("ExportProgramsList", value); }
        }

        /// <summary>
        /// The programs that the system's uninstall list names, with the executable of their icon.
        /// </summary>
        public static ApplicationItem[] GetInstalledApplications()
        {
            List<ApplicationItem> items = new List<ApplicationItem>();
            using (RegistryKey uninstall = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall"))
            {
                if (uninstall == null)
                    return items.ToArray();
                foreach (string name in uninstall.GetSubKeyNames())
                {
                    using (RegistryKey app = uninstall.OpenSubKey(name))
                    {
                        string displayName = app == null ? null : app.GetValue("DisplayName") as string;
                        string icon = app == null ? null : app.GetValue("DisplayIcon") as string;
                        if (displayName != null && icon != null)
                            items.Add(new ApplicationItem(icon.Split(',')[0].Trim('"'), displayName));
                    }
                }
            }
            return items.ToArray();
        }

        public static int ResizeSizeSelectedIndex
        {
            get { return GetInt("ResizeSizeSelectedIndex", 0); }
            set { SettingsStore.SetValue("ResizeSizeSelectedIndex", value); }
        }

        /// <summary>
        /// Stored as "width,height"; empty until a custom size is chosen.
        /// </summary>
        public static Size ResizeSizeCustomSize
        {
            get
            {
                string[] parts = GetString("ResizeSizeCustomSize", "0,0").Split(',');
                int width, height;
                if (parts.Length == 2 && int.TryParse(parts[0], out width) && int.TryParse(parts[1], out height))
                    return new Size(width, height);
                return Size.Empty;
            }
            set { SettingsStore.SetValue("ResizeSizeCustomSize", value.Width + "," + value.Height); }
        }
    }
}
