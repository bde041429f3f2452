using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Quarevel.Hdr;
using Quarevel.Misc;
using Quarevel.Misc.Exceptions;
using Quarevel.Settings;

namespace Quarevel.Imaging.Processing.Settings
{
    /// <summary>
    /// The processing settings of one method: its number, its values (which a preset, a .xmp
    /// file, holds), the categories it is listed under and the sticky values (those of the last
    /// processing, which the processing keeps as a preset packet in the settings store under
    /// StickySettingsN). ToneMappingSettings and BlendingSettings derive from it; the method
    /// number tells which one a preset needs.
    /// </summary>
    public abstract class XmpSettings
    {
        /// <summary>
        /// DEFAULTS are the method's default values; MostLikelyUsed are the values that most
        /// people start from, listed under the method's own name, which are the defaults too.
        /// </summary>
        public enum ESettingsType
        {
            DEFAULTS,
            MostLikelyUsed
        }

        /// <summary>
        /// The settings read from each preset file, so that the menus don't read a file again each
        /// time they compare settings with it. A saved file is dropped with RemoveFromCache.
        /// </summary>
        private static Dictionary<string, XmpSettings> cache = new Dictionary<string, XmpSettings>();

        private int methodNumber;
        private List<string> settingsCategories;
        private string initialXmpFileName;
        private string lastFileNameLoaded;

        protected XmpSettings(int methodNumber, string[] categories)
        {
            this.methodNumber = methodNumber;
            this.settingsCategories = categories == null ? new List<string>() : new List<string>(categories);
            this.lastFileNameLoaded = "*" + methodNumber;
        }

        public int MethodNumber
        {
            get { return methodNumber; }
        }

        public List<string> SettingsCategories
        {
            get { return settingsCategories; }
        }

        /// <summary>
        /// The built-in preset file these settings were made from, or null for a method's defaults.
        /// </summary>
        public string InitialXmpFileName
        {
            get { return initialXmpFileName; }
        }

        /// <summary>
        /// The preset file the values were read from; for settings that no file gave, the marker
        /// "*N" of the defaults of method N, which GetSettingsForFile reads back as well.
        /// </summary>
        public string LastFileNameLoaded
        {
            get { return lastFileNameLoaded; }
        }

        /// <summary>
        /// True when sticky values of this method were kept.
        /// </summary>
        public bool HasSticky
        {
            get { return SettingsStore.GetValue(StickyValueName, null) != null; }
        }

        /// <summary>
        /// True when the method starts from its sticky values rather than its defaults.
        /// </summary>
        public abstract bool DefaultSticky { get; }

        public abstract void SetDefault();

        /// <summary>
        /// Puts every value in values, by its name in the preset, as invariant text.
        /// </summary>
        protected abstract void WriteValues(IDictionary<string, string> values);

        /// <summary>
        /// Takes the values found in values; the others stay as they are.
        /// </summary>
        protected abstract void ReadValues(IDictionary<string, string> values);

        protected static string FormatValue(float value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        protected static string FormatValue(bool value)
        {
            return value ? "True" : "False";
        }

        protected static float ReadValue(IDictionary<string, string> values, string name, float value)
        {
            string text;
            return values.TryGetValue(name, out text) ? float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture) : value;
        }

        protected static bool ReadValue(IDictionary<string, string> values, string name, bool value)
        {
            string text;
            return values.TryGetValue(name, out text) ? bool.Parse(text) : value;
        }

        private Dictionary<string, string> GetValues()
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            WriteValues(values);
            return values;
        }

        /// <summary>
        /// Takes the values of a built-in preset file of the folder RegistryAccess.BuiltinSettingsPath.
        /// </summary>
        protected void LoadBuiltinPreset(string fileName)
        {
            string path = Path.Combine(RegistryAccess.BuiltinSettingsPath, fileName);
            ReadValues(GetSettingsForFile(path).GetValues());
            initialXmpFileName = path;
            lastFileNameLoaded = path;
        }

        #region Sticky values

        private string StickyValueName
        {
            get { return "StickySettings" + methodNumber; }
        }

        /// <summary>
        /// Sets the sticky values of the method, or its defaults when none were kept.
        /// </summary>
        public void SetSticky()
        {
            SetDefault();
            string packet = SettingsStore.GetValue(StickyValueName, null) as string;
            if (packet != null)
            {
                Dictionary<string, string> values = new Dictionary<string, string>();
                XmpPresetFile.Read(new StringReader(packet), StickyValueName, values);
                ReadValues(values);
            }
        }

        #endregion

        #region Presets

        public void SaveXmpParams(string xmpFileName)
        {
            XmpPresetFile.Write(xmpFileName, methodNumber, GetValues());
        }

        /// <summary>
        /// New settings of a method number, with its default values.
        /// </summary>
        public static XmpSettings GetXmpSettings(int method)
        {
            if (method >= (int)EBlendingType.ExposureFusion)
                return new BlendingSettings((EBlendingType)method);
            return new ToneMappingSettings((EToneMappingMethod)method);
        }

        /// <summary>
        /// The settings that a preset holds, of its own method: the method's defaults with the
        /// values of the file. A file that is not a preset raises XmpSettingsException.
        /// </summary>
        public static XmpSettings GetSettingsForFile(string xmpFileName)
        {
            XmpSettings settings;
            if (!cache.TryGetValue(xmpFileName, out settings))
            {
                Dictionary<string, string> values = new Dictionary<string, string>();
                settings = GetXmpSettings(XmpPresetFile.Read(xmpFileName, values));
                try
                {
                    settings.ReadValues(values);
                }
                catch (FormatException ex)
                {
                    throw new XmpSettingsException(string.Format(LocalText.TextMsgErrNotAPreset, xmpFileName), ex);
                }
                settings.lastFileNameLoaded = xmpFileName;
                cache[xmpFileName] = settings;
            }
            return settings.GetCopy();
        }

        /// <summary>
        /// The method of a preset, or 0 when the file is not one.
        /// </summary>
        public static int DetermineXmpFileMethod(string xmpFileName)
        {
            try
            {
                return XmpPresetFile.Read(xmpFileName, null);
            }
            catch (XmpSettingsException)
            {
                return 0;
            }
        }

        public int DetermineFileMethod(string fileName)
        {
            return DetermineXmpFileMethod(fileName);
        }

        public static void RemoveFromCache(string xmpFileName)
        {
            cache.Remove(xmpFileName);
        }

        /// <summary>
        /// True when the preset holds the same method and values; false too when it is no preset.
        /// </summary>
        public bool EqualsFile(string xmpFileName)
        {
            try
            {
                return Equals(GetSettingsForFile(xmpFileName));
            }
            catch (XmpSettingsException)
            {
                return false;
            }
        }

        #endregion

        public XmpSettings GetCopy()
        {
            XmpSettings copy = (XmpSettings)MemberwiseClone();
            copy.settingsCategories = new List<string>(settingsCategories);
            return copy;
        }

        /// <summary>
        /// Settings are equal when they are of one method and hold the same values.
        /// </summary>
        public override bool Equals(object obj)
        {
            XmpSettings other = obj as XmpSettings;
            if (other == null || other.GetType() != GetType() || other.methodNumber != methodNumber)
                return false;
            Dictionary<string, string> values = GetValues();
            foreach (KeyValuePair<string, string> value in other.GetValues())
            {
                string text;
                if (!values.TryGetValue(value.Key, out text) || text != value.Value)
                    return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return methodNumber;
        }

        public string GetDebugDump()
        {
            StringBuilder dump = new StringBuilder();
            dump.AppendFormat("{0} method {1}, from {2}:", GetType().Name, methodNumber, lastFileNameLoaded);
            foreach (KeyValuePair<string, string> value in GetValues())
                dump.AppendFormat(" {0}={1}", value.Key, value.Value);
            return dump.ToString();
        }
    }
}
