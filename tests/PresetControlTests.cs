/*
 * Exercises the settings panels (the adjust sliders and the tone mapping panel, with their events
 * and value mappings), then PresetControl and BatchPresetControl with built-in presets, the user's
 * presets and the undo history. Field initializers save three settings first. The constructor then
 * points XmpSettingsPath at a new temporary folder with a Sub subfolder and clears the favourites
 * and the last used preset. Dispose closes the forms, writes the three saved values back and
 * deletes the folder. Controls get a form each through Show, private steps are run by reflection
 * through Call, and Entries flattens a control's drop-down into text for the asserts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Quarevel.Imaging.Processing.Settings;
using Quarevel.Misc;
using Quarevel.Settings;
using Xunit;
using ZaltaNix;
using ZaltaNix.Blending;
using ZaltaNix.ToneMapping;

/// <summary>
/// The settings panels, PresetControl and BatchPresetControl, with the user's presets in a
/// folder of their own (the setting XmpSettingsPath, put back afterwards). The dialogs of Save
/// and Load are modal: the tests run the code that follows them.
/// </summary>
public class PresetControlTests : IDisposable
{
    /// <summary>
    /// Windows message numbers for a key press and a key release, sent through Key.
    /// </summary>
    const int WM_KEYDOWN = 0x100, WM_KEYUP = 0x101;
    /// <summary>
    /// The three settings that tests change and Dispose restores.
    /// </summary>
    static readonly string[] names = { "XmpSettingsPath", "FavoritePresets", "LastSettingsUsed" };
    /// <summary>
    /// Runs before the constructor body, so it captures the values from before this test changed
    /// them; null where GetValue returned its default.
    /// </summary>
    readonly object[] before = names.Select(n => SettingsStore.GetValue(n, null)).ToArray();
    /// <summary>
    /// A new folder per test instance under the temp path; the trailing separator is kept in the
    /// value stored as XmpSettingsPath.
    /// </summary>
    readonly string folder = Path.Combine(Path.GetTempPath(), "PresetControlTests" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
    /// <summary>
    /// Every form that Show creates, so that Dispose can close them all.
    /// </summary>
    readonly List<Form> forms = new List<Form>();

    public PresetControlTests()
    {
        // Creating Sub creates the folder itself too; Sub holds the nested preset some tests save.
        Directory.CreateDirectory(Path.Combine(folder, "Sub"));
        SettingsStore.SetValue("XmpSettingsPath", folder);
        // Each test starts with no favourites and no last used preset.
        SetValue("FavoritePresets", null);
        SetValue("LastSettingsUsed", null);
    }

    public void Dispose()
    {
        // Closes every form Show opened.
        forms.ForEach(f => f.Dispose());
        // Puts each setting back as it was, deleting those that were absent before.
        for (int i = 0; i < names.Length; i++)
            SetValue(names[i], before[i]);
        // Deletes the folder and everything the test saved in it.
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// Writes a value straight under HKCU\Software\Quarevel, creating the key if needed; a null
    /// value deletes the name, and false keeps DeleteValue from throwing when the name is already
    /// absent.
    /// </summary>
    static void SetValue(string name, object value)
    {
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Quarevel"))
        {
            if (value == null)
                key.DeleteValue(name, false);
            else
                key.SetValue(name, value);
        }
    }

    /// <summary>
    /// A separate 600 by 400 form for each control, shown with its queued messages run, so the
    /// control has a handle before it is used.
    /// </summary>
    T Show<T>(T control) where T : Control
    {
        Form form = new Form { Width = 600, Height = 400 };
        form.Controls.Add(control);
        forms.Add(form);
        form.Show();
        Application.DoEvents();
        return control;
    }

    /// <summary>
    /// Calls a private or protected instance method by name on the control's runtime type; a
    /// missing name gives null and then a NullReferenceException, and overloads of that name make
    /// GetMethod throw.
    /// </summary>
    static object Call(object target, string method, params object[] args)
    {
        return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
    }

    /// <summary>
    /// Hands the control a key message through its protected WndProc, with the Keys value as the
    /// virtual-key code in wParam; DoEvents then runs whatever the key set off.
    /// </summary>
    static void Key(Control c, int message, Keys key)
    {
        typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(c, new object[] { Message.Create(c.Handle, message, (IntPtr)key, IntPtr.Zero) });
        Application.DoEvents();
    }

    /// <summary>
    /// Tone mapping settings of one method with the given strength; everything else is as the
    /// constructor left it.
    /// </summary>
    static ToneMappingSettings Tone(EToneMappingMethod method, float strength)
    {
        ToneMappingSettings settings = new ToneMappingSettings(method);
        settings.Strength = strength;
        return settings;
    }

    /// <summary>
    /// Saves the settings as name.xmp in the user folder, where the menus look for user presets,
    /// and returns the path.
    /// </summary>
    string SaveUserPreset(XmpSettings settings, string name)
    {
        string file = Path.Combine(folder, name + ".xmp");
        settings.SaveXmpParams(file);
        XmpSettings.RemoveFromCache(file);
        return file;
    }

    /// <summary>The drop-down the user opens: the one item of the control's visible menu strip.</summary>
    static ToolStripMenuItem DropDown(Control control)
    {
        // BatchPresetControl exposes its strip as ComboBoxPresetsList; other controls are searched
        // for their first MenuStrip child.
        MenuStrip strip = control is BatchPresetControl ? ((BatchPresetControl)control).ComboBoxPresetsList : control.Controls.OfType<MenuStrip>().First();
        // Item 0 is the entry that opens the drop-down; a missing item or another item type
        // throws.
        return (ToolStripMenuItem)strip.Items[0];
    }

    /// <summary>The texts of the drop-down's entries, "-" for separators, "Folder/Name" inside folders.</summary>
    static List<string> Entries(Control control)
    {
        List<string> texts = new List<string>();
        foreach (ToolStripItem item in DropDown(control).DropDownItems)
        {
            texts.Add(item is ToolStripSeparator ? "-" : item.Text);
            // Separators have no sub-items, so an empty new menu item is used instead and the loop
            // runs zero times; a folder adds one "Folder/Name" text per entry. Only one level is
            // read: Sub holding Deep gives "Sub", then "Sub/Deep".
            foreach (ToolStripItem sub in ((item as ToolStripMenuItem) ?? new ToolStripMenuItem()).DropDownItems)
                texts.Add(item.Text + "/" + sub.Text);
        }
        return texts;
    }

    static PresetComboMenuItem Entry(Control control, string text)
    {
        // The first top-level preset entry with exactly this text; First throws when none matches,
        // and entries inside folders are not searched.
        return DropDown(control).DropDownItems.OfType<PresetComboMenuItem>().First(i => i.Text == text);
    }

    #region Settings panels

    /// <summary>
    /// With realtime on, each key step raises SettingsChanging with the value written so far, and
    /// releasing the key raises SettingsChanged once.
    /// </summary>
    [Fact]
    public void MovingAnAdjustSliderWritesTheSettingsAndRaisesChangingThenChanged()
    {
        AdjustSlidersControl panel = Show(new AdjustSlidersControl());
        panel.SetRealtime();
        List<string> log = new List<string>();
        panel.SettingsChanging += manual => log.Add("changing " + panel.CurrentSettings.AdjustAccentuation.ToString("0.0"));
        panel.SettingsChanged += manual => log.Add("changed " + panel.CurrentSettings.AdjustAccentuation.ToString("0.0"));
        // The slider is found by its caption among the panel's associated sliders; Single throws
        // unless exactly one matches.
        KSlider accentuation = panel.AssociatedSliders.Single(s => s.Text == "Accentuation");

        Key(accentuation, WM_KEYDOWN, Keys.Right);
        Key(accentuation, WM_KEYDOWN, Keys.Right);
        Key(accentuation, WM_KEYUP, Keys.Right);
        // Each Right press moves accentuation by 0.1: two presses give 0.1, then 0.2, and the key
        // release gives the final changed at 0.2.
        Assert.Equal(new[] { "changing 0.1", "changing 0.2", "changed 0.2" }, log);
        // Compared to three decimals, since adding 0.1 steps gives a float only close to 0.2.
        Assert.Equal(0.2f, panel.Accentuation, 3);

        // Reset puts the defaults back; SetSliderValuesFromSettings shows other values.
        panel.Reset();
        Assert.Equal(0f, panel.Accentuation);
        Assert.Equal(0f, panel.CurrentSettings.AdjustAccentuation);
        BlendingSettings other = new BlendingSettings(EBlendingType.ExposureFusion);
        other.AdjustSharpness = 4f;
        other.AdjustBlendingPoint = -2.5f;
        // The asserts after this read the slider properties, not CurrentSettings.
        panel.SetSliderValuesFromSettings(other);
        Assert.Equal(4f, panel.Sharpness);
        Assert.Equal(-2.5f, panel.BlendingPoint);

        // The panorama box stores and announces at once.
        log.Clear();
        // Setting Is360 writes AdjustIs360 and raises exactly one event.
        panel.Is360 = true;
        Assert.True(panel.CurrentSettings.AdjustIs360);
        Assert.Single(log);
        // Turning the panorama option off clears the stored flag as well.
        panel.SetIsPanoEnability(false);
        Assert.False(panel.CurrentSettings.AdjustIs360);

        // Without InstantSliderChange a move neither writes the settings nor raises anything.
        panel.Reset();
        // With InstantSliderChange off, the slider still moves to 0.1, but the settings keep 0 and
        // the log stays empty.
        panel.InstantSliderChange = false;
        log.Clear();
        Key(accentuation, WM_KEYDOWN, Keys.Right);
        Key(accentuation, WM_KEYUP, Keys.Right);
        Assert.Equal(0.1f, panel.Accentuation, 3);
        Assert.Equal(0f, panel.CurrentSettings.AdjustAccentuation);
        Assert.Empty(log);
    }

    /// <summary>A tone mapping panel of one method, as a program derives it.</summary>
    class MethodPanel : ToneMappingControl
    {
        readonly EToneMappingMethod method;
        /// <summary>
        /// The method is fixed when the panel is built, so the clip mappings below run for that one
        /// method.
        /// </summary>
        public MethodPanel(EToneMappingMethod method) { this.method = method; }
        public override EToneMappingMethod Method { get { return method; } }
        /// <summary>
        /// These wrappers make the protected mappings callable: slider to clip text, slider to clip
        /// value, and clip value back to slider.
        /// </summary>
        public string Clip(float slider) { return GetClippedValue(slider); }
        public float ClipValue(float slider) { return GetFloatClippedValue(slider); }
        public float SliderForClip(float clip) { return GetSliderValueForClip(clip); }
    }

    [Fact]
    public void ToneMappingClipAndGammaMappingsGiveTheValuesOfTheirComments()
    {
        // Gamma goes from 2.00 at slider 0 through 1.00 at 50 to 0.50 at 100, and
        // GetSliderValueForGamma maps the two ends back.
        Assert.Equal("2.00", ToneMappingControl.GetGammaValue(0));
        Assert.Equal("1.00", ToneMappingControl.GetGammaValue(50));
        Assert.Equal("0.50", ToneMappingControl.GetGammaValue(100));
        Assert.Equal(0f, ToneMappingControl.GetSliderValueForGamma(2f), 3);
        Assert.Equal(100f, ToneMappingControl.GetSliderValueForGamma(0.5f), 3);

        MethodPanel bimef = new MethodPanel(EToneMappingMethod.FUSION_BIMEF);
        // For FUSION_BIMEF, slider 50 gives about 3.34, formatted with three decimals and a
        // percent sign, and 3.345 maps back to within a tenth of 50.
        Assert.Equal(3.34f, bimef.ClipValue(50), 2);
        Assert.Equal("3.345%", bimef.Clip(50));
        Assert.Equal(50f, bimef.SliderForClip(3.345f), 1);
        // A negative slider value has no clip: the result is NaN.
        Assert.True(float.IsNaN(bimef.ClipValue(-10)));
        MethodPanel details = new MethodPanel(EToneMappingMethod.DETAILS_ENHANCER);
        // For DETAILS_ENHANCER the expected clip is a tenth of the slider (50 gives 5, 25 gives
        // "2.5"), with no percent sign.
        Assert.Equal(5f, details.ClipValue(50), 4);
        Assert.Equal(50f, details.SliderForClip(5f), 4);
        Assert.Equal("2.5", details.Clip(25));
    }

    [Fact]
    public void ToneMappingPanelResetsItsSettingsAndHidesTheHistogram()
    {
        // Not shown yet, so Reset and RefreshSelf are checked on a panel that has no form.
        ToneMappingControl panel = new ToneMappingControl();
        panel.CurrentSettings = Tone(EToneMappingMethod.ToneBalancer, 80f);
        int changes = 0;
        panel.SettingsChanged += manual => changes++;
        // Reset brings Strength from 80 back to 50, and across Reset and RefreshSelf exactly one
        // SettingsChanged is raised.
        panel.Reset();
        Assert.Equal(50f, panel.CurrentSettings.Strength);
        panel.RefreshSelf();
        Assert.Equal(1, changes);

        // Loaded, the panel is as high as its visible children: none once the histogram is hidden.
        Show(panel);
        // Shown, the panel is 113 pixels high with the histogram as its visible child; hiding the
        // histogram leaves a height of 0.
        Assert.Equal(113, panel.Height);
        panel.ShowHistogram = false;
        Assert.False(panel.HistogramPanel.Visible);
        Assert.Equal(0, panel.Height);
    }

    #endregion

    #region PresetControl

    /// <summary>
    /// The menu opens with seven fixed entries (three commands, a separator, previous and custom
    /// settings, a separator), then the built-ins of the control's method, a separator and the user
    /// folder's presets of that method, with subfolders as sub-menus.
    /// </summary>
    [Fact]
    public void PresetMenuListsDefaultsBuiltinsOfItsMethodAndUserPresets()
    {
        SaveUserPreset(Tone(EToneMappingMethod.DetailsEnhancer, 70f), "Mine");
        Tone(EToneMappingMethod.DetailsEnhancer, 20f).SaveXmpParams(Path.Combine(folder, "Sub", "Deep.xmp"));
        // A preset of another method, which this control leaves out.
        SaveUserPreset(Tone(EToneMappingMethod.ContrastOptimizer, 70f), "Other method");
        // An .xmp that doesn't read as a preset, which is left out too.
        File.WriteAllText(Path.Combine(folder, "notes.xmp"), "not a preset");

        // A file that is no preset is left out, as are presets of other methods.
        PresetControl details = Show(new PresetControl());
        Assert.Equal(new[] { "Save preset...", "Load preset...", "Delete preset...", "-", "Previous settings", "Custom", "-", "Default",
                             "Painterly", "Enhanced", "Smooth", "Grunge", "Black and White", "-", "Mine", "Sub", "Sub/Deep" },
                     Entries(details));
        // With no preset chosen, the method's own default is checked.
        Assert.Equal("Default", details.SelectedItemText);

        // Built with the exposure fusion number; Skip(7) passes over the seven fixed entries to
        // reach the built-ins.
        PresetControl fusion = Show(new PresetControl((int)EBlendingType.ExposureFusion, null));
        Assert.Equal(new[] { "Exposure Fusion", "Monochrome", "Monochrome 2", "Monochrome 3", "Monochrome Natural" },
                     Entries(fusion).Skip(7).ToArray());
        Assert.Equal("Exposure Fusion", fusion.SelectedItemText);

        // ShowAllPresets lists the defaults of every method and the built-ins and presets of any.
        PresetControl all = Show(new PresetControl(1, null, true, false));
        List<string> entries = Entries(all);
        // Skip(7).Take(5): the four method defaults come first, then the built-ins begin with
        // Painterly.
        Assert.Equal(new[] { "Details Enhancer", "Contrast Optimizer", "Tone Balancer", "Tone Compressor", "Painterly" },
                     entries.Skip(7).Take(5).ToArray());
        // Presets of any method are listed, so the contrast optimizer preset saved above appears
        // here.
        Assert.Contains("Other method", entries);
    }

    /// <summary>
    /// Choosing a preset first raises BeforeSettingsChanged with EventType Normal; setting Cancel
    /// stops the load, so neither the new settings nor SettingsChanged follow.
    /// </summary>
    [Fact]
    public void ChoosingAPresetLoadsItAfterBeforeSettingsChangedWhichMayCancel()
    {
        PresetControl control = Show(new PresetControl());
        List<string> log = new List<string>();
        bool cancel = false;
        control.BeforeSettingsChanged += (sender, e) => { log.Add("before " + e.EventType); e.Cancel = cancel; };
        control.SettingsChanged += manual => log.Add("changed");

        Entry(control, "Painterly").PerformClick();
        // Built-in presets are files under BuiltinSettingsPath, and EqualsFile compares the
        // current settings with one of them.
        string painterly = Path.Combine(RegistryAccess.BuiltinSettingsPath, "DetailsEnhancerPainterly.xmp");
        Assert.True(control.CurrentSetting.EqualsFile(painterly));
        Assert.Equal("Painterly", control.SelectedItemText);
        Assert.Equal("Painterly", control.PresetName);
        Assert.Equal(new[] { "before Normal", "changed" }, log);

        log.Clear();
        cancel = true;
        // With cancel set, Grunge is refused and the Painterly settings stay.
        Entry(control, "Grunge").PerformClick();
        Assert.True(control.CurrentSetting.EqualsFile(painterly));
        Assert.Equal(new[] { "before Normal" }, log);
    }

    [Fact]
    public void PreviousIsTheOneCheckedWhenDeleteIsHidden()
    {
        PresetControl control = new PresetControl();
        control.AllowDelete = false;
        Show(control);
        // Picking Previous settings makes it both the checked entry and the preset name; a
        // built-in chosen later takes over both.
        Entry(control, "Previous settings").PerformClick();
        Assert.Equal("Previous settings", control.SelectedItemText);
        Assert.Equal("Previous settings", control.PresetName);
        Entry(control, "Grunge").PerformClick();
        Assert.Equal("Grunge", control.PresetName);
    }

    [Fact]
    public void SavedSettingsAreListedByANewControlAndLoadBack()
    {
        PresetControl control = Show(new PresetControl(EToneMappingMethod.ToneBalancer));
        // The cast reaches the control's settings, and the assignments show up in the saved file,
        // as the second control's asserts check.
        ToneMappingSettings current = (ToneMappingSettings)control.CurrentSetting;
        current.Strength = 66f;
        current.WhiteClip = 1.5f;
        string file = Path.Combine(folder, "Saved.xmp");

        // What Save does once its dialog gave the file name.
        Call(control, "SaveXmpSettings", file);
        // SetMenu rebuilds the menu from the folder, so Saved is listed before CheckFileMenuItem
        // checks it.
        control.SetMenu();
        Call(control, "CheckFileMenuItem", file);
        Assert.Equal("Saved", control.SelectedItemText);

        // A second control lists Saved from the folder and loads settings equal to those saved,
        // Strength included.
        PresetControl next = Show(new PresetControl(EToneMappingMethod.ToneBalancer));
        Entry(next, "Saved").PerformClick();
        Assert.Equal(current, next.CurrentSetting);
        Assert.Equal(66f, ((ToneMappingSettings)next.CurrentSetting).Strength);
        Assert.Equal("Saved", next.SelectedItemText);
    }

    [Fact]
    public void LoadOpensAPresetFromAnyFolder()
    {
        // Written one level above the user folder, so the file is not in the preset list and is
        // reached only through Load.
        string elsewhere = Path.Combine(folder, "..", Guid.NewGuid().ToString("N") + ".xmp");
        Tone(EToneMappingMethod.DetailsEnhancer, 12f).SaveXmpParams(elsewhere);
        string compressor = Path.Combine(folder, "..", Guid.NewGuid().ToString("N") + ".xmp");
        Tone(EToneMappingMethod.ToneCompressor, 30f).SaveXmpParams(compressor);
        // Dispose deletes only the user folder, so these two files are removed here, even when an
        // assert fails.
        try
        {
            PresetControl control = Show(new PresetControl());
            // What Load does once its dialog gave the file name.
            Assert.True((bool)Call(control, "LoadXmpSettings", elsewhere));
            Assert.Equal(12f, ((ToneMappingSettings)control.CurrentSetting).Strength);
            // A successful load is an undoable step.
            Assert.True(control.CanUndo);

            // Settings of another method are handed out once and stay out of the history.
            Assert.True((bool)Call(control, "LoadXmpSettings", compressor));
            Assert.Equal(EToneMappingMethod.ToneCompressor, ((ToneMappingSettings)control.CurrentSetting).Method);
            Assert.Equal(12f, ((ToneMappingSettings)control.CurrentSetting).Strength);
        }
        finally
        {
            File.Delete(elsewhere);
            File.Delete(compressor);
        }
    }

    [Fact]
    public void DeletedUserPresetLeavesTheMenu()
    {
        // Two presets, so a user entry is left to check after one is deleted.
        string mine = SaveUserPreset(Tone(EToneMappingMethod.DetailsEnhancer, 70f), "Mine");
        SaveUserPreset(Tone(EToneMappingMethod.DetailsEnhancer, 30f), "Kept");
        PresetControl control = Show(new PresetControl());
        Assert.Contains("Mine", Entries(control));

        // The user names the file in Delete's file dialog, opens it and says yes to the question.
        int answered = 0;
        // Delete shows a file dialog and then a yes/no question, both modal; the timer ticks while
        // they pump messages and answers each one.
        using (Timer timer = new Timer { Interval = 50 })
        {
            timer.Tick += delegate
            {
                foreach (Form open in Application.OpenForms)
                {
                    // The file dialog is recognised by its editable combo box, where the file name
                    // is typed.
                    ComboBox fileName = open.Controls.OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
                    if (fileName != null)
                        fileName.Text = "Mine.xmp";
                    // Buttons are matched by their English texts: Open on the file dialog, Yes on
                    // the question.
                    Button answer = open.Controls.OfType<Button>().FirstOrDefault(b => b.Text == "Open" || b.Text == "Yes");
                    if (answer != null)
                    {
                        answered++;
                        answer.PerformClick();
                        // One click per tick: after a click the loop over open forms ends, and the
                        // next dialog is handled on a later tick.
                        break;
                    }
                }
            };
            timer.Start();
            Entry(control, "Delete preset...").PerformClick();
        }
        // Two answers: the file dialog, then the confirmation.
        Assert.Equal(2, answered);
        Assert.False(File.Exists(mine));
        // The menu no longer has the deleted file, while the other user preset stays.
        Assert.DoesNotContain("Mine", Entries(control));
        Assert.Contains("Kept", Entries(control));
    }

    [Fact]
    public void UndoAndRedoWalkTheHistory()
    {
        // Undo and Redo return the settings they move to and check the matching entry; each step
        // raises SettingsChanged.
        PresetControl control = Show(new PresetControl());
        int changes = 0;
        control.SettingsChanged += manual => changes++;
        // With an empty history, Undo returns null.
        Assert.Null(control.Undo());
        Entry(control, "Grunge").PerformClick();
        Entry(control, "Smooth").PerformClick();

        Assert.True(control.Undo().EqualsFile(Path.Combine(RegistryAccess.BuiltinSettingsPath, "DetailsEnhancerGrunge.xmp")));
        Assert.Equal("Grunge", control.SelectedItemText);
        // The history starts at the method's default settings, so the second Undo gives the
        // default and leaves nothing to undo.
        Assert.Equal(new ToneMappingSettings(EToneMappingMethod.DetailsEnhancer), control.Undo());
        Assert.Equal("Default", control.SelectedItemText);
        Assert.False(control.CanUndo);
        Assert.True(control.Redo().EqualsFile(Path.Combine(RegistryAccess.BuiltinSettingsPath, "DetailsEnhancerGrunge.xmp")));
        // Five changes: two picks, two undos and one redo.
        Assert.Equal(5, changes);

        // Dropping the redo history makes Redo return null.
        control.RemoveRedoHistory();
        Assert.False(control.CanRedo);
        Assert.Null(control.Redo());
    }

    #endregion

    #region BatchPresetControl

    [Fact]
    public void BatchPresetsListBuiltinsFavouritesThePreviousSessionAndUserPresets()
    {
        // A contrast optimizer preset in the user folder; the batch menu lists user presets of
        // every method.
        string mine = SaveUserPreset(Tone(EToneMappingMethod.ContrastOptimizer, 70f), "Mine");
        Tone(EToneMappingMethod.DetailsEnhancer, 20f).SaveXmpParams(Path.Combine(folder, "Sub", "Deep.xmp"));
        // Favourites are stored as a semicolon separated list of preset names, and the last used
        // preset as a file path.
        SettingsStore.SetValue("FavoritePresets", "Grunge;Mine");
        SettingsStore.SetValue("LastSettingsUsed", mine);

        BatchPresetControl batch = Show(new BatchPresetControl());
        // The menu and the filter list are filled by InitializePresets, called after the control
        // is shown.
        batch.InitializePresets();
        KComboBox filter = batch.ComboBoxFilterPresets;
        // The filter has general groups, categories and methods, then Favorites, My presets and
        // one entry per subfolder, with separators between the groups.
        Assert.Equal(new[] { "All presets", "Short list", "-", "Artistic", "Realistic", "Architecture", "Black and white", "-", "Details Enhancer",
                             "Contrast Optimizer", "Tone Compressor", "Tone Balancer", "Exposure Fusion", "-", "Favorites", "My presets", "Sub" },
                     filter.Items.Cast<object>().Select(i => i.ToString()).ToArray());
        List<string> all = Entries(batch);
        // 49 entries: the 43 up to and including Average, then a separator, the previous session
        // entry, another separator, Mine, Sub and Sub/Deep.
        Assert.Equal(43 + 6, all.Count);
        Assert.Equal(new[] { "Details Enhancer", "Contrast Optimizer" }, all.Take(2).ToArray());
        Assert.Equal(new[] { "Average", "-", "Preset of the previous session", "-", "Mine", "Sub", "Sub/Deep" }, all.Skip(42).ToArray());
        // The first entry is selected at the start.
        Assert.Equal("Details Enhancer", batch.SelectedName);

        // The previous session's preset gives its file and that file's settings.
        Entry(batch, "Preset of the previous session").PerformClick();
        // The previous session's entry gives the LastSettingsUsed path and that file's settings,
        // strength 70.
        Assert.Equal(mine, batch.SelectedFileName);
        Assert.Equal(70f, ((ToneMappingSettings)batch.SelectedPreset).Strength);

        // Each filter entry narrows the menu to its category.
        filter.SelectedIndex = filter.Items.IndexOf(LocalText.TextBuiltinPresetsFavorite);
        // Favorites shows Grunge and Mine, the built-in and the user preset, apart by a separator.
        Assert.Equal(new[] { "Grunge", "-", "Mine" }, Entries(batch));
        filter.SelectedIndex = filter.Items.IndexOf("My presets");
        Assert.Equal(new[] { "Mine", "Sub", "Sub/Deep" }, Entries(batch));
        filter.SelectedIndex = filter.Items.IndexOf("Sub");
        // A subfolder filter lists only that folder's presets, under their plain names.
        Assert.Equal(new[] { "Deep" }, Entries(batch));
        filter.SelectedIndex = filter.Items.IndexOf("Exposure Fusion");
        Assert.Equal(new[] { "Exposure Fusion", "Painterly 5", "Realistic", "Interior 2", "Surreal 2", "Soft 4", "Monochrome Natural", "Fusion Auto", "Average" },
                     Entries(batch));

        // A single file has no fusion presets and no previous session entry.
        BatchPresetControl single = Show(new BatchPresetControl(true));
        // Built with true for a single file: there is no exposure fusion filter, and the menu ends
        // with the last built-ins and the user presets, without a previous session entry.
        single.InitializePresets();
        Assert.DoesNotContain("Exposure Fusion", single.ComboBoxFilterPresets.Items.Cast<object>().Select(i => i.ToString()));
        Assert.Equal(new[] { "Black and White 3", "Realistic Black and White", "Monochrome Photographic", "Monochrome Artistic", "-", "Mine", "Sub", "Sub/Deep" },
                     Entries(single).Skip(30).ToArray());
    }

    [Fact]
    public void BatchSelectionGivesTheChosenPresetAndIgnoredPresetsAreHidden()
    {
        string mine = SaveUserPreset(Tone(EToneMappingMethod.ContrastOptimizer, 70f), "Mine");
        BatchPresetControl batch = Show(new BatchPresetControl());
        batch.InitializePresets();

        // Setting SelectedName picks the built-in by name, and the drop-down's caption follows it.
        batch.SelectedName = "Grunge";
        string grunge = Path.Combine(RegistryAccess.BuiltinSettingsPath, "DetailsEnhancerGrunge.xmp");
        Assert.Equal(grunge, batch.SelectedFileName);
        Assert.True(batch.SelectedPreset.EqualsFile(grunge));
        Assert.Equal("Grunge", DropDown(batch).Text);
        batch.SelectedName = "Average";
        // The test expects Average to give "*14" as its file name rather than a path, and fusion
        // settings as its preset.
        Assert.Equal("*14", batch.SelectedFileName);
        Assert.Equal((int)EBlendingType.FUSION_NATURAL_SUBTLE, batch.SelectedPreset.MethodNumber);

        Entry(batch, "Mine").PerformClick();
        Assert.Equal("Mine", batch.SelectedName);
        // Both paths are made full before comparing, since the stored name and the saved path may
        // be written in different forms.
        Assert.Equal(Path.GetFullPath(mine), Path.GetFullPath(batch.SelectedFileName));
        Assert.Equal(70f, ((ToneMappingSettings)batch.SelectedPreset).Strength);

        // Ignored names leave the menu and come back when taken off the list.
        batch.AddToIgnoredList("Grunge");
        batch.AddToIgnoredList("Mine");
        Assert.DoesNotContain("Grunge", Entries(batch));
        Assert.DoesNotContain("Mine", Entries(batch));
        batch.RemoveFromIgnoredList("Grunge");
        Assert.Contains("Grunge", Entries(batch));

        // With AddSelectOneItem nothing is chosen until the user picks a preset.
        batch.AddSelectOneItem = true;
        // With AddSelectOneItem on, after ClearIgnoredList the select entry is the selection and
        // there is no file name.
        batch.ClearIgnoredList();
        Assert.Equal("Select one preset", batch.SelectedName);
        Assert.Null(batch.SelectedFileName);
    }

    #endregion
}
