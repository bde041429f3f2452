/*
 * Puts skinned controls on a real form and drives them through their non-public event handlers by
 * reflection. It then renders them to bitmaps and checks the grey level or colour at chosen
 * pixels. Show builds and pumps the form, and Call invokes one handler and pumps again, so a
 * repaint has landed before the next Draw. Draw renders one control to a bitmap, and Grey and Has
 * read that bitmap back. Each test disposes its form through using, which also disposes the
 * controls on it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Quarevel.Misc;
using Xunit;
using ZaltaNix;

/// <summary>
/// KButton, KCheckBox, KComboBox, the menu renderers, RoundedPanel and PanelSwitcher, painted
/// from the placeholder skins: every state slice of a skin is a flat grey of its own (for example
/// ButtonsAction: normal 210, sunken 170, active 225, disabled 235; ButtonPush3: 210 unpushed,
/// 160 pushed).
/// </summary>
public class SkinnedControlTests
{
    /// <summary>
    /// Looks up the handler by its name and by the exact runtime type of e, so a MouseEventArgs
    /// finds OnMouseDown(MouseEventArgs). If no such method exists, GetMethod gives null and the
    /// Invoke fails the test with an exception.
    /// </summary>
    static void Call(Control c, string method, EventArgs e)
    {
        c.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(c, new object[] { e });
        // Processes any invalidation the handler queued before the caller reads pixels.
        Application.DoEvents();
    }

    static Form Show(params Control[] controls)
    {
        // The size leaves room for controls placed at offsets such as Left = 110 or Top = 70.
        Form form = new Form { Size = new Size(500, 400), BackColor = Color.White };
        form.Controls.AddRange(controls);
        form.Show();
        // Pumping after Show creates the handles and runs the first layout and paint.
        Application.DoEvents();
        return form;
    }

    internal static Bitmap Draw(Control c)
    {
        // The bitmap is exactly the control's size, and the caller owns it and disposes it.
        Bitmap bmp = new Bitmap(c.Width, c.Height);
        c.DrawToBitmap(bmp, new Rectangle(Point.Empty, c.Size));
        return bmp;
    }

    /// <summary>
    /// Only the red channel is read, which is enough because the skins are flat greys with equal
    /// channels.
    /// </summary>
    static int Grey(Control c, int x, int y)
    {
        using (Bitmap bmp = Draw(c))
            return bmp.GetPixel(x, y).R;
    }

    /// <summary>
    /// Whether some pixel of the area is within 12 of the colour on every channel.
    /// </summary>
    static bool Has(Bitmap bmp, Rectangle area, Color color)
    {
        // Returns at the first match, so a full scan happens only when the colour is absent. The
        // area must lie inside the bitmap, because GetPixel throws outside it.
        for (int y = area.Top; y < area.Bottom; y++)
            for (int x = area.Left; x < area.Right; x++)
            {
                Color p = bmp.GetPixel(x, y);
                if (Math.Abs(p.R - color.R) <= 12 && Math.Abs(p.G - color.G) <= 12 && Math.Abs(p.B - color.B) <= 12)
                    return true;
            }
        return false;
    }

    [Fact]
    public void KButtonDrawsNormalPressedHoveredAndDisabledFaces()
    {
        KButton button = new KButton { Text = "Press", Size = new Size(100, 30) };
        using (Show(button))
        {
            // Pixel (3, 3) is read as the face colour in every state below.
            Assert.Equal(210, Grey(button, 3, 3));
            Call(button, "OnMouseEnter", EventArgs.Empty);
            Assert.Equal(210, Grey(button, 3, 3));            // hovering alone keeps the face
            // Pressing switches to the sunken slice.
            Call(button, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
            Assert.Equal(170, Grey(button, 3, 3));
            Call(button, "OnMouseLeave", EventArgs.Empty);
            Assert.Equal(210, Grey(button, 3, 3));            // dragged off: raised again
            // Releasing first ends the press, so the next check sees only the change to Enabled.
            Call(button, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
            button.Enabled = false;
            Assert.Equal(235, Grey(button, 3, 3));
        }
    }

    [Fact]
    public void EveryKButtonTypeDrawsItsSkinAndText()
    {
        // Covers every value of the enum, so a newly added type is checked without changing this
        // loop.
        foreach (ECustomControlType type in Enum.GetValues(typeof(ECustomControlType)))
        {
            KButton button = new KButton { ControlType = type, Text = "WWW", Size = new Size(100, 30) };
            // Without focus on the button, the face that is read does not depend on focus.
            using (Show(new TextBox(), button))             // the box takes the focus
            using (Bitmap bmp = Draw(button))
            {
                int face = bmp.GetPixel(3, 3).R;
                bool imageButton = face == 60;                 // a glyph stretched over the button
                // 118 and 108: the skins of the types that draw light text on a dark form.
                Assert.True(imageButton || face == 210 || face == 118 || face == 108, type + " face " + face);
                // The rectangle is the middle of the 100x30 button, where "WWW" must appear. The
                // two settings types expect light text and every other type expects dark text.
                if (!imageButton)
                    Assert.True(Has(bmp, new Rectangle(30, 8, 40, 14), type == ECustomControlType.kButtonSettings || type == ECustomControlType.kButtonSettingsDisclosure ? QuarevelConstants.ColorForeLight : QuarevelConstants.ColorForeDark), type + " text");
            }
        }
    }

    [Fact]
    public void PushButtonsKeepOneSelectedAndRaiseButtonPushed()
    {
        KButton one = new KButton { Text = "One", Size = new Size(80, 30), IsPushButton = true };
        KButton two = new KButton { Text = "Two", Size = new Size(80, 30), IsPushButton = true, Left = 100 };
        List<object> pushed = new List<object>();
        // The handler receives the button itself, and the log records which button raised it.
        one.ButtonPushed += s => pushed.Add(s);
        two.ButtonPushed += s => pushed.Add(s);
        using (Show(one, two))
        {
            one.PerformClick();
            two.PerformClick();
            // Each click raises ButtonPushed once, in click order, and clicking two clears one's
            // selection.
            Assert.Equal(new object[] { one, two }, pushed);
            Assert.False(one.IsSelectePushButton);
            Assert.True(two.IsSelectePushButton);
            Assert.Equal(210, Grey(one, 3, 3));
            Assert.Equal(160, Grey(two, 3, 3));
        }
    }

    [Fact]
    public void ToggleButtonFlipsOnEachClickAndShowsThePushedFace()
    {
        KButton toggle = new KButton { Text = "Toggle", Size = new Size(80, 30), IsToggleButton = true };
        bool seenInClick = false;
        // Recording IsToggled inside Click shows that the flip happens before Click handlers run.
        toggle.Click += delegate { seenInClick = toggle.IsToggled; };
        using (Show(toggle))
        {
            toggle.PerformClick();
            Assert.True(toggle.IsToggled);
            Assert.True(seenInClick);
            Assert.Equal(160, Grey(toggle, 3, 3));
            toggle.PerformClick();
            Assert.False(toggle.IsToggled);
            Assert.Equal(210, Grey(toggle, 3, 3));
        }
    }

    [Fact]
    public void SetTextAndAutoSizeFitTheTextAndTheIcon()
    {
        // No size is given; SetText below has to produce one.
        KButton sized = new KButton { Text = "x" };
        Bitmap icon = new Bitmap(20, 20);
        using (Graphics g = Graphics.FromImage(icon))
            g.Clear(Color.Red);
        KButton withIcon = new KButton { Text = "Icon", AutoSize = true, Icon = icon, Top = 50 };
        using (Show(sized, withIcon))
        using (Graphics g = sized.CreateGraphics())
        {
            sized.SetText("A longer text");
            // The expectation is built from the same MeasureString call, so font and DPI
            // differences between machines cancel out.
            Size text = g.MeasureString("A longer text", sized.Font).ToSize();
            // Borders of 8 on each side, plus 10.
            Assert.Equal(new Size(text.Width + 26, text.Height + 16), sized.Size);

            Size iconText = g.MeasureString("Icon", withIcon.Font).ToSize();
            // The 20 px icon adds its width, and the height is at least 36. For example, if "Icon"
            // measures 30x15, the expected size is 30 + 26 + 20 = 76 by Math.Max(36, 31) = 36.
            Assert.Equal(new Size(iconText.Width + 26 + 20, Math.Max(36, iconText.Height + 16)), withIcon.Size);
            // (10, 10) must fall on the solid red icon.
            Assert.Equal(Color.Red.ToArgb(), Draw(withIcon).GetPixel(10, 10).ToArgb());
        }
    }

    [Fact]
    public void KCheckBoxTogglesAndDrawsItsState()
    {
        KCheckBox check = new KCheckBox { Text = "Check", Size = new Size(120, 24) };
        using (Show(check))
        {
            // (3, 12) is in the check box at the left edge, halfway down the 24 px height: 250
            // unchecked, 90 checked, 150 disabled.
            Assert.Equal(250, Grey(check, 3, 12));
            // Clicking alone flips Checked.
            Call(check, "OnClick", EventArgs.Empty);
            Assert.True(check.Checked);
            Assert.Equal(90, Grey(check, 3, 12));
            check.Enabled = false;
            Assert.Equal(150, Grey(check, 3, 12));
        }
    }

    class ComboMenuItem : MenuItem
    {
        public ComboMenuItem(string text) : base(text) { }
        /// <summary>
        /// With ToString returning Text, the combo shows and reports the menu text, as the Text
        /// check below relies on.
        /// </summary>
        public override string ToString() { return Text; }
    }

    static Bitmap DrawItem(KComboBox combo, int index, Rectangle bounds)
    {
        // A fresh bitmap of the drop-down width and 200 rows, so the bounds passed in must lie
        // within those rows.
        Bitmap bmp = new Bitmap(combo.DropDownWidth, 200);
        using (Graphics g = Graphics.FromImage(bmp))
            Call(combo, "OnDrawItem", new DrawItemEventArgs(g, combo.Font, bounds, index, DrawItemState.None));
        return bmp;
    }

    [Fact]
    public void KComboBoxDrawsItemsWithChecksAndSelectsWithoutRunningTheMenuItem()
    {
        KComboBox combo = new KComboBox { Size = new Size(150, 24) };
        ComboMenuItem checkedItem = new ComboMenuItem("Checked") { Checked = true };
        bool clicked = false;
        checkedItem.Click += delegate { clicked = true; };
        combo.Items.AddRange(new object[] { "Plain", checkedItem, new ComboMenuItem("Unchecked") });
        using (Show(combo))
        {
            // SetSelectedIndex moves the selection without running the item's Click handler.
            combo.SetSelectedIndex(1);
            Assert.Equal(1, combo.SelectedIndex);
            Assert.Equal("Checked", combo.Text);
            Assert.False(clicked);
            using (Bitmap face = Draw(combo))
            {
                Assert.Equal(112, face.GetPixel(3, 3).R);           // focused: the active face
                Assert.True(Has(face, new Rectangle(4, 4, 60, 16), QuarevelConstants.ColorForeLight3));
            }

            Rectangle row = new Rectangle(0, 40, combo.DropDownWidth, 20);
            using (Bitmap drawn = DrawItem(combo, 1, row))
            {
                // (4, 50) is halfway down the 40..60 row, in the check column: 150 with the check
                // and 59 without.
                Assert.Equal(150, drawn.GetPixel(4, 50).R);          // the check image
                // The text is looked for right of the check column, from x = 15.
                Assert.True(Has(drawn, new Rectangle(15, 40, 60, 20), QuarevelConstants.ColorForeLight3));
            }
            using (Bitmap drawn = DrawItem(combo, 2, row))
                Assert.Equal(59, drawn.GetPixel(4, 50).R);           // no check

            // A disabled entry picked from the list (Mono changes the index, then commits) goes
            // back to the last accepted one.
            combo.Items.Add(new ComboMenuItem("Disabled") { Enabled = false });
            // Setting the index and then committing reproduces the order the existing comment
            // describes.
            combo.SelectedIndex = 3;
            Call(combo, "OnSelectionChangeCommitted", EventArgs.Empty);
            Assert.Equal(1, combo.SelectedIndex);
        }
    }

    static MenuStrip NewMenu(ToolStripRenderer renderer, out ToolStripMenuItem file)
    {
        // With Dock none and AutoSize off, the strip keeps exactly 300x26.
        MenuStrip menu = new MenuStrip { Renderer = renderer, Dock = DockStyle.None, AutoSize = false, Size = new Size(300, 26) };
        file = new ToolStripMenuItem("File");
        file.DropDownItems.Add("Open");
        file.DropDownItems.Add(new ToolStripSeparator());
        file.DropDownItems.Add(new ToolStripMenuItem("Grid") { Checked = true });
        file.DropDown.Renderer = renderer;    // Mono's drop-downs don't take the strip's renderer
        menu.Items.Add(file);
        menu.Items.Add(new ToolStripMenuItem("Second"));
        return menu;
    }

    [Fact]
    public void MenuRenderersDrawItemsSeparatorsAndChecksInTheirColours()
    {
        // Top is the text colour expected on the strip's items and Down the colour expected on the
        // drop-down's first item. Color.Empty skips the drop-down check.
        var cases = new[]
        {
            new { Renderer = (ToolStripRenderer)new KMenuStripRenderer(), Top = QuarevelConstants.ColorForeLight3, Down = QuarevelConstants.ColorForeLight3 },
            new { Renderer = (ToolStripRenderer)new MainMenuRendererDark(), Top = QuarevelConstants.ColorForeLight3, Down = Color.Empty },
            new { Renderer = (ToolStripRenderer)new MainMenuRendererLight(), Top = QuarevelConstants.ColorForeLight, Down = QuarevelConstants.ColorForeDark },
        };
        foreach (var c in cases)
        {
            ToolStripMenuItem file;
            MenuStrip menu = NewMenu(c.Renderer, out file);
            using (Form form = Show(menu))
            {
                using (Bitmap top = Draw(menu))
                    foreach (ToolStripItem item in menu.Items)
                        Assert.True(Has(top, item.Bounds, c.Top), c.Renderer + " " + item.Text);
                // Opening the drop-down creates its window, so that it can be drawn.
                file.ShowDropDown();
                ToolStripDropDown down = file.DropDown;
                // The renderers set the items' colours while painting: the second paint shows them.
                Draw(down).Dispose();
                using (Bitmap drop = Draw(down))
                {
                    Rectangle open = down.Items[0].Bounds, separator = down.Items[1].Bounds, grid = down.Items[2].Bounds;
                    Assert.True(c.Down.IsEmpty || Has(drop, open, c.Down), c.Renderer + " drop-down text");
                    if (c.Renderer is KMenuStripRenderer)
                    {
                        // The separator is a black line at half its height, read 20 px in from its
                        // left.
                        Assert.Equal(Color.Black.ToArgb(), drop.GetPixel(separator.Left + 20, separator.Top + separator.Height / 2).ToArgb());
                        // The check image lies in the first 24 px of the checked Grid item.
                        Assert.True(Has(drop, new Rectangle(grid.Left, grid.Top, 24, grid.Height), Color.FromArgb(150, 150, 150)), "check image");
                        // The 16 px mark is centred in Mono's image rectangle of the item, (2, 1, 19, 19).
                        Assert.Equal(150, drop.GetPixel(grid.Left + 3, grid.Top + 2).R);
                        // Centring gives 2 + (19 - 16) / 2 = 3 across and 1 + (19 - 16) / 2 = 2
                        // down, so the mark covers x 3..18 and y 2..17. This pixel and the one
                        // read above are two of its far corners.
                        Assert.Equal(150, drop.GetPixel(grid.Left + 18, grid.Top + 17).R);
                    }
                }
                // Closing the drop-down before the form is disposed leaves the next case to start
                // from a closed menu.
                file.HideDropDown();
            }
        }
    }

    [Fact]
    public void RoundedPanelDrawsItsSkinPerSchemeAndState()
    {
        RoundedPanel light = new RoundedPanel { Size = new Size(100, 60) };
        RoundedPanel dark = new RoundedPanel { Size = new Size(100, 60), ColorScheme = ECustomControlColorScheme.Dark, Left = 110 };
        RoundedPanel title = new RoundedPanel { Size = new Size(100, 30), ControlType = ECustomControlType.WindowTitleBar, Top = 70 };
        using (Show(light, dark, title))
        {
            // The centre pixel of each panel shows its fill: 215 for the light scheme and 62 for
            // the dark one. The title bar gives 180 enabled and 210 disabled.
            Assert.Equal(215, Grey(light, 50, 30));
            Assert.Equal(62, Grey(dark, 50, 30));
            Assert.Equal(180, Grey(title, 50, 15));
            title.Enabled = false;
            Assert.Equal(210, Grey(title, 50, 15));
        }
    }

    [Fact]
    public void PanelSwitcherShowsOnePageAndSwitchesOnATabClick()
    {
        // Wider than high, so that its paints keep the tabs side by side.
        PanelSwitcher switcher = new PanelSwitcher { Size = new Size(300, 40), IsVertical = true, CenterTabs = true, ColorScheme = ECustomControlColorScheme.White, FixedTabSize = new Size(80, 24), UseFixedTabSize = true };
        List<int> changes = new List<int>();
        // Logs the new index on each change, so the log shows both how many changes there were and
        // their values.
        switcher.SelectedIndexChanged += delegate { changes.Add(switcher.SelectedIndex); };
        Panel[] pages = { new Panel { Text = "One" }, new Panel { Text = "Two" }, new Panel { Text = "Three" } };
        using (Form form = Show(switcher))
        {
            foreach (Panel page in pages)
            {
                // Each page sits below the 40 px switcher and is added to both the form and
                // TabPages.
                page.Top = 40;
                form.Controls.Add(page);
                switcher.TabPages.Add(page);
            }
            // Only the first page added is shown.
            Assert.Equal(new[] { true, false, false }, Array.ConvertAll(pages, p => p.Visible));
            // Tabs of 80 with 8 between them: the third starts at 176.
            Assert.Equal(128, Grey(switcher, 10, 14));
            // x = 200 lies on the third tab.
            Call(switcher, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 200, 14, 0));
            Assert.Equal(new[] { 2 }, changes);
            Assert.Equal(new[] { false, false, true }, Array.ConvertAll(pages, p => p.Visible));
            // The first tab now shows the unselected 100, and the third tab, read at x = 186,
            // shows the selected 128.
            Assert.Equal(100, Grey(switcher, 10, 14));
            Assert.Equal(128, Grey(switcher, 186, 14));
            Call(switcher, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 200, 14, 0));
            Assert.Single(changes);                           // the selected tab raises nothing
        }
    }

    [Fact]
    public void PanelSwitcherDrawsItsLabelsAcrossInTheDefaultSideBySideLayout()
    {
        // Wider than high, as in the test above, but with the constructor's layout.
        PanelSwitcher switcher = new PanelSwitcher { Size = new Size(300, 40), CenterTabs = true, ColorScheme = ECustomControlColorScheme.White, FixedTabSize = new Size(80, 24), UseFixedTabSize = true };
        Panel page = new Panel { Text = "One" };
        using (Form form = Show(switcher))
        {
            // As in the test above, the page goes on the form and into TabPages, and with one page
            // it is the selected one.
            form.Controls.Add(page);
            switcher.TabPages.Add(page);
            using (Bitmap bmp = Draw(switcher))
            {
                // Centred across the tab of 80 (from 8, with the spacing), not turned down its left side.
                Assert.True(Has(bmp, new Rectangle(36, 4, 24, 16), Color.Black));
                Assert.False(Has(bmp, new Rectangle(0, 0, 30, 24), Color.Black));
            }
        }
    }
}
