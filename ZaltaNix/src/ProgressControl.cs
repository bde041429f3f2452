/*
 * Shows a task's progress with a bar (jauge), a detail label and an optional stop button, all fed
 * by the control's own ProgressNotifier. Progress calls from other threads are marshalled to the
 * UI thread. There they update the label, the bar range and value, and forward the same numbers to
 * GlobalProgressNotifier. Hiding the button or the bar, or label text that wraps onto more lines,
 * changes the control height by the amount added or removed. OnSizeChanged keeps the button at its
 * designer distance below the bar. The notifier's stop notification is re-raised as ProgressDone.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Quarevel.Imaging;
using Quarevel.Utils;

namespace ZaltaNix
{
	public class ProgressControl : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.ProgressBar jauge;
		private System.Windows.Forms.Label lblDetails;
        private KButton btnStop;
		private System.ComponentModel.Container components;

        Quarevel.Imaging.ProgressNotifier notifier;
        public Quarevel.Imaging.ProgressNotifier Notifier
        {
            get
            {
                return notifier;
            }
        }

        bool allowCancel = true;
        public bool AllowCancel
        {
            get 
            { 
                return allowCancel; 
            }
            set
            {
                // The height change depends on the old and new values, so assigning the current
                // value changes nothing. With a 30-pixel button, going from true to false takes 30
                // off this control and 30 off its form, if it has one.
                int heightChange = 0;
                if (value && !this.allowCancel)
                {
                    heightChange = this.btnStop.Height;
                }
                else if (!value && this.allowCancel)
                {
                    heightChange = -this.btnStop.Height;
                }
                this.allowCancel = value;
                btnStop.Visible = value;
                this.Height += heightChange;
                if (ParentForm != null)
                {
                    this.ParentForm.Height += heightChange;
                }
            }
        }

        private bool notifDisable;
        /// <summary>
        /// When true, NotifierProgress returns at once, so the label, bar and global notifier keep
        /// their last values. ProgressDone is still raised.
        /// </summary>
        public bool DisableNotification
        {
            get 
            {
                return this.notifDisable; 
            }
            set 
            {
                this.notifDisable = value; 
            }
        }

        public event EventHandler StopButtonClicked;
        public event MethodInvoker ProgressDone;

        // -1 until the constructor has read the designer gap.
        int bottomMargin = -1;

		public ProgressControl()
		{
            InitializeComponent();
            // The bar's range starts at 0, so progress counts up from 0 to total.
            jauge.Minimum = 0;

            notifier = new ProgressNotifier();
            notifier.NotifyStartProgress += new ProgressNotifier.StartStopHandler(NotifierStartProgress);
            notifier.NotifyStopProgress += new ProgressNotifier.StartStopHandler(NotifierStopProgress);
            notifier.NotifyProgress += new ProgressNotifier.SetProgressHandler(NotifierProgress);
            lblDetails.TextChanged += new EventHandler(LabelTextChanged);

            // Read after InitializeComponent has applied the resources, so this is the designer
            // gap between the bar and the button.
            this.bottomMargin = this.btnStop.Top - this.jauge.Bottom;
        }

        bool showBar = true;
        public bool ShowBar
        {
            get
            {
                return showBar;
            }
            set
            {
                // Visibility is applied every time. Only the height adjustment below depends on a
                // real change.
                this.jauge.Visible = value;
                // Adds or removes the bar height only when the value changes, tracked by showBar
                // rather than jauge.Visible, so repeating false shrinks the control once.
                if (value == this.showBar)
                    return;
                this.showBar = value;
                // With a 20-pixel bar, hiding it takes 20 off the height and showing it again adds
                // 20 back.
                this.Height = this.Height + jauge.Height * (value ? 1 : -1);
            }
        }

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Composant Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgressControl));
            this.jauge = new System.Windows.Forms.ProgressBar();
            this.lblDetails = new System.Windows.Forms.Label();
            this.btnStop = new ZaltaNix.KButton();
            this.SuspendLayout();
            // 
            // jauge
            // 
            resources.ApplyResources(this.jauge, "jauge");
            this.jauge.Name = "jauge";
            this.jauge.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            // 
            // lblDetails
            // 
            resources.ApplyResources(this.lblDetails, "lblDetails");
            this.lblDetails.Name = "lblDetails";
            // 
            // btnStop
            // 
            this.btnStop.ControlType = Quarevel.Misc.ECustomControlType.Normal;
            resources.ApplyResources(this.btnStop, "btnStop");
            this.btnStop.Icon = null;
            this.btnStop.IsPushButton = false;
            this.btnStop.IsSelectePushButton = true;
            this.btnStop.Name = "btnStop";
            this.btnStop.Click += new System.EventHandler(this.ButtonStopClick);
            // 
            // ProgressControl
            // 
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))));
            this.Controls.Add(this.btnStop);
            this.Controls.Add(this.lblDetails);
            this.Controls.Add(this.jauge);
            this.Name = "ProgressControl";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);
        }
		#endregion

        private void ButtonStopClick(object sender, EventArgs e)
        {
            if (this.StopButtonClicked != null)
                this.StopButtonClicked(sender,e);
        }

        void NotifierStartProgress()
        {
        }

        /// <summary>
        /// Raised on whatever thread calls the notifier; unlike progress updates, this is not
        /// marshalled to the UI thread.
        /// </summary>
        void NotifierStopProgress()
        {
            if (this.ProgressDone != null)
                this.ProgressDone();
        }
        
        void NotifierProgress(string text, int progress, int total)
        {
            if (this.notifDisable)
                return;
            // Invoke blocks the caller until the UI thread has re-entered this method, where
            // InvokeRequired is false.
            if (InvokeRequired)
            {
                this.Invoke(
                    new ProgressNotifier.SetProgressHandler(NotifierProgress),
                    new object[] { text, progress, total }
                    );
                return;
            }
            lblDetails.Text = text;
            // Maximum is set before Value so that a value above the old maximum is accepted. A
            // progress value above total, or below 0, makes the ProgressBar throw.
            jauge.Maximum = total;
            jauge.Value = progress;
            GlobalProgressNotifier.Instance.SetTaskProgress(this, progress, total);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // When the bar is hidden, the button moves up by the bar height into its place. The
            // resize of InitializeComponent, before the gap is read, leaves the button where it is.
            if (bottomMargin >= 0)
                this.btnStop.Top = jauge.Bottom + bottomMargin - (showBar ? 0 : jauge.Height);
        }

        void LabelTextChanged(object sender, EventArgs e)
        {
            // Estimates the wrapped line count from the preferred width. For example, a preferred
            // width of 450 in a 200-wide control gives ceil(2.25) = 3 lines; at a line height of
            // 15 that is a label height of 45.
            int preferredHeight = (int)Math.Ceiling((float)lblDetails.PreferredWidth / (float)Width) * lblDetails.PreferredHeight;
            int heightChange = preferredHeight - lblDetails.Height;
            if (heightChange != 0)
            {
                lblDetails.Height = preferredHeight;
                // The control grows or shrinks by the same delta as the label, so the controls
                // below it keep their space.
                Height += heightChange;
                // for separate case: Status bar is hidden and progress bar shows preview progress 
                //                    and there are at least 2 lines of text in status bar
                // Ensures that progress bar is placed below text
                if (jauge.Top < lblDetails.Bottom)
                {
                    jauge.Top = lblDetails.Bottom;
                }
            }
        }


    }
}
