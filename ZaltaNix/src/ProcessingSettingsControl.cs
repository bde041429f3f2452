/*
 * Base user control for settings panels driven by KSlider controls; subclasses fill in the empty
 * virtual hooks, and the base turns slider events into SettingsChanged and SettingsChanging
 * notifications. When InstantSliderChange is true, a slider handler first calls SetSettingsValue
 * so the settings match the sliders, then raises its event with manual set to true. Sliders are
 * found by walking the whole child control tree on every access. A ToolTip is created lazily and
 * shared through ToolTipInstance.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Quarevel.Imaging;
using Quarevel.Utils;
using Quarevel.Misc;
using System.Collections.Generic;
using System.Drawing.Design;

namespace ZaltaNix
{
	public class ProcessingSettingsControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// When false, both slider handlers do nothing: SetSettingsValue is not called and no event
		/// is raised.
		/// </summary>
		protected bool instantSliderChange = true;

        private System.ComponentModel.IContainer components;

        public event QuarevelEvents.SettingsChangedHandler SettingsChanged;
        public event QuarevelEvents.SettingsChangingHandler SettingsChanging;

        public bool InstantSliderChange
        {
            get
            {
                return instantSliderChange;
            }
            set
            {
                this.instantSliderChange = value;
            }
        }

        public bool RefreshWhileSliderMove { get; set; }

        /// <summary>
        /// Only sliders already present in the control tree are wired. Each call adds one more
        /// SettingsChanging subscription per slider.
        /// </summary>
        public void SetRealtime()
        {
            this.RefreshWhileSliderMove = true;
            foreach (KSlider slider in this.AssociatedSliders)
            {
                slider.SliderValueChanging +=new KSlider.SliderValueHandler(this.SlidersValueChanging);
                slider.RealTime = true;
            }
        }
        
		public virtual void Reset()
		{
		}

        // store an internal tooltip instance
        private ToolTip tpInstance;

        public ToolTip ToolTipInstance
        {
            get
            {
                // The Disposed handler clears the field, so the first access after disposal builds
                // a new tooltip instead of returning the disposed one.
                if (tpInstance == null)
                {
                    tpInstance = new ToolTip();
                    tpInstance.Disposed += new EventHandler(TooltipDisposed);
                }
                return tpInstance;
            }
            // A tooltip assigned here gets no Disposed handler, so it stays in the field after it
            // is disposed.
            set { tpInstance = value; }
        }

        /// <summary>
        /// The search is recursive and depth-first, in Controls order. A KSlider is added before
        /// any sliders nested inside it, because the HasChildren check also runs for sliders.
        /// </summary>
        List<KSlider> GetAssociatedSliders(Control parentControl)
        {
            List<KSlider> sliders = new List<KSlider>();
            foreach (Control child in parentControl.Controls)
            {
                if (child is KSlider)
                    sliders.Add(child as KSlider);
                if(child.HasChildren)
                    sliders.AddRange(GetAssociatedSliders(child));
            }
            return sliders;
        }

        KSlider[] GetAssociatedSliders()
        {
            return GetAssociatedSliders(this).ToArray();
        }

        /// <summary>
        /// Each read walks the tree again and returns a new array.
        /// </summary>
        public KSlider[] AssociatedSliders
        {
            get
            {
                return GetAssociatedSliders();
            }
        }

        /// <summary>
        /// Uses one decimal in the current culture, so 3.14f gives "3.1", or "3,1" where the comma
        /// is the decimal separator.
        /// </summary>
        protected string GetFloatValue(float sliderValue)
        {
            return string.Format("{0:f1}", sliderValue);
        }

        // called after sliders are intialized
        public virtual void SetToolTips()
        {
        }

        public virtual void SetSliderValues()
        {
        }

        protected virtual void SetSliderDefaultValues()
        {
        }

        /// <summary>
        /// set the current settings value based on the current slider values
        /// </summary>
        protected virtual void SetSettingsValue()
        {
        }

        /// <summary>
        /// SetSettingsValue runs before the event, so handlers read settings that already reflect
        /// the slider.
        /// </summary>
        protected void SlidersValueChanged(object obj, SliderArgs args)
        {
            if (InstantSliderChange)
            {
                SetSettingsValue();
                NotifySettingsChanged();
            }
        }

        protected void SlidersValueChanging(object obj, SliderArgs args)
        {
            if (InstantSliderChange)
            {
                SetSettingsValue();
                NotifySettingsChanging();
            }
        }

        /// <summary>
        /// With no subscribers this does nothing. The public parameterless overloads below always
        /// pass true.
        /// </summary>
        protected void NotifySettingsChanged(bool manual)
        {
            if (SettingsChanged != null)
                SettingsChanged(manual);
        }

        protected void NotifySettingsChanging(bool manual)
        {
            if (SettingsChanging != null)
                SettingsChanging(manual);
        }

        public void NotifySettingsChanged()
        {
            NotifySettingsChanged(true);
        }

        public void NotifySettingsChanging()
        {
            NotifySettingsChanging(true);
        }

        void TooltipDisposed(object sender, EventArgs e)
        {
            tpInstance = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);

            // Disposed only on the disposing path, never on the finalizer thread; its Disposed
            // handler then sets the field to null.
            if (disposing && this.tpInstance != null)
                this.tpInstance.Dispose();
        }
    }
}
