/*
 * Wraps a text box and a same-sized label in one control so a value can be shown either as
 * editable text or as plain text. IsEnabled swaps which child is visible and recolours the
 * foreground from the UI skin setting. The Text, ForeColor, BackColor and Font overrides write
 * through to both children, so whichever child is shown next is already up to date. OnSizeChanged
 * stretches the label over the whole control and centres the text box vertically.
 */
using System.Drawing;
using System.Windows.Forms;

using Quarevel.Misc;
using System;

namespace ZaltaNix
{
  public class DisablableTextBox : UserControl
  {
    private Label lblInner;
    private TouchAwareTextBox tbxInner;

    // The constructor shows the text box, so a new control starts enabled.
    private bool isEnabled = true;
    /// <summary>
    /// Enabling does not copy the label's text back into the box; the Text setter keeps both
    /// children in step instead.
    /// </summary>
    public bool IsEnabled
    {
      get { return isEnabled; }
      set
      {
        isEnabled = value;
        if (value)
        {
          lblInner.Visible = false;
          tbxInner.Visible = true;
        }
        else
        {
          // The label takes over the text as edited in the box.
          lblInner.Text = tbxInner.Text;
          tbxInner.Visible = false;
          lblInner.Visible = true;
        }
        Color normal = RegistryAccess.UseLightUISkin ? QuarevelConstants.ColorForeDark : QuarevelConstants.ColorForeLight;
        Color disabled = RegistryAccess.UseLightUISkin ? QuarevelConstants.ColorForeDarkDisabled : QuarevelConstants.ColorForeLight2;
        // Assigning this.ForeColor goes through the override below, so the colour reaches both
        // children and replaces any ForeColor set before IsEnabled.
        this.ForeColor = value ? normal : disabled;
      }
    }

    private Control CurrentBox
    {
      get
      {
        // Chosen by the flag rather than by Visible, so the answer is already right before the
        // control is shown.
        return IsEnabled ? (Control)tbxInner : lblInner;
      }
    }

    public override Color ForeColor
    {
      get { return base.ForeColor; }
      set
      {
        this.tbxInner.ForeColor = lblInner.ForeColor = base.ForeColor = value;
      }
    }
    public override Color BackColor
    {
      get { return base.BackColor; }
      set
      {
        this.tbxInner.BackColor = lblInner.BackColor = base.BackColor = value;
      }
    }
    public override string Text
    {
      get
      {
        // While disabled this is the label's copy, taken when IsEnabled was last cleared or Text
        // was last set.
        return CurrentBox.Text;
      }
      set
      {
        this.tbxInner.Text = lblInner.Text = base.Text = value;
      }
    }
    public override Font Font
    {
      get
      {
        return base.Font;
      }
      set
      {
        this.tbxInner.Font = this.lblInner.Font = base.Font = value;
      }
    }

    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);

      lblInner.Size = this.Size;

      // Center the text box vertically.
      using (Graphics gfx = CreateGraphics())
      {
        SizeF size = gfx.MeasureString("SampleText", tbxInner.Font);
        int textHeight = size.ToSize().Height;

        // Integer division: a height of 24 and a measured text height of 15 give (24 - 15) / 2 =
        // 4; text taller than the control gives a negative top.
        int vertical = (this.Height - textHeight) / 2;
        tbxInner.Location = new Point(2, vertical);
      }
    }

    public BorderStyle TextBoxBorderStyle
    {
      set
      {
        BorderStyle = value;
        // The outer control draws the only border, and the children stay borderless so no second
        // frame shows inside it.
        lblInner.BorderStyle = tbxInner.BorderStyle = BorderStyle.None;
      }
      get
      {
        return BorderStyle;
      }
    }

    public event KeyPressEventHandler KeyPressInTextBox
    {
      // Subscribers get key presses from the text box only; the label raises none.
      add { tbxInner.KeyPress += value; }
      remove { tbxInner.KeyPress -= value; }
    }

    public DisablableTextBox()
    {
      lblInner = new Label();
      lblInner.Location = Point.Empty;
      lblInner.AutoSize = false;
      lblInner.TextAlign = ContentAlignment.MiddleLeft;

      tbxInner = new TouchAwareTextBox();
      tbxInner.Location = Point.Empty;

      Controls.Add(lblInner);
      Controls.Add(tbxInner);

      tbxInner.AutoSize = true;
      lblInner.Visible = false;

      AutoScaleMode = AutoScaleMode.Font;
      AutoScaleDimensions = new SizeF(6, 13);
    }
  }
}
