/*
 * Tests for the small controls: each test builds a control, sets its properties or feeds it input,
 * and checks the state it ends in. Several tests put the control on a shown Form and pump the
 * message loop with Application.DoEvents, so that focus, painting and screen capture behave as
 * they do on a desktop. Keystrokes go through the WndProc helper in ImageViewTests, and mouse
 * events by invoking protected Control handlers through reflection. The preference test puts back
 * the registry value it changes, even when an assertion fails.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Quarevel.Misc;
using Xunit;
using ZaltaNix;

public class BasicControlsTests
{
    [Fact]
    public void NumberBoxKeepsOnlyAllowedIntegers()
    {
        // The range is -10 to 50, so the assertions below hold "42" and reject "51" for the
        // maximum.
        NumberBox box = new NumberBox { MinValue = -10, MaxValue = 50 };
        // The empty text of a new box doesn't parse.
        Assert.Equal(0, box.Value);
        // Counts every NumberChanged, including those raised when a rejected text is put back.
        int changes = 0;
        box.NumberChanged += delegate { changes++; };

        box.Text = "42";
        Assert.Equal(42, box.Value);
        Assert.Equal(1, changes);

        // 51 is one over MaxValue, so the box goes back to "42" instead of keeping the new text.
        box.Text = "51";
        Assert.Equal("42", box.Text);
        box.Text = "abc";
        Assert.Equal("42", box.Text);
        // A negative value needs AllowNegative as well as MinValue.
        box.Text = "-5";
        Assert.Equal("42", box.Text);
        // With negatives allowed, -5 now passes, since it lies within MinValue -10; this is the
        // fifth change counted: 42, the three restorations, then -5.
        box.AllowNegative = true;
        box.Text = "-5";
        Assert.Equal(-5, box.Value);
        // Each rejection puts back the last accepted text, which raises NumberChanged again.
        Assert.Equal(5, changes);

        // Typed into the focused box, a leading minus sign and a number on the way up to MinValue
        // stay; unfinished text goes back to the last accepted value when the focus leaves.
        using (Form form = new Form())
        {
            NumberBox typed = new NumberBox(5) { AllowNegative = true, MinValue = -50, MaxValue = 500 };
            TextBox other = new TextBox();
            form.Controls.Add(typed);
            form.Controls.Add(other);
            form.Show();
            typed.Focus();
            Application.DoEvents();
            // SelectAll first, so each call replaces the whole text, one WM_CHAR per character, as
            // if typed.
            Action<string> type = keys =>
            {
                typed.SelectAll();
                foreach (char ch in keys)
                    ImageViewTests.Send(typed, 0x102, ch);   // WM_CHAR
            };
            type("-25");
            Assert.Equal(-25, typed.Value);
            // Raising MinValue to 100 means the prefixes "1" and "12" of the next input lie below
            // the range, yet the box must keep them while typing.
            typed.MinValue = 100;
            type("120");
            Assert.Equal(120, typed.Value);
            // "3" stays visible as unfinished text, but Value keeps the last accepted 120.
            type("3");
            Assert.Equal("3", typed.Text);
            Assert.Equal(120, typed.Value);
            // Moving the focus to the other box is what makes the box put back "120".
            other.Focus();
            Application.DoEvents();
            Assert.Equal("120", typed.Text);
        }
    }

    [Fact]
    public void DisablableTextBoxSwitchesBetweenBoxAndLabel()
    {
        DisablableTextBox box = new DisablableTextBox();
        box.Text = "value";
        box.Font = new Font(FontFamily.GenericSansSerif, 11f);
        box.IsEnabled = true;
        TextBox inner = null;
        Label label = null;
        // The inner text box and label are found by type among the children.
        foreach (Control c in box.Controls)
        {
            if (c is TextBox) inner = (TextBox)c;
            if (c is Label) label = (Label)c;
        }
        Assert.True(inner.Visible);
        Assert.False(label.Visible);
        // While enabled, the text box is visible and drawn in ColorForeLight, and the hidden label
        // already holds the text at the box's 11-point size.
        Assert.Equal(QuarevelConstants.ColorForeLight, inner.ForeColor);
        Assert.Equal("value", label.Text);
        Assert.Equal(11f, label.Font.Size);

        // Disabling swaps which child is visible and draws the label in ColorForeLight2, without
        // changing Text.
        box.IsEnabled = false;
        Assert.False(inner.Visible);
        Assert.True(label.Visible);
        Assert.Equal(QuarevelConstants.ColorForeLight2, label.ForeColor);
        Assert.Equal("value", box.Text);
        // Text typed into the box is what the label shows once disabled.
        box.IsEnabled = true;
        inner.Text = "edited";
        box.IsEnabled = false;
        Assert.Equal("edited", label.Text);
        Assert.Equal("edited", box.Text);
        // A new box shows its text box (the second child) and reads what is typed into it.
        DisablableTextBox fresh = new DisablableTextBox { Text = "old" };
        ((TextBox)fresh.Controls[1]).Text = "typed";
        Assert.Equal("typed", fresh.Text);

        // Made disabled before its form shows, the box appears on the screen once enabled.
        using (Form form = new Form { BackColor = Color.Gray })
        {
            // Black text on a white box over a gray form, so the text's pixels are the only dark
            // ones in the capture.
            DisablableTextBox shown = new DisablableTextBox { Size = new Size(120, 22), BackColor = Color.White, Text = "6500" };
            shown.IsEnabled = false;
            form.Controls.Add(shown);
            form.Show();
            Application.DoEvents();
            shown.IsEnabled = true;
            shown.ForeColor = Color.Black;
            // Ten pumps, 20 ms apart (the Sleep sits in the loop's increment), give the window
            // time to repaint before the screen is read.
            for (int i = 0; i < 10; i++, System.Threading.Thread.Sleep(20))
                Application.DoEvents();
            using (Bitmap screen = new Bitmap(shown.Width, shown.Height))
            {
                using (Graphics g = Graphics.FromImage(screen))
                    g.CopyFromScreen(shown.PointToScreen(Point.Empty), Point.Empty, screen.Size);
                // Counts pixels with red below 100 in the 58 x 18 area from (2, 2); at least 10
                // means text was drawn, at most 1000 of the 1044 means it isn't all dark.
                int dark = 0;
                for (int x = 2; x < 60; x++)
                    for (int y = 2; y < 20; y++)
                        dark += screen.GetPixel(x, y).R < 100 ? 1 : 0;
                Assert.InRange(dark, 10, 1000);
            }
        }
    }

    [Fact]
    public void ScaleAwarePanelRaisesControlScaledWhenEitherAxisChanges()
    {
        ScaleAwarePanel panel = new ScaleAwarePanel { Size = new Size(200, 100) };
        ControlScaledEventArgs scaled = null;
        panel.ControlScaled += (sender, e) => scaled = e;

        // 300 / 200 gives XScale 1.5, and the unchanged height gives YScale 1.
        panel.Size = new Size(300, 100);
        Assert.Equal(1.5f, scaled.XScale);
        Assert.Equal(1f, scaled.YScale);

        // Each scale is measured against the previous size, not the first: 450 / 300 and 150 / 100
        // are both 1.5.
        panel.Size = new Size(450, 150);
        Assert.Equal(1.5f, scaled.XScale);
        Assert.Equal(1.5f, scaled.YScale);

        scaled = null;
        // A move without a resize must raise no ControlScaled, so scaled stays null.
        panel.Location = new Point(10, 10);
        Assert.Null(scaled);
    }

    [Fact]
    public void HelpLabelShowsTheHoveredToolTipInAFontThatFits()
    {
        using (Form form = new Form())
        {
            Button button = new Button();
            form.Controls.Add(button);
            HelpLabel help = new HelpLabel { Size = new Size(120, 20), Font = new Font(FontFamily.GenericSansSerif, 12f) };
            form.Controls.Add(help);
            ToolTip tips = new ToolTip();
            string text = "A long help text that can't fit on one line of this label at twelve points";
            tips.SetToolTip(button, text);
            // The label takes its text from the ToolTip of whatever control in the form is
            // hovered.
            help.SetHelpHandlers(form, tips);

            // No real pointer is present, so the protected OnMouseHover is invoked by reflection
            // to raise MouseHover on the button.
            MethodInfo hover = typeof(Control).GetMethod("OnMouseHover", BindingFlags.NonPublic | BindingFlags.Instance);
            hover.Invoke(button, new object[] { EventArgs.Empty });
            Assert.Equal(text, help.Text);
            // The 12-point font is reduced until the long text fits the 120 x 20 label.
            Assert.True(help.Font.Size < 12f);

            MethodInfo leave = typeof(Control).GetMethod("OnMouseLeave", BindingFlags.NonPublic | BindingFlags.Instance);
            leave.Invoke(button, new object[] { EventArgs.Empty });
            Assert.Equal("", help.Text);

            // A label shrunk to no height fits the text at no size: the font stops at its smallest
            // instead of failing the hover.
            help.Height = 0;
            hover.Invoke(button, new object[] { EventArgs.Empty });
            Assert.Equal(text, help.Text);
        }
    }

    [Fact]
    public void SaveSettingsControlStoresThePreferenceAtOnce()
    {
        // Kept so the finally block can restore the user's stored preference.
        bool saved = RegistryAccess.SaveSettingsWithImage;
        try
        {
            SaveSettingsControl control = new SaveSettingsControl();
            CheckBox box = (CheckBox)control.Controls[0];
            Assert.Equal("Save the settings with the image", box.Text);
            // Flipping the check box must write the registry at once; a new control then reads the
            // new value back.
            box.Checked = !saved;
            Assert.Equal(!saved, RegistryAccess.SaveSettingsWithImage);
            Assert.Equal(!saved, ((CheckBox)new SaveSettingsControl().Controls[0]).Checked);
        }
        finally
        {
            RegistryAccess.SaveSettingsWithImage = saved;
        }
    }

    /// <summary>
    /// Each value becomes the nearest third or half, positive ones with a plus sign: 1.45 is 0.05
    /// from 1.5 but 0.12 from 1.33, so "+1.50"; -1.7 is 0.03 from -1.67 but 0.2 from -1.5, so
    /// "-1.67".
    /// </summary>
    [Theory]
    [InlineData(1.45f, "+1.50")]
    [InlineData(-0.3f, "-0.33")]
    [InlineData(0f, "0.00")]
    [InlineData(2.1f, "+2.00")]
    [InlineData(-1.7f, "-1.67")]
    [InlineData(0.9f, "+1.00")]
    public void EVFieldRoundsToThirdsAndHalves(float value, string text)
    {
        Assert.Equal(text, new EVField(value).ToString());
    }

    [Fact]
    public void FramedPictureBoxDrawsItsImage()
    {
        // A red bitmap, so any pixel of the drawn control that shows the image is red.
        Bitmap image = new Bitmap(100, 100);
        using (Graphics g = Graphics.FromImage(image))
            g.Clear(Color.Red);
        FramedPictureBox box = new FramedPictureBox { Image = image };
        // The box takes the size of its image.
        Assert.Equal(new Size(100, 100), box.Size);
        using (Bitmap shown = SkinnedControlTests.Draw(box))
        {
            Assert.Equal(Color.Red.ToArgb(), shown.GetPixel(50, 50).ToArgb());
        }
    }
}
