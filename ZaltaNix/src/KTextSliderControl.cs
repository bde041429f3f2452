using System;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Quarevel.Utils;

namespace ZaltaNix
{
    /// <summary>
    ///   A user control used to display and change the value of a <see cref="KSlider" />.
    /// </summary>
    public class KTextSliderControl : TouchAwareTextBox
    {
        #region Private data members

        /// <summary>
        ///   Used to determine whether the text box should be hidden when focus leaves the control.
        /// </summary>
        private bool shouldHideTextBoxOnValidated;

        /// <summary>
        ///   The slider to which this user control is tied to.
        /// </summary>
        private KSlider parentSlider;

        #endregion
        
        #region Constructors

        /// <summary>
        ///   Initializes a new instance of the KTextSliderControl class.
        /// </summary>
        public KTextSliderControl()
        {
        }

        /// <summary>
        ///   Initializes a new instance of the KTextSliderControl class with the specified parent.
        /// </summary>
        /// <param name="parent">The parent slider to which this user control is tied.</param>
        public KTextSliderControl(KSlider parent)
            : this()
        {
            this.parentSlider = parent;
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }

        #endregion

        /// <summary>
        ///   Overridden to include arrow keys in the list of normal input keys.
        /// </summary>
        protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
        {
            // If an arrow key is pressed, return true in order to let the KeyDown event be passed to the text box.
            if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right || e.KeyCode == Keys.Up || e.KeyCode == Keys.Down)
            {
                // Without this, arrow keys would move focus between controls instead of reaching
                // OnKeyDown.
                e.IsInputKey = true;
            }

            // Keeps the parent out of the tab order while editing; OnLostFocus sets it back.
            Parent.TabStop = false;

            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        ///   Overridden to include arrow keys in the list of processed command keys.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // If an arrow key is pressed, force the KeyDown event to be called with the corresponding
            // key and return true, which marks the event as handled.

            switch (keyData)
            {
                case Keys.Left:
                case Keys.Right:
                case Keys.Up:
                case Keys.Down:
                    // Arrow keys are sent to OnKeyDown directly and reported as handled, so base
                    // command processing never sees them.
                    OnKeyDown(new KeyEventArgs(keyData));
                    return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        ///   Overridden to include the Enter key in the list of valid input characters.
        /// </summary>
        protected override bool IsInputChar(char charCode)
        {
            // When the Enter key is pressed, return true, preventing the KeyDown event from being called immediately.
            // (ProcessCmdKey will be called later on, which will force an OnKeyDown to occur after we handle the
            // message.)

            if (charCode == '\n' || charCode == '\r')
            {
                // Treating CR and LF as input characters keeps Enter from being consumed as a
                // dialog key before OnKeyDown handles it.
                return true;
            }

            return base.IsInputChar(charCode);
        }

        /// <summary>
        /// Parses the text, maps it through UnLabelFunction when one is set, and pushes the result
        /// to the slider. Empty or unparsable text, or any exception from the slider, leaves the
        /// slider at its previous value.
        /// </summary>
        private void SetNewCurrentValueFromTextBox()
        {
            try
            {
                float value = float.Parse(Text);
                //If there is a custom translation lambda, unlabel the string and set its result as the slider value.
                if(parentSlider.UnLabelFunction != null)
                {
                    // The box shows the labelled value, so it must be turned back into slider
                    // units before SetValue.
                    value = parentSlider.UnLabelFunction(value);
                }
                parentSlider.SetValue(value);
            }
            catch (Exception e)
            {
                // Failures are swallowed here; nothing is reported to the caller or the user.
                e.ToString();
            }
        }

        /// <summary>
        ///   Overridden to hide the text box when focus is lost.
        /// </summary>
        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);

            // The value is committed before hiding, so leaving the box by any route keeps what was
            // typed.
            SetNewCurrentValueFromTextBox();

            Visible = false;
            Parent.TabStop = true;
        }

        /// <summary>
        ///   Overridden to update the slider's value when the control is validating.
        /// </summary>
        protected override void OnValidating(System.ComponentModel.CancelEventArgs e)
        {
            base.OnValidating(e);

            // Together with OnLostFocus, the same text may be committed twice; both calls set the
            // same value.
            SetNewCurrentValueFromTextBox();
        }

        protected override void OnValidated(System.EventArgs e)
        {
            base.OnValidated(e);

            if (shouldHideTextBoxOnValidated)
            {
                Visible = false;

                // The flag is only set by Enter, so resetting it keeps later focus changes from
                // hiding the box through this path.
                shouldHideTextBoxOnValidated = false;
            }
        }

        /// <summary>
        ///   Overridden to handle pressing the Enter key.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Giving the focus to the parent slider leads to the following sequence when pressing Enter:
            // - The text box looses focus
            // - The slider's value is set
            // - The text box hides itself
            // - The slider receives focus
            // Setting shouldHideTextBoxOnValidated results in the OnLostFocus behaviour being prevented, and the
            // OnValidated behaviour executed after the slider receives focus:
            // - The text box hides itself
            // - The text box looses focus
            // - The slider's value is set
            // - The slider receives focus

            if (e.KeyCode == Keys.Return)
            {
                // Must be set before Focus, because moving focus is what triggers validation.
                shouldHideTextBoxOnValidated = true;
                parentSlider.Focus();

                Visible = false;

                e.Handled = true;
            }

            base.OnKeyDown(e);
        }
    }
}
