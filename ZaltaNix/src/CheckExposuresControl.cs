/*
 * A user control that pairs a "check exposures" button with an HTML report, shown in a WebBrowser,
 * and a close button. Both button clicks are exposed as events, and the report is read and written
 * through ExposureInfoHtmlText. ToggleExposureOptions and ToggleExposuresInfo show or hide the
 * panel or the report, resize the control to match, and return the height change so a host can
 * move its own layout. OnLoad registers the control as an application-wide message filter and
 * Dispose removes it. While registered, the filter swallows Ctrl+wheel messages aimed at the
 * report.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Quarevel.Imaging;
using Quarevel.Misc;
using Quarevel.Settings;

namespace ZaltaNix {
    public class CheckExposuresControl : UserControl, IMessageFilter {
        /// <summary>
        /// Adding or removing a handler goes straight to the button's Click event, so the sender a
        /// handler receives is the button, not this control.
        /// </summary>
        public event EventHandler CheckExposureClick { add { this.btnCheckExposures.Click += value; } remove { this.btnCheckExposures.Click -= value; } }
        public event EventHandler HideReportClick { add { this.btnHideReport.Click += value; } remove { this.btnHideReport.Click -= value; } }


        /// <summary>
        /// Setting this loads the given HTML into the browser; reading it returns the browser's
        /// current document text.
        /// </summary>
        public string ExposureInfoHtmlText { get { return webCheckPhotoResults.DocumentText; } set { webCheckPhotoResults.DocumentText = value; } }
        public bool CanCheckExposure { get { return this.btnCheckExposures.Enabled; } set { this.btnCheckExposures.Enabled = value; } }

        /// <summary>
        /// Returning true drops the message before it is dispatched, so the browser never sees a
        /// Ctrl+wheel. Every other message, including a plain wheel, passes through.
        /// </summary>
        public bool PreFilterMessage(ref Message pfm) {
            if (pfm.Msg == 0x020A && Control.FromChildHandle(pfm.HWnd) == webCheckPhotoResults) {    // WM_MOUSEWHEEL on the report
                if ((pfm.WParam.ToInt64() & 0x0008) > 0)    // MK_CONTROL
                    return true;    // Prevent messageloop to reach the WebBrowser-Control
            }
            return false;
        }

        /// <summary>
        /// Captured in the constructor from the designer size, before ResetControl hides the
        /// report, so it holds the height with everything shown.
        /// </summary>
        public Size FullSize { get; set; }

        private bool hideInternalTooltip;
        public bool HideInlineTooltip {
            get {
                return hideInternalTooltip;
            }
            set {
                if (value) {
                    var tt = new ToolTip();
                }

                hideInternalTooltip = value;
            }
        }

        #region Constructor
        /// <summary>
        /// The option panel starts shown, so the first call is a no-op. The second call hides the
        /// report and shrinks the control by the report's height.
        /// </summary>
        public void ResetControl() {
            ToggleExposureOptions(true);
            ToggleExposuresInfo(false);
        }


        /// <summary>
        /// Both start true to match the designer layout, where everything is visible. The toggles
        /// compare against these flags, so a wrong start value would skip or double a resize.
        /// </summary>
        private bool showExposuresInfo = true;
        private bool showExposuresOptions = true;
        public CheckExposuresControl() {
            InitializeComponent();
            FullSize = Size;
            if (!this.DesignMode) {
                this.ResetControl();
            }
        }

        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            Application.AddMessageFilter(this);
        }

        /// <summary>
        /// Depth-first search that returns the first ScrollableControl it meets, checking each
        /// child before that child's descendants. It returns null when none is found.
        /// </summary>
        private System.Windows.Forms.Control GetScrollableControl(System.Windows.Forms.Control parent) {
            for (int i = 0; i < parent.Controls.Count; ++i) {
                var chld = parent.Controls[i];
                if (chld is System.Windows.Forms.ScrollableControl) {
                    return chld;
                } else if (chld.HasChildren) {
                    var found = GetScrollableControl(chld);
                    if (found != null) {
                        return found;
                    }
                }
            }
            return null;
        }

        #endregion
        #region Events

        /// <summary>
        /// Returns 0 and changes nothing when the report is already in the requested state. For
        /// example, with the browser bottom at 300 and the hide button top at 20, showing adds 280
        /// to both the panel and the control, and hiding subtracts 280.
        /// </summary>
        public int ToggleExposuresInfo(bool show) {
            var hDiff = 0;
            if (showExposuresInfo != show) {
                this.showExposuresInfo = show;
                this.webCheckPhotoResults.Visible = this.btnHideReport.Visible = showExposuresInfo;
                hDiff = showExposuresInfo ? webCheckPhotoResults.Bottom - btnHideReport.Top : btnHideReport.Top - webCheckPhotoResults.Bottom;
                this.pnlCheckExposures.Height += hDiff;
                this.Height += hDiff;
            }

            Quarevel.Utils.MiscUtils.TraceInDebugForm("In ToogleINFO, hDiff={0} show={1} showInf={2}", hDiff, show, showExposuresInfo);
            return hDiff;
        }

        /// <summary>
        /// Unlike ToggleExposuresInfo, this resizes only the control and keeps the panel's own
        /// height, so the panel height can be added back on show. With a 150-pixel panel, hiding
        /// returns -150 and shrinks by 150; hiding again returns -150 without resizing; showing
        /// returns 150.
        /// </summary>
        public int ToggleExposureOptions(bool show) {
            int hDiff = 0;
            if (showExposuresOptions != show) {
                this.showExposuresOptions = show;

                hDiff = pnlCheckExposures.Height;
                if (!show) hDiff = -hDiff;
                this.pnlCheckExposures.Visible = show;
                this.Height += hDiff;
            }
            else if (!show)
                hDiff = -pnlCheckExposures.Height;
            Quarevel.Utils.MiscUtils.TraceInDebugForm("In TooglePANEL, hDiff={0} show={1} showOpt={2}", hDiff, show, showExposuresOptions);
            return hDiff;
        }
        #endregion

        #region Implementation of IDisposable

        /// <summary>
        /// The message filter is removed only when disposing, which undoes the registration made in
        /// OnLoad.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }
            if (disposing)
                Application.RemoveMessageFilter(this);
            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CheckExposuresControl));
            this.webCheckPhotoResults = new System.Windows.Forms.WebBrowser();
            this.pnlCheckExposures = new System.Windows.Forms.Panel();
            this.btnCheckExposures = new ZaltaNix.KButton();
            this.btnHideReport = new ZaltaNix.KButton();
            this.pnlCheckExposures.SuspendLayout();
            this.SuspendLayout();
            // 
            // webCheckPhotoResults
            // 
            this.webCheckPhotoResults.AllowWebBrowserDrop = false;
            this.webCheckPhotoResults.IsWebBrowserContextMenuEnabled = false;
            resources.ApplyResources(this.webCheckPhotoResults, "webCheckPhotoResults");
            this.webCheckPhotoResults.Name = "webCheckPhotoResults";
            this.webCheckPhotoResults.WebBrowserShortcutsEnabled = false;
            // 
            // pnlCheckExposures
            // 
            this.pnlCheckExposures.Controls.Add(this.btnCheckExposures);
            this.pnlCheckExposures.Controls.Add(this.btnHideReport);
            this.pnlCheckExposures.Controls.Add(this.webCheckPhotoResults);
            resources.ApplyResources(this.pnlCheckExposures, "pnlCheckExposures");
            this.pnlCheckExposures.Name = "pnlCheckExposures";
            // 
            // btnCheckExposures
            // 
            this.btnCheckExposures.ColorScheme = Quarevel.Misc.ECustomControlColorScheme.Normal;
            this.btnCheckExposures.ControlType = Quarevel.Misc.ECustomControlType.TextButton;
            this.btnCheckExposures.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.btnCheckExposures, "btnCheckExposures");
            this.btnCheckExposures.Icon = null;
            this.btnCheckExposures.IsExpanded = false;
            this.btnCheckExposures.IsFlatButton = false;
            this.btnCheckExposures.IsPushButton = false;
            this.btnCheckExposures.IsSelectePushButton = true;
            this.btnCheckExposures.IsToggleButton = false;
            this.btnCheckExposures.IsToggled = false;
            this.btnCheckExposures.Name = "btnCheckExposures";
            this.btnCheckExposures.PushButtonFace = null;
            // 
            // btnHideReport
            // 
            this.btnHideReport.ColorScheme = Quarevel.Misc.ECustomControlColorScheme.Normal;
            this.btnHideReport.ControlType = Quarevel.Misc.ECustomControlType.CloseButton;
            this.btnHideReport.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.btnHideReport, "btnHideReport");
            this.btnHideReport.Icon = null;
            this.btnHideReport.IsExpanded = false;
            this.btnHideReport.IsFlatButton = false;
            this.btnHideReport.IsPushButton = false;
            this.btnHideReport.IsSelectePushButton = true;
            this.btnHideReport.IsToggleButton = false;
            this.btnHideReport.IsToggled = false;
            this.btnHideReport.Name = "btnHideReport";
            this.btnHideReport.PushButtonFace = null;
            // 
            // CheckExposuresControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlCheckExposures);
            this.Name = "CheckExposuresControl";
            this.pnlCheckExposures.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.ComponentModel.IContainer components;
        private ZaltaNix.KButton btnCheckExposures;
        private ZaltaNix.KButton btnHideReport;
        private System.Windows.Forms.WebBrowser webCheckPhotoResults;
        private System.Windows.Forms.Panel pnlCheckExposures;

    }
}
