/*
 * Shows a list of PhotoImage items next to a picture box that previews the selected one. Selection
 * changes from the list box reach SelectedImageIndexChanged, which refreshes the preview and then
 * raises SelectionChanged. Refilling through Images and selecting through SelectedImage detach
 * that handler first and attach it again after, so subscribers are not told of those updates. The
 * index constructor sets Images before SelectedImageIndex, because the index refers into the
 * refilled list.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Quarevel.Imaging;
using Quarevel.Misc;

namespace ZaltaNix
{
	/// <summary>
	/// Lists PhotoImage items with a preview of the selected one. SelectionChanged fires only for
	/// selection changes outside the programmatic updates below.
	/// </summary>
	public class ImageListBox : System.Windows.Forms.UserControl
	{	
		private PictureBox imgPreview;
		private ListBox lbxImages;
		private System.ComponentModel.Container components = null;
        /// <summary>
        /// Set only while Images refills the list; the index handler ignores changes while it is
        /// true.
        /// </summary>
        private bool inUpdateList = false;


        private PhotoImage[] images;
        private RoundedPanel pnlTitle;
        private Label lblTitle;
        private int imgIdx=-1;

        /// <summary>
        /// The text lives in the title label, not on the control itself.
        /// </summary>
        public override string Text
        {
            get
            {
                return lblTitle.Text;
            }
            set
            {
                lblTitle.Text = value;
            }
        }

     
		public PhotoImage[] Images
		{
			get{return images;}
			set
			{
				// The handler is detached and inUpdateList set, so refilling neither refreshes the
				// preview nor fires SelectionChanged. Setting null throws at the foreach.
				UnRegisterSelectedIndexChanged();

                inUpdateList = true;

				images = value;
				lbxImages.Items.Clear();
                foreach (PhotoImage img in images)
                    lbxImages.Items.Add(img);

				inUpdateList = false;

				RegisterSelectedIndexChanged();
			}
		}

		public int SelectedImageIndex
		{
			get{return lbxImages.SelectedIndex;}
			// The list box is set even when the value is unchanged. Unlike the setters above, this
			// one leaves the handler attached, so a change to an index of 0 or more refreshes the
			// preview and raises SelectionChanged. An index outside -1 to Count - 1 throws.
			set
			{
				if (value != imgIdx)
				{
					imgIdx = value;
				}
				lbxImages.SelectedIndex = value;
			}
		}

		public PhotoImage SelectedImage
		{
            get 
            {
                // This throws when nothing is selected (index -1).
                return (PhotoImage)lbxImages.Items[lbxImages.SelectedIndex];
            }
			set
			{
                // Items are matched by reference, and no match leaves the selection as it was.
                // SelectionChanged is not fired, so the preview is refreshed here directly.
                UnRegisterSelectedIndexChanged();
                        
                for (int i = 0; i < images.Length; i++)
                    if (images[i] == value)
                    {
                        lbxImages.SelectedIndex = i;
                        break;
                    }

                RefreshPreviewImage();

                RegisterSelectedIndexChanged();
			}
		}

		public event EventHandler SelectionChanged;
		private void FireSelectionChanged()
		{
			if (SelectionChanged != null)
				SelectionChanged(this, new EventArgs());
		}

        public ImageListBox()
        {
            InitializeComponent();
            lbxImages.SelectedIndexChanged += SelectedImageIndexChanged;
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
            

        }

        /// <summary>
        /// Each call adds one more subscription, so it must follow a matching UnRegister call, or
        /// the handler runs twice per change.
        /// </summary>
        private void RegisterSelectedIndexChanged()
        {
            lbxImages.SelectedIndexChanged += SelectedImageIndexChanged;
        }
        


        private void UnRegisterSelectedIndexChanged()
        {
            lbxImages.SelectedIndexChanged -= SelectedImageIndexChanged;
        }

		/// <summary>
		/// With idx 0 and an empty array, the index setter throws, since the list box has no item
		/// 0.
		/// </summary>
		public ImageListBox(PhotoImage[] images, int idx)
            :this()
		{
            this.Images = images;
            this.SelectedImageIndex = idx;
		}
        public ImageListBox(PhotoImage[] images)
            : this(images, 0)
        {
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
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.imgPreview = new System.Windows.Forms.PictureBox();
            this.lbxImages = new System.Windows.Forms.ListBox();
            this.pnlTitle = new RoundedPanel();
            this.lblTitle = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.imgPreview)).BeginInit();
            this.pnlTitle.SuspendLayout();
            this.SuspendLayout();
            // 
            // imgPreview
            // 
            this.imgPreview.Location = new System.Drawing.Point(8, 24);
            this.imgPreview.Name = "imgPreview";
            this.imgPreview.Size = new System.Drawing.Size(80, 56);
            this.imgPreview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.imgPreview.TabIndex = 0;
            this.imgPreview.TabStop = false;
            // 
            // lbxImages
            // 
            this.lbxImages.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lbxImages.Location = new System.Drawing.Point(96, 7);
            this.lbxImages.Name = "lbxImages";
            this.lbxImages.Size = new System.Drawing.Size(128, 80);
            this.lbxImages.TabIndex = 1;
            // 
            // pnlTitle
            // 
            this.pnlTitle.BackColor = System.Drawing.Color.Transparent;
            this.pnlTitle.Controls.Add(this.lblTitle);
            this.pnlTitle.ControlType = Quarevel.Misc.ECustomControlType.ROUND_HEADER;
            this.pnlTitle.Location = new System.Drawing.Point(8, 7);
            this.pnlTitle.Name = "pnlTitle";
            this.pnlTitle.Size = new System.Drawing.Size(82, 16);
            this.pnlTitle.TabIndex = 2;
            // 
            // lblTitle
            // 
            this.lblTitle.BackColor = System.Drawing.Color.Transparent;
            this.lblTitle.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.lblTitle.Location = new System.Drawing.Point(0, 0);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(82, 23);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // ImageListBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.pnlTitle);
            this.Controls.Add(this.lbxImages);
            this.Controls.Add(this.imgPreview);
            this.Name = "ImageListBox";
            this.Size = new System.Drawing.Size(230, 96);
            ((System.ComponentModel.ISupportInitialize)(this.imgPreview)).EndInit();
            this.pnlTitle.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// With no selection, or an item that is not a PhotoImage, the preview keeps its previous
        /// image.
        /// </summary>
        private void RefreshPreviewImage()
        {
            int selIdx = lbxImages.SelectedIndex;
            if (selIdx >= 0)
            {
                PhotoImage photoAsObj = lbxImages.Items[selIdx] as PhotoImage;
                if (photoAsObj != null)
                {
                    imgPreview.Image = photoAsObj.GetAsBitmap(true);
                }
            }
        }

		private void SelectedImageIndexChanged(object sender, EventArgs e)
        {
            // Index -1 is skipped, so subscribers can read SelectedImage without it throwing, and
            // the preview is already updated when they run.
            if (!inUpdateList && lbxImages.SelectedIndex >= 0)
            {
                RefreshPreviewImage();
                FireSelectionChanged();
            }
        }
	}
}
