/*
 * A user control that loads a set of photo files through ImageLoader, builds a small preview for
 * each one, and lists them in a data-bound grid. Each row has a check box, the file name, an
 * exposure summary read from EXIF and an EV value. LoadPhotos is the entry point. It chooses the
 * form case from the photo count, bit depth and EXIF state, and fills a DataTable whose row i
 * belongs to photos[i]. It then estimates EVs from preview medians and binds a DataView sorted by
 * the Order column. The grid's own scroll bars are off, so a separate KScrollBar and the
 * mouse-wheel handler keep the first shown row in step. Check-box edits are committed at once, so
 * CheckStateChanged, RefreshInfoNotes and the selection properties see the new state;
 * ApplyEVChange writes table EVs back into each photo's ExifBuffer when EXIF data was not usable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Data;

using ZaltaNix.Utils;
using Quarevel.Misc;
using Quarevel.Utils;
using Quarevel.Imaging;
using Quarevel.Imaging.Processing;

namespace ZaltaNix
{
    /// <summary>
    /// CheckablePhotos, and ApplyEVChange once EXIF data is not fine, use photos and dt without a
    /// null check, so they expect a completed LoadPhotos. SelectedPhotos and NumberOfSelectedPhotos
    /// return null or 0 before one.
    /// </summary>
    public class PhotosListView : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Table behind the grid. Rows are added in photo order and nothing here removes them, so
        /// dt.Rows[i] describes photos[i] while the grid shows the rows through a view sorted by
        /// Order.
        /// </summary>
        private DataSet ds;
        private DataTable dt;
        private DataColumn colCheckBox;
        private DataColumn colImage;
        private DataColumn colFileName;
        private DataColumn colReadFromExif;
        private DataColumn colEV;
        private DataColumn colOrder;

        /// <summary>
        /// Grid columns created anew by each LoadPhotos and bound by name to the DataTable columns
        /// above.
        /// </summary>
        private DataGridViewColumn dgcolCheckBox;
        private DataGridViewColumn dgcolImage;
        private DataGridViewColumn dgcolFileName;
        private DataGridViewColumn dgcolReadFromExif;
        private DataGridViewColumn dgcolEV;
        private DataGridViewColumn dgcolOrder;

        /// <summary>
        /// Preview column whose MinimumHeight sets every row height in SetGridRowsHeight. It stays
        /// null until the first load, which that method checks.
        /// </summary>
        private DataGridViewPreviewImageColumn styleImage;

        /// <summary>
        /// thumbs runs parallel to photos by index; an entry stays null where no preview could be
        /// built.
        /// </summary>
        private PhotoImage[] photos, thumbs;
        /// <summary>
        /// Returns the array reference itself, and each successful LoadPhotos replaces it.
        /// </summary>
        public PhotoImage[] AllLoadedPhotos
        {
            get { return photos; }
        }

        /// <summary>
        /// Result of loader.ExifMissing for the current load. Any value other than InfoFine shows
        /// the bottom EV panel, makes the EV column editable and lets ApplyEVChange write EVs back.
        /// </summary>
        private EExposureInfo exposureInvalidType;
        private bool isThumbnail;

        /// <summary>
        /// Set only while LoadPhotos resets cbxSpacing, so SpacingSelectedIndexChanged ignores that
        /// programmatic change and leaves the estimated EVs in place.
        /// </summary>
        private bool isInitForm;

        private bool evPanelVisible;

        private int defaultSettingsGridWidth;

        /// <summary>
        /// Form case chosen by the last LoadPhotos. Cases ordered after Hdr get column headers, a
        /// border, a shorter thumbnail area, a visible EV column and, in the light scheme, a white
        /// list.
        /// </summary>
        private ESourceChooserFormCase loadCaseUI;

        /// <summary>
        /// Estimated EVs indexed by table row, kept so that choosing spacing entry 0 can restore
        /// them.
        /// </summary>
        private EVField[] initEVs;

        private ImageLoader loader;

        /// <summary>
        /// Limit, in total megapixels over all loaded photos, up to which a missing embedded
        /// thumbnail is built by decoding the full image.
        /// </summary>
        public const int MaxMegaPixelsSizeToCalcThumbnail = 300;

        /// <summary>
        /// Raised with null event args after a check-box change has been committed to the table.
        /// </summary>
        public event EventHandler CheckStateChanged;

        /// <summary>
        /// Label texts captured from the designer in the constructor. RefreshInfoNotes restores the
        /// first two, and SetInvalidDataMessage uses the last two, with initNoDetectionText serving
        /// as a format string.
        /// </summary>
        private string initInfoLabelText1, initInfoLabelText2, initNoDetectionText, initIfExposDifferText;
        private Color initInfoLabelColor1;

        private System.ComponentModel.IContainer components;
        private KScrollBar scrollVertical;
        private System.Windows.Forms.DataGridView dgrImages;
        private System.Windows.Forms.Panel panelBottom;
        private KComboBox cbxSpacing;
        private System.Windows.Forms.Label lblIfExposDiffer;
        private System.Windows.Forms.Label lblNoDetection;
        private System.Windows.Forms.Label lblSpecifyEV;
        private System.Windows.Forms.Label lblChangeManual;
        private System.Windows.Forms.Label lblOr;
        private System.Windows.Forms.Label lblnfoCheckedPhotos1;
        private System.Windows.Forms.Label lblnfoCheckedPhotos2;
        private System.Windows.Forms.Panel pnlInfoCheckedPhotos;

        #region Properties
        /// <summary>
        /// Reads the current loader. A failed LoadPhotos puts the previous loader back, so a
        /// failure leaves this value as it was.
        /// </summary>
        public bool PhotosHaveBeenLoaded
        {
            get { return loader != null && loader.OutputPhoto != null && loader.OutputPhotos.Length > 0; }
        }

        /// <summary>
        /// LoadPhotos sets this to true when any row ends without a preview bitmap, and it never
        /// sets it back to false.
        /// </summary>
        public bool ThumbnailsCouldNotBeLoaded
        {
            get;
            set;
        }

        /// <summary>
        /// True only in the single-photo PreProcessForm case when that photo is raw. The 32-bit
        /// single-photo case, OnlyRawFiles, gives false.
        /// </summary>
        public bool IsSingleRaw
        {
            get
            {
                return (loadCaseUI == ESourceChooserFormCase.PreProcessForm
                    && photos[0] != null && photos[0].IsRaw);
            }
        }

        /// <summary>
        /// Stays -1 until OnLoad records the grid's first height; later loads keep that first
        /// value.
        /// </summary>
        private int initListHeight = -1;

        #endregion

        #region Constructors
        public PhotosListView()
        {
            this.InitializeComponent();

            // These values are captured before LoadPhotos moves the grid and rewrites the labels,
            // so every later load positions and formats from the designer values.
            initGridTop = dgrImages.Top;
            initInfoLabelText1 = lblnfoCheckedPhotos1.Text;
            initInfoLabelText2 = lblnfoCheckedPhotos2.Text;
            initNoDetectionText = lblNoDetection.Text;
            initIfExposDifferText = lblIfExposDiffer.Text;
            dgrImages.VisibleChanged += new System.EventHandler(this.dgrImages_VisibleChanged);
            dgrImages.CurrentCellDirtyStateChanged += new System.EventHandler(this.HandleDirtyStateChanged);
            // Mono's grid never raises CurrentCellDirtyStateChanged: there a click on a check box runs the handler.
            if (Type.GetType("Mono.Runtime") != null)
                dgrImages.CellContentClick += delegate { HandleDirtyStateChanged(dgrImages, EventArgs.Empty); };
            dgrImages.SelectionChanged += new System.EventHandler(HandleGridSelectionChanged);
            dgrImages.CellEnter += new DataGridViewCellEventHandler(HandleCellEnter);
            // The built-in scroll bars are off; scrollVertical and OnPhotosListMouseWheel do the
            // scrolling and keep each other in step.
            dgrImages.ScrollBars = ScrollBars.None;
            this.dgrImages.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.OnPhotosListMouseWheel);
        }

        /// <summary>
        /// Handle mouse wheel event
        /// </summary>
        private void OnPhotosListMouseWheel(object sender, MouseEventArgs e)
        {
            // Each wheel event moves exactly one row whatever the size of Delta. It moves up while
            // the first shown row index is above 0 and down until the last row is first shown, and
            // the custom scroll bar is then set to match.
            if (e.Delta > 0 && this.dgrImages.FirstDisplayedScrollingRowIndex > 0)
            {
                this.dgrImages.FirstDisplayedScrollingRowIndex -= 1;
            }
            else if (e.Delta < 0 && this.dgrImages.FirstDisplayedScrollingRowIndex < this.dgrImages.Rows.Count - 1)
            {
                this.dgrImages.FirstDisplayedScrollingRowIndex += 1;
            }

            this.scrollVertical.Value = this.dgrImages.FirstDisplayedScrollingRowIndex;
        }
        #endregion

        #region Event Handling Methods
        /// <summary>
        /// Only column 0, the check box, is committed at once. A check box otherwise keeps its new
        /// value in the cell until the cell is left, so the table, CheckStateChanged listeners and
        /// the info notes would see the old state.
        /// </summary>
        private void HandleDirtyStateChanged(object sender, EventArgs e)
        {
            // See http://msdn.microsoft.com/en-us/library/7tas5c80.aspx

            if (dgrImages.CurrentCell.ColumnIndex == 0)
            {
                // Unsubscribing around CommitEdit keeps the dirty-state change raised by the
                // commit itself from re-entering this handler.
                dgrImages.CurrentCellDirtyStateChanged -= new EventHandler(HandleDirtyStateChanged);
                dgrImages.CommitEdit(DataGridViewDataErrorContexts.Commit);
                dgrImages.CurrentCellDirtyStateChanged += new EventHandler(HandleDirtyStateChanged);

                if (CheckStateChanged != null)
                    CheckStateChanged(this, null);

                RefreshInfoNotes();
            }
        }

        private void HandleGridSelectionChanged(object sender, EventArgs e)
        {
            // Cells outside the EV column never keep a visible selection, nor does a grid without a
            // current cell.
            if (dgrImages.CurrentCell == null || dgrImages.CurrentCell.OwningColumn != dgcolEV)
                dgrImages.ClearSelection();
        }

        /// <summary>
        /// Every cell that is entered goes straight into edit mode with its text selected, so one
        /// click starts typing an EV. Read-only cells do not enter editing.
        /// </summary>
        private void HandleCellEnter(object sender, DataGridViewCellEventArgs e)
        {
            dgrImages.BeginEdit(true);
        }

        /// <summary>
        /// Row heights and the file-name width are reapplied whenever the grid's visibility
        /// changes.
        /// </summary>
        private void dgrImages_VisibleChanged(object sender, EventArgs e)
        {
            this.SetGridRowsHeight();
        }

        /// <summary>
        /// Sizes the grid to the control's width, leaving room for the scroll bar when it is
        /// visible. It records that width as defaultSettingsGridWidth, which
        /// UpdateScrollbarVisibility later narrows from and restores to.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            initInfoLabelColor1 = lblnfoCheckedPhotos1.ForeColor;

            dgrImages.Size = new Size(Width - (scrollVertical.Visible ? scrollVertical.Width : 0), dgrImages.Height);

            defaultSettingsGridWidth = dgrImages.Width;

            if (initListHeight < 0)
                initListHeight = dgrImages.Height;

            // The scroll bar starts at the top and sits flush against the grid's right edge with
            // the same top and height.
            scrollVertical.Value = 0;
            scrollVertical.Left = dgrImages.Right;
            scrollVertical.Top = dgrImages.Top;
            scrollVertical.Height = dgrImages.Height;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Picks light or dark colours from the parent form's brightness, and uses the dark scheme
        /// when there is no form. A form back colour of RGB(240,240,240) has brightness of about
        /// 0.94, so the light branch applies.
        /// </summary>
        public void SetScheme()
        {
            Form form = FindForm();
            bool isLightBackground = (form == null) ? false : form.BackColor.GetBrightness() > 0.50f;

            Color colorBack = isLightBackground ?
                        (loadCaseUI > ESourceChooserFormCase.Hdr ? Color.White : Color.FromArgb(246, 246, 246))
                        : QuarevelConstants.ColorBackDarkList,
                colorFore = SchemeHelper.StandardForeColor;

            // The colours are computed first, but nothing is styled once the grid is disposed.
            if (dgrImages.IsDisposed)
                return;

            dgrImages.ColumnHeadersDefaultCellStyle.Font = new Font("Tahoma", 7.25F, FontStyle.Bold);
            if (isLightBackground)
            {
                dgrImages.ColumnHeadersDefaultCellStyle.BackColor = QuarevelConstants.ColorBackPanelLight;
                dgrImages.ColumnHeadersDefaultCellStyle.ForeColor = QuarevelConstants.ColorForeDark;
            }
            else
            {
                dgrImages.ColumnHeadersDefaultCellStyle.BackColor = QuarevelConstants.ColorBackTextBoxDark;
                dgrImages.ColumnHeadersDefaultCellStyle.ForeColor = QuarevelConstants.ColorForeLight3;
            }
            // Grid lines take the background colour, so rows show no visible borders.
            dgrImages.DefaultCellStyle.BackColor = dgrImages.BackgroundColor = dgrImages.BackColor = colorBack;
            dgrImages.GridColor = colorBack;
            dgrImages.DefaultCellStyle.ForeColor = dgrImages.ForeColor = colorFore;
        }

        /// <summary>
        /// Loads the files, rebuilds the table, columns and layout, and returns the chosen form
        /// case. After a load error it shows a message itself and returns NoCase, while
        /// CantOpenImageException is rethrown to the caller.
        /// </summary>
        public ESourceChooserFormCase LoadPhotos(string[] fileNames)
        {
            // The previous loader is kept so that a failed load can restore it. Because photos and
            // the grid are only replaced after the try block, a failure leaves the current list
            // untouched.
            ImageLoader loaderBackup = loader;

            try
            {
                loader = new ImageLoader();
                loader.UseGlobalBuffer = RegistryAccess.UseMemoryManager;
                loader.LoadInputPhotos(fileNames);
                loader.isThumbnail = true;
                loader.CheckIntegrity();
            }
            catch (Exception ex)
            {
                MiscUtils.TraceMsg("Got exception loading image:\n{0}", ex.ToString());

                loader = loaderBackup;

                if (ex is Quarevel.Misc.Exceptions.CantOpenImageException)
                    throw ex;

                MessageBox.Show(LocalText.TextMsgErrLoad + ex.Message);
                return ESourceChooserFormCase.NoCase;
            }
            bool isSingle = (fileNames.Length <= 1);

            photos = loader.OutputPhotos;
            exposureInvalidType = loader.ExifMissing();
            isThumbnail = true;
            // With no photos the case is NoCase. One file gives OnlyRawFiles when its samples are
            // 32-bit and PreProcessForm otherwise. Several files give Hdr when EXIF exposure data
            // is fine and FullForm when it is not.
            loadCaseUI = (photos == null || photos.Length == 0) ? ESourceChooserFormCase.NoCase :
                            isSingle ?
                                (photos[0].BitsPerSample == 32 ? ESourceChooserFormCase.OnlyRawFiles : ESourceChooserFormCase.PreProcessForm) :
                            exposureInvalidType == EExposureInfo.InfoFine ?
                                ESourceChooserFormCase.Hdr : ESourceChooserFormCase.FullForm;

            // The thumbnail area is laid out as if it held between 3 and 5 rows, so 2 photos count
            // as 3 and 8 photos count as 5.
            int targetThumbCount = (photos.Length < 3) ? 3 :
                (photos.Length > 5) ? 5 : photos.Length;
            int gap = (int)((((photos.Length >= 5)) ? 8 : 16) * GraphicsUtils.DpiRatioX);
            int thumbHeight = (loadCaseUI > ESourceChooserFormCase.Hdr) ? 210 : 350;
            thumbHeight = (int)(thumbHeight * GraphicsUtils.DpiRatioX);
            // At a DPI ratio of 1, three photos in a case up to Hdr give gap 16, an area of 350
            // and a row image height of (350 - 16*4) / 3 = 95.
            int newImageHeight = (thumbHeight - gap * (targetThumbCount + 1)) / (targetThumbCount);
            // Cases after Hdr add 24 scaled pixels for the column header, which is shown only in
            // those cases.
            dgrImages.Height = thumbHeight + ((loadCaseUI > ESourceChooserFormCase.Hdr) ? (int)(24F * GraphicsUtils.DpiRatioX) : 0);

            // With unusable EXIF data, the info panel moves 16 pixels below the grid's designer
            // top and the grid goes beneath it. The bottom EV panel is then undocked, placed 20
            // pixels below the grid and shown.
            if (exposureInvalidType != EExposureInfo.InfoFine)
            {
                SetInvalidDataMessage();
                pnlInfoCheckedPhotos.Location = new Point(pnlInfoCheckedPhotos.Left, initGridTop + 16);
                // Storing the new text in initInfoLabelText1 makes RefreshInfoNotes restore this
                // text rather than the designer one.
                lblnfoCheckedPhotos1.Text = initInfoLabelText1 = LocalText.TextMergeLoadsPhotoBelow;
                dgrImages.Location = new Point(dgrImages.Left, initGridTop + pnlInfoCheckedPhotos.Bottom);

                Point panelPos = new Point(panelBottom.Left, dgrImages.Bottom + 20);
                panelBottom.Dock = DockStyle.None;
                panelBottom.Location = panelPos;
                panelBottom.Visible = true;
            }

            // A fresh DataSet is built on each load. The Order column holds each row's position in
            // the estimated EV sequence and drives the view's sort.
            ds = new DataSet();
            dt = ds.Tables.Add();
            colCheckBox = dt.Columns.Add("Checkbox", typeof(bool));
            colImage = dt.Columns.Add("Image", typeof(Bitmap));
            colFileName = dt.Columns.Add("FileName", typeof(string));
            colReadFromExif = dt.Columns.Add(LocalText.TextLabelReadFromExif, typeof(string));
            colEV = dt.Columns.Add("EV", typeof(EVField));
            colOrder = dt.Columns.Add("Order", typeof(int));
            int maxMinWidth = 0;
            int[] medians = new int[photos.Length];
            thumbs = new PhotoImage[photos.Length];
            for (int t = 0; t < photos.Length; t++)
            {
                PhotoImage photo = photos[t];

                DataRow newPhotoRow = dt.NewRow();

                int photoSizeUI = (int)(150F * GraphicsUtils.DpiRatioX);
                int maxImageWidth = (int)(160F * GraphicsUtils.DpiRatioX);
                // Width the photo would have at the row image height, keeping its aspect: a
                // 6000x4000 photo at 95 gives 6000*95/4000 = 142. Landscape photos use this width,
                // others use the height, and single-photo lists add 20. The value from the last
                // photo processed sizes the image column.
                int possibleWidth = (photo.Width * newImageHeight / photo.Height);
                maxMinWidth = photo.IsHorizontal ? possibleWidth : newImageHeight;
                maxMinWidth += isSingle ? 20 : 0;

                bool hasImage = false;
                if (isThumbnail)
                {
                    try
                    {
                        // The embedded thumbnail is used when it has pixel data. Otherwise a
                        // preview is decoded from the full file, but only for non-raw photos or
                        // non-raw DNGs and only under the megapixel limit.
                        PhotoImage target = photo.GetThumbnailImage();
                        if (target == null || !target.HasBuffer)
                        {
                            // Photo count times this photo's pixels, in megapixels: five 6000x4000
                            // photos give 5*6000*4000/1000000 = 120, which is under 300, so a
                            // preview is decoded. A decode failure just leaves the row without a
                            // preview.
                            bool photoCalculationConstraints = (!photo.IsRaw || photo.Info.IsNonRawDNG) &&
                                            photos.Length * photo.Width * photo.Height / (1000000) < MaxMegaPixelsSizeToCalcThumbnail;

                            if (photoCalculationConstraints)
                            {
                                try
                                {
                                    target = new PhotoImage(photo);
                                    target.FileName = photo.FileName;
                                    target.SetFileInfo();
                                    target.LoadBuffer();

                                    target.Resize(target.GetPreviewSize(maxImageWidth, photoSizeUI));
                                }
                                catch (Exception)
                                {
                                    target = null;
                                }
                            }
                        }
                        else if (photo.IsRaw)
                        {
                            // For raw photos with a usable embedded thumbnail, the width comes
                            // from the thumbnail's dimensions rather than the photo's.
                            possibleWidth = (target.Width * newImageHeight / target.Height);
                            maxMinWidth = photo.IsHorizontal ? possibleWidth : newImageHeight;
                            maxMinWidth += isSingle ? 20 : 0;
                        }

                        if (target != null && target.HasBuffer)
                        {
                            int checkFlip;
                            // For flip codes 8, 6 and 5, a thumbnail that is still wider than tall
                            // is rotated, by 90 degrees for 6 and 270 for the others, and its Size
                            // is swapped to match. A thumbnail already taller than wide is left as
                            // it is.
                            if ((checkFlip = photo.Flip) == 8 || checkFlip == 6 || checkFlip == 5)
                                if (target.Width > target.Height)
                                {
                                    target.ImageBuffer = InteropWrapper.GetRotatedLdr(target, (checkFlip == 6 ? 90 : 270));
                                    target.Size = new Size(target.Height, target.Width);
                                }
                            // newImageHeight can only shrink to the smallest DPI-scaled thumbnail
                            // height. That final value sizes the preview column and the
                            // single-photo grid height.
                            if ((int)(target.Height * GraphicsUtils.DpiRatioX) < newImageHeight)
                                newImageHeight = (int)(target.Height * GraphicsUtils.DpiRatioX);

                            // The preview is scaled to the UI bounds only when its size differs,
                            // and is then stored in the row as a Bitmap.
                            Size sizeUI = target.GetPreviewSize(maxImageWidth, photoSizeUI);
                            if (sizeUI != target.Size)
                                target.Resize(sizeUI);


                            newPhotoRow[colImage] = target.GetAsBitmap();
                            hasImage = true;

                            // The kept thumbnail carries the photo's ExifBuffer, IccProfile and
                            // ProfileLen, so the thumbnails handed out by CheckablePhotos have the
                            // photo's metadata.
                            target.ExifBuffer = photo.ExifBuffer;
                            target.IccProfile = photo.IccProfile;
                            target.ProfileLen = photo.ProfileLen;
                            thumbs[t] = target;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure while building one preview is logged with its index and leaves
                        // that row without an image instead of stopping the whole load.
                        MiscUtils.TraceMsg("Got unhandled exception trying to build thumbnail at index {0}: {1}", t, ex);
                        hasImage = false;
                    }
                }

                if (!hasImage)
                    ThumbnailsCouldNotBeLoaded = !hasImage;

                // Rows with a preview contribute the median pixel value of their bitmap; rows
                // without one keep 0 in medians.
                if (newPhotoRow[colImage] is Bitmap)
                    medians[t] = GetBitmapMedian((Bitmap)newPhotoRow[colImage], 3, photo.BitsPerSample);

                // Every row starts checked with EV 0. The file name gets two leading spaces, and
                // the EXIF column gets the summary built by GetExposureInfo.
                newPhotoRow[colCheckBox] = true;
                newPhotoRow[colFileName] = "  " + FileUtils.GetFileOnly(photo.FileName);
                newPhotoRow[colReadFromExif] = GetExposureInfo(photo);
                newPhotoRow[colEV] = new EVField(0);
                dt.Rows.Add(newPhotoRow);
            }

            // A single photo hides both panels and shrinks the grid and the control to one preview
            // row. Otherwise the control ends at the bottom panel when that panel is shown or EXIF
            // data is not fine, and at the info panel when it is.
            if (isSingle)
            {
                panelBottom.Visible = pnlInfoCheckedPhotos.Visible = false;

                dgrImages.Height = newImageHeight + gap + 4;
                this.Height = dgrImages.Bottom;
            }
            else
            {
                if (exposureInvalidType == EExposureInfo.InfoFine)
                    pnlInfoCheckedPhotos.Visible = true;

                this.Height = (panelBottom.Visible || exposureInvalidType != EExposureInfo.InfoFine) ? panelBottom.Bottom : pnlInfoCheckedPhotos.Bottom;
            }

            // evs is passed to GuessEV together with the medians and read back afterwards. The
            // loop below treats medians[t] as a row index, giving that row evs[t] and Order t, so
            // the view sorted by Order lists rows in the order of evs.
            float[] evs = new float[photos.Length];
            InteropWrapper.GuessEV(true, photos.Length, 0f, medians, evs);

            initEVs = new EVField[photos.Length];
            for (int t = 0; t < photos.Length; t++)
            {
                int imageNumber = medians[t];
                dt.Rows[imageNumber][colEV] = initEVs[imageNumber] = new EVField(evs[t]);
                dt.Rows[imageNumber][colOrder] = t;
            }

            float previousEV = evs[0];
            float newGap = 0, totalGap = 0, odd = 0;
            int spacingIndex = 0, nowSpacing = 0;

            for (int t = 1; t < photos.Length; t++)
            {
                newGap = evs[t] - previousEV; if (newGap < 0) newGap = -newGap;
                previousEV = evs[t];
                totalGap = totalGap + newGap;
            }
            float allGap = totalGap / (photos.Length - 1);

            spacingIndex = (int)allGap;
            newGap = allGap - spacingIndex;
            odd = (int)newGap;     
            if ( odd < 0.2)
                nowSpacing = 0;     
            else if ( odd < 0.4) 
                nowSpacing = 1;         
            else if ( odd < 0.6) 
                nowSpacing = 2;     
            else if ( odd < 0.8) 
                nowSpacing = 3;     
            else nowSpacing = 4;
            if (spacingIndex > 0)
                spacingIndex = spacingIndex * 4 - 1;
            spacingIndex = spacingIndex + nowSpacing;
            if (spacingIndex < 0) spacingIndex = 0;
            if (spacingIndex > cbxSpacing.Items.Count - 1) spacingIndex = cbxSpacing.Items.Count - 1;
            // Setting index 0 raises SelectedIndexChanged, and the flag makes the handler return
            // at once.
            isInitForm = true;
            this.cbxSpacing.SelectedIndex = 0;
            isInitForm = false;

            // The view is sorted by Order and forbids adding or deleting rows, so the table's row
            // indices stay aligned with photos.
            DataViewManager tempView = new DataViewManager(ds);
            tempView.DataViewSettings[dt].Sort = colOrder.ColumnName;
            DataView dv = tempView.CreateDataView(dt);
            dv.AllowDelete = false;
            dv.AllowNew = false;

            // Columns are defined by hand, and any columns from an earlier load are cleared, so
            // each load binds exactly the six columns created below.
            dgrImages.AutoGenerateColumns = false;

            // Leaving the current cell first: Mono's grid otherwise leaves it after its row is gone.
            dgrImages.CurrentCell = null;
            if (dgrImages.Columns != null && dgrImages.Columns.Count > 0)
                dgrImages.Columns.Clear();

            dgrImages.DataSource = dv;

            dgcolCheckBox = new DataGridViewCheckBoxColumn();
            dgcolCheckBox.DataPropertyName = dgcolCheckBox.Name = colCheckBox.ColumnName;

            dgcolFileName = new DataGridViewTextBoxColumn();
            dgcolFileName.DataPropertyName = dgcolFileName.Name = colFileName.ColumnName;

            dgcolReadFromExif = new DataGridViewTextBoxColumn();
            dgcolReadFromExif.DataPropertyName = dgcolReadFromExif.Name = colReadFromExif.ColumnName;

            dgcolEV = new DataGridViewEVFieldColumn();
            dgcolEV.DataPropertyName = dgcolEV.Name = colEV.ColumnName;

            dgcolOrder = new DataGridViewTextBoxColumn();
            dgcolOrder.DataPropertyName = dgcolOrder.Name = colOrder.ColumnName;

            // The preview column takes the final row image height and gap, and centres its images
            // vertically only in cases after Hdr.
            styleImage = new DataGridViewPreviewImageColumn(newImageHeight, gap);
            styleImage.CenterVertically = loadCaseUI > ESourceChooserFormCase.Hdr;
            styleImage.DataPropertyName = styleImage.Name = colImage.ColumnName;
            dgcolCheckBox.SortMode = styleImage.SortMode = dgcolFileName.SortMode =
                dgcolReadFromExif.SortMode = dgcolEV.SortMode = DataGridViewColumnSortMode.NotSortable;

            dgrImages.Columns.Add(dgcolCheckBox);
            dgrImages.Columns.Add(styleImage);
            dgrImages.Columns.Add(dgcolFileName);
            dgrImages.Columns.Add(dgcolReadFromExif);
            dgrImages.Columns.Add(dgcolEV);
            dgrImages.Columns.Add(dgcolOrder);

            DataGridTableStyle gridStyle = new DataGridTableStyle();
            gridStyle.MappingName = dt.TableName;

            dgrImages.RowHeadersDefaultCellStyle.ForeColor = QuarevelConstants.ColorForeDark;
            dgrImages.DefaultCellStyle.ForeColor = QuarevelConstants.ColorForeDark;

            // Windows raises a column width below MinimumWidth to it; Mono refuses it, so it is raised here.
            int wCheckBox = isSingle ? 0 : (int)(64 * GraphicsUtils.DpiRatioX);

            dgrImages.Columns[colCheckBox.ColumnName].Width = Math.Max(wCheckBox, dgcolCheckBox.MinimumWidth); // must be set initial and set visible later
            dgrImages.Columns[colCheckBox.ColumnName].Visible = wCheckBox > 0;
            dgrImages.Columns[colImage.ColumnName].Width = maxMinWidth;
            dgrImages.Columns[colImage.ColumnName].ReadOnly = true;
            dgrImages.Columns[colFileName.ColumnName].ReadOnly = true;
            dgrImages.Columns[colReadFromExif.ColumnName].ReadOnly = true;
            dgrImages.Columns[colCheckBox.ColumnName].HeaderText =
                dgrImages.Columns[colFileName.ColumnName].HeaderText =
                dgrImages.Columns[colImage.ColumnName].HeaderText = string.Empty;

            // The EXIF column is hidden only when data is missing and cannot be estimated. The EV
            // column is hidden for cases up to Hdr, and is widened from 78 to 122 scaled pixels
            // when data cannot be estimated.
            int wReadFromExif = (exposureInvalidType != EExposureInfo.InfoMissingAndCantEstimate) ?
                        (int)(156 * GraphicsUtils.DpiRatioX) : 0;
            dgrImages.Columns[colReadFromExif.ColumnName].Width = Math.Max(wReadFromExif, dgcolReadFromExif.MinimumWidth);
            dgrImages.Columns[colReadFromExif.ColumnName].Visible = wReadFromExif > 0;

            int wEV = (int)((loadCaseUI <= ESourceChooserFormCase.Hdr)
                    ? 0 : ((exposureInvalidType != EExposureInfo.InfoMissingAndCantEstimate) ? 78 : 122) * GraphicsUtils.DpiRatioX);
            dgrImages.Columns[colEV.ColumnName].Width = Math.Max(wEV, dgcolEV.MinimumWidth);
            dgrImages.Columns[colEV.ColumnName].Visible = wEV > 0;
            // EV values are editable only when the EXIF data was not fine.
            dgrImages.Columns[colEV.ColumnName].ReadOnly = exposureInvalidType == EExposureInfo.InfoFine;

            dgrImages.Columns[colOrder.ColumnName].Width = dgcolOrder.MinimumWidth;
            dgrImages.Columns[colOrder.ColumnName].Visible = false;
            // The file name takes whatever width the other columns leave, then fills any
            // remainder.
            dgrImages.Columns[colFileName.ColumnName].Width = dgrImages.Width
                    - dgrImages.Columns[colImage.ColumnName].Width
                    - dgrImages.Columns[colEV.ColumnName].Width
                    - dgrImages.Columns[colReadFromExif.ColumnName].Width - dgrImages.Columns[colCheckBox.ColumnName].Width;
            dgrImages.Columns[colFileName.ColumnName].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

            dgrImages.RowHeadersVisible = false;
            dgrImages.AllowUserToAddRows = dgrImages.AllowUserToDeleteRows = dgrImages.AllowUserToOrderColumns = false;
            dgrImages.AllowUserToResizeColumns = dgrImages.AllowUserToResizeRows = false;

            // Typed EV entries are turned into EVField values before the table stores them.
            dt.ColumnChanging += new DataColumnChangeEventHandler(GridColumnChanging);
            // Parent.BackColor is read here, so the control needs a parent before LoadPhotos is
            // called.
            dgrImages.BackColor = Parent.BackColor;

            dgrImages.ColumnHeadersVisible = (loadCaseUI > ESourceChooserFormCase.Hdr);
            dgrImages.ColumnHeadersHeight = (int)(23F * GraphicsUtils.DpiRatioX);
            dgrImages.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            dgrImages.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            dgrImages.EnableHeadersVisualStyles = false;
            dgrImages.BorderStyle = (loadCaseUI <= ESourceChooserFormCase.Hdr) ? BorderStyle.None : BorderStyle.FixedSingle;

            (dgrImages.DataSource as DataView).Sort = colOrder.ColumnName;

            // Names wider than the column minus 10 pixels are shortened in the middle. Each pass
            // drops the last character of the left half and the first of the right half and joins
            // them with "...", until the text fits or a half is down to one character. A
            // 20-character name first becomes 9 + "..." + 9.
            string dots = "...";
            const int wdif = 10;
            int columnWidth;
            columnWidth = dgrImages.Columns[colFileName.ColumnName].Width;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                string fname = (dt.Rows[i][colFileName]).ToString(), fname_save = fname;
                int width = ControlImages.GetTextWidth(dgrImages, fname);
                string fname_left = fname.Substring(0, fname.Length / 2);
                string fname_right = fname.Substring(fname.Length / 2);
                while (width > columnWidth - wdif && fname_left.Length > 1 && fname_right.Length > 1)
                {
                    fname_left = fname_left.Substring(0, fname_left.Length - 1);
                    fname_right = fname_right.Substring(1);
                    fname = string.Format("{0}{1}{2}", fname_left, dots, fname_right);
                    width = ControlImages.GetTextWidth(dgrImages, fname);
                }
                // The shortened text replaces the table value, so dt's FileName holds the display
                // text from then on.
                if (fname_save != fname)
                    dt.Rows[i][colFileName] = fname;
            }

            // Scroll handling is hooked and its visibility decided last, once row heights are
            // final.
            this.SetGridRowsHeight();
            this.SetScheme();

            this.scrollVertical.Scroll += new ScrollEventHandler(ScrollbarScrollValueChanged);
            this.UpdateScrollbarVisibility();

            return loadCaseUI;
        }

        /// <summary>
        /// Moving the scroll bar sets the grid's first shown row; nothing happens while the bar is
        /// hidden.
        /// </summary>
        private void ScrollbarScrollValueChanged(object sender, ScrollEventArgs e)
        {
            if (scrollVertical.Visible)
                dgrImages.FirstDisplayedScrollingRowIndex = scrollVertical.Value;
        }

        /// <summary>
        /// The bar is needed when there are more rows than fully shown rows. Showing it narrows the
        /// grid by the bar's width from defaultSettingsGridWidth, and hiding it restores that
        /// width. For example, 7 rows with 5 fully shown set Maximum to 7 and LargeChange to 5.
        /// </summary>
        private void UpdateScrollbarVisibility()
        {
            if (dt.Rows.Count > dgrImages.DisplayedRowCount(false))
            {
                if (!scrollVertical.Visible)
                {
                    dgrImages.Width = defaultSettingsGridWidth - scrollVertical.Width;
                    scrollVertical.Left = dgrImages.Right;
                    scrollVertical.Top = dgrImages.Top;
                    scrollVertical.Height = dgrImages.Height;
                    scrollVertical.Visible = true;
                }
                scrollVertical.Maximum = dt.Rows.Count;
                scrollVertical.LargeChange = dgrImages.DisplayedRowCount(false);
            }
            else
            {
                if (scrollVertical.Visible)
                    dgrImages.Width = defaultSettingsGridWidth;
                scrollVertical.Visible = false;
                scrollVertical.Maximum = 1;
                scrollVertical.LargeChange = 1;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Gives every row the preview column's minimum height, then recomputes the file-name width
        /// as the grid width less the other columns and one pixel per column. Before the first
        /// load, styleImage is null and the grid has no columns, so the method does nothing.
        /// </summary>
        private void SetGridRowsHeight()
        {
            if (styleImage != null)
            {
                foreach (DataGridViewRow r in dgrImages.Rows)
                {
                    r.MinimumHeight = r.Height = styleImage.MinimumHeight;
                    dgrImages.InvalidateColumn(dgrImages.Columns[colImage.ColumnName].Index);
                }
            }

            if (dgrImages.Columns != null && dgrImages.Columns.Count > 0)
                dgrImages.Columns[colFileName.ColumnName].Width = dgrImages.Width -
                        dgrImages.Columns[colImage.ColumnName].Width -
                        dgrImages.Columns[colEV.ColumnName].Width - dgrImages.Columns[colReadFromExif.ColumnName].Width
                        - dgrImages.Columns[colCheckBox.ColumnName].Width - dgrImages.Columns.Count;

        }

        /// <summary>
        /// Runs the same refresh as the grid's VisibleChanged, for when the whole control is shown
        /// or hidden.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            this.SetGridRowsHeight();
        }

        /// <summary>
        /// Locks the bitmap, copies its rows into a buffer from MemoryManager and asks
        /// InteropPM.ImageMedian for a single median, using spp samples per pixel at 8 bits each.
        /// LoadPhotos passes 3 for spp.
        /// </summary>
        private static int GetBitmapMedian(Bitmap image, int spp, int bps)
        {
            const int count = 1;
            int[] median = new int[count];

            BitmapData imageData = image.LockBits(new Rectangle(new Point(0, 0), image.Size), System.Drawing.Imaging.ImageLockMode.ReadOnly, image.PixelFormat);
            // The buffer is Stride * Height bytes, so any padding at the row ends is copied too,
            // and the stride is passed along with the width.
            using (var imageBuffer = MemoryManager.AllocMem(imageData.Stride * imageData.Height, true))
            {
                MiscUtils.memcpy(imageBuffer.Address, imageData.Scan0, new UIntPtr((ulong)imageBuffer.Length));
                InteropPM.ImageMedian(count, image.Width, image.Height, imageData.Stride, spp, 8, imageBuffer, median);
            }
            image.UnlockBits(imageData);
            return median[0];
        }

        /// <summary>Changes exposure info for photos</summary>
        public void ApplyEVChange()
        {
            // Runs only when EXIF data was not fine. Row i's EV goes into photos[i] as
            // ExifBuffer[4] in thousandths, so EV -1.5 becomes -1500. A photo without a buffer
            // first gets a new 60-entry one.
            if (exposureInvalidType == EExposureInfo.InfoFine)
                return;

            for (int i = 0; i < photos.Length; i++)
            {
                PhotoImage photo = photos[i];
                if (photo.ExifBuffer == null)
                    photo.ExifBuffer = new int[60];

                // Entries 0 and 1 are the pair that GetExposureInfo reads as the exposure time.
                photo.ExifBuffer[0] = photo.ExifBuffer[1] = 0;
                float ev = ((EVField)dt.Rows[i][colEV]).GetValue();
                photo.ExifBuffer[4] = (int)(ev * 1000F);
            }
        }

        /// <summary>Returns selected photos</summary>
        public List<PhotoImage> SelectedPhotos
        {
            get
            {
                // Walks the table rows by index, which match photos, so the list follows load
                // order rather than the Order sort shown in the grid.
                if (photos == null)
                    return null;

                List<PhotoImage> list = new List<PhotoImage>();
                for (int i = 0; i < photos.Length; i++)
                    if ((bool)dt.Rows[i][colCheckBox])
                        list.Add(photos[i]);
                return list;
            }
        }

        public List<CheckablePhoto> CheckablePhotos
        {
            get
            {
                // Pairs each photo's thumbnail, which can be null, with its check state, in load
                // order.
                List<CheckablePhoto> checkList = new List<CheckablePhoto>();
                for (int i = 0; i < photos.Length; i++)
                    checkList.Add(new CheckablePhoto(thumbs[i], (bool)dt.Rows[i][colCheckBox]));
                return checkList;
            }
        }

        public int NumberOfSelectedPhotos
        {
            get
            {
                // Counts the checked table rows; before any load it returns 0.
                if (photos == null)
                    return 0;

                int selected = 0;
                for (int i = 0; i < photos.Length; i++)
                    if ((bool)dt.Rows[i][colCheckBox])
                        selected++;
                return selected;
            }
        }

        /// <summary>
        /// Reads exposure time from ExifBuffer[0] and [1], f-number from [2] and [3], and ISO from
        /// [5]. Any part whose values are not positive is left blank in the result.
        /// </summary>
        private string GetExposureInfo(PhotoImage photo)
        {
            string exposureTime = "", fNumber = "", isoText = "";

            int[] exifInfo = photo.ExifBuffer;
            if (exifInfo[1] > 0 && exifInfo[0] > 0)
            {
                int numerator = exifInfo[0], denominator = exifInfo[1];
                // Times under a second show as 1/ and the rounded reciprocal, so 1/250 gives
                // "1/250" and 3/10 gives "1/3". Longer times keep two decimals, one if the second
                // decimal is 0, and none if whole, so 10/4 gives "2.5" and 30/1 gives "30".
                if (numerator < denominator)
                {
                    float reciprocal = ((float)denominator / numerator);
                    exposureTime = string.Format("1/{0}", reciprocal.ToString("0"));
                }
                else
                {
                    float t = ((float)numerator / denominator);
                    float tfrag = t - (int)Math.Floor(t);
                    if (tfrag > 0)
                    {
                        exposureTime = t.ToString("0.00");
                        if (exposureTime.Substring(exposureTime.Length - 1) == "0")
                            exposureTime = t.ToString("0.0");
                    }
                    else
                        exposureTime = t.ToString("0");
                }
            }
            if (exifInfo[2] > 0 && exifInfo[3] > 0)
            {
                // The f-number keeps one decimal when its fraction lies strictly between 0.1 and
                // 0.9 and is otherwise rounded to a whole number, so 28/10 gives "2.8", 40/10
                // gives "4" and 199/100 gives "2".
                float value = ((float)(exifInfo[2]) / exifInfo[3]);
                float valuefrag = value - (int)Math.Floor(value);
                if (valuefrag > 0.1 && valuefrag < 0.9)
                    fNumber = value.ToString("0.0");
                else
                {
                    value = (float)(value + 0.5);
                    fNumber = ((int)value).ToString();
                }
            }
            if (exifInfo[5] > 0)
                isoText = exifInfo[5].ToString();

            return string.Format("{0} {1}, f/{2}, ISO {3}",
                exposureTime, LocalText.TextEntryEVFormMissingMetadataAbreviationOfSecond, fNumber, isoText);
        }

        /// <summary>
        /// In FullForm and Hdr with at most one photo checked, a warning in a reddish colour
        /// replaces the first label. Hdr also adds a hint about cancelling. In every other case
        /// both texts and the colour are restored.
        /// </summary>
        public void RefreshInfoNotes()
        {
            int numSelectedPhotos = this.NumberOfSelectedPhotos;
            if ((loadCaseUI == ESourceChooserFormCase.FullForm || loadCaseUI == ESourceChooserFormCase.Hdr)
                    && numSelectedPhotos <= 1)
            {
                lblnfoCheckedPhotos1.Text = LocalText.TextMergeRequiresAtLeast2Photos;
                lblnfoCheckedPhotos2.Text = (loadCaseUI == ESourceChooserFormCase.FullForm) ? "" : LocalText.TextMergeCancelToLoadSingle;
                lblnfoCheckedPhotos1.ForeColor = Color.FromArgb(204, 119, 102);
            }
            else
            {
                lblnfoCheckedPhotos1.Text = initInfoLabelText1;
                lblnfoCheckedPhotos2.Text = initInfoLabelText2;
                lblnfoCheckedPhotos1.ForeColor = lblnfoCheckedPhotos2.ForeColor;
            }
        }

        /// <summary>
        /// An EV value typed into the table is parsed as a float in the current culture and wrapped
        /// in an EVField. Text that does not parse is passed through unchanged.
        /// </summary>
        private void GridColumnChanging(object sender, DataColumnChangeEventArgs e)
        {
            if (e.Column.ColumnName == colEV.ColumnName)
            {
                try
                {
                    float val = float.Parse(e.ProposedValue.ToString());
                    e.ProposedValue = new EVField(val);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Grid top from the designer, captured in the constructor before LoadPhotos moves the
        /// grid.
        /// </summary>
        private int initGridTop;

        /// <summary>
        /// When data is missing and cannot be estimated, the labels get fixed texts. Otherwise the
        /// method finds the largest group of photos sharing exposure time, f-number and ISO,
        /// counting each photo together with the later ones it matches. Four photos where the first
        /// three match give a count of 3.
        /// </summary>
        private void SetInvalidDataMessage()
        {
            if (exposureInvalidType == EExposureInfo.InfoMissingAndCantEstimate)
            {
                lblNoDetection.Text = LocalText.TextEntryEVFormMissingMetadata;
                lblIfExposDiffer.Text = LocalText.TextEntryEVFormMissingMetadataEstimationInfo;
            }
            else
            {
                int maxCountSameEVs = 0;
                for (int i = 0; i < photos.Length; i++)
                {
                    int countSameEVs = 1;
                    int[] exifInfo1 = photos[i].ExifBuffer;
                    for (int j = i + 1; j < photos.Length; j++)
                    {
                        int[] exifInfo2 = photos[j].ExifBuffer;

                        if (exifInfo1[0] == exifInfo2[0] && exifInfo1[1] == exifInfo2[1] && exifInfo1[2] == exifInfo2[2]
                            && exifInfo1[3] == exifInfo2[3] && exifInfo1[5] == exifInfo2[5])
                            countSameEVs++;
                    }
                    maxCountSameEVs = Math.Max(maxCountSameEVs, countSameEVs);
                }

                string numberOfPhotos;
                // Counts up to 9 are taken as words from the colon-separated list at that index,
                // and larger counts as digits; the result fills the {0} in the captured
                // no-detection text.
                if (maxCountSameEVs > 9)
                    numberOfPhotos = maxCountSameEVs.ToString();
                else
                    numberOfPhotos = LocalText.TextNumberWords.Split(new char[] { ':' })[maxCountSameEVs];

                // The label's text from the constructor serves as the format string, so a later
                // load formats it afresh.
                lblIfExposDiffer.Text = initIfExposDifferText;
                lblNoDetection.Text = string.Format(initNoDetectionText, numberOfPhotos);
            }
        }

        /// <summary>
        /// Entry 0 puts back the estimated EVs. Any other entry's text is read as a step by
        /// MiscUtils.DetermineValueEV and spread downward from step * (count / 2), using integer
        /// division, by each row's Order. Three photos with step 2 give 2, 0, -2, and four photos
        /// with step 1 give 2, 1, 0, -1, with the row at Order 0 getting the first value.
        /// </summary>
        private void SpacingSelectedIndexChanged(object sender, EventArgs e)
        {
            if (isInitForm)
                return;

            if (cbxSpacing.SelectedIndex == 0)
            {
                for (int i = 0; i < photos.Length; i++)
                    dt.Rows[i][colEV] = initEVs[i];
            }
            else
            {
                float spacingValue = MiscUtils.DetermineValueEV(cbxSpacing.Items[cbxSpacing.SelectedIndex].ToString());
                float start = spacingValue * (photos.Length / 2);
                float[] values = new float[photos.Length];
                for (int t = 0; t < photos.Length; t++)
                {
                    values[t] = start;
                    start -= spacingValue;
                }

                for (int i = 0; i < photos.Length; i++)
                    dt.Rows[i][colEV] = new EVField(values[(int)dt.Rows[i][colOrder]]);
            }
        }
        #endregion

        #region Component Designer generated code
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: sizes and positions come from the resource file. cbxSpacing gets 17
        /// entries from resources, and its SelectedIndexChanged is wired to
        /// SpacingSelectedIndexChanged.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PhotosListView));
            this.dgrImages = new System.Windows.Forms.DataGridView();
            this.panelBottom = new System.Windows.Forms.Panel();
            this.lblIfExposDiffer = new System.Windows.Forms.Label();
            this.cbxSpacing = new KComboBox();
            this.lblNoDetection = new System.Windows.Forms.Label();
            this.lblSpecifyEV = new System.Windows.Forms.Label();
            this.lblChangeManual = new System.Windows.Forms.Label();
            this.lblOr = new System.Windows.Forms.Label();
            this.lblnfoCheckedPhotos1 = new System.Windows.Forms.Label();
            this.lblnfoCheckedPhotos2 = new System.Windows.Forms.Label();
            this.pnlInfoCheckedPhotos = new System.Windows.Forms.Panel();
            this.scrollVertical = new KScrollBar();
            ((System.ComponentModel.ISupportInitialize)(this.dgrImages)).BeginInit();
            this.panelBottom.SuspendLayout();
            this.pnlInfoCheckedPhotos.SuspendLayout();
            this.SuspendLayout();
            // 
            // dgrImages
            // 
            this.dgrImages.BackgroundColor = System.Drawing.Color.FromArgb(236, 236, 236);
            this.dgrImages.ColumnHeadersVisible = false;
            this.dgrImages.DataMember = "";
            resources.ApplyResources(this.dgrImages, "dgrImages");
            this.dgrImages.Name = "dgrImages";
            // 
            // panelBottom
            // 
            this.panelBottom.BackColor = System.Drawing.Color.FromArgb(246, 246, 246);
            this.panelBottom.Controls.Add(this.lblIfExposDiffer);
            this.panelBottom.Controls.Add(this.cbxSpacing);
            this.panelBottom.Controls.Add(this.lblNoDetection);
            this.panelBottom.Controls.Add(this.lblSpecifyEV);
            this.panelBottom.Controls.Add(this.lblChangeManual);
            this.panelBottom.Controls.Add(this.lblOr);
            resources.ApplyResources(this.panelBottom, "panelBottom");
            this.panelBottom.Name = "panelBottom";
            // 
            // lblIfExposDiffer
            // 
            this.lblIfExposDiffer.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.lblIfExposDiffer, "lblIfExposDiffer");
            this.lblIfExposDiffer.Name = "lblIfExposDiffer";
            // 
            // cbxSpacing
            // 
            this.cbxSpacing.BackColor = System.Drawing.Color.Transparent;
            this.cbxSpacing.CustomControlSize = ECustomControlSize.Small;
            this.cbxSpacing.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cbxSpacing.DropDownItemHeight = 16;
            this.cbxSpacing.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cbxSpacing, "cbxSpacing");
            this.cbxSpacing.Items.AddRange(new object[] {
                resources.GetString("cbxSpacing.Items"),
                resources.GetString("cbxSpacing.Items1"),
                resources.GetString("cbxSpacing.Items2"),
                resources.GetString("cbxSpacing.Items3"),
                resources.GetString("cbxSpacing.Items4"),
                resources.GetString("cbxSpacing.Items5"),
                resources.GetString("cbxSpacing.Items6"),
                resources.GetString("cbxSpacing.Items7"),
                resources.GetString("cbxSpacing.Items8"),
                resources.GetString("cbxSpacing.Items9"),
                resources.GetString("cbxSpacing.Items10"),
                resources.GetString("cbxSpacing.Items11"),
                resources.GetString("cbxSpacing.Items12"),
                resources.GetString("cbxSpacing.Items13"),
                resources.GetString("cbxSpacing.Items14"),
                resources.GetString("cbxSpacing.Items15"),
                resources.GetString("cbxSpacing.Items16")});
            this.cbxSpacing.ItemsCanBeChecked = true;
            this.cbxSpacing.Name = "cbxSpacing";
            this.cbxSpacing.SelectedIndexChanged += new System.EventHandler(this.SpacingSelectedIndexChanged);
            // 
            // lblNoDetection
            // 
            this.lblNoDetection.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.lblNoDetection, "lblNoDetection");
            this.lblNoDetection.Name = "lblNoDetection";
            // 
            // lblSpecifyEV
            // 
            resources.ApplyResources(this.lblSpecifyEV, "lblSpecifyEV");
            this.lblSpecifyEV.BackColor = System.Drawing.Color.Transparent;
            this.lblSpecifyEV.Name = "lblSpecifyEV";
            // 
            // lblChangeManual
            // 
            this.lblChangeManual.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.lblChangeManual, "lblChangeManual");
            this.lblChangeManual.Name = "lblChangeManual";
            // 
            // lblOr
            // 
            this.lblOr.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.lblOr, "lblOr");
            this.lblOr.Name = "lblOr";
            // 
            // lblnfoCheckedPhotos1
            // 
            this.lblnfoCheckedPhotos1.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.lblnfoCheckedPhotos1, "lblnfoCheckedPhotos1");
            this.lblnfoCheckedPhotos1.Name = "lblnfoCheckedPhotos1";
            // 
            // lblnfoCheckedPhotos2
            // 
            this.lblnfoCheckedPhotos2.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.lblnfoCheckedPhotos2, "lblnfoCheckedPhotos2");
            this.lblnfoCheckedPhotos2.Name = "lblnfoCheckedPhotos2";
            // 
            // pnlInfoCheckedPhotos
            // 
            this.pnlInfoCheckedPhotos.Controls.Add(this.lblnfoCheckedPhotos1);
            this.pnlInfoCheckedPhotos.Controls.Add(this.lblnfoCheckedPhotos2);
            resources.ApplyResources(this.pnlInfoCheckedPhotos, "pnlInfoCheckedPhotos");
            this.pnlInfoCheckedPhotos.Name = "pnlInfoCheckedPhotos";
            // 
            // scrollVertical
            // 
            this.scrollVertical.AllowMouseWheelEvents = true;
            this.scrollVertical.BackColor = System.Drawing.Color.Transparent;
            this.scrollVertical.ChannelColorDisabled = System.Drawing.SystemColors.ControlDark;
            this.scrollVertical.ChannelColorNormal = System.Drawing.SystemColors.ScrollBar;
            this.scrollVertical.CustomControlSize = ECustomControlSize.Normal;
            this.scrollVertical.GripEnabled = false;
            this.scrollVertical.IsChannelImageEnabled = true;
            this.scrollVertical.LargeChange = 1;
            resources.ApplyResources(this.scrollVertical, "scrollVertical");
            this.scrollVertical.Name = "scrollVertical";
            this.scrollVertical.PmeSlider = false;
            this.scrollVertical.TabStop = false;
            this.scrollVertical.TrackColor = System.Drawing.SystemColors.Highlight;
            this.scrollVertical.UseFlatSkin = false;
            // 
            // PhotosListView
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlInfoCheckedPhotos);
            this.Controls.Add(this.panelBottom);
            this.Controls.Add(this.dgrImages);
            this.Controls.Add(this.scrollVertical);
            this.Name = "PhotosListView";
            ((System.ComponentModel.ISupportInitialize)(this.dgrImages)).EndInit();
            this.panelBottom.ResumeLayout(false);
            this.panelBottom.PerformLayout();
            this.pnlInfoCheckedPhotos.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
