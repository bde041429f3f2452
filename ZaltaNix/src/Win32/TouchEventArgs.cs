/*
 * Carry the data of touch gestures: zoom by a factor around a centre, pan by an offset, rotation
 * in radians around a centre, and a configuration change. Each gesture class has a GestureFinished
 * flag, and the configuration class does not derive from EventArgs.
 */
using System.Drawing;

namespace ZaltaNix.Win32
{
  public class TouchZoomEventArgs : System.EventArgs
  {
    public Point Center { get; set; }
    public double Factor { get; set; }
    public bool GestureFinished { get; set; }

    public TouchZoomEventArgs(Point center, double factor, bool gestureFinished)
    {
      Center = center;
      Factor = factor;
      GestureFinished = gestureFinished;
    }
  }

  public class TouchPanEventArgs : System.EventArgs
  {
    public Point NewPosition { get; set; }
    /// <summary>
    /// Computed, not stored, as NewPosition minus Offset: a new position of (120, 80) with an
    /// offset of (20, -10) gives a start of (100, 90).
    /// </summary>
    public Point StartPosition { get { return new Point(NewPosition.X - Offset.X, NewPosition.Y - Offset.Y); } }
    public Point Offset { get; set; }
    public bool TwoFinger { get; set; }
    public bool GestureFinished { get; set; }

    public TouchPanEventArgs(Point newPosition, Point offset, bool twoFinger, bool gestureFinished)
    {
      NewPosition = newPosition;
      Offset = offset;
      TwoFinger = twoFinger;
      GestureFinished = gestureFinished;
    }
  }

  public class TouchRotateEventArgs : System.EventArgs
  {
    public Point Center { get; set; }
    public double Radians { get; set; }
    public bool GestureFinished { get; set; }

    public TouchRotateEventArgs(Point center, double radians, bool gestureFinished)
    {
      Center = center;
      Radians = radians;
      GestureFinished = gestureFinished;
    }
  }

  public class TouchConfigurationEventArgs
  {
    public TouchConfigurationType ConfigType { get; set; }
    public TouchConfigurationEventArgs(TouchConfigurationType configType)
    {
      ConfigType = configType;
    }
  }
}
