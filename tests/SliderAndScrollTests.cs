/*
 * Drives KScrollBar, KSlider and KScrollablePanel by building raw window messages and invoking the
 * protected WndProc by reflection, as real input would reach them. It then checks the values,
 * visibility and the logged events. Send packs the point into lParam and pumps messages after each
 * call, and Click is a button-down then button-up at one point. Pump keeps the message loop
 * running for a while so that timer-driven events fire. NewBar and NewSlider attach handlers that
 * log every event in order, and the tests compare those logs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ZaltaNix;

/// <summary>
/// KScrollBar, KSlider with its value box, and KScrollablePanel, worked with the window messages
/// that mouse and keyboard send (layouts at 96 DPI).
/// </summary>
public class SliderAndScrollTests
{
    /// <summary>
    /// The standard Win32 message identifiers for key, character, mouse move, left button,
    /// double-click and wheel input.
    /// </summary>
    const int WM_KEYDOWN = 0x100, WM_KEYUP = 0x101, WM_CHAR = 0x102, WM_MOUSEMOVE = 0x200, WM_LBUTTONDOWN = 0x201,
              WM_LBUTTONUP = 0x202, WM_LBUTTONDBLCLK = 0x203, WM_MOUSEWHEEL = 0x20A;
    /// <summary>
    /// Taken from Control, but invoking it dispatches virtually, so each control's own override
    /// handles the message.
    /// </summary>
    static readonly MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);

    static void Send(Control c, int msg, int wParam, int x = 0, int y = 0)
    {
        // lParam carries x in the low word and y in the high word; for example, (7, 210) becomes
        // 0x00D20007. Reading Handle creates the window if none exists yet, which is why a bar
        // that is never put on a form still receives messages.
        wndProc.Invoke(c, new object[] { Message.Create(c.Handle, msg, (IntPtr)wParam, (IntPtr)((y << 16) | x)) });
        Application.DoEvents();
    }

    static void Click(Control c, int x, int y)
    {
        // wParam 1 is the left-button flag while the button is held; it is 0 on release.
        Send(c, WM_LBUTTONDOWN, 1, x, y);
        Send(c, WM_LBUTTONUP, 0, x, y);
    }

    static void Pump(int ms)
    {
        // Sleeps 20 ms between pumps until the time has passed, so timers get the chance to fire
        // inside DoEvents.
        for (DateTime end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(20))
            Application.DoEvents();
    }

    static KScrollBar NewBar(List<string> log)
    {
        // Arrows of 15 px and a track of 185; values 0..90 and a thumb of 18 px.
        KScrollBar bar = new KScrollBar { Size = new Size(15, 215), Maximum = 100, LargeChange = 10 };
        // Each Scroll entry logs the scroll type, the event's new value and the bar's Value at
        // that moment.
        bar.Scroll += (s, e) => log.Add(e.Type + " " + e.NewValue + " " + bar.Value);
        bar.ValueChanged += (s, e) => log.Add("changed " + bar.Value);
        return bar;
    }

    [Fact]
    public void ScrollBarArrowsAndTrackClicksMoveValueWithinItsRange()
    {
        List<string> log = new List<string>();
        KScrollBar bar = NewBar(log);
        // The lower arrow occupies the last 15 px, 200..215.
        Click(bar, 7, 210);               // lower arrow
        Assert.Equal(1, bar.Value);
        // ValueChanged is logged before Scroll, and each click ends with EndScroll.
        Assert.Equal(new[] { "changed 1", "SmallIncrement 1 1", "EndScroll 1 1" }, log);
        // A track click pages by LargeChange, so 1 becomes 11, and the click above the thumb takes
        // it back to 1.
        Click(bar, 7, 150);               // track below the thumb
        Assert.Equal(11, bar.Value);
        Click(bar, 7, 20);                // track above the thumb
        Assert.Equal(1, bar.Value);
        Click(bar, 7, 3);                 // upper arrow, twice: stops at Minimum
        Click(bar, 7, 3);
        Assert.Equal(0, bar.Value);
        log.Clear();
        Click(bar, 7, 3);
        // At Minimum, a click still raises Scroll and EndScroll but no ValueChanged.
        Assert.Equal(new[] { "SmallDecrement 0 0", "EndScroll 0 0" }, log);

        bar.Value = 500;                  // Maximum - LargeChange
        Assert.Equal(90, bar.Value);
        bar.Value = -4;
        Assert.Equal(0, bar.Value);
        bar.Value = 60;
        // The largest value becomes 100 - 50 = 50, so 60 is clamped to 50.
        bar.LargeChange = 50;             // a smaller range pulls Value in
        Assert.Equal(50, bar.Value);

        bar.Orientation = EScrollbarOrientation.Horizontal;
        bar.Size = new Size(215, 15);
        Click(bar, 210, 7);               // right arrow
        // 50 is already the largest value, so the right arrow changes nothing, while the left
        // arrow steps down to 49.
        Assert.Equal(50, bar.Value);
        Click(bar, 3, 7);
        Assert.Equal(49, bar.Value);
    }

    [Fact]
    public void ScrollBarThumbDragFollowsTheMouseAndWheelScrollsLines()
    {
        List<string> log = new List<string>();
        KScrollBar bar = NewBar(log);
        Send(bar, WM_LBUTTONDOWN, 1, 7, 20);   // the thumb spans 15..33
        // The track of 185 less the thumb of 18 leaves 167 px of travel for 90 values. Moving 167
        // px reaches 90, and moving 83 px gives 83 * 90 / 167 ≈ 44.7, which rounds to 45.
        Send(bar, WM_MOUSEMOVE, 1, 7, 20 + 167);
        Assert.Equal(90, bar.Value);
        // Dragging past the track end clamps to the largest value.
        Send(bar, WM_MOUSEMOVE, 1, 7, 400);
        Assert.Equal(90, bar.Value);
        Send(bar, WM_MOUSEMOVE, 1, 7, 20 + 83);
        Assert.Equal(45, bar.Value);
        Send(bar, WM_LBUTTONUP, 0, 7, 103);
        // ThumbTrack is logged during the drag, and the release logs ThumbPosition and then
        // EndScroll.
        Assert.Contains("ThumbTrack 90 90", log);
        Assert.Equal(new[] { "ThumbPosition 45 45", "EndScroll 45 45" }, log.GetRange(log.Count - 2, 2));

        // A press on the thumb, and a move back to where it was pressed, leave Value as it was.
        bar.Maximum = 1000;
        bar.Value = 500;
        Send(bar, WM_LBUTTONDOWN, 1, 7, 105);
        Send(bar, WM_MOUSEMOVE, 1, 7, 105);
        Send(bar, WM_MOUSEMOVE, 1, 7, 120);
        Send(bar, WM_MOUSEMOVE, 1, 7, 105);
        Send(bar, WM_LBUTTONUP, 0, 7, 105);
        Assert.Equal(500, bar.Value);

        bar.Value = 0;
        // The wheel delta sits in the high word of wParam, and -120 is one notch down, which
        // scrolls MouseWheelScrollLines.
        Send(bar, WM_MOUSEWHEEL, -120 << 16, 7, 100);
        Assert.Equal(SystemInformation.MouseWheelScrollLines, bar.Value);
        // Ten notches up from that small value clamps at Minimum.
        Send(bar, WM_MOUSEWHEEL, 1200 << 16, 7, 100);
        Assert.Equal(0, bar.Value);
        bar.AllowMouseWheelEvents = false;
        Send(bar, WM_MOUSEWHEEL, -120 << 16, 7, 100);
        Assert.Equal(0, bar.Value);
    }

    /// <summary>
    /// Range 0..100 in steps of 1; the cursor sits at x = 3 + 1.8 * value, the trail 27 px down.
    /// </summary>
    static KSlider NewSlider(Form form, List<string> log)
    {
        KSlider slider = new KSlider { Width = 200, Height = 40, MinValue = 0, MaxValue = 100, SmallValue = 1, BigValue = 10,
                                       CurrentValue = 40, DefaultValue = 50, ShowText = true, Text = "Exposure" };
        slider.SliderValueChanging += (s, a) => log.Add("changing " + a.Value);
        slider.SliderValueChanged += (s, a) => log.Add("changed " + a.Value);
        form.Controls.Add(slider);
        form.Show();
        Application.DoEvents();
        // Forces a paint before the first message is sent.
        slider.Refresh();
        return slider;
    }

    [Fact]
    public void SliderDragTrailClicksAndDoubleClickMoveCurrentValue()
    {
        List<string> log = new List<string>();
        using (Form form = new Form())
        {
            KSlider slider = NewSlider(form, log);
            // The cursor for 40 sits at 3 + 1.8 * 40 = 75, so the press at 81 lands on it and
            // starts a drag.
            Send(slider, WM_LBUTTONDOWN, 1, 81, 27);
            Send(slider, WM_MOUSEMOVE, 1, 113, 27);
            Send(slider, WM_LBUTTONUP, 0, 113, 27);
            Assert.Equal(60, slider.CurrentValue);
            Assert.Equal(new[] { "changing 60", "changed 60" }, log);

            Click(slider, 30, 27);        // left of the cursor
            Assert.Equal(12, slider.CurrentValue);
            Click(slider, 150, 27);       // right of it
            Assert.Equal(79, slider.CurrentValue);
            // x = 500 is past the 200 px slider, well away from the cursor.
            Send(slider, WM_LBUTTONDOWN, 1, 500, 27);
            Send(slider, WM_MOUSEMOVE, 1, 500, 27);
            Assert.Equal(79, slider.CurrentValue);   // not on the cursor: no drag
            Send(slider, WM_LBUTTONUP, 0, 500, 27);

            // The cursor for 79 sits near 3 + 1.8 * 79 ≈ 145, so 151 is on it. A double-click
            // there resets to DefaultValue, 50.
            Click(slider, 151, 27);       // a double click on the cursor
            Send(slider, WM_LBUTTONDBLCLK, 1, 151, 27);
            Send(slider, WM_LBUTTONUP, 0, 151, 27);
            Assert.Equal(50, slider.CurrentValue);
            Assert.Equal("changed 50", log[log.Count - 1]);

            slider.DoubleClickResetsValue = false;
            slider.SetValue(20);
            slider.Refresh();
            // The cursor for 20 sits at 3 + 1.8 * 20 = 39, so 41 is on it. With reset off, the
            // double-click leaves 20.
            Click(slider, 41, 27);
            Send(slider, WM_LBUTTONDBLCLK, 1, 41, 27);
            Send(slider, WM_LBUTTONUP, 0, 41, 27);
            Assert.Equal(20, slider.CurrentValue);

            // Range 0..1 in steps of 0.01, as a new slider has: trail clicks land on hundredths.
            slider.MaxValue = 1;
            slider.SmallValue = 0.01f;
            slider.CurrentValue = 0.4f;
            Click(slider, 30, 27);
            // The exact float comparisons require the clicks to snap to the 0.01 steps.
            Assert.Equal(0.12f, slider.CurrentValue);
            Click(slider, 150, 27);
            Assert.Equal(0.79f, slider.CurrentValue);
        }
    }

    [Fact]
    public void SliderRaisesMouseEnterWhenThePointerEnters()
    {
        List<string> log = new List<string>();
        using (Form form = new Form())
        {
            KSlider slider = NewSlider(form, log);
            slider.MouseEnter += delegate { log.Add("enter"); };
            slider.MouseHover += delegate { log.Add("hover"); };
            // Calls the OnMouseEnter found on Control, which dispatches to the slider's override.
            // Only MouseEnter may follow, with no MouseHover.
            typeof(Control).GetMethod("OnMouseEnter", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(slider, new object[] { EventArgs.Empty });
            Assert.Equal(new[] { "enter" }, log);
        }
    }

    [Fact]
    public void SliderKeysAndWheelStepWithinTheRange()
    {
        List<string> log = new List<string>();
        using (Form form = new Form())
        {
            KSlider slider = NewSlider(form, log);
            Send(slider, WM_KEYDOWN, (int)Keys.Right);
            Send(slider, WM_KEYDOWN, (int)Keys.Right);
            Send(slider, WM_KEYUP, (int)Keys.Right);
            Assert.Equal(42, slider.CurrentValue);
            // Each key press raises a changing event, and only the key release raises changed.
            Assert.Equal(new[] { "changing 41", "changing 42", "changed 42" }, log);

            slider.CurrentValue = 99;
            Send(slider, WM_KEYDOWN, (int)Keys.Right);
            Send(slider, WM_KEYDOWN, (int)Keys.Right);
            Send(slider, WM_KEYUP, (int)Keys.Right);
            // Two steps from 99 stop at MaxValue, 100.
            Assert.Equal(100, slider.CurrentValue);
            slider.CurrentValue = 0;
            log.Clear();
            Send(slider, WM_KEYDOWN, (int)Keys.Left);
            Send(slider, WM_KEYUP, (int)Keys.Left);
            Assert.Equal(0, slider.CurrentValue);
            // A step that cannot move below MinValue raises no changed.
            Assert.DoesNotContain("changed 0", log);

            // 240 is two notches up, and each notch adds one SmallValue.
            Send(slider, WM_MOUSEWHEEL, 240 << 16, 100, 27);
            Assert.Equal(2, slider.CurrentValue);
            Assert.Equal("changing 2", log[log.Count - 1]);
            Pump(1300);                   // changed follows a second after the last notch
            Assert.Equal("changed 2", log[log.Count - 1]);
            // Ten notches down from 2 clamp at 0.
            Send(slider, WM_MOUSEWHEEL, -1200 << 16, 100, 27);
            Assert.Equal(0, slider.CurrentValue);
            // Lets the delayed changed event fire while the form still exists.
            Pump(1300);
        }
    }

    [Fact]
    public void SliderValueBoxShowsTheLabelAndTakesATypedValue()
    {
        List<string> log = new List<string>();
        using (Form form = new Form())
        {
            KSlider slider = NewSlider(form, log);
            // The label doubles the value for display, and the unlabel function halves typed input
            // back into a value.
            slider.LabelFunction = v => (v * 2) + "%";
            slider.UnLabelFunction = v => v / 2;
            // (180, 5) is above the trail at the right, where the value text is drawn. Clicking it
            // opens the box showing the label of 40.
            Click(slider, 180, 5);        // the value text
            TextBox box = null;
            // The visible child is taken as the value box.
            foreach (Control c in slider.Controls)
                if (c.Visible)
                    box = (TextBox)c;
            Assert.Equal("80", box.Text);
            Assert.Single(slider.Controls);

            foreach (char ch in "150")
                Send(box, WM_CHAR, ch);
            Send(box, WM_KEYDOWN, (int)Keys.Return);
            // "150" is unlabelled to 150 / 2 = 75, which is committed with a changed event, and
            // the box closes.
            Assert.Equal(75, slider.CurrentValue);
            Assert.Equal("changed 75", log[log.Count - 1]);
            Assert.False(box.Visible);

            // Space reopens the box from the keyboard.
            Send(slider, WM_KEYDOWN, (int)Keys.Space);
            Send(slider, WM_KEYUP, (int)Keys.Space);
            Assert.True(box.Visible);
            foreach (char ch in "x")
                Send(box, WM_CHAR, ch);
            Send(box, WM_KEYDOWN, (int)Keys.Return);
            // Text that isn't a number leaves CurrentValue at 75.
            Assert.Equal(75, slider.CurrentValue);
        }
    }

    [Fact]
    public void ScrollablePanelScrollsLargeContentWithItsBars()
    {
        using (Form form = new Form { Size = new Size(500, 400) })
        {
            KScrollablePanel panel = new KScrollablePanel { Size = new Size(200, 150) };
            Panel content = new Panel { Size = new Size(400, 600) };
            panel.Controls.Add(content);
            KScrollablePanel small = new KScrollablePanel { Size = new Size(200, 150), Left = 250 };
            small.Controls.Add(new Panel { Size = new Size(50, 50) });
            form.Controls.Add(panel);
            form.Controls.Add(small);
            form.Show();
            Application.DoEvents();

            Assert.True(panel.Contains(content));
            // 400x600 content in a 200x150 panel needs both bars, while 50x50 content in the other
            // panel needs neither.
            Assert.True(panel.VerticalScrollVisible && panel.HorizontalScrollVisible);
            Assert.False(small.VerticalScrollVisible || small.HorizontalScrollVisible);
            KScrollBar vertical = panel.VerticalScrollbar;
            // The vertical bar is 15 px wide along the right edge and spans the full 150 px
            // height. Its page equals that height.
            Assert.Equal(new Rectangle(185, 0, 15, 150), vertical.Bounds);
            Assert.Equal(150, vertical.LargeChange);

            // Paging down moves the content up by 150, as the content's position in the panel
            // shows.
            Click(vertical, 7, 120);      // the track below the thumb: a page down
            Assert.Equal(150, vertical.Value);
            Assert.Equal(new Point(0, -150), panel.PointToClient(content.PointToScreen(Point.Empty)));
            // x = 190 is on the right arrow of the horizontal bar, which moves the content one
            // pixel left.
            Click(panel.HorizontalScrollbar, 190, 5);
            Assert.Equal(new Point(-1, -150), panel.PointToClient(content.PointToScreen(Point.Empty)));
        }
    }
}
