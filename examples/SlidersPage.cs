/*
 * Places its controls top to bottom and writes their values to one label: two sliders with
 * different ranges and steps, a scrollable panel over a grid of labels larger than itself, and a
 * stand-alone scroll bar with its own value label.
 */
using System.Drawing;
using System.Windows.Forms;
using ZaltaNix;

static partial class Program
{
    /// <summary>
    /// Two sliders (the value box of each opens on a click on its value or on Space), a scrollable
    /// panel with content larger than itself, and a scroll bar on its own.
    /// </summary>
    static void AddSlidersPage(TabControl tabs, string[] args)
    {
        FlowLayoutPanel page = AddPage(tabs, "Sliders and scrolling");
        // Top-down flow puts each control under the one before it.
        page.FlowDirection = FlowDirection.TopDown;

        Label report = new Label { AutoSize = true, Text = "Drag, click, use the arrow keys or the wheel; double click the cursor to reset." };
        page.Controls.Add(report);

        // Range 0 to 100 with steps of 1 and 10; it starts at 40, while the default of 50 is the
        // value the report's double-click hint brings back.
        KSlider brightness = new KSlider { Width = 300, Height = 40, MinValue = 0, MaxValue = 100, SmallValue = 1, BigValue = 10,
                                           CurrentValue = 40, DefaultValue = 50, ShowText = true, ShowScale = true, Text = "Brightness" };
        // The value is cut to a whole number with a percent sign, e.g. 40.0 shows as "40%".
        brightness.LabelFunction = v => (int)v + "%";
        // Changing fires while the value moves, Changed once it is set; both write to the same
        // report.
        brightness.SliderValueChanging += (s, a) => report.Text = "Brightness moving: " + a.Value;
        brightness.SliderValueChanged += (s, a) => report.Text = "Brightness set to " + a.Value;
        page.Controls.Add(brightness);

        // Range -2 to 2 in steps of 0.1 and 1; the report formats the value with one decimal, e.g.
        // -0.5 as "-0.5".
        KSlider exposure = new KSlider { Width = 300, Height = 40, MinValue = -2, MaxValue = 2, SmallValue = 0.1f, BigValue = 1,
                                         CurrentValue = 0, DefaultValue = 0, ShowText = true, ShowValueAsFloat = true,
                                         SliderSize = KSlider.ESliderSize.Small, Text = "Exposure (EV)" };
        exposure.SliderValueChanged += (s, a) => report.Text = "Exposure set to " + a.Value.ToString("0.0");
        page.Controls.Add(exposure);

        KScrollablePanel scrollable = new KScrollablePanel { Size = new Size(320, 200), BorderStyle = BorderStyle.FixedSingle };
        // The 700 x 560 content is larger than the 320 x 200 panel both ways; the labels sit 140
        // pixels apart across and 70 down, so the last one starts at (570, 500).
        Panel content = new Panel { Size = new Size(700, 560), BackColor = Color.AliceBlue, ForeColor = SystemColors.ControlText };
        for (int row = 0; row < 8; row++)
            for (int column = 0; column < 5; column++)
                content.Controls.Add(new Label { Text = string.Format("Row {0}, column {1}", row + 1, column + 1), AutoSize = true,
                                                 Location = new Point(10 + column * 140, 10 + row * 70) });
        scrollable.Controls.Add(content);
        page.Controls.Add(scrollable);

        Label barValue = new Label { AutoSize = true, Text = "Scroll bar value: 0" };
        KScrollBar bar = new KScrollBar { Size = new Size(300, 15), Orientation = EScrollbarOrientation.Horizontal,
                                          Maximum = 100, LargeChange = 10, GripEnabled = true };
        // Only the label below shows the bar's value.
        bar.Scroll += (s, e) => barValue.Text = "Scroll bar value: " + bar.Value;
        page.Controls.Add(bar);
        page.Controls.Add(barValue);
    }
}
