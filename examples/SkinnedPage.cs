/*
 * Lays out the skinned controls in rows separated by flow breaks, with one status label at the
 * bottom that most click, push and selection handlers write to. Each menu renderer gets its own
 * strip, and the main-menu renderers take the window's back colour. The button that sizes itself
 * is given its text only when its tab is selected, through BeginInvoke. The panel switcher drives
 * three panels that sit in the same host.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Quarevel.Misc;
using ZaltaNix;

static partial class Program
{
    /// <summary>
    /// A menu entry of a KComboBox, which lists items by ToString.
    /// </summary>
    class ComboMenuItem : MenuItem
    {
        public ComboMenuItem(string text) : base(text) { }
        /// <summary>
        /// Returns only Text, so the combo box shows the item's caption.
        /// </summary>
        public override string ToString() { return Text; }
    }

    /// <summary>
    /// The skinned buttons, check box, combo box, menus, rounded panels and the panel switcher.
    /// </summary>
    static void AddSkinnedPage(TabControl tabs, string[] args)
    {
        FlowLayoutPanel page = AddPage(tabs, "Skinned");
        // Created first so the handlers can write to it, but added last, under the switcher.
        Label status = new Label { AutoSize = false, Size = new Size(1000, 20), Text = "Click a button." };

        // Menus: one strip for each renderer.
        foreach (ToolStripRenderer renderer in new ToolStripRenderer[] { new KMenuStripRenderer(), new MainMenuRendererDark(), new MainMenuRendererLight() })
        {
            // The dark holder colour stays only for KMenuStripRenderer; the main-menu renderers
            // replace it below with the back colour of the tabs' parent.
            Panel holder = new Panel { Size = new Size(320, 28), BackColor = Color.FromArgb(59, 59, 59) };
            MenuStrip menu = new MenuStrip { Renderer = renderer, Dock = DockStyle.Fill };
            // The main-menu renderers draw their top-level text for the window's back of the skin.
            if (renderer is MainMenuRendererLight || renderer is MainMenuRendererDark)
                menu.BackColor = holder.BackColor = tabs.Parent.BackColor;
            // KMenuStripRenderer is told which strip it draws.
            if (renderer is KMenuStripRenderer)
                ((KMenuStripRenderer)renderer).MainMenuStrip = menu;
            ToolStripMenuItem file = new ToolStripMenuItem("File");
            file.DropDownItems.Add("Open");
            file.DropDownItems.Add(new ToolStripSeparator());
            // CheckOnClick lets a click toggle the check mark, which starts on.
            file.DropDownItems.Add(new ToolStripMenuItem("Show grid") { Checked = true, CheckOnClick = true });
            file.DropDownItems.Add(new ToolStripMenuItem("Disabled") { Enabled = false });
            menu.Items.Add(file);
            // Mono's drop-downs don't take the strip's renderer by themselves.
            file.DropDown.Renderer = renderer;
            // The second top-level item is named after the renderer's type, so each strip labels
            // itself.
            menu.Items.Add(new ToolStripMenuItem(renderer.GetType().Name));
            holder.Controls.Add(menu);
            page.Controls.Add(holder);
        }
        // The break follows the last menu holder, so the buttons start a new row.
        page.SetFlowBreak(page.Controls[page.Controls.Count - 1], true);

        // Buttons of several types and behaviours.
        KButton normal = new KButton { ControlType = ECustomControlType.Normal, Text = "Normal", Size = new Size(110, 32) };
        normal.Click += delegate { status.Text = "Normal clicked"; };
        KButton disabled = new KButton { ControlType = ECustomControlType.kButtonWorkflowProcess, Text = "Disabled", Size = new Size(110, 32), Enabled = false };
        KButton toggle = new KButton { ControlType = ECustomControlType.Normal, Text = "Toggle", Size = new Size(110, 32), IsToggleButton = true };
        toggle.Click += delegate { status.Text = "Toggled: " + toggle.IsToggled; };
        KButton disclosure = new KButton { ControlType = ECustomControlType.kButtonDisclosure, Text = "More", Size = new Size(110, 32) };
        // Each click flips the expanded state.
        disclosure.Click += delegate { disclosure.IsExpanded = !disclosure.IsExpanded; };
        KButton zoom = new KButton { ControlType = ECustomControlType.kZoomInButton, Size = new Size(24, 24) };
        // The icon starts as a blank 16 x 16 bitmap and is painted with a filled circle right
        // after.
        KButton withIcon = new KButton { Text = "Icon", AutoSize = true, Icon = new Bitmap(16, 16) };
        using (Graphics g = Graphics.FromImage(withIcon.Icon))
            g.FillEllipse(Brushes.SteelBlue, 0, 0, 15, 15);
        // Starts with no text; SetText gives it one later.
        KButton sized = new KButton { ControlType = ECustomControlType.kButtonWorkflow };
        page.Controls.AddRange(new Control[] { normal, disabled, toggle, disclosure, zoom, withIcon, sized });
        // SetText measures the text in a paint, so it waits until the page is on screen.
        tabs.SelectedIndexChanged += delegate
        {
            // Acts only when this page's tab is the selected one and the button still has no text,
            // so later visits don't call SetText again once it has text; BeginInvoke runs it after
            // the tab change has been handled.
            if (tabs.SelectedTab == page.Parent && sized.Text.Length == 0)
                tabs.BeginInvoke(new MethodInvoker(delegate { sized.SetText("Sized to its text by SetText"); }));
        };

        // Push buttons: one of them is selected at a time.
        FlowLayoutPanel pushGroup = new FlowLayoutPanel { Size = new Size(360, 40) };
        foreach (string name in new[] { "One", "Two", "Three" })
        {
            KButton push = new KButton { Text = name, Size = new Size(100, 30), IsPushButton = true };
            // One handler serves all three buttons, naming the pushed one through sender.
            push.ButtonPushed += delegate(object sender) { status.Text = "Pushed: " + ((KButton)sender).Text; };
            pushGroup.Controls.Add(push);
        }
        page.Controls.Add(pushGroup);
        page.SetFlowBreak(pushGroup, true);

        KCheckBox check = new KCheckBox { Text = "Skinned check box", Size = new Size(180, 24), Checked = true };
        KCheckBox checkOff = new KCheckBox { Text = "Disabled", Size = new Size(120, 24), Enabled = false };
        KComboBox combo = new KComboBox { Size = new Size(180, 24) };
        // The "-" string sits between the plain items and the two ComboMenuItem entries, of which
        // the first starts checked.
        combo.Items.AddRange(new object[] { "First", "Second", "-", new ComboMenuItem("Checked item") { Checked = true }, new ComboMenuItem("Unchecked item") });
        // The handler is attached after this, so the first selection leaves the status text alone.
        combo.SetSelectedIndex(0);
        combo.SelectedIndexChanged += delegate { status.Text = "Combo: " + combo.Text; };
        page.Controls.AddRange(new Control[] { check, checkOff, combo });
        page.SetFlowBreak(combo, true);

        // Rounded panels, light and dark, with skinned buttons inside.
        RoundedPanel light = new RoundedPanel { Size = new Size(220, 90) };
        light.Controls.Add(new Label { Text = "Rounded panel", Location = new Point(12, 12), AutoSize = true, BackColor = Color.Transparent, ForeColor = SystemColors.ControlText });
        // Dark scheme with a matching back colour; the button inside uses the dark button scheme
        // and white text.
        RoundedPanel dark = new RoundedPanel { Size = new Size(220, 90), ColorScheme = ECustomControlColorScheme.Dark, BackColor = Color.FromArgb(45, 45, 48) };
        dark.Controls.Add(new KButton { Text = "Dark", ColorScheme = ECustomControlColorScheme.kDark, Location = new Point(12, 30), Size = new Size(100, 30), ForeColor = Color.White });
        RoundedPanel title = new RoundedPanel { Size = new Size(220, 30), ControlType = ECustomControlType.WindowTitleBar };
        page.Controls.AddRange(new Control[] { light, dark, title });
        page.SetFlowBreak(title, true);

        // A panel switcher over three pages.
        Panel host = new Panel { Size = new Size(420, 150), BorderStyle = BorderStyle.FixedSingle };
        // The switcher takes the top 40 pixels of the 150-pixel host; each page below starts at y
        // 40 and is 110 high, filling the rest.
        PanelSwitcher switcher = new PanelSwitcher { Location = new Point(0, 0), Size = new Size(420, 40), ColorScheme = ECustomControlColorScheme.White, BackColor = SystemColors.Control,
                                                   IsVertical = true, CenterTabs = true, FixedTabSize = new Size(100, 26), UseFixedTabSize = true };
        host.Controls.Add(switcher);
        foreach (string name in new[] { "Photos", "Settings", "Export" })
        {
            Panel tabPage = new Panel { Text = name, Location = new Point(0, 40), Size = new Size(420, 110) };
            tabPage.Controls.Add(new Label { Text = "The " + name.ToLower() + " page", Location = new Point(10, 10), AutoSize = true });
            host.Controls.Add(tabPage);
            // Each page is a child of the host for layout and also listed in the switcher's
            // TabPages.
            switcher.TabPages.Add(tabPage);
        }
        // Reports the zero-based index, e.g. "Page: 0" for the first page added.
        switcher.SelectedIndexChanged += delegate { status.Text = "Page: " + switcher.SelectedIndex; };
        page.Controls.Add(host);
        page.SetFlowBreak(host, true);
        // Added last, after the host's flow break, so it sits at the bottom of the page.
        page.Controls.Add(status);
    }
}
