using System.Globalization;

namespace Quarevel.Imaging.Processing.Settings
{
    /// <summary>
    /// The white balance of one photo (exposure) of a bracketed set, known by its EV: the one
    /// applied to the exposure itself, the one applied to the adjusted (merged) result, and
    /// whether the row shows that it was set on the result.
    /// </summary>
    public class WhiteBalanceInfo
    {
        private float ev;

        public WhiteBalanceInfo(float ev)
        {
            this.ev = ev;
            WhiteBalance = EWhiteBalance.Automatic;
            AdjustedWhiteBalance = EWhiteBalance.Automatic;
        }

        /// <summary>
        /// The exposure value of the photo in the set, in stops.
        /// </summary>
        public float EV
        {
            get { return ev; }
        }

        public EWhiteBalance WhiteBalance { get; set; }
        /// <summary>
        /// In kelvin when WhiteBalance is Temperature, 0 otherwise.
        /// </summary>
        public int Temperature { get; set; }

        public EWhiteBalance AdjustedWhiteBalance { get; set; }
        /// <summary>
        /// In kelvin when AdjustedWhiteBalance is Temperature, 0 otherwise.
        /// </summary>
        public int AdjustedTemperature { get; set; }

        /// <summary>
        /// Set once a white balance has been applied to the result from this row.
        /// </summary>
        public bool IsMarked { get; set; }

        /// <summary>
        /// The cells of the photo's row: its EV ("+1.33 EV"), the white balance of the exposure
        /// (with " *" when the row is marked) and its temperature (empty unless it is one).
        /// </summary>
        public object[] GetAsDataRow()
        {
            string photo = ev.ToString("+0.##;-0.##;0", CultureInfo.CurrentCulture) + " EV";
            string whiteBalance = WhiteBalanceHelper.GetText(WhiteBalance) + (IsMarked ? " *" : "");
            string temperature = WhiteBalance == EWhiteBalance.Temperature ? Temperature.ToString() : "";
            return new object[] { photo, whiteBalance, temperature };
        }
    }
}
