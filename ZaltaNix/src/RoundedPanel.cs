/*
 * A panel that paints its background from a skin bitmap chosen by ControlType and ColorScheme. The
 * bitmap is sliced once through ControlImages, and the slices are stitched to the current size on
 * every background paint. Slices stay cached in images, and in imagesDisabled for the title bar's
 * second state, until CleanupSkinImages disposes them. Changing ColorScheme triggers that cleanup;
 * changing ControlType does not. The Snowman type shows only the plain BackColor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Quarevel.Misc;
using Quarevel.Utils;

namespace ZaltaNix
{
	/// <summary>
	/// Summary description for RoundedPanel.
	/// </summary>
	public class RoundedPanel : System.Windows.Forms.Panel, IQuarevelControl
	{
		#region Private variables.

        Bitmap[] images;
        private Bitmap[] imagesDisabled;
        
        int cWidth;
		int cHeight;

        private ECustomControlType ctrlType;

        public ECustomControlType ControlType 
        {
            get
            {
                return this.ctrlType;
            }
            set
            {
                this.ctrlType = value;
            }
        }

        ECustomControlColorScheme colorScheme;

        public ECustomControlColorScheme ColorScheme
        {
            get { return colorScheme; }
            set
            {
                colorScheme = value;
                // The next background paint slices the skin again using the new scheme.
                this.CleanupSkinImages();
            }
        }

		#endregion

        public RoundedPanel()
            : base()
		{
            // The base class paints this colour first, so it shows where the skin leaves gaps. It
            // is the whole background for Snowman.
            this.BackColor = Color.FromArgb(190, 190, 190);

			// The stitched image depends on the size, so every resize repaints the whole panel.
			this.ResizeRedraw = true;
		}

        public void CleanupSkinImages()
        {
            // The slices are cut for this panel alone, so they are released here.
            foreach (Bitmap[] slices in new[] { this.images, this.imagesDisabled })
                if (slices != null)
                    foreach (Bitmap slice in slices)
                        slice.Dispose();
            // Cleared so that the next paint slices again; OnPaintBackground only slices when
            // images is null.
            this.images = null;
            this.imagesDisabled = null;            
        }

        private void SliceImages()
        {
            string skinID;

            // Every skin uses a margin of 8 except HelpBorder, which uses 1.
            int imageSliceMargins = 8;
            skinID = "GroupBox";

			// The ifs are not chained, but since ControlType has a single value at most one
			// matches. Any other type keeps "GroupBox".
			if( this.ControlType == ECustomControlType.TutorialWorkflow )
				skinID = "GroupBoxWorkflow";
			if( this.ControlType == ECustomControlType.MainTool )
				skinID = "GroupBoxMainTools";
			if( this.ControlType == ECustomControlType.Tutorial )
				skinID = "GroupBoxTutorial";
			if( this.ControlType == ECustomControlType.TabbedPanel )
				skinID = "TabBox";
			if( this.ControlType == ECustomControlType.SettingsPanel )
				skinID = "GroupBoxSettings";
			if( this.ControlType == ECustomControlType.SettingsPanelClosed )
				skinID = "GroupBoxSettingsClosed";
			if (this.ControlType == ECustomControlType.SettingsPanelSingle)
				skinID = "GroupBoxSettingsSingle";
			if( this.ControlType == ECustomControlType.BatchImageViewer )
				skinID = "GroupBoxPreview";
			if (this.ControlType == ECustomControlType.LightingAdjustments)
				skinID = "GroupBoxLightingAdjustments";
			if (this.ControlType == ECustomControlType.HelpBorder)
			{
                skinID = "GroupBoxHelp";
				imageSliceMargins = 1;
			}

			// Appends a suffix, for example "GroupBoxTutorial_Dark". The title bar branch below
			// overwrites skinID, so it has no dark variant.
			if (colorScheme == ECustomControlColorScheme.Dark)
			{
				skinID += "_Dark";
			}

            if (this.ControlType == ECustomControlType.WindowTitleBar)
            {
                skinID = "Windowframe_Titlebar";

                Bitmap origImage = ControlImages.GetImage(skinID);
                // The title bar image is requested as state 0 and state 1, each at half the full
                // height. These fill images and imagesDisabled.
                Size hStatesSize = new Size(origImage.Width, origImage.Height / 2);

                // slice the active version
                this.images = ControlImages.SliceImage(ControlImages.GetImage(skinID, true, 0, hStatesSize), imageSliceMargins);
                this.imagesDisabled = ControlImages.SliceImage(ControlImages.GetImage(skinID, true, 1, hStatesSize), imageSliceMargins);
                return;
            }
            this.images = ControlImages.SliceImage(ControlImages.GetImage(skinID), imageSliceMargins);
        }

		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
            base.OnPaintBackground(pevent);

            if (this.ControlType == ECustomControlType.Snowman)
                return;

			// these should not change
			if (images == null)
			{
                // Slicing happens on the first paint, or the first paint after CleanupSkinImages.
                SliceImages();
				cWidth = images[ 0 ].Width;
				cHeight = images[ 0 ].Height;
			}

            // The disabled slices are used only when they exist and the panel is disabled. Other
            // types paint their normal slices even when disabled.
            Bitmap[] imagesToPaint = imagesDisabled != null && !this.Enabled ? imagesDisabled : images;

            if (Size != Size.Empty)
            {
                MiscUtils.TraceMsg("In RounderPanel.OnPaintBackground for control named: {0} of type: {1} with size of: {2} ({3})", this.Name, this.ctrlType, this.Size, this);

                if (this.Parent != null)
                    MiscUtils.TraceMsg("Parent named: {0} of type: {1} with size of: {2} ({3})",
                        this.Parent.Name, this.Parent.GetType(), this.Parent.Size, this.Parent);
                else
                    MiscUtils.TraceMsg("Parent is null");

                Bitmap stitchedImage = null;
                // A failure while stitching is traced and the paint ends. The panel keeps only the
                // base background for that paint.
                try
                {
                    stitchedImage = ControlImages.BuildJoinedControl(imagesToPaint, this.Size, false);
                }
                catch (Exception ex)
                {
                    MiscUtils.TraceMsg("Recovered from exception in RounderPanel.OnPaintBackground:\n{0}", ex);
                    return;
                }
                if (stitchedImage == null)
                    return;
                // The stitched image already matches the panel size, so it is drawn once at the
                // origin.
                pevent.Graphics.DrawImage(stitchedImage, 0, 0);
            }
		}
	}
}
