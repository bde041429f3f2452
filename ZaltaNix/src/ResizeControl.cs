/*
 * Offers a drop-down of output sizes for an image: the original, half size, 1024 and 800 on the
 * longer side, and a custom size returned by the static CustomResizeHandler. FormatTextForSize
 * must be called with the image size before SizeToResizeTo is read. It computes the sizes, writes
 * the combo texts in the same order, and restores the last selection and custom size from
 * RegistryAccess. HandleSizeIndexChanged is detached while that code changes the selection or the
 * custom entry. This way, restoring neither opens the custom dialog nor rewrites the stored index.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Quarevel.Misc;
using Quarevel.Imaging;

namespace ZaltaNix
{
	/// <summary>
	/// Summary description for ResizeControl.
	/// </summary>
	public class ResizeControl : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.ComboBox cbxResizeSizes;
		private System.Windows.Forms.Label lblSaveSize;
		private System.ComponentModel.IContainer components;
        /// <summary>
        /// Receives the image size and file name and returns the chosen size. Size.Empty means no
        /// size, and SetCustomSize ignores it.
        /// </summary>
        public delegate Size GetResizeDialogSizeHandler(Size imgSize, string imgFileName);

        /// <summary>
        /// Shared by all instances. It is invoked without a null check when the last entry is
        /// chosen, so it must be assigned before then.
        /// </summary>
        public static GetResizeDialogSizeHandler CustomResizeHandler { get; set; }

        /// <summary>
        /// When true, HandleSizeIndexChanged always stores index 0 rather than the chosen index.
        /// </summary>
        public bool ShowMls
        {
            get 
            {
                return RegistryAccess.IsRealEstateMode && LocalText.IsDefaultLanguage;
            }
        }

        public event EventHandler CustomSizeRequested;

        private Size[] resizeSizes;
		public Size SizeToResizeTo
		{
			// Requires FormatTextForSize to have run and an entry to be selected; otherwise
			// resizeSizes is null or the index is -1.
			get{ return resizeSizes[ cbxResizeSizes.SelectedIndex ]; }
		}

        string imgFileName;

        private bool IsImageRatioMls
        {
            get
            {
                if (curOriginalImageSize.Height == 0)
                    return false;
                return CropController.FloatEquals(1.33333334f, (float)curOriginalImageSize.Width / (float)curOriginalImageSize.Height);
            }
        }

		/// <summary>
		/// Each text is a format taking width and height as arguments 0 and 1, in the same order as
		/// resizeSizes. The last entry is the custom slot.
		/// </summary>
		readonly List<string> originalSizeTexts = new List<string>( new string[]
			{
				LocalText.TextResizeOptionKeepOriginal, 
				LocalText.TextResizeOptionHalfSize, 
				LocalText.TextResizeOptionLowRes1024, 
				LocalText.TextResizeOptionLowRes800, 
				LocalText.TextResizeOptionCustomNoSizeSpecified 
			} );

		private Size curOriginalImageSize = Size.Empty;

		public ResizeControl() : base()
		{
			InitializeComponent();
			cbxResizeSizes.SelectedIndex = -1;
			cbxResizeSizes.SelectedIndexChanged += new EventHandler(HandleSizeIndexChanged);
		}

        public ResizeControl(string imgFileName)
            : this()
        {
            this.imgFileName = imgFileName;
        }

        void SetCustomSize(Size newCustSize)
        {
            // An empty result leaves the previous custom entry and the stored size unchanged.
            if (newCustSize != Size.Empty)
            {
                // Detached so that replacing the item text cannot re-enter HandleSizeIndexChanged
                // and open the dialog again.
                this.cbxResizeSizes.SelectedIndexChanged -= new EventHandler(this.HandleSizeIndexChanged);
                // replace string for custom size
                this.resizeSizes[this.resizeSizes.Length - 1] = newCustSize;
                cbxResizeSizes.Items[this.resizeSizes.Length - 1] = string.Format(LocalText.TextResizeOptionCustom, newCustSize.Width, newCustSize.Height);
                this.cbxResizeSizes.SelectedIndexChanged += new EventHandler(this.HandleSizeIndexChanged);

                // Stored so that the next FormatTextForSize restores this custom size through
                // SetStickySettings.
                RegistryAccess.ResizeSizeCustomSize = newCustSize;
            }
        }

        private void SetStickySettings()
        {
            int sizeIndex = RegistryAccess.ResizeSizeSelectedIndex;
            Size custSize = RegistryAccess.ResizeSizeCustomSize;

            // A stored index outside the list falls back to 0, the original size. For example, a
            // stored 7 with 5 entries becomes 0.
            if (sizeIndex < 0 || sizeIndex >= cbxResizeSizes.Items.Count)
                sizeIndex = 0;

            // The custom entry is not restored without a stored custom size, because its slot
            // would hold 0x0.
            if (sizeIndex == cbxResizeSizes.Items.Count - 1 && custSize == Size.Empty)
                sizeIndex = 0;

            SetCustomSize(custSize);



            this.cbxResizeSizes.SelectedIndexChanged -= new EventHandler(this.HandleSizeIndexChanged);
            cbxResizeSizes.SelectedIndex = sizeIndex;
            this.cbxResizeSizes.SelectedIndexChanged += new EventHandler(this.HandleSizeIndexChanged);
        }

        void HandleSizeIndexChanged(object sender, EventArgs e)
        {
            // The last index is the custom entry, and choosing it again asks for a new size.
            // CustomSizeRequested is raised before the dialog, with null arguments.
            if (cbxResizeSizes.SelectedIndex == cbxResizeSizes.Items.Count - 1)
            {
                if (this.CustomSizeRequested != null)
                    this.CustomSizeRequested(this, null);

                // show custom dialog and request the new resize
                Size newCustSize = CustomResizeHandler(curOriginalImageSize, imgFileName);

                SetCustomSize(newCustSize);
            }

            // The stored index is what SetStickySettings restores on the next FormatTextForSize.
            if (this.ShowMls)
                RegistryAccess.ResizeSizeSelectedIndex = 0;
            else
                RegistryAccess.ResizeSizeSelectedIndex = cbxResizeSizes.SelectedIndex;
        }

		void SetResizeSizes()
		{
			// Slots 2 and 3 hold the 1024 and 800 sizes; slot 4, the custom slot, stays 0x0 here.
			int curIndex = 2;			
			resizeSizes = new Size[ originalSizeTexts.Count ];
			resizeSizes[ 0 ] = curOriginalImageSize;
			// Uses integer division, so 1001x667 becomes 500x333.
			resizeSizes[ 1 ] = new Size( curOriginalImageSize.Width / 2, curOriginalImageSize.Height / 2 );
			double curAspectRatio = (double)curOriginalImageSize.Width / (double)curOriginalImageSize.Height;
			int[] smallSizes = new int[]{ 1024, 800 };

			for( int i = 0; i < smallSizes.Length; i++ )
			{
				int curSmallSize = smallSizes[ i ];
				// The longer side takes the target and the other side is floored. For 3000x2000
				// (ratio 1.5), 1024 gives 1024x682 and 800 gives 800x533. For 2000x3000, 1024
				// gives 682x1024. A square image takes the else branch.
				if( curOriginalImageSize.Height > curOriginalImageSize.Width )
				{
					resizeSizes[ curIndex + i ] = new Size(
						(int)Math.Floor( curSmallSize * curAspectRatio ), curSmallSize );
				}
				else
				{
					resizeSizes[ curIndex + i ] = new Size(
						curSmallSize, (int)Math.Floor( curSmallSize / curAspectRatio ) );
				}
			}
		}

		public void FormatTextForSize( Size imgOriginalSize)
		{
			this.curOriginalImageSize = imgOriginalSize;
			SetResizeSizes();

			// copy the first section
			for( int i = 0; i < resizeSizes.Length; i++ )
			{
				// The first call grows the list; later calls overwrite the texts in place.
				if( cbxResizeSizes.Items.Count <= i )
				{
					cbxResizeSizes.Items.Add(string.Empty);
				}
				// The custom slot is formatted with 0x0 here. SetStickySettings replaces its text
				// when a custom size is stored.
				cbxResizeSizes.Items[ i ] = string.Format( originalSizeTexts[ i ], resizeSizes[ i ].Width, resizeSizes[ i ].Height );
			}

            SetStickySettings();
 						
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

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ResizeControl));
            this.cbxResizeSizes = new System.Windows.Forms.ComboBox();
            this.lblSaveSize = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // cbxResizeSizes
            // 
            this.cbxResizeSizes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cbxResizeSizes, "cbxResizeSizes");
            this.cbxResizeSizes.Name = "cbxResizeSizes";
            // 
            // lblSaveSize
            // 
            resources.ApplyResources(this.lblSaveSize, "lblSaveSize");
            this.lblSaveSize.Name = "lblSaveSize";
            // 
            // ResizeControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblSaveSize);
            this.Controls.Add(this.cbxResizeSizes);
            this.Name = "ResizeControl";
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}
}
