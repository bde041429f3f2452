/*
 * Builds three columns of preset menus on a dark page and ties each menu to a panel, with one
 * shared label reporting every change. The Details Enhancer menu feeds the tone mapping panel and
 * the undo and redo buttons through showTone, and can be stopped by a confirmation box. The
 * Exposure Fusion menu and the adjust sliders pass settings both ways, each side receiving a copy.
 * The batch column reads the chosen preset and edits its list of hidden presets.
 */
using System.Drawing;
using System.Windows.Forms;
using Quarevel.Imaging.Processing.Settings;
using Quarevel.Misc;
using ZaltaNix;
using ZaltaNix.Blending;
using ZaltaNix.ToneMapping;

static partial class Program
{
    /// <summary>
    /// Preset menus and settings panels: a Details Enhancer preset menu with undo and redo, a menu
    /// of every method's presets, an Exposure Fusion preset menu tied to its adjust sliders, the
    /// tone mapping panel with its histogram, and the batch preset menu with its filter.
    /// </summary>
    static void AddPresetsPage(TabControl tabs, string[] args)
    {
        FlowLayoutPanel page = AddPage(tabs, "Presets");
        // The preset menus are skinned for the dark window of a program that uses them.
        page.BackColor = QuarevelConstants.ColorBackDark;
        page.ForeColor = QuarevelConstants.ColorForeLight;
        // The only status line; every handler on the page writes to it.
        Label report = new Label { AutoSize = false, Size = new Size(1050, 20), Text = "Choose a preset, move a slider or pick a filter." };
        page.Controls.Add(report);
        page.SetFlowBreak(report, true);

        FlowLayoutPanel toneColumn = Column(page, 260);
        toneColumn.Controls.Add(new Label { AutoSize = true, Text = "Details Enhancer presets" });
        // Built with the default constructor; the cast below needs its CurrentSetting to be a
        // ToneMappingSettings, or null.
        PresetControl details = new PresetControl { Width = 220 };
        toneColumn.Controls.Add(details);
        CheckBox ask = new CheckBox { AutoSize = true, Text = "Ask before a preset is applied" };
        toneColumn.Controls.Add(ask);
        // Cancels the change only when the box is checked and the answer isn't Yes; with the box
        // unchecked every preset goes through.
        details.BeforeSettingsChanged += (sender, e) =>
            e.Cancel = ask.Checked && MessageBox.Show("Apply the preset?", "Presets", MessageBoxButtons.YesNo) != DialogResult.Yes;
        Button undo = PlainButton("Undo");
        Button redo = PlainButton("Redo");
        FlowLayoutPanel history = new FlowLayoutPanel { AutoSize = true };
        history.Controls.Add(undo);
        history.Controls.Add(redo);
        toneColumn.Controls.Add(history);
        ToneMappingControl tonePanel = new ToneMappingControl();
        // The panel starts from the menu's current setting before any change is made.
        tonePanel.CurrentSettings = (ToneMappingSettings)details.CurrentSetting;
        toneColumn.Controls.Add(tonePanel);
        // Skips settings that aren't tone mapping ones; only Details Enhancer settings reach the
        // panel, but the report shows the values of any method, and the undo and redo buttons
        // follow CanUndo and CanRedo.
        System.Action showTone = delegate
        {
            ToneMappingSettings tone = details.CurrentSetting as ToneMappingSettings;
            if (tone == null)
                return;
            if (tone.Method == EToneMappingMethod.DetailsEnhancer)
                tonePanel.CurrentSettings = tone;
            report.Text = string.Format("{0}: strength {1}, saturation {2}, smoothing {3}, gamma {4}", details.SelectedItemText,
                                        tone.Strength, tone.Saturation, tone.Smoothing, tone.Gamma);
            undo.Enabled = details.CanUndo;
            redo.Enabled = details.CanRedo;
        };
        details.SettingsChanged += manual => showTone();
        details.SettingsSaved += file => report.Text = "Saved " + file;
        undo.Click += delegate { details.Undo(); };
        redo.Click += delegate { details.Redo(); };
        // Both start disabled; showTone enables them after the first change.
        undo.Enabled = redo.Enabled = false;

        toneColumn.Controls.Add(new Label { AutoSize = true, Text = "Presets of every method" });
        PresetControl all = new PresetControl((int)EToneMappingMethod.DetailsEnhancer, null, true, true) { Width = 220 };
        // This menu only reports; it feeds no panel.
        all.SettingsChanged += manual => report.Text = "All presets: " + all.CurrentSetting.GetDebugDump();
        toneColumn.Controls.Add(all);

        FlowLayoutPanel fusionColumn = Column(page, 260);
        fusionColumn.Controls.Add(new Label { AutoSize = true, Text = "Exposure Fusion presets" });
        PresetControl fusion = new PresetControl((int)EBlendingType.ExposureFusion, null, false, true) { Width = 220 };
        fusionColumn.Controls.Add(fusion);
        // Its panel keeps its light grey back whatever the skin, so its text stays dark.
        AdjustSlidersControl adjust = new AdjustSlidersControl { ForeColor = SystemColors.ControlText };
        adjust.SetRealtime();
        fusionColumn.Controls.Add(adjust);
        // The sliders get a copy, so moving them leaves the preset's object unchanged.
        fusion.SettingsChanged += manual => adjust.CurrentSettings = (BlendingSettings)fusion.CurrentSetting.GetCopy();
        // SettingsChanging reports while a slider moves; SettingsChanged below acts once the value
        // is set.
        adjust.SettingsChanging += manual => report.Text = "Adjusting: " + adjust.CurrentSettings.GetDebugDump();
        adjust.SettingsChanged += manual =>
        {
            // A copy is added, so later slider moves don't alter the entry now in the menu's list.
            fusion.AddSettingsToList(adjust.CurrentSettings.GetCopy());
            report.Text = "Adjusted: " + adjust.CurrentSettings.GetDebugDump();
        };
        Button reset = PlainButton("Reset sliders");
        reset.Click += delegate { adjust.Reset(); };
        fusionColumn.Controls.Add(reset);

        FlowLayoutPanel batchColumn = Column(page, 420);
        batchColumn.Controls.Add(new Label { AutoSize = true, Text = "Batch presets (bracketed photos)" });
        BatchPresetControl batch = new BatchPresetControl();
        batchColumn.Controls.Add(batch);
        // Called once the control is on the page.
        batch.InitializePresets();
        Button choice = PlainButton("Show the chosen preset");
        choice.Click += delegate
        {
            XmpSettings preset = batch.SelectedPreset;
            // SelectedPreset can be null, which is reported as "no settings".
            report.Text = string.Format("{0} | {1} | {2}", batch.SelectedName, batch.SelectedFileName,
                                        preset == null ? "no settings" : preset.GetDebugDump());
        };
        Button hide = PlainButton("Hide the chosen preset");
        // The report is written first, from the name selected before the preset is hidden.
        hide.Click += delegate { report.Text = "Hidden: " + batch.SelectedName; batch.AddToIgnoredList(batch.SelectedName); };
        Button showAll = PlainButton("Show hidden presets");
        // Empties the ignored list, so every hidden preset is listed again.
        showAll.Click += delegate { batch.ClearIgnoredList(); };
        batchColumn.Controls.Add(choice);
        batchColumn.Controls.Add(hide);
        batchColumn.Controls.Add(showAll);
    }

    /// <summary>
    /// System colours keep the button's text readable on the dark page.
    /// </summary>
    static Button PlainButton(string text)
    {
        return new Button { Text = text, AutoSize = true, BackColor = SystemColors.Control, ForeColor = SystemColors.ControlText };
    }

    /// <summary>
    /// A top-down column of the given width and 640 pixels high; WrapContents = false keeps its
    /// controls in one column instead of spilling into a second one.
    /// </summary>
    static FlowLayoutPanel Column(FlowLayoutPanel page, int width)
    {
        FlowLayoutPanel column = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false, Size = new Size(width, 640) };
        page.Controls.Add(column);
        return column;
    }
}
