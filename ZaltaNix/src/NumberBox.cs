using System;

namespace ZaltaNix
{
    /// <summary>
    /// Integer text box that reverts any text that is not an allowed integer to the last accepted
    /// value, raising NumberChanged only for accepted text. Text typed on the way to an allowed
    /// value (a leading minus sign, 1 on the way to 100) stays until the box loses the focus.
    /// </summary>
    public class NumberBox : TouchAwareTextBox
    {
        private int prevVal;
        bool allowNegative;
        // Set while the box holds typed text that is not yet an allowed value.
        bool unfinished;

        #region Public API

        public event EventHandler NumberChanged;

        public bool AllowNegative
        {
            get { return allowNegative; }
            set { allowNegative = value; }
        }

        private int min = int.MinValue;

        public int MinValue
        {
            get { return min; }
            set { min = value; }
        }

        private int max = int.MaxValue;

        public int MaxValue
        {
            get { return max; }
            set { max = value; }
        }

        public int Value
        {
            get
            {
                // Unfinished text reads as the last accepted value.
                if (unfinished)
                    return prevVal;
                try
                {
                    return int.Parse(Text);

                }
                catch (FormatException)
                {
                }
                catch (OverflowException)
                {
                }
                // Unparsable or out-of-range text reads as 0; MinValue and MaxValue are not
                // applied here.
                return 0;
            }

            set
            {
                Text = value.ToString();
            }
        }

        public NumberBox()
        {
        }

        public NumberBox(int val)
        {
            Text = val.ToString();
        }

        private void FireNumberChangedEvent()
        {
            if(NumberChanged != null)
            {
                NumberChanged(this, new EventArgs());
            }
        }

        #endregion

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            unfinished = false;

            try
            {
                int val = int.Parse(Text);

                // A negative value needs both AllowNegative and MinValue to allow it, e.g.
                // MinValue -10 without AllowNegative still rejects -5.
                if ((AllowNegative || val >= 0) && val >= MinValue && val <= MaxValue)
                {
                    prevVal = val;
                    FireNumberChangedEvent();
                    return;
                }
                // While the user types, a positive number below MinValue (1 on the way to 100) or a
                // negative one above MaxValue can still grow into an allowed one, so it stays.
                unfinished = Focused && (val > 0 && val < MinValue || val < 0 && AllowNegative && val > MaxValue);
            }
            catch (FormatException)
            {
                // So does a minus sign typed first.
                unfinished = Focused && AllowNegative && Text == "-";
            }
            catch (OverflowException)
            {
            }
            if (unfinished)
                return;

            // Re-enters this handler with the last accepted value; prevVal starts at 0, so
            // clearing the box before any value was accepted puts 0 back.
            Text = prevVal.ToString();
        }

        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);
            // Text left unfinished goes back to the last accepted value.
            if (unfinished)
                Text = prevVal.ToString();
        }
    }
}
