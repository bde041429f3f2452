namespace Quarevel.Imaging.Processing.Settings
{
    /// <summary>
    /// The white balances that a user can choose, and their texts, index for index.
    /// </summary>
    public static class WhiteBalanceHelper
    {
        private static readonly EWhiteBalance[] values = new EWhiteBalance[]
        {
            EWhiteBalance.Automatic,
            EWhiteBalance.Neutral,
            EWhiteBalance.Temperature
        };

        private static readonly string[] texts = new string[]
        {
            "Automatic",
            "Neutral",
            "Temperature"
        };

        public static EWhiteBalance[] WhiteBalanceValues
        {
            get { return values; }
        }

        public static string[] WhiteBalanceTexts
        {
            get { return texts; }
        }

        /// <summary>
        /// The text shown for a white balance.
        /// </summary>
        public static string GetText(EWhiteBalance whiteBalance)
        {
            return texts[System.Array.IndexOf(values, whiteBalance)];
        }
    }
}
