using System;

namespace Quarevel.Misc
{
    /// <summary>
    /// The ratios of a control's new width and height to its old ones.
    /// </summary>
    public class ControlScaledEventArgs : EventArgs
    {
        public float XScale { get; private set; }

        public float YScale { get; private set; }

        public ControlScaledEventArgs(float xScale, float yScale)
        {
            XScale = xScale;
            YScale = yScale;
        }
    }
}
