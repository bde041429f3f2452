/*
 * Eight read-only properties each return a two-element string array: a skin name, then that name
 * in lowercase followed by a period.
 */
namespace DevExpress.UserSkins {
    public class BraraVio {
        public BraraVio() {
        }

        /// <summary>
        /// Each read builds a new array, so a caller that changes the returned array does not
        /// affect later reads.
        /// </summary>
        public string[] SkinInfo1 => new[] { "EssentialsMainSkin", "essentialsmainskin." };

        public string[] SkinInfo2 => new[] { "EssentialsSecondarySkin", "essentialssecondaryskin." };

        public string[] SkinInfo3 => new[] { "EssentialsThirdSkin", "essentialsthirdskin." };

        public string[] SkinInfo4 => new[] { "EssentialsFourthSkin", "essentialsfourthskin." };

        public string[] SkinInfo5 => new[] { "EssentialsFifthSkin", "essentialsfifthskin." };

        /// <summary>
        /// These follow the same pattern as the five entries above.
        /// </summary>
        public string[] SkinInfo6 => new[] { "GreenButtonPMERE", "greenbuttonpmere." };

        public string[] SkinInfo7 => new[] { "CancelButtonPMERE", "cancelbuttonpmere." };

        public string[] SkinInfo8 => new[] { "CropButtonPMERE", "cropbuttonpmere." };
    }
}
