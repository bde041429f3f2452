using System.Globalization;

namespace Quarevel.Imaging.Processing.Settings
{
    /// <summary>
    /// The white balance of one photo of a bracketed set: the one applied to the exposure itself,
    /// the one applied to the adjusted (merged) result, and whether the row shows that it was set
    /// on the result.
    /// </summary>
    public class WhiteBalanceInfo
    {
        private string fileName;
        private float ev;

        public WhiteBalanceInfo(string fileName, float ev)
        {
            this.fileName = fileName;
            this.ev = ev;
            WhiteBalance = EWhiteBalance.Automatic;
            AdjustedWhiteBalance = EWhiteBalance.Automatic;
        }

        public string FileName
        {
            get { return fileName; }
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
        /// The cells of the photo's row: "name (EV)", the white balance of the exposure (with " *"
        /// when the row is marked) and its temperature (empty unless it is a temperature).
        /// </summary>
        public object[] GetAsDataRow()
        {
            string photo = string.Format("{0} ({1} EV)", System.IO.Path.GetFileName(fileName),
                ev.ToString("+0.##;-0.##;0", CultureInfo.CurrentCulture));
            string whiteBalance = WhiteBalanceHelper.GetText(WhiteBalance) + (IsMarked ? " *" : "");
            string temperature = WhiteBalance == EWhiteBalance.Temperature ? Temperature.ToString() : "";
            return new object[] { photo, whiteBalance, temperature };
        }
    }
}
