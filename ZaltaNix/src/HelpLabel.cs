/*
 * A label that shows the tooltip text of other controls while the pointer rests on them.
 * SetHelpHandlers must be called first: it records the label's current font as the baseline and
 * walks the given control tree, hooking hover and leave on each control with non-blank tooltip
 * text. On hover, the text is shown in a copy of the baseline font, shrunk until the wrapped text
 * fits the label. On leave, the text is cleared.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Quarevel.Imaging;
using System.Collections.Generic;
using Quarevel.Utils;
using Quarevel.Settings;

namespace ZaltaNix {
    public class HelpLabel : Label {
        public ToolTip HelpToolTip { get; set; }

        public HelpLabel()
            : base() {
        }

        /// <summary>
        /// Recurses into children before checking the control itself, so nested controls at any
        /// depth are hooked. The tooltip text is read only at this point, so tooltips set later are
        /// not picked up, and calling again adds the handlers a second time.
        /// </summary>
        private static void SetHelpHandlers(Control parCtrl, ToolTip parTip, EventHandler tipHandler, EventHandler tipOutHandler) {
            //Fill all controls with tooltip with handler
            foreach (Control x in parCtrl.Controls) {
                if (x.HasChildren)
                    SetHelpHandlers(x, parTip, tipHandler, tipOutHandler);
                string memtTipText = parTip.GetToolTip(x);
                if (memtTipText != null && memtTipText.Trim().Length > 0) {
                    x.MouseHover += tipHandler;
                    x.MouseLeave += tipOutHandler;
                }
            }
        }

        private Font curFont;
        private Control helpParent;
        private System.Collections.Generic.Dictionary<string, Font> textFonts;
        public void SetHelpHandlers(Control parCtrl, ToolTip parTip) {
            this.curFont = Font;

            HelpToolTip = parTip;
            helpParent = parCtrl;
            SetHelpHandlers(helpParent, HelpToolTip, new EventHandler(HandleToolTipMouseOver), new EventHandler(HandleToolTipMouseOut));
        }


        private void HandleToolTipMouseOver(object sender, EventArgs e) {
            string ctrlTxt = HelpToolTip.GetToolTip(((Control)sender));
            if (ctrlTxt != null && ctrlTxt.Trim().Length > 0) {
                // Works on a copy so the loop can dispose intermediate fonts without touching the
                // baseline.
                Font cF = new Font(curFont, curFont.Style);

                using (Graphics strMarker = Graphics.FromHwnd(this.Handle)) {
                    SizeF s = strMarker.MeasureString(ctrlTxt, cF, Width);
                    // Shrinks in 0.1-point steps until the text, wrapped at the label width, fits
                    // the label height, or down to 1 point when it fits at no size.
                    while (Height < s.Height && cF.Size > 1F) {
                        Font smaller = new Font(cF.FontFamily, cF.Size - 0.1F);
                        cF.Dispose();
                        cF = smaller;
                        s = strMarker.MeasureString(ctrlTxt, cF, Width);
                    }
                }
                // The font of the last hover goes; the baseline stays.
                Font replaced = this.Font;
                this.Font = cF;
                // The baseline is kept because every hover starts from it.
                if (replaced != curFont)
                    replaced.Dispose();
                Text = ctrlTxt;
            }
        }


        private void HandleToolTipMouseOut(object sender, EventArgs e) {
            // The font stays at the last shrunk size until the next hover replaces it.
            Text = String.Empty;
        }
    }
}
