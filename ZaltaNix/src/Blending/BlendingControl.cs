namespace ZaltaNix.Blending
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    using Quarevel.Misc;
    using Quarevel.Imaging.Processing.Settings;

    /// <summary>
    /// Base panel for a blending method; it holds the BlendingSettings edited by derived controls.
    /// </summary>
    public class BlendingControl : ProcessingSettingsControl
    {
        #region Variables

        /// <summary>
        /// The settings for blending set by the class
        /// </summary>
        protected BlendingSettings settings;

        /// <summary>
        /// The component container
        /// IContainer
        /// </summary>
        private System.ComponentModel.IContainer components;
        #endregion

        #region public properties
        /// <summary>
        /// Gets or sets the Blending settings
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public BlendingSettings CurrentSettings
        {
            get { return settings; }
            set 
            { 
                settings = value;
                // Assigning new settings immediately refreshes the controls from them.
                SetSliderValues();
            }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the ZaltaNix.Blending.BlendingControl class
        /// </summary>
        public BlendingControl()
        {
            // Settings stay null with this constructor until CurrentSettings is assigned.
            this.InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the ZaltaNix.Blending.BlendingControl class
        /// </summary>
        /// <param name="method">The blending method to use.</param>
        public BlendingControl(EBlendingType method)
            : this()
        {
            // Runs after InitializeComponent through the chained constructor.
            settings = new BlendingSettings(method);
        }

        /// <summary>
        /// Dispose the control to free memory
        /// </summary>
        /// <param name="disposing">true to release managed resources.</param>
        protected override void Dispose(bool disposing)
        {
            // components is never created in InitializeComponent, so it may be null.
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initialize component.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // BlendingControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "BlendingControl";
            this.Size = new System.Drawing.Size(148, 18);
            this.ResumeLayout(false);
        }
    }
}
