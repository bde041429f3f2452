/*
 * Builds one window whose tab control holds a page for each group of the library's controls. Main
 * first sets the form's colours from the skin setting, then fills the Basics page inline and lets
 * the other page builders add their tabs, each given the command-line arguments. AddPage copies
 * the form's colours into each new page, so it depends on the tab control already sitting on the
 * form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.UserSkins;
using Quarevel.Misc;
using ZaltaNix;

/// <summary>
/// One window that holds the library's controls, one tab for each group of them. The photo file
/// names given on the command line feed the photo controls.
/// </summary>
static partial class Program
{
    /// <summary>
    /// Windows Forms runs its UI thread in a single-threaded apartment, which common dialogs and
    /// the clipboard need.
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
        Application.EnableVisualStyles();
        Form form = new Form { Text = "ZaltaNix controls", Size = new Size(1100, 760) };
        // The window follows the skin setting: the controls draw light text on the dark skin.
        if (!RegistryAccess.UseLightUISkin)
        {
            form.BackColor = QuarevelConstants.ColorBackDark;
            form.ForeColor = QuarevelConstants.ColorForeLight;
        }
        TabControl tabs = new TabControl { Dock = DockStyle.Fill };
        // This must come before any AddPage call, because AddPage reads tabs.Parent, which is null
        // until the tab control is on the form.
        form.Controls.Add(tabs);

        FlowLayoutPanel basics = AddPage(tabs, "Basics");
        ListBox skins = new ListBox { Size = new Size(220, 130) };
        BraraVio skinInfo = new BraraVio();
        // One entry is listed for each of the eight SkinInfo arrays, taken from the first element
        // of each.
        foreach (string[] info in new[] { skinInfo.SkinInfo1, skinInfo.SkinInfo2, skinInfo.SkinInfo3, skinInfo.SkinInfo4,
                                          skinInfo.SkinInfo5, skinInfo.SkinInfo6, skinInfo.SkinInfo7, skinInfo.SkinInfo8 })
            skins.Items.Add(info[0]);
        basics.Controls.Add(skins);

        ToolTip tips = new ToolTip();
        NumberBox numberBox = new NumberBox(5) { MinValue = 0, MaxValue = 100, Width = 80 };
        tips.SetToolTip(numberBox, "A number from 0 to 100.");
        basics.Controls.Add(numberBox);
        // Its text follows the skin setting: light on the dark skin's text box back.
        DisablableTextBox textBox = new DisablableTextBox { Size = new Size(160, 22), Text = "Editable text", IsEnabled = true,
                                                            BackColor = RegistryAccess.UseLightUISkin ? SystemColors.Window : QuarevelConstants.ColorBackTextBoxDark };
        tips.SetToolTip(textBox, "A text box that turns into a label when disabled.");
        CheckBox enable = new CheckBox { Text = "Enabled", Checked = true };
        // The check box and the text box's IsEnabled stay in step, starting with both enabled.
        enable.CheckedChanged += delegate { textBox.IsEnabled = enable.Checked; };
        basics.Controls.Add(textBox);
        basics.Controls.Add(enable);
        FramedPictureBox picture = new FramedPictureBox { BackColor = Color.SteelBlue };
        basics.Controls.Add(picture);
        ScaleAwarePanel scalePanel = new ScaleAwarePanel { Size = new Size(200, 100), BorderStyle = BorderStyle.FixedSingle };
        Label scaled = new Label { Dock = DockStyle.Fill, Text = "Scale aware panel" };
        scalePanel.Controls.Add(scaled);
        // The format keeps at most two decimals: a scale of 1.3333 by 1 reads "Scaled by 1.33 x
        // 1".
        scalePanel.ControlScaled += (sender, e) => scaled.Text = string.Format("Scaled by {0:0.##} x {1:0.##}", e.XScale, e.YScale);
        basics.Controls.Add(scalePanel);
        Button grow = new Button { Text = "Grow panel", AutoSize = true };
        // Each click adds 20 pixels of width and 10 of height, which raises ControlScaled on the
        // panel.
        grow.Click += delegate { scalePanel.Size = new Size(scalePanel.Width + 20, scalePanel.Height + 10); };
        basics.Controls.Add(grow);
        basics.Controls.Add(new SaveSettingsControl());
        HelpLabel help = new HelpLabel { Size = new Size(300, 40), BorderStyle = BorderStyle.FixedSingle };
        basics.Controls.Add(help);
        help.SetHelpHandlers(basics, tips);

        // Each group of controls adds its page here (see the other files of this folder).
        AddSkinnedPage(tabs, args);
        AddSlidersPage(tabs, args);
        AddPhotosPage(tabs, args);
        AddExposuresPage(tabs, args);
        AddOutputPage(tabs, args);
        AddPresetsPage(tabs, args);

        // Run blocks until the form closes.
        Application.Run(form);
    }

    static FlowLayoutPanel AddPage(TabControl tabs, string title)
    {
        // Colours set here are fixed on the page, so a later change to the form's colours does not
        // reach pages that already exist.
        TabPage page = new TabPage(title) { BackColor = tabs.Parent.BackColor, ForeColor = tabs.Parent.ForeColor };
        // AutoScroll lets a page whose controls outgrow the window be scrolled.
        FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
        page.Controls.Add(panel);
        tabs.TabPages.Add(page);
        return panel;
    }
}
