using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Xunit;
using ZaltaNix;

public class SliderAndScrollTests
{
    /// <summary>The bar as a user works it: its mouse input.</summary>
    class Bar : KScrollBar
    {
        public List<string> Log = new List<string>();

        public Bar()
        {
            Size = new Size(15, 215);     // arrows 15 px each, a track of 185 px
            Maximum = 99;
            LargeChange = 10;             // values 0..90, a thumb of 18 px
            Scroll += (s, e) => Log.Add(e.Type + " " + e.NewValue + " " + Value);
            ValueChanged += (s, e) => Log.Add("changed " + Value);
        }

        public void Press(int x, int y) { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)); OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)); }
        public void Down(int x, int y) { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)); }
        public void Drag(int x, int y) { OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, x, y, 0)); }
        public void Up(int x, int y) { OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)); }
        public void Wheel(int delta) { OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 7, 100, delta)); }
    }

    [Fact]
    public void ScrollBarArrowsAndTrackClicksMoveValueWithinItsRange()
    {
        Bar bar = new Bar();
        bar.Press(7, 210);                // lower arrow
        Assert.Equal(1, bar.Value);
        Assert.Equal(new[] { "changed 1", "SmallIncrement 1 1", "EndScroll 1 1" }, bar.Log);
        bar.Press(7, 150);                // track below the thumb
        Assert.Equal(11, bar.Value);
        bar.Press(7, 20);                 // track above the thumb
        Assert.Equal(1, bar.Value);
        bar.Press(7, 3);                  // upper arrow, twice: stops at Minimum
        bar.Press(7, 3);
        Assert.Equal(0, bar.Value);
        bar.Log.Clear();
        bar.Press(7, 3);
        Assert.Equal(new[] { "SmallDecrement 0 0", "EndScroll 0 0" }, bar.Log);

        bar.Value = 500;                  // Maximum - LargeChange + 1
        Assert.Equal(90, bar.Value);
        bar.Value = -4;
        Assert.Equal(0, bar.Value);
        bar.Value = 60;
        bar.LargeChange = 50;             // a smaller range pulls Value in
        Assert.Equal(50, bar.Value);
    }

    [Fact]
    public void ScrollBarThumbDragFollowsTheMouseAndWheelScrollsLines()
    {
        Bar bar = new Bar();
        bar.Down(7, 20);                  // the thumb spans 15..33
        bar.Drag(7, 20 + 167);            // the whole free track
        Assert.Equal(90, bar.Value);
        bar.Drag(7, 400);
        Assert.Equal(90, bar.Value);
        bar.Drag(7, 20 + 83);
        Assert.Equal(45, bar.Value);
        bar.Up(7, 103);
        Assert.Contains("ThumbTrack 90 90", bar.Log);
        Assert.Equal(new[] { "ThumbPosition 45 45", "EndScroll 45 45" }, bar.Log.GetRange(bar.Log.Count - 2, 2));

        bar.Orientation = EScrollbarOrientation.Horizontal;
        bar.Size = new Size(215, 15);
        bar.Value = 0;
        bar.Press(210, 7);                // right arrow
        Assert.Equal(1, bar.Value);
        bar.Value = 0;
        int lines = SystemInformation.MouseWheelScrollLines;
        bar.Wheel(-120);
        Assert.Equal(lines, bar.Value);
        bar.Wheel(120 * 100);
        Assert.Equal(0, bar.Value);
        bar.AllowMouseWheelEvents = false;
        bar.Wheel(-120);
        Assert.Equal(0, bar.Value);
    }
}
