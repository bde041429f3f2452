/*
 * Checks the preset layer from outside: settings objects are written as XMP files into a temporary
 * folder, read back through the static XmpSettings loader, and compared by value, method number
 * and file name. Loading is expected to choose the settings class from the file itself, to serve
 * later reads from a cache until RemoveFromCache, and to reject any unusable file with an
 * XmpSettingsException that names it. Further tests cover "*N" default markers, the undo history
 * of XmpSettingsList, the built-in presets under RegistryAccess.BuiltinSettingsPath, and sticky
 * values kept in the current user's registry, which the sticky test puts back afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Quarevel.Imaging;
using Quarevel.Imaging.Processing.Settings;
using Quarevel.Misc;
using Quarevel.Misc.Exceptions;
using Quarevel.Settings;
using Xunit;

public class PresetSettingsTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own folder under the temp
    /// path; the GUID in "N" format (32 hex digits, no dashes) keeps tests and runs from sharing
    /// file paths.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), "PresetSettingsTests" + Guid.NewGuid().ToString("N"));

    public PresetSettingsTests()
    {
        Directory.CreateDirectory(folder);
    }

    public void Dispose()
    {
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// Writes the preset under the given name in this test's folder and returns the full path,
    /// which the loader and EqualsFile then use.
    /// </summary>
    private string Save(XmpSettings settings, string name)
    {
        string file = Path.Combine(folder, name);
        settings.SaveXmpParams(file);
        return file;
    }

    [Fact]
    public void SavedPresetLoadsBackWithItsMethodAndValues()
    {
        ToneMappingSettings tone = new ToneMappingSettings(EToneMappingMethod.ToneBalancer);
        tone.Strength = 72.5f;
        tone.Gamma = 0.8f;
        tone.BlackClip = 1.25f;
        string toneFile = Save(tone, "Warm.xmp");
        BlendingSettings blend = new BlendingSettings(EBlendingType.ExposureFusion);
        blend.AdjustAccentuation = -3.5f;
        blend.AdjustIs360 = true;
        string blendFile = Save(blend, "Pano.xmp");

        // Assert.IsType both checks that the loader chose the class from the file's content and
        // returns it typed; the next line expects value equality with the saved object, not the
        // same reference.
        ToneMappingSettings loaded = Assert.IsType<ToneMappingSettings>(XmpSettings.GetSettingsForFile(toneFile));
        Assert.Equal(tone, loaded);
        Assert.Equal(EToneMappingMethod.ToneBalancer, loaded.Method);
        Assert.Equal(0.8f, loaded.Gamma);
        // The loaded object remembers the exact path it came from.
        Assert.Equal(toneFile, loaded.LastFileNameLoaded);
        BlendingSettings loadedBlend = Assert.IsType<BlendingSettings>(XmpSettings.GetSettingsForFile(blendFile));
        Assert.Equal(-3.5f, loadedBlend.AdjustAccentuation);
        Assert.True(loadedBlend.AdjustIs360);
        // EqualsFile compares this object with a file's content, so the blending preset at the
        // next line must not match.
        Assert.True(tone.EqualsFile(toneFile));
        Assert.False(tone.EqualsFile(blendFile));

        // Each read is a copy of the cached file; a file saved again is read again after RemoveFromCache.
        loaded.Strength = 1f;
        tone.Strength = 10f;
        tone.SaveXmpParams(toneFile);
        Assert.Equal(72.5f, ((ToneMappingSettings)XmpSettings.GetSettingsForFile(toneFile)).Strength);
        XmpSettings.RemoveFromCache(toneFile);
        Assert.Equal(10f, ((ToneMappingSettings)XmpSettings.GetSettingsForFile(toneFile)).Strength);
    }

    [Fact]
    public void FileThatIsNotAPresetIsRefusedWithAMessage()
    {
        // Four different failures: text that is not XML, a valid XMP packet with no preset data, a
        // real preset with one value that is not a number, and a path that does not exist.
        string text = Path.Combine(folder, "notes.xmp");
        File.WriteAllText(text, "not XML at all");
        string otherXmp = Path.Combine(folder, "sidecar.xmp");
        File.WriteAllText(otherXmp, "<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\">"
            + "<rdf:Description rdf:about=\"\" xmlns:tiff=\"http://ns.adobe.com/tiff/1.0/\" tiff:Make=\"Camera\"/></rdf:RDF></x:xmpmeta>");
        string badValue = Save(new BlendingSettings(EBlendingType.ExposureFusion), "bad.xmp");
        // This relies on the saved text containing exactly AdjustShadows="0"; if that default or
        // its formatting changes, Replace leaves the file valid and the loop below finds no
        // exception.
        File.WriteAllText(badValue, File.ReadAllText(badValue).Replace("AdjustShadows=\"0\"", "AdjustShadows=\"dark\""));
        string missing = Path.Combine(folder, "missing.xmp");

        foreach (string file in new[] { text, otherXmp, badValue, missing })
        {
            XmpSettingsException ex = Assert.Throws<XmpSettingsException>(() => XmpSettings.GetSettingsForFile(file));
            Assert.Contains(Path.GetFileName(file), ex.Message);
        }
        // Probing is gentler than loading: a foreign XMP packet gives method 0 instead of an
        // exception, ParseXmp hands back -1 for non-XML text with no dictionary to fill, and
        // EqualsFile answers false for a missing file.
        Assert.Equal(0, XmpSettings.DetermineXmpFileMethod(otherXmp));
        Assert.Equal(-1, InteropPM.ParseXmp(text, -1, null));
        Assert.False(new BlendingSettings(EBlendingType.ExposureFusion).EqualsFile(missing));
    }

    [Fact]
    public void MethodIsReadFromPresetsAndDefaultMarkers()
    {
        ToneMappingSettings tone = new ToneMappingSettings(EToneMappingMethod.ToneCompressor);
        tone.Saturation = 0f;
        string toneFile = Save(tone, "Mono.xmp");
        string blendFile = Save(new BlendingSettings(EBlendingType.RealisticType3), "Real.xmp");

        Assert.Equal((int)EToneMappingMethod.ToneCompressor, XmpSettings.DetermineXmpFileMethod(toneFile));
        // A tone mapping instance reads a blending file's method as well, so the result comes from
        // the file and not from the instance's own kind.
        Assert.Equal((int)EBlendingType.RealisticType3, tone.DetermineFileMethod(blendFile));
        Dictionary<string, string> values = new Dictionary<string, string>();
        // ParseXmp also fills the dictionary with the preset's values as strings, so Saturation 0f
        // comes back as "0".
        Assert.Equal((int)EToneMappingMethod.ToneCompressor, InteropPM.ParseXmp(toneFile, -1, values));
        Assert.Equal("0", values["Saturation"]);

        // "*N" stands for the defaults of method N; numbers from ExposureFusion upward are blending.
        Assert.Equal(12, XmpSettings.DetermineXmpFileMethod("*12"));
        XmpSettings defaults = XmpSettings.GetSettingsForFile("*12");
        Assert.IsType<BlendingSettings>(defaults);
        // The marker loads the same values that a freshly constructed object of that blending type
        // holds.
        Assert.Equal(new BlendingSettings(EBlendingType.FUSION_REALISTIC_STRONG), defaults);
        // The boundary case: the number just below ExposureFusion still gives tone mapping
        // settings, ExposureFusion itself gives blending.
        Assert.IsType<ToneMappingSettings>(XmpSettings.GetXmpSettings((int)EBlendingType.ExposureFusion - 1));
        Assert.IsType<BlendingSettings>(XmpSettings.GetXmpSettings((int)EBlendingType.ExposureFusion));
    }

    [Fact]
    public void HistoryAddsSilentlyAndANewEntryDropsWhatCouldBeRedone()
    {
        ToneMappingSettings first = new ToneMappingSettings(EToneMappingMethod.DetailsEnhancer);
        XmpSettingsList list = new XmpSettingsList(first);
        int changes = 0;
        list.SettingsChanged += delegate { changes++; };
        // Add stores a copy and must not raise SettingsChanged; only the counter is checked.
        list.Add(first.GetCopy());
        Assert.Equal(0, changes);
        // Undo returns to first and leaves the copy to be redone; SetDefault then adds a new
        // entry, which drops that copy, so the next Undo lands on the very first instance, checked
        // by reference with Assert.Same.
        list.Undo();
        list.SetDefault();
        Assert.Same(first, list.Undo());
    }

    [Fact]
    public void DefaultsAndBuiltinPresetsShipWithTheLibrary()
    {
        ToneMappingSettings changed = new ToneMappingSettings(EToneMappingMethod.ContrastOptimizer);
        changed.Gamma = 2f;
        // SetDefault has to give the same values as the DEFAULTS constructor, forget the initial
        // file name and report the default marker of its method as the last file loaded.
        changed.SetDefault();
        Assert.Equal(new ToneMappingSettings(EToneMappingMethod.ContrastOptimizer, XmpSettings.ESettingsType.DEFAULTS, EHdrDocumentType.LdrToneMap, null), changed);
        Assert.Null(changed.InitialXmpFileName);
        Assert.Equal("*2", changed.LastFileNameLoaded);

        // Each list holds preset files of its method, named by the LocalText list of the same length.
        object[][] lists =
        {
            new object[] { ToneMappingSettings.BuiltinPresetFilesDetailsEnhancerShortList, LocalText.TextBuiltinPresetNamesDetailsEnhancer, EToneMappingMethod.DetailsEnhancer },
            new object[] { ToneMappingSettings.BuiltinPresetFilesContrastOptimizer, LocalText.TextBuiltinPresetNamesContrastOptimizer, EToneMappingMethod.ContrastOptimizer },
            new object[] { ToneMappingSettings.BuiltinPresetFilesToneBalancer, LocalText.TextBuiltinPresetNamesToneBalancer, EToneMappingMethod.ToneBalancer },
            new object[] { ToneMappingSettings.BuiltinPresetFilesToneCompressor, LocalText.TextBuiltinPresetNamesToneCompressor, EToneMappingMethod.ToneCompressor },
            new object[] { BlendingSettings.BuiltinPresetFilesAdjust, LocalText.TextBuiltinPresetNamesAdjust, EBlendingType.ExposureFusion },
            new object[] { Directory.GetFiles(RegistryAccess.BuiltinSettingsPath, "DetailsEnhancer*"), null, EToneMappingMethod.DetailsEnhancer },
            new object[] { Directory.GetFiles(RegistryAccess.BuiltinSettingsPath, "Realistic*"), null, EBlendingType.RealisticType3 },
        };
        // Each row holds file names, a colon-separated string of display names or null, and the
        // expected method as a boxed enum; Convert.ToInt32 turns either enum type into its number
        // for comparison with MethodNumber.
        foreach (object[] list in lists)
        {
            string[] files = (string[])list[0];
            // Rows from Directory.GetFiles have no name list, so they skip the count check.
            if (list[1] != null)
                Assert.Equal(files.Length, ((string)list[1]).Split(':').Length);
            foreach (string file in files)
                Assert.Equal(Convert.ToInt32(list[2]), XmpSettings.GetSettingsForFile(Path.Combine(RegistryAccess.BuiltinSettingsPath, file)).MethodNumber);
        }

        // Building from a built-in preset enum with a category list ties the object to that
        // preset's file, gives it values different from the plain defaults and records the
        // category.
        ToneMappingSettings painterly = new ToneMappingSettings(EToneMappingMethod.DetailsEnhancer,
            ToneMappingSettings.EDetailsEnhancerBuiltinPreset.Painterly, EHdrDocumentType.LdrToneMap, new[] { LocalText.TextBuiltinPresetsArtistic });
        string painterlyFile = Path.Combine(RegistryAccess.BuiltinSettingsPath, "DetailsEnhancerPainterly.xmp");
        Assert.Equal(painterlyFile, painterly.InitialXmpFileName);
        Assert.True(painterly.EqualsFile(painterlyFile));
        Assert.NotEqual(new ToneMappingSettings(EToneMappingMethod.DetailsEnhancer), painterly);
        Assert.Contains(LocalText.TextBuiltinPresetsArtistic, painterly.SettingsCategories);
    }

    /// <summary>
    /// Writes the value, or deletes it for null, under the current user's Software\Quarevel key;
    /// CreateSubKey opens the key when it already exists, and DeleteValue with false does not throw
    /// when the value is absent.
    /// </summary>
    private static void SetStickyValue(string name, object value)
    {
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Quarevel"))
        {
            if (value == null)
                key.DeleteValue(name, false);
            else
                key.SetValue(name, value);
        }
    }

    [Fact]
    public void StickyValuesAreKeptForTheNextSession()
    {
        const string name = "StickySettings6";
        // The value found before the test is written back in the finally block, or deleted again
        // if there was none.
        object before = SettingsStore.GetValue(name, null);
        // Starting with no stored value is what makes HasSticky false below.
        SetStickyValue(name, null);
        try
        {
            ToneMappingSettings used = new ToneMappingSettings(EToneMappingMethod.FUSION_BIMEF);
            Assert.False(used.HasSticky);
            used.WhiteClip = 3f;
            // The processing keeps the values it used as a preset packet under StickySettingsN.
            SetStickyValue(name, File.ReadAllText(Save(used, "used.xmp")));

            // A new object of the same method now sees the stored packet and, after SetSticky,
            // equals the one whose values were saved, WhiteClip 3 included.
            ToneMappingSettings next = new ToneMappingSettings(EToneMappingMethod.FUSION_BIMEF);
            Assert.True(next.HasSticky);
            next.SetSticky();
            Assert.Equal(used, next);
            XmpSettingsList list = new XmpSettingsList(new ToneMappingSettings(EToneMappingMethod.FUSION_BIMEF));
            // The list variant replaces its current entry with the sticky values.
            list.SetSticky();
            Assert.Equal(used, list.CurrentSetting);
        }
        finally
        {
            SetStickyValue(name, before);
        }
    }
}
