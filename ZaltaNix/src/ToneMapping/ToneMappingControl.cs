namespace ZaltaNix.ToneMapping
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    using Quarevel.Misc;
    using Quarevel.Imaging.Processing.Settings;

    /// <summary>
    /// Base control for tone mapping settings.
    /// </summary>
    public class ToneMappingControl : ProcessingSettingsControl
    {
        #region Protected Members

        /// <summary>
        /// the base clip value for tone mapping controls
        /// </summary>
        private const float ClipMultiplier = 0.00005f;
        
        /// <summary>
        /// The input parameter to gamma function to get 0.5 gamma
        /// </summary>
        private const int GammaMax = 50;

        /// <summary>
        /// The one and only histogram control for this window
        /// </summary>
        protected RoundedPanel panelHistogram;

        /// <summary>
        /// The histogram hosted by the histogram panel
        /// </summary>
        private HistogramControl histogramControlDE;
        
        /// <summary>
        /// Tone Mapping settings
        /// </summary>
        protected ToneMappingSettings settings;

        /// <summary>
        /// The locations for controls when the histogram panel is shown
        /// </summary>
        private Point[] locationsNormal;

        /// <summary>
        /// The locations for controls when the histogram panel is hidden
        /// </summary>
        private Point[] locationsShrinked;

        /// <summary>
        /// Check to see if the control is fully loaded.
        /// </summary>
        protected bool ctrlLoaded;

        /// <summary>
        /// The multiplier for gamma, used to generate gamma value
        /// </summary>
        private static readonly float GammaMultiplier = (float)Math.Log(2) / GammaMax;

        /// <summary>
        /// Sets up the tool tip for tone mapping controls.
        /// </summary>
        public override void SetToolTips()
        {
        }
        
        /// <summary>
        /// Gets the base value to calculate the nearest power of 2 of clip slider, to make the slider more protruding.
        /// The higher this value, the more protruding it is.
        /// </summary>
        protected virtual float ClipPowerOf2
        {
            get
            {
                // Default exponent for the clip curve; subclasses override it to change how
                // steeply the slider maps to clip values. GetSliderValueForClip uses its
                // reciprocal, so both must read the same value.
                return 1.58f;
            }
        }

        /// <summary>
        /// Gets the clip value from the slider raw value
        /// This is done by multiplying 10 with a power of the slider value
        /// </summary>
        /// <param name="sliderValue">raw value</param>
        /// <returns>clipped value</returns>
        protected float GetFloatClippedValue(float sliderValue)
        {
            float clipNumber = this.ClipPowerOf2;
            // Maps slider 0..100 to clip 0..10 as 10 * (s/100)^p. DETAILS_ENHANCER uses p = 1, so
            // the mapping is linear. Example: s = 50, p = 1.58 gives 0.5^1.58 ≈ 0.334, so the
            // result is about 3.34. A negative s with a non-integer p yields NaN.
            return 10f * (float)Math.Pow((double)sliderValue / 100.0, this.Method == EToneMappingMethod.DETAILS_ENHANCER ? 1.0 : clipNumber);
        }
        
        /// <summary>
        /// Gets the clip value for a slider value
        /// </summary>
        /// <param name="sliderValue">raw slider value</param>
        /// <returns>clip value</returns>
        protected string GetClippedValue(float sliderValue)
        {
            // Only FUSION_BIMEF shows the curved clip value, as a percentage with three decimals.
            // The base Method returns FUSION, so only a subclass overriding Method reaches this
            // branch.
            if (this.Method == EToneMappingMethod.FUSION_BIMEF)
            {
                return string.Format("{0:f3}%", this.GetFloatClippedValue(sliderValue));
            }

            // Other methods show the raw slider value divided by ten. Example: 25 gives "2.5".
            return string.Format("{0:f1}", sliderValue / 10f);
        }

        /// <summary>
        /// Gets the slider value for supplied clip value
        /// </summary>
        /// <param name="clippedValue">clip value</param>
        /// <returns>slider value</returns>
        protected float GetSliderValueForClip(float clippedValue)
        {
            float reverse = 1.0f / this.ClipPowerOf2;
            // Inverse of GetFloatClippedValue for the same Method. Example: 3.34 with p = 1.58
            // gives back about 50.
            return 100f * (float)Math.Pow(clippedValue / 10f, this.Method == EToneMappingMethod.DETAILS_ENHANCER ? 1.0 : reverse);
        }

        /// <summary>
        /// Gets the gamma value for gamma slider value
        /// </summary>
        /// <param name="sliderValue">raw slider value</param>
        /// <returns>calculated gamma value</returns>
        public static string GetGammaValue(float sliderValue)
        {
            // Gamma is 2^((50 - s) / 50) because GammaMultiplier is ln2 / 50. Slider 0 gives
            // "2.00", 50 gives "1.00" and 100 gives "0.50".
            return string.Format("{0:f2}", Math.Exp((GammaMax - sliderValue) * GammaMultiplier));
        }

        /// <summary>
        /// Gets the slider value for gamma value
        /// </summary>
        /// <param name="gammaValue">gamma value</param>
        /// <returns>raw slider value</returns>
        public static float GetSliderValueForGamma(float gammaValue)
        {
            // Inverse of GetGammaValue. Example: 2 gives 0 and 0.5 gives 100. A gamma of zero
            // gives +Infinity and a negative gamma gives NaN, because Math.Log returns -Infinity
            // and NaN for those.
            return GammaMax - (float)Math.Log(gammaValue) / GammaMultiplier;
        }
        #endregion

        #region Component Properties

        public ToneMappingControl()
        {
            this.InitializeComponent();
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZaltaNix.ToneMapping.ToneMappingControl));
            this.panelHistogram = new RoundedPanel();
            this.histogramControlDE = new HistogramControl();
            this.panelHistogram.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelHistogram
            // 
            this.panelHistogram.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(190)))), ((int)(((byte)(190)))), ((int)(((byte)(190)))));
            this.panelHistogram.Controls.Add(this.histogramControlDE);
            this.panelHistogram.ControlType = Quarevel.Misc.ECustomControlType.RoundedPanel;
            resources.ApplyResources(this.panelHistogram, "panelHistogram");
            this.panelHistogram.Name = "panelHistogram";
            // 
            // histogramControlDE
            // 
            this.histogramControlDE.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(230)))));
            this.histogramControlDE.Border = 0;
            this.histogramControlDE.BorderColor = System.Drawing.Color.Yellow;
            this.histogramControlDE.ImageSize = new System.Drawing.Size(0, 0);
            this.histogramControlDE.ImageValues = null;
            resources.ApplyResources(this.histogramControlDE, "histogramControlDE");
            this.histogramControlDE.Name = "histogramControlDE";
            this.histogramControlDE.Values = null;
            this.histogramControlDE.ValuesLimit = 256;
            // 
            // ToneMappingControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(190)))), ((int)(((byte)(190)))), ((int)(((byte)(190)))));
            this.Controls.Add(this.panelHistogram);
            this.Name = "ToneMappingControl";
            this.panelHistogram.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Gets or sets the Tone Mapping settings
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ToneMappingSettings CurrentSettings
        {
            get
            {
                return this.settings;
            }

            set
            {
                this.settings = value;
                // Assigning new settings immediately refreshes the sliders from them.
                this.SetSliderValues();
            }
        }

        /// <summary>
        /// Gets an instance of the histogram control
        /// Meant to be used by classes that share the control instance here.
        /// </summary>
        public virtual HistogramControl Histogram
        {
            get
            {
                // The base has no shared histogram, and its setter ignores the value; subclasses
                // that share one override both accessors.
                return null;
            }

            set
            {
            }
        }

        /// <summary>
        /// Gets or sets an instance of HistogramPanel, which hosts a histogram
        /// </summary>
        public virtual Panel HistogramPanel
        {
            get
            {
                return this.panelHistogram;
            }
            
            set
            {
                // Throws InvalidCastException unless the panel is a RoundedPanel.
                this.panelHistogram = (RoundedPanel)value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the histogram panel or not.
        /// </summary>
        public virtual bool ShowHistogram
        {
            get
            {
                // The base never reports the histogram as shown, so SetCtrlSize always picks the
                // shrunk positions here.
                return false;
            }

            set
            {
                // The base hides the panel whatever value is passed; subclasses override this to
                // actually show it.
                this.panelHistogram.Visible = false;
                this.SetCtrlSize();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the control is in design mode or not
        /// </summary>
        protected bool InDesignMode
        {
            get
            {
                // DesignMode alone can read false inside nested controls, so the LicenseManager
                // usage mode is checked as well.
                return this.DesignMode || System.ComponentModel.LicenseManager.UsageMode == System.ComponentModel.LicenseUsageMode.Designtime;
            }
        }

        /// <summary>
        /// Sets settings values
        /// </summary>
        protected override void SetSettingsValue()
        {
        }

        /// <summary>
        /// Resets this control
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            this.CurrentSettings.SetDefault();
            this.SetSliderValues();
        }

        /// <summary>
        /// Gets tone mapping method
        /// </summary>
        public virtual EToneMappingMethod Method
        {
            get
            {
                return EToneMappingMethod.FUSION;
            }
        }

        #endregion
        #region Standard Events

        /// <summary>
        /// Sets slider default values
        /// </summary>
        protected override void SetSliderDefaultValues()
        {
        }

        /// <summary>
        /// Calls when loading, do some replacing and default-settings.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (this.InDesignMode)
            {
                // Skipped in the designer so that designer positions are not captured as layout
                // tables.
                return;
            }

            this.SetSliderDefaultValues();

            // Positions are captured once, from the first load. A later capture would record
            // whatever layout was current at that time as the normal one.
            if (this.locationsNormal == null)
            {
                // Both arrays are indexed in step with Controls, so the count and order of child
                // controls must not change after load.
                this.locationsNormal = new Point[this.Controls.Count];
                this.locationsShrinked = new Point[this.Controls.Count];
                for (int i = 0; i < this.Controls.Count; i++)
                {
                    Control c = this.Controls[i];
                    Point p = c.Location;
                    this.locationsNormal[i] = p;

                    // Only controls starting below the histogram's top move up, by its height. The
                    // panel itself keeps its Y. Example: panel at Y = 40 with height 100 and a
                    // control at Y = 160 gives 60.
                    if (c.Location.Y > this.panelHistogram.Location.Y)
                    {
                        p.Y = c.Location.Y - this.panelHistogram.Height;
                    }

                    this.locationsShrinked[i] = p;
                }

                // Must be set before SetCtrlSize, which does nothing until loaded.
                this.ctrlLoaded = true;
                this.SetCtrlSize();
            }
        }
        
        /// <summary>
        /// Sets the control size. Called when histogram panel is shown or not shown
        /// </summary>
        private void SetCtrlSize()
        {
            // Before load the position arrays are null, so an early ShowHistogram call only hides
            // the panel.
            if (this.ctrlLoaded)
            {
                int newHeight = 0;
                for (int i = 0; i < this.Controls.Count; i++)
                {
                    Control c = this.Controls[i];
                    // The layout follows the ShowHistogram getter, not the value last passed to
                    // its setter.
                    c.Location = this.ShowHistogram ? this.locationsNormal[i] : this.locationsShrinked[i];
                    // Hidden controls, such as a hidden histogram panel, do not count toward the
                    // height.
                    if (c.Visible)
                    {
                        if (c.Location.Y + c.Height > newHeight)
                        {
                            newHeight = c.Location.Y + c.Height;
                        }
                    }
                }

                // Height is the lowest visible bottom edge, with no padding below it. It is 0 if
                // nothing is visible.
                this.Height = newHeight;
            }
        }
        #endregion

        /// <summary>
        /// Refresh myself, by calling SetSettingsValue() and then notify parent
        /// </summary>
        public void RefreshSelf()
        {
            // Settings are copied from the controls before listeners are notified, so they read
            // current values.
            this.SetSettingsValue();
            this.NotifySettingsChanged();
        }
    }
}
