/*
 * Lets the user edit exposure-fusion blending settings with six sliders and a panorama check box.
 * The control keeps one BlendingSettings object in the settings field. SetSliderValues copies that
 * object into the controls, and SetSettingsValue copies the controls back into it. The constructor
 * builds the object from sticky or default values and shows it. OnLoad then sets each slider's
 * double-click default and attaches the shared change handler. Changing the check box writes every
 * control value into the settings and notifies listeners.
 */
namespace ZaltaNix.Blending
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    using Quarevel.Misc;
    using Quarevel.Imaging.Processing.Settings;

    /// <summary>
    /// AdjustSlidersControl class
    /// </summary>
    public class AdjustSlidersControl : ProcessingSettingsControl
    {
        #region Private_Members
        /// <summary>
        /// The container of Adjust controls
        /// </summary>
        private System.Windows.Forms.Panel pnlMain;

        /// <summary>
        /// The blending slider
        /// </summary>
        private KSlider sldBlendingPoint;

        /// <summary>
        /// The white clip slider.
        /// </summary>
        private KSlider sldWhiteClip;

        /// <summary>
        /// The shadows slider.
        /// </summary>
        private KSlider sldShadows;

        /// <summary>
        /// The black clip slider.
        /// </summary>
        private KSlider sldBlackClip;

        /// <summary>
        /// Toggle to mark the image as a 360 degree panorama.
        /// </summary>
        private KCheckBox chkImage360;

        /// <summary>
        /// The accentuation slider.
        /// </summary>
        private KSlider sldAccentuation;

        /// <summary>
        /// The sharpness slider.
        /// </summary>
        private KSlider sldSharpness;

        /// <summary>
        /// the components
        /// </summary>
        private System.ComponentModel.Container components;

        /// <summary>
        /// The blending settings edited by this control
        /// </summary>
        private BlendingSettings settings;

        /// <summary>
        /// Whether the tool tips have been set
        /// </summary>
        private bool tpSet;

        /// <summary>
        /// Lets SetIsPanoEnability pass itself to Control.Invoke so it can run again on the UI
        /// thread.
        /// </summary>
        private delegate void BoolHandler(bool b);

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
                // The reference is replaced, not copied, and the controls are updated from it at
                // once. A null value throws in SetSliderValues, because that method reads the
                // object's properties.
                settings = value;
                SetSliderValues();
            }
        }

        /// <summary>
        /// Gets or sets the blending point of the adjust control
        /// </summary>
        public float BlendingPoint
        {
            get
            {
                // Reads the slider and not the settings object, so the two can differ until
                // SetSettingsValue copies the slider values across.
                return this.sldBlendingPoint.CurrentValue;
            }

            set
            {
                // Moves only the slider. The settings object is not changed here.
                this.sldBlendingPoint.CurrentValue = value;
            }
        }

        /// <summary>
        /// Gets or sets the saturation 
        /// </summary>
        public float ColorSaturation { get; set; }

        /// <summary>
        /// Gets or sets the accentuation from the control's sldAccentuation
        /// </summary>
        public float Accentuation
        {
            get
            {
                return this.sldAccentuation.CurrentValue;
            }

            set
            {
                this.sldAccentuation.CurrentValue = value;
            }
        }

        /// <summary>
        /// Gets or sets the shadows from the control's sldShadows
        /// </summary>
        public float Shadows
        {
            get
            {
                return this.sldShadows.CurrentValue;
            }

            set
            {
                this.sldShadows.CurrentValue = value;
            }
        }

        /// <summary>
        /// Gets or sets the white clip from the control's sldWhiteClip
        /// </summary>
        public float WhiteClip
        {
            get
            {
                return this.sldWhiteClip.CurrentValue;
            }

            set
            {
                this.sldWhiteClip.CurrentValue = value;
            }
        }

        /// <summary>
        /// Gets or sets the black clip from the control's sldBlackClip
        /// </summary>
        public float BlackClip
        {
            get
            {
                return this.sldBlackClip.CurrentValue;
            }

            set
            {
                this.sldBlackClip.CurrentValue = value;
            }
        }

        /// <summary>
        /// Gets or sets the midtone
        /// </summary>
        public float Midtone { get;set; }

        /// <summary>
        /// Gets or sets the sharpness from the control's sldSharpness
        /// </summary>
        public float Sharpness
        {
            get
            {
                return this.sldSharpness.CurrentValue;
            }

            set
            {
                this.sldSharpness.CurrentValue = value;
            }
        }

        /// <summary>
        /// Gets or sets the status of the panorama checkbox
        /// </summary>
        public bool Is360
        {
            get
            {
                return this.chkImage360.Checked;
            }

            set
            {
                // Setting Checked to a new value raises CheckedChanged. Image360CheckedChanged
                // then copies all control values into the settings and sends a notification.
                this.chkImage360.Checked = value;
            }
        }
        #endregion

        #region Construction
        /// <summary>
        /// Initializes a new instance of the ZaltaNix.Blending.AdjustSlidersControl class
        /// </summary>
        public AdjustSlidersControl()
            : this(false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ZaltaNix.Blending.AdjustSlidersControl class
        /// </summary>
        /// <param name="hasStickySettings">Check if you want sticky settings</param>
        public AdjustSlidersControl(bool hasStickySettings)
        {
            // Must run first: SetSliderValues below writes to the slider fields, which are null
            // until InitializeComponent creates them.
            InitializeComponent();

            settings = new BlendingSettings(EBlendingType.EXPOSURE_FUSION);
            // Sticky settings start from stored values; otherwise the factory defaults are used.
            if (hasStickySettings)
            {
                settings.SetSticky();
            }
            else
            {
                settings.SetDefault();
            }

            // Shows the new settings object in the sliders and the check box.
            SetSliderValues();

            // Every slider uses the same inherited function to build its label text.
            sldAccentuation.LabelFunction = GetFloatValue;
            sldBlackClip.LabelFunction = GetFloatValue;
            sldBlendingPoint.LabelFunction = GetFloatValue;
            sldSharpness.LabelFunction = GetFloatValue;
            sldShadows.LabelFunction = GetFloatValue;
            sldWhiteClip.LabelFunction = GetFloatValue;
        }

        #endregion
        #region Methods

        /// <summary>
        /// Set up the tool tips.
        /// </summary>
        public override void SetToolTips()
        {
            // Makes the method safe to call more than once: OnLoad calls it, and so can outside
            // callers, but the tool tips are registered only the first time.
            if (this.tpSet)
            {
                return;
            }
            
            ToolTip tt = ToolTipInstance;
            tt.SetToolTip(this.sldAccentuation, Quarevel.Misc.LocalText.TextToolTipAdjustAccentuation);
            tt.SetToolTip(this.sldBlendingPoint, Quarevel.Misc.LocalText.TextToolTipAdjustBlendingPoint);
            tt.SetToolTip(this.sldShadows, Quarevel.Misc.LocalText.TextToolTipAdjustShadows);
            tt.SetToolTip(this.sldWhiteClip, Quarevel.Misc.LocalText.TextToolTipAdjustWhiteClip);
            tt.SetToolTip(this.sldBlackClip, Quarevel.Misc.LocalText.TextToolTipAdjustBlackClip);
            tt.SetToolTip(this.sldSharpness, Quarevel.Misc.LocalText.TextToolTipAdjustSharpness);
            tt.SetToolTip(this.chkImage360, Quarevel.Misc.LocalText.TooltipChkPano);
            this.tpSet = true;
        }

        /// <summary>
        /// Set the slider default values, for double click to restore the value.
        /// </summary>
        protected override void SetSliderDefaultValues()
        {
            // Uses a separate object built from DEFAULTS, not the edited settings. That way a
            // double-click restores the factory value even when the control started from sticky
            // values.
            BlendingSettings blendingSettings = new BlendingSettings(EBlendingType.EXPOSURE_FUSION, BlendingSettings.ESettingsType.DEFAULTS);

            this.sldBlendingPoint.DefaultValue = blendingSettings.AdjustBlendingPoint;
            this.sldAccentuation.DefaultValue = blendingSettings.AdjustAccentuation;
            this.sldShadows.DefaultValue = blendingSettings.AdjustShadows;
            this.sldWhiteClip.DefaultValue = blendingSettings.AdjustWhiteClip;
            this.sldBlackClip.DefaultValue = blendingSettings.AdjustBlackClip;
            this.sldSharpness.DefaultValue = blendingSettings.AdjustSharpness;
        }

        /// <summary>
        /// Reset this control
        /// </summary>
        public override void Reset()
        {
            // The base reset runs first. The field's values are then reset and pushed to the
            // controls.
            base.Reset();
            this.settings.SetDefault();
            this.SetSliderValuesFromSettings(this.settings);
        }

        /// <summary>
        /// When load, set default values and tool tips
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Replaces the zero defaults set in InitializeComponent with the real defaults.
            this.SetSliderDefaultValues();

            // These handlers are attached here, after construction. The slider writes made in the
            // constructor therefore happen before any handler is attached.
            this.sldBlendingPoint.SliderValueChanged += this.SlidersValueChanged;
            this.sldAccentuation.SliderValueChanged += this.SlidersValueChanged;
            this.sldShadows.SliderValueChanged += this.SlidersValueChanged;
            this.sldWhiteClip.SliderValueChanged += this.SlidersValueChanged;
            this.sldBlackClip.SliderValueChanged += this.SlidersValueChanged;
            this.sldSharpness.SliderValueChanged += this.SlidersValueChanged;

            KSlider.RegisterFocusChanges(this);

            this.SetToolTips();
        }

        /// <summary>
        /// Sets the adjust slider control's slider values from settings object
        /// </summary>
        /// <param name="settings">The BlendingSettings object from which to read the settings</param>
        public void SetSliderValuesFromSettings(BlendingSettings settings)
        {
            // The parameter hides the field. This method changes only the controls, not the stored
            // settings object.
            this.BlendingPoint = settings.AdjustBlendingPoint;
            this.Accentuation = settings.AdjustAccentuation;
            this.Shadows = settings.AdjustShadows;
            this.WhiteClip = settings.AdjustWhiteClip;
            this.BlackClip = settings.AdjustBlackClip;
            this.Sharpness = settings.AdjustSharpness;
            // Is360 is set last. If it changes, the CheckedChanged handler copies the sliders into
            // the stored settings, and by then they already hold the new values.
            this.Is360 = settings.AdjustIs360;
        }

        /// <summary>
        /// Enable or disable the Image 360 checkbox.
        /// </summary>
        /// <param name="enable">if true, enable, otherwise disable.</param>
        public void SetIsPanoEnability(bool enable)
        {
            // When called from another thread, the method runs itself again on the UI thread with
            // the same argument, waits for it, and returns.
            if (this.InvokeRequired)
            {
                this.Invoke(new BoolHandler(this.SetIsPanoEnability), new object[] { enable });
                return;
            }

            this.chkImage360.Enabled = enable;
            // Disabling also clears the check. If it was checked, CheckedChanged fires,
            // AdjustIs360 becomes false and listeners are notified.
            if (!enable)
            {
                this.chkImage360.Checked = false;
            }
        }

        #endregion
        #region Initialize

        /// <summary>
        /// Dispose the memory
        /// </summary>
        /// <param name="disposing">true to release managed resources.</param>
        protected override void Dispose(bool disposing)
        {
            // components is only disposed when it was created. It stays null unless the designer
            // adds components to it.
            if (disposing && this.components != null)
                this.components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup. Sharpness, black clip, white clip and shadows range from 0 to 10.
        /// Accentuation and blending point range from -10 to 10. Every slider steps by 0.1 for a
        /// small move and 3 for a big one. Layout comes from the resource file.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZaltaNix.Blending.AdjustSlidersControl));
            this.pnlMain = new System.Windows.Forms.Panel();
            this.sldSharpness = new KSlider();
            this.chkImage360 = new KCheckBox();
            this.sldBlackClip = new KSlider();
            this.sldWhiteClip = new KSlider();
            this.sldShadows = new KSlider();
            this.sldAccentuation = new KSlider();
            this.sldBlendingPoint = new KSlider();
            this.pnlMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMain
            // 
            this.pnlMain.BackColor = System.Drawing.Color.Transparent;
            this.pnlMain.Controls.Add(this.sldSharpness);
            this.pnlMain.Controls.Add(this.chkImage360);
            this.pnlMain.Controls.Add(this.sldBlackClip);
            this.pnlMain.Controls.Add(this.sldWhiteClip);
            this.pnlMain.Controls.Add(this.sldShadows);
            this.pnlMain.Controls.Add(this.sldAccentuation);
            this.pnlMain.Controls.Add(this.sldBlendingPoint);
            resources.ApplyResources(this.pnlMain, "pnlMain");
            this.pnlMain.Name = "pnlMain";
            // 
            // sldSharpness
            // 
            this.sldSharpness.BackColor = System.Drawing.Color.Transparent;
            this.sldSharpness.BigValue = 3F;
            this.sldSharpness.CurrentValue = 0F;
            this.sldSharpness.DefaultValue = 0F;
            this.sldSharpness.DisableForSmoothing = true;
            this.sldSharpness.DoubleClickResetsValue = true;
            resources.ApplyResources(this.sldSharpness, "sldSharpness");
            this.sldSharpness.MaxValue = 10F;
            this.sldSharpness.MinValue = 0F;
            this.sldSharpness.Name = "sldSharpness";
            this.sldSharpness.RealTime = false;
            this.sldSharpness.ShowScale = false;
            this.sldSharpness.ShowText = true;
            this.sldSharpness.ShowValueAsFloat = false;
            this.sldSharpness.SliderSize = KSlider.ESliderSize.Normal;
            this.sldSharpness.SmallValue = 0.1F;
            this.sldSharpness.TextHeight = 15;
            // 
            // chkImage360
            // 
            this.chkImage360.BackColor = System.Drawing.Color.Transparent;
            this.chkImage360.CustomControlSize = Quarevel.Misc.ECustomControlSize.Standard;
            resources.ApplyResources(this.chkImage360, "chkImage360");
            this.chkImage360.Name = "chkImage360";
            this.chkImage360.UseVisualStyleBackColor = false;
            this.chkImage360.TabStop = false;
            this.chkImage360.CheckedChanged += new System.EventHandler(this.Image360CheckedChanged);
            // 
            // sldBlackClip
            // 
            this.sldBlackClip.BackColor = System.Drawing.Color.Transparent;
            this.sldBlackClip.BigValue = 3F;
            this.sldBlackClip.CurrentValue = 0F;
            this.sldBlackClip.DefaultValue = 0F;
            this.sldBlackClip.DisableForSmoothing = true;
            this.sldBlackClip.DoubleClickResetsValue = true;
            resources.ApplyResources(this.sldBlackClip, "sldBlackClip");
            this.sldBlackClip.MaxValue = 10F;
            this.sldBlackClip.MinValue = 0F;
            this.sldBlackClip.Name = "sldBlackClip";
            this.sldBlackClip.RealTime = false;
            this.sldBlackClip.ShowScale = false;
            this.sldBlackClip.ShowText = true;
            this.sldBlackClip.ShowValueAsFloat = false;
            this.sldBlackClip.SliderSize = KSlider.ESliderSize.Normal;
            this.sldBlackClip.SmallValue = 0.1F;
            this.sldBlackClip.TextHeight = 15;
            // 
            // sldWhiteClip
            // 
            this.sldWhiteClip.BackColor = System.Drawing.Color.Transparent;
            this.sldWhiteClip.BigValue = 3F;
            this.sldWhiteClip.CurrentValue = 0F;
            this.sldWhiteClip.DefaultValue = 0F;
            this.sldWhiteClip.DisableForSmoothing = true;
            this.sldWhiteClip.DoubleClickResetsValue = true;
            resources.ApplyResources(this.sldWhiteClip, "sldWhiteClip");
            this.sldWhiteClip.MaxValue = 10F;
            this.sldWhiteClip.MinValue = 0F;
            this.sldWhiteClip.Name = "sldWhiteClip";
            this.sldWhiteClip.RealTime = false;
            this.sldWhiteClip.ShowScale = false;
            this.sldWhiteClip.ShowText = true;
            this.sldWhiteClip.ShowValueAsFloat = false;
            this.sldWhiteClip.SliderSize = KSlider.ESliderSize.Normal;
            this.sldWhiteClip.SmallValue = 0.1F;
            this.sldWhiteClip.TextHeight = 15;
            // 
            // sldShadows
            // 
            this.sldShadows.BackColor = System.Drawing.Color.Transparent;
            this.sldShadows.BigValue = 3F;
            this.sldShadows.CurrentValue = 0F;
            this.sldShadows.DefaultValue = 0F;
            this.sldShadows.DisableForSmoothing = true;
            this.sldShadows.DoubleClickResetsValue = true;
            resources.ApplyResources(this.sldShadows, "sldShadows");
            this.sldShadows.MaxValue = 10F;
            this.sldShadows.MinValue = 0F;
            this.sldShadows.Name = "sldShadows";
            this.sldShadows.RealTime = false;
            this.sldShadows.ShowScale = false;
            this.sldShadows.ShowText = true;
            this.sldShadows.ShowValueAsFloat = false;
            this.sldShadows.SliderSize = KSlider.ESliderSize.Normal;
            this.sldShadows.SmallValue = 0.1F;
            this.sldShadows.TextHeight = 15;
            // 
            // sldAccentuation
            // 
            this.sldAccentuation.BackColor = System.Drawing.Color.Transparent;
            this.sldAccentuation.BigValue = 3F;
            this.sldAccentuation.CurrentValue = 0F;
            this.sldAccentuation.DefaultValue = 0F;
            this.sldAccentuation.DisableForSmoothing = true;
            this.sldAccentuation.DoubleClickResetsValue = true;
            resources.ApplyResources(this.sldAccentuation, "sldAccentuation");
            this.sldAccentuation.MaxValue = 10F;
            this.sldAccentuation.MinValue = -10F;
            this.sldAccentuation.Name = "sldAccentuation";
            this.sldAccentuation.RealTime = false;
            this.sldAccentuation.ShowScale = false;
            this.sldAccentuation.ShowText = true;
            this.sldAccentuation.ShowValueAsFloat = false;
            this.sldAccentuation.SliderSize = KSlider.ESliderSize.Normal;
            this.sldAccentuation.SmallValue = 0.1F;
            this.sldAccentuation.TextHeight = 15;
            // 
            // sldBlendingPoint
            // 
            this.sldBlendingPoint.BackColor = System.Drawing.Color.Transparent;
            this.sldBlendingPoint.BigValue = 3F;
            this.sldBlendingPoint.CurrentValue = 0F;
            this.sldBlendingPoint.DefaultValue = 0F;
            this.sldBlendingPoint.DisableForSmoothing = true;
            this.sldBlendingPoint.DoubleClickResetsValue = true;
            resources.ApplyResources(this.sldBlendingPoint, "sldBlendingPoint");
            this.sldBlendingPoint.MaxValue = 10F;
            this.sldBlendingPoint.MinValue = -10F;
            this.sldBlendingPoint.Name = "sldBlendingPoint";
            this.sldBlendingPoint.RealTime = false;
            this.sldBlendingPoint.ShowScale = false;
            this.sldBlendingPoint.ShowText = true;
            this.sldBlendingPoint.ShowValueAsFloat = false;
            this.sldBlendingPoint.SliderSize = KSlider.ESliderSize.Normal;
            this.sldBlendingPoint.SmallValue = 0.1F;
            this.sldBlendingPoint.TextHeight = 15;
            // 
            // AdjustSlidersControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(190)))), ((int)(((byte)(190)))), ((int)(((byte)(190)))));
            this.Controls.Add(this.pnlMain);
            this.Name = "AdjustSlidersControl";
            this.pnlMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        #region Eventhandlers

        /// <summary>
        /// Calls when the size of control is changed, and resizes the main panel to match
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Keeps the main panel the same size as the control, so the hosted sliders lay out
            // across the whole area.
            this.pnlMain.Size = this.Size;
        }

        /// <summary>
        /// Calls when Image360 checkbox is clicked
        /// </summary>
        /// <param name="sender">The check box which raised the event.</param>
        /// <param name="e">The event arguments.</param>
        private void Image360CheckedChanged(object sender, EventArgs e)
        {
            // The settings are updated before listeners are notified, so they read the new check
            // box state together with the current slider values.
            this.SetSettingsValue();
            this.NotifySettingsChanged();
        }

        #endregion

        /// <summary>
        /// Sets the cached settings value using the current slider and other control's values.
        /// </summary>
        protected override void SetSettingsValue()
        {
            // Copies every control, the check box included, into the stored settings. It overrides
            // the base hook used to collect values before a change is reported.
            this.settings.AdjustAccentuation = this.sldAccentuation.CurrentValue;
            this.settings.AdjustBlackClip = this.sldBlackClip.CurrentValue;
            this.settings.AdjustBlendingPoint = this.sldBlendingPoint.CurrentValue;
            this.settings.AdjustIs360 = this.chkImage360.Checked;
            this.settings.AdjustShadows = this.sldShadows.CurrentValue;
            this.settings.AdjustSharpness = this.sldSharpness.CurrentValue;
            this.settings.AdjustWhiteClip = this.sldWhiteClip.CurrentValue;
        }

        /// <summary>
        /// Sets the control values from the current settings object. It basically updates the GUI control to reflect the
        /// settings object.
        /// </summary>
        public override void SetSliderValues()
        {
            // Reads through CurrentSettings, which is the same object as the field.
            this.sldAccentuation.CurrentValue = this.CurrentSettings.AdjustAccentuation;
            this.sldBlackClip.CurrentValue = this.CurrentSettings.AdjustBlackClip;
            this.sldBlendingPoint.CurrentValue = this.CurrentSettings.AdjustBlendingPoint;
            this.sldShadows.CurrentValue = this.CurrentSettings.AdjustShadows;
            this.sldSharpness.CurrentValue = this.CurrentSettings.AdjustSharpness;
            this.sldWhiteClip.CurrentValue = this.CurrentSettings.AdjustWhiteClip;
            // The check box must stay last. If it changed earlier, its handler would copy the old
            // slider values into this same settings object and overwrite the new values before
            // they were read. For example, an AdjustSharpness of 5 would be lost if the slider
            // still showed 0.
            this.chkImage360.Checked = this.CurrentSettings.AdjustIs360;
        }
    }
}
