using System.Windows.Forms;
using System.ComponentModel;
using ZaltaNix;

namespace ZaltaNix {
    /// <summary>
    /// The designer class for the KScrollablePanel.
    /// </summary>
    public partial class KScrollablePanel {
        private IContainer components = null;
        private KNonScrollablePanel pnlOuter;
        private KNonScrollablePanel pnlInner;
        KScrollBar scrollVertical;
        KScrollBar scrollHorizontal;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose (bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose (disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent () {
            this.pnlOuter = new KNonScrollablePanel();
            
            this.pnlInner = new KNonScrollablePanel();
            this.scrollVertical = new KScrollBar();
            this.scrollHorizontal = new KScrollBar();
            this.SuspendLayout();
            pnlOuter.SuspendLayout();
            pnlInner.SuspendLayout();
            
            this.BackColor = System.Drawing.Color.Transparent;

            this.Controls.Add(scrollVertical);
            this.Controls.Add(scrollHorizontal);
            this.Controls.Add(pnlOuter);

            this.AutoScroll = false;

            this.pnlOuter.Location = new System.Drawing.Point(0, 0);
            this.pnlOuter.Name = "pnlOuter";
            this.pnlOuter.Size = new System.Drawing.Size(200, 100);
            this.pnlOuter.AutoScroll = true;
            this.pnlOuter.TabStop = false;
            pnlOuter.Controls.Add(pnlInner);

            this.pnlInner.Location = new System.Drawing.Point(0, 0);
            this.pnlInner.Name = "pnlInner";
            this.pnlInner.Size = new System.Drawing.Size(200, 100);
            this.pnlInner.AutoSize = true;
            this.pnlInner.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.pnlInner.AutoScroll = false;
            this.pnlInner.TabStop = false;
            this.pnlInner.Resize += new System.EventHandler(pnlInnerResize);

            scrollVertical.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Right)));
            scrollVertical.Location = new System.Drawing.Point(0, 0);
            scrollVertical.Name = "scrollVertical";
            scrollVertical.Size = new System.Drawing.Size(17, 320);
            scrollVertical.TabIndex = 1;
            scrollVertical.Scroll += new System.Windows.Forms.ScrollEventHandler(ScrollChanged);
            
            scrollHorizontal.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Right)));
            scrollHorizontal.Location = new System.Drawing.Point(0, 0);
            scrollHorizontal.Name = "scrollHorizontal";
            scrollHorizontal.Size = new System.Drawing.Size(17, 320);
            scrollHorizontal.TabIndex = 1;
            scrollHorizontal.Orientation = EScrollbarOrientation.Horizontal;
            scrollHorizontal.Scroll += new System.Windows.Forms.ScrollEventHandler(ScrollChanged);
            
            
            pnlInner.ResumeLayout(false);
            pnlOuter.ResumeLayout(false);
            
            ResumeLayout(false);
        }
    }
}
