using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Quarevel.Misc;
using Quarevel.Utils;
using ZaltaNix.Utils;


namespace ZaltaNix
{
    /// <summary>
    ///   A user control providing a custom tab-less tab panel.
    /// </summary>
    public class PanelSwitcher : Control
    {
        #region Constructors

        /// <summary>
        /// Defaults to isVertical, in which tabs sit side by side along x; otherwise they stack
        /// along y.
        /// </summary>
        public PanelSwitcher() : this(true)
        {
        }

        public PanelSwitcher(bool isVertical)
        {
            // Runs through the setter; GetButtonSize returns at once because btnList is still
            // null.
            IsCenterAlignedInContainer = false;

            // Through the setter, so the string format matches the layout.
            this.IsVertical = isVertical;

            InitializeComponent();

            // Any change to the panel collection rebuilds the button labels from the panels' Text.
            tabPages.ListChanged += NewTabPageAdded;
            // Selection changes toggle which panel is visible.
            SelectedIndexChanged += OnSelectedIndexChanged;

            // Avoids flashing when inflating.
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            // With UserPaint on, all tab drawing happens in OnPaintBackground.
            SetStyle(ControlStyles.UserPaint, true);
        }
        
        #endregion

        #region ButtonList data member

        /// <summary>
        ///   The list of strings to display for each tab button.
        /// </summary>
        private List<String> btnList;

        /// <summary>
        ///   Previous state of the <see cref="btnList" /> object.
        /// </summary>
        private List<String> prevList;

        /// <summary>
        ///   Space to the right added after a button.
        /// </summary>
        private const int spaceR = 4;

        /// <summary>
        ///   Margin.
        /// </summary>
        private const int margin = 8;

        /// <summary>
        ///   The <see cref="ECustomControlColorScheme" /> to use for this control.
        /// </summary>
        private ECustomControlColorScheme colorScheme;

        /// <summary>
        ///   Whether fixed size should be used for tabs or whether they should dynamically adapt to string sizes.
        /// </summary>
        private bool useFixedTabSize;

        /// <summary>
        ///   The dimensions in which tabs are drawn when <see cref="UseFixedTabSize" /> is on.
        /// </summary>
        private Size fixedTabSize;

        /// <summary>
        ///   See <see cref="IsCenterAlignedInContainer" />.
        /// </summary>
        private bool isCenterAlignedInContainer;

        /// <summary>
        ///   The font to apply to the strings.
        /// </summary>
        private Font ft = new Font("Tahoma", 8, FontStyle.Regular);

        /// <summary>
        ///   The amount in pixels that represents the space between buttons.
        /// </summary>
        private Size tabSpacing = new Size(8, 8);

        /// <summary>
        ///   The string format used to draw the text in horizontal or vertical orientation, according to the value of
        ///   isVertical.
        /// </summary>
        private StringFormat frm = new StringFormat(StringFormatFlags.DirectionVertical);

        /// <summary>
        ///   List of buttons icons file names (no extension).
        /// </summary>
        private List<String> buttonIcons;

        /// <summary>
        ///    List of button icons as Images.
        /// </summary>
        private List<Image> iconsList;

        /// <summary>
        ///    See <see cref="SelectedIndex" />.
        /// </summary>
        private int selectedIndex;

        /// <summary>
        ///    See <see cref="IsVertical" />.
        /// </summary>
        private bool isVertical;

        /// <summary>
        /// Base name of the tab background image; schemes other than White load it with a "_Dark"
        /// suffix.
        /// </summary>
        private string bmName = "ButtonsTab";

        /// <summary>
        ///    The dimensions representing the size and location of every tab.
        /// </summary>
        private Rectangle[] txtRect;

        #endregion

        #region Public API

        public override Font Font
        {
            // ft is replaced per tab while painting, so this returns the style of the last tab
            // drawn.
            get { return ft; }
            set
            {
                base.Font = value;
                ft = value;

                if (!this.DesignMode)
                {
                    // Tab sizes depend on the font, so they are measured again.
                    GetButtonSize();
                    ThreadSafeAccess.InvokeRefresh(this);
                }
            }
        }
        /// <summary>
        ///   Gets or sets the <see cref="ECustomControlColorScheme" /> to use for this control.
        /// </summary>
        public ECustomControlColorScheme ColorScheme
        {
            get { return colorScheme; }
            set { colorScheme = value; }
        }

        /// <summary>
        ///   Gets or sets whether fixed size should be used for tabs or whether they should dynamically adapt to string sizes.
        /// </summary>
        public bool UseFixedTabSize
        {
            get { return useFixedTabSize; }
            set
            {
                useFixedTabSize = value;
                // Re-measures; with IsCenterAlignedInContainer off this also resizes the control.
                GetButtonSize();
            }
        }

        /// <summary>
        ///   Gets or sets the dimensions in which tabs are drawn when <see cref="UseFixedTabSize" /> is on.
        /// </summary>
        public Size FixedTabSize
        {
            get { return fixedTabSize; }
            set
            {
                fixedTabSize = value;
                GetButtonSize();
            }
        }

        /// <summary>
        ///   Gets or sets amount in pixels that represents the space between buttons.
        /// </summary>
        public Size TabSpacing
        {
            get { return tabSpacing; }
            // Takes effect at the next call to GetButtonSize; nothing is re-measured here.
            set { tabSpacing = value; }
        }

        /// <summary>
        ///   Gets or sets whether the tabs should be centered over the control.
        /// </summary>
        public bool CenterTabs { get; set; }

        /// <summary>
        ///   Gets or sets whether the control is vertically centered.
        /// </summary>
        /// <remarks>
        ///   This is done for controls which are located in the center of a form (the control size is not known
        ///   beforehand).
        /// </remarks>
        public bool IsCenterAlignedInContainer
        {
            get { return isCenterAlignedInContainer; }
            set
            {
                isCenterAlignedInContainer = value;

                if (!DesignMode)
                {
                    GetButtonSize();
                    ThreadSafeAccess.InvokeRefresh(this);
                }
            }
        }

        /// <summary>
        ///   Gets or sets the list of strings to display for each tab button.
        /// </summary>
        [Browsable(false)]
        [Localizable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<String> ButtonList
        {
            get { return btnList; }
            set
            {
                // Keeps the caller's list itself; later edits to it are only seen at the next
                // measurement or paint.
                btnList = value;
                GetButtonSize();
                ThreadSafeAccess.InvokeRefresh(this);
            }
        }

        /// <summary>
        ///   Gets or sets the list of strings representing icon files to display for each tab button.
        /// </summary>
        [Editor("System.Windows.Forms.Design.StringCollectionEditor, System.Design, " +
                "Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor))]
        public List<String> ButtonIcons
        {
            get { return buttonIcons; }
            set
            {
                buttonIcons = value;

                if (value == null) return;

                // Icons are loaded once by name; icon i belongs to tab i, and tabs past the end of
                // the list draw none.
                iconsList = new List<Image>();

                for (var i = 0; i < buttonIcons.Count; i++)
                {
                    var img = ControlImages.GetImage(buttonIcons[i]);
                    iconsList.Add(img);
                }


            }
        }

        /// <summary>
        ///   Gets or sets the location of the icon inside the tab.
        /// </summary>
        public Point IconLocation { get; set; }

        /// <summary>
        ///   Gets or sets the size of the icon inside the tab.
        /// </summary>
        public Size IconSize { get; set; }

        /// <summary>
        ///   Gets or sets whether the icon appears on a row on its own.
        /// </summary>
        public bool TwoRows { get; set; }

        /// <summary>
        ///   See <see cref="IsSelectedTabBold" />.
        /// </summary>
        private bool isSelectedTabBold = true;

        /// <summary>
        ///   Gets or sets whether the selected tab text should be in bold.
        /// </summary>
        public bool IsSelectedTabBold
        {
            get { return isSelectedTabBold; }
            set { isSelectedTabBold = value; }
        }
        
        /// <summary>
        ///   Determines dimension of every tab button, according to their label size.
        /// </summary>
        private void GetButtonSize()
        {
            // Builds txtRect, which both painting and click hit-testing index by tab, and sizes
            // the control. Example: row layout, widths 40, 50, 60, height 14, spacing 8: x = 0,
            // 48, 106; Size = 174 x 30.
            if (btnList == null) return;

            var x = 0;
            // In the stacked layout the first tab starts one spacing down.
            var y = isVertical ? 0 : tabSpacing.Height;
            var bWidthTotal = 0;
            var bHeightTotal = 0;

            if (IsCenterAlignedInContainer)
            {
                // The offset uses FixedTabSize.Width times the tab count, e.g. Width 400, width
                // 100, 3 tabs: first tab at x 50. OnPaintBackground applies the same offset.
                x += (Width - FixedTabSize.Width * btnList.Count) / 2;
            }

            txtRect = new Rectangle[btnList.Count];

            for (int i = 0; i < btnList.Count; i++)
            {
                var sz = TextRenderer.MeasureText(btnList[i], ft);

                if (UseFixedTabSize)
                {
                    if (isVertical)
                    {
                        // The fixed size is a minimum; a longer label still widens its tab.
                        sz.Width = Math.Max(sz.Width, FixedTabSize.Width);
                        sz.Height = Math.Max(sz.Height, FixedTabSize.Height);
                    }
                    else
                    {
                        sz.Height = Math.Max(sz.Height, FixedTabSize.Height);
                    }
                }

                txtRect[i] = new Rectangle(new Point(x, y), sz);

                // The side-by-side layout is as high as its highest tab; the stacked one adds them up.
                if (isVertical && bHeightTotal < sz.Height)
                {
                    bHeightTotal = sz.Height;
                }

                if (isVertical)
                {
                    bWidthTotal += sz.Width;
                    x += sz.Width + tabSpacing.Width;
                }
                else
                {
                    bHeightTotal += sz.Height;
                    y += sz.Height + tabSpacing.Height;
                }

            }

            if (isVertical)
            {
                // Every tab gets one spacing, including the last.
                bWidthTotal += tabSpacing.Width * btnList.Count;
                bHeightTotal += tabSpacing.Height * 2;
            }
            else
            {
                bWidthTotal += tabSpacing.Width * 2;
                bHeightTotal += tabSpacing.Height * btnList.Count;
            }

            // When centred, the size is left to the container, since the offset depends on the
            // current Width.
            if (!IsCenterAlignedInContainer)
            {
                Size = new Size(bWidthTotal, bHeightTotal);
            }

        }

        /// <summary>
        ///   List of panels containing the content of every tab.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public BindingList<Panel> TabPages
        {
            get { return tabPages; }
            set
            {
                if (value == null)
                {
                    // Null clears the current collection instead of replacing it.
                    tabPages.Clear();
                    return;
                }

                tabPages = value;
                tabPages.ListChanged += NewTabPageAdded;

                if (value.Count > 0)
                {
                    // ListChanged does not fire for items already in the new list, so labels are
                    // rebuilt here; the handler does not read its event arguments.
                    NewTabPageAdded(this, null);
                }
            }
        }

        /// <summary>
        ///   List of panels containing the content of every tab.
        /// </summary>
        private BindingList<Panel> tabPages = new BindingList<Panel>();

        public Control SelectedTab
        {
            // The indexer throws when selectedIndex is outside tabPages, e.g. while there are no
            // pages.
            get { return tabPages[selectedIndex]; }
        }

        /// <summary>
        ///   Shows the current selected panel and hides all others when the value of <see cref="SelectedIndex" />
        ///   is changed.
        /// </summary>
        void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            if (tabPages == null) return;
            // Exactly one panel is shown when the index is in range; an out-of-range index hides
            // them all.
            for (var i = 0; i < tabPages.Count; i++)
                tabPages[i].Visible = SelectedIndex == i;
        }

        /// <summary>
        ///   Gets or sets the current index of the selected panel.
        /// </summary>
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                // No range check; the event is raised even when the value is unchanged.
                selectedIndex = value;

                if (SelectedIndexChanged != null)
                    SelectedIndexChanged(this, default(EventArgs));
            }
        }

        /// <summary>
        ///   Triggered after every change of <see cref="SelectedIndex" /> occurs.
        /// </summary>
        public event EventHandler SelectedIndexChanged;

        /// <summary>
        ///   Sets the orientation of strings and drawing and returns its value.
        /// </summary>
        public bool IsVertical
        {
            get { return isVertical; }
            set
            {
                isVertical = value;
                // NoWrap for the side-by-side layout, rotated text otherwise.
                frm = new StringFormat(isVertical ? StringFormatFlags.NoWrap : StringFormatFlags.DirectionVertical);
            }
        }

        #endregion


        /// <summary>
        ///   Switches selected panel when a new button is clicked.
        /// </summary>
        /// <param name="e">Event parameters.</param>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);

            // txtRect stays null until GetButtonSize runs with a button list.
            if (txtRect == null || txtRect.Length == 0) return;

            var x = e.X;
            var y = e.Y;

            for (var i = 0; i < txtRect.Length; i++)
            {
                var rt = txtRect[i];

                // Points on a tab's edge miss it, and clicking the selected tab raises nothing.
                if (selectedIndex == i ||
                    x <= rt.Left || x >= rt.Right || y <= rt.Top || y >= rt.Bottom) continue;

                SelectedIndex = i;
                // Repaints so the tab images and bold text follow the new selection.
                Refresh();
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);

            // Correcting orientation when control finishes initialization. This will cause the control to be redrawn
            // automatically when its size is set.
            // Not ideal because control will be double drawn sometimes, but the only way to
            // use this control is to use AnchorStyles.Left | AnchorStyles.Right if control is going to be vertical.
            isVertical = Width > Height;

            if (btnList == null || btnList.Count <= 0) return;

            if (prevList != null)
            {
                foreach (var str in prevList)
                    if (!btnList.Contains(str)) break;
            }

            // Everything is drawn into this bitmap first and copied to the screen once at the end.
            var bm = new Bitmap(Width, Height);
            var f = FindForm();
            // On a bright form the text is black and never bold.
            var titleIsBright = f != null && f.BackColor.GetBrightness() > 0.5f;

            int x;
            var y = 0;

            var g = Graphics.FromImage(bm);
            using (var back = new SolidBrush(BackColor))
                g.FillRectangle(back, ClientRectangle);

            y = 0;
            x = 0;

            if (IsCenterAlignedInContainer)
            {
                // Must match the offset in GetButtonSize so drawn tabs line up with the click
                // rectangles.
                x += (Width - FixedTabSize.Width * btnList.Count) / 2;
            }

            for (var i = 0; i < btnList.Count; i++)
            {
                var name = btnList[i];
                // txtRect must hold at least btnList.Count entries; the ButtonList setter rebuilds
                // both together.
                var sz = txtRect[i].Size;
                // The selected tab takes image variant 1, all others variant 2.
                int ds = selectedIndex == i ? 1 : 2;

                var prevFt = ft;
                ft = new Font(ft, (selectedIndex == i && !titleIsBright && isSelectedTabBold) ? FontStyle.Bold : FontStyle.Regular);
                // The font set through Font belongs to the caller; the ones made here are released.
                if (prevFt != base.Font)
                    prevFt.Dispose();

                // The background spans FixedTabSize.Width when fixed sizes are on, otherwise Width
                // minus margin; its height comes from the measured tab.
                var slices = ControlImages.SliceImage(ControlImages.GetImage((ColorScheme == ECustomControlColorScheme.White ? bmName : bmName + "_Dark"), true, ds));
                var bmSl = ControlImages.BuildJoinedControl(slices, new Size(UseFixedTabSize ? FixedTabSize.Width : Width - margin, sz.Height), false);

                g.DrawImage(bmSl,
                    new Point(txtRect[i].X + (isVertical ? 0 : spaceR), isVertical ? 0 : txtRect[i].Y));

                var szMeasuredTxt = TextRenderer.MeasureText(name, ft);
                int widthTxtGDIP = (int)Math.Ceiling(g.MeasureString(name, ft).Width);
                // The text is drawn with GDI+ but laid out with TextRenderer, so the wider of the
                // two widths is used to keep either from clipping.
                int widthTxtMax = Math.Max(szMeasuredTxt.Width, widthTxtGDIP);

                int widthTxtWithIcon = widthTxtMax;
                var iconAvailable = iconsList != null && i < iconsList.Count;
                if (iconAvailable)
                {
                    // 9 pixels separate icon and text, the same gap skipped when placing the text,
                    // e.g. text 60 plus icon 16 gives 85.
                    widthTxtWithIcon += iconsList[i].Width + 9;
                }

                // Both dimensions are scaled by DpiRatioX.
                var iconSize = new Size((int)(IconSize.Width * GraphicsUtils.DpiRatioX), (int)(IconSize.Height * GraphicsUtils.DpiRatioX));

                //coordinates for center 

                Brush textBrush = !titleIsBright ? new SolidBrush(QuarevelConstants.ColorBackPanelLight) : Brushes.Black;

                if (CenterTabs)
                {
                    // Centres the text vertically in the tab image, e.g. image 30 and text 14 give
                    // 8.
                    int hDiffYCompToCorner = (bmSl.Height - szMeasuredTxt.Height) / 2;

                    if (iconAvailable)
                    {
                        var iconHeight = iconSize.Height;

                        if (TwoRows)
                        {
                            // This alignment stays on the shared frm for every later DrawString
                            // until IsVertical rebuilds it.
                            frm.Alignment = StringAlignment.Center;
                            // Text wider than the image is shifted left by half the excess to stay
                            // centred, e.g. text 120 and image 100 move it 10 left.
                            int txtNegativeWProtectedW = widthTxtMax - bmSl.Width;
                            g.DrawString(name, ft, textBrush,

                                new RectangleF(
                                    x - (txtNegativeWProtectedW > 0 ? txtNegativeWProtectedW/2 : 0), bmSl.Height - szMeasuredTxt.Height - 4,
                                    Math.Max(widthTxtMax,bmSl.Width), sz.Height), frm);

                            
                        }
                        else
                        {
                            // The icon-and-text group is centred in the image; the text starts
                            // past the icon and the 9-pixel gap.
                            g.DrawString(
                                name,
                                ft,
                                textBrush,
                                new RectangleF(x + tabSpacing.Width + (bmSl.Width - widthTxtWithIcon) / 2 + iconSize.Width + 9, y + hDiffYCompToCorner,
                                    widthTxtMax, sz.Height),
                                frm);
                        }

                    }
                    else
                    {
                        frm.Alignment = StringAlignment.Center;
                        
                        g.DrawString(
                            name,
                            ft,
                            textBrush,
                            new RectangleF(x + tabSpacing.Width, isVertical ? y + hDiffYCompToCorner : y + tabSpacing.Height, sz.Width, sz.Height),
                            frm);

                    }
                }
                else
                {
                    g.DrawString(
                        name,
                        ft,
                        textBrush,
                        x + tabSpacing.Width,
                        y + tabSpacing.Height,
                        frm);
                }

                if (iconsList != null && i < iconsList.Count)
                {
                    if (CenterTabs)
                    {
                        if (TwoRows)
                        {
                            // Two rows: the icon is centred horizontally at IconLocation.Y, while
                            // the text sits 4 pixels above the image's bottom edge.
                            g.DrawImage(iconsList[i],
                                new Rectangle(
                                    x + tabSpacing.Width + (bmSl.Width - iconSize.Width) / 2,
                                    y + IconLocation.Y,
                                    iconSize.Width,
                                    iconSize.Height));
                        }
                        else
                        {
                            // Left end of the same centred group as the text, centred vertically
                            // in the image.
                            g.DrawImage(iconsList[i],
                                new Rectangle(
                                    x + tabSpacing.Width + (bmSl.Width - widthTxtWithIcon) / 2,
                                    y + (bmSl.Height - iconSize.Height) / 2,
                                    iconSize.Width,
                                    iconSize.Height));
                        }

                    }
                    else
                    {
                        g.DrawImage(iconsList[i],
                            new Rectangle(
                                x + tabSpacing.Width + IconLocation.X,
                                y + tabSpacing.Height + IconLocation.Y,
                                iconSize.Width,
                                iconSize.Height));
                        
                    }
                }

                // Brushes.Black is shared; only the brush made for a dark form is released.
                if (!titleIsBright)
                    textBrush.Dispose();
                // The pieces are cut anew for each paint, so no other caller gets their face.
                bmSl.Dispose();
                foreach (var piece in slices)
                    piece.Dispose();

                // Advances exactly as GetButtonSize does, keeping drawing and hit-testing aligned.
                if (isVertical)
                {
                    x += sz.Width + tabSpacing.Width;
                }
                else
                {
                    y += sz.Height + tabSpacing.Height;
                }
            }

            e.Graphics.DrawImage(bm, Point.Empty);
            g.Dispose();
            bm.Dispose();
            
            // Copies the list, so later edits to btnList are not reflected in the snapshot.
            prevList = new List<string>(btnList);
        }

        /// <summary>
        ///   Handler to handle panels added to the tab pages collection of this control.
        /// </summary>
        /// <param name="sender">Instance calling this handler.</param>
        /// <param name="e">Event parameters.</param>
        private void NewTabPageAdded(object sender, ListChangedEventArgs e)
        {
            // Runs on every list change, not just additions. Panels with empty Text get no button,
            // so button indexes match panel indexes only when every panel has Text.
            var list = new List<string>();

            for (var i = 0; i < tabPages.Count; i++)
            {
                var tab = tabPages[i];
                tab.Visible = SelectedIndex == i;
                if (tab.Text.Length > 0)
                {
                    list.Add(tab.Text);
                }
            }
            // When no panel has Text, ButtonList keeps its previous value.
            if (list.Count > 0)
            {
                ButtonList = list;
            }
        }
        #region Unmodified code

        /// <summary>
        ///   Releases all the unmanaged resources used by this control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        ///   Unmodified code.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        #endregion

        #region Private data members

        /// <summary>
        ///   Collection of components of this control.
        /// </summary>
        private System.ComponentModel.IContainer components;

        #endregion
    }
}
