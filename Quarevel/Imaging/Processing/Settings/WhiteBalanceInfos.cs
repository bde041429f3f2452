using System.Collections.Generic;

namespace Quarevel.Imaging.Processing.Settings
{
    /// <summary>
    /// The white balances of the photos of a bracketed set, one entry per photo in the order they
    /// were added (the caller's order of the photos); the white balance panel shows one row per
    /// entry.
    /// </summary>
    public class WhiteBalanceInfos
    {
        private List<WhiteBalanceInfo> infos = new List<WhiteBalanceInfo>();

        public int Count
        {
            get { return infos.Count; }
        }

        public WhiteBalanceInfo this[int index]
        {
            get { return infos[index]; }
        }

        /// <summary>
        /// Adds the entry of the photo whose exposure value is ev, with automatic white balance.
        /// </summary>
        public WhiteBalanceInfo Add(float ev)
        {
            WhiteBalanceInfo info = new WhiteBalanceInfo(ev);
            infos.Add(info);
            return info;
        }

        /// <summary>
        /// Sets the white balance of every photo: on the exposure itself, on the adjusted result,
        /// or both, and marks the rows when asked. The temperature is kept only for a Temperature
        /// white balance; automatic and neutral keep 0.
        /// </summary>
        public void ApplyWhiteBalance(EWhiteBalance whiteBalance, int temperature, bool setAsPerExposure, bool setAsAdjusted, bool markRow)
        {
            int kelvin = whiteBalance == EWhiteBalance.Temperature ? temperature : 0;
            foreach (WhiteBalanceInfo info in infos)
            {
                if (setAsPerExposure)
                {
                    info.WhiteBalance = whiteBalance;
                    info.Temperature = kelvin;
                }
                if (setAsAdjusted)
                {
                    info.AdjustedWhiteBalance = whiteBalance;
                    info.AdjustedTemperature = kelvin;
                }
                if (markRow)
                    info.IsMarked = true;
            }
        }
    }
}
