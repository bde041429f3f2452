/*
 * Paints WinForms menu strips from skin bitmaps. KMenuStripRenderer draws each top-level item as a
 * stretched button image with a drop-down glyph. It fills parentless strips with a flat colour,
 * and it draws check marks from a sprite frame and item text in skin-dependent colours.
 * SliceImages loads and slices every bitmap once, on the first background or item-background
 * paint. The text, check and main-item paths read imgGlyph, imgCheck and the slice arrays, so they
 * depend on that earlier call. MainMenuRendererLight recolours text over the professional
 * renderer. MainMenuRendererDark keeps the sliced assets but draws no button, highlights any
 * selected item and centres top-level text.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Quarevel.Misc;
using Quarevel.Utils;
using System.Drawing.Drawing2D;

namespace ZaltaNix
{
    /// <summary>
    /// The renderer keeps its images in instance fields, so each instance slices its own set once
    /// and keeps it for its lifetime.
    /// </summary>
    public class KMenuStripRenderer : ToolStripRenderer
    {
        /// <summary>
        /// The caller sets this. When it is null, IsDark reports false and RenderMainItem always
        /// uses the enabled glyph.
        /// </summary>
        public ToolStrip MainMenuStrip
        {
            get;
            set;
        }

        public KMenuStripRenderer(ECustomControlColorScheme colorScheme)
        {
            ColorScheme = colorScheme;
        }
        /// <summary>
        /// With no argument the renderer uses the Dark scheme, which lets UseLightSkin follow the
        /// registry flag.
        /// </summary>
        public KMenuStripRenderer() : this(ECustomControlColorScheme.Dark)
        {
        }

        /// <summary>
        /// Reports true only when MainMenuStrip is set and its nearest enclosing Form has a back
        /// colour with HSL brightness below 0.5. It walks up Parent links and stops at the first
        /// Form. If no Form is found, the result is false.
        /// </summary>
        private bool IsDark()
        {
            if (MainMenuStrip == null)
                return false;

            Control c = MainMenuStrip.Parent;

            while (c != null && !(c is Form))
                c = c.Parent;

            if (c != null)
                return c.BackColor.GetBrightness() < 0.5f;

            return false;
        }

        private ECustomControlColorScheme colorScheme = ECustomControlColorScheme.Dark;
        public ECustomControlColorScheme ColorScheme
        {
            get { return colorScheme; }
            set { colorScheme = value; }
        }

        /// <summary>
        /// The light skin applies only under the Dark scheme with the registry flag on. A renderer
        /// built with the Light scheme always gets the dark colours from this check.
        /// </summary>
        private bool UseLightSkin()
        {
            return RegistryAccess.UseLightUISkin && ColorScheme == ECustomControlColorScheme.Dark;
        }

        Bitmap[] images;
        Bitmap[] imagesSunken;
        Bitmap[] imagesActive;
        Bitmap[] imagesDisabled;
        /// <summary>
        /// This holds four image sets, one per vertical frame of the button bitmap. SliceImages
        /// points images, imagesDisabled, imagesSunken and imagesActive at frames 0, 1, 2 and 3.
        /// </summary>
        Bitmap[][] allImages;

        int cWidth;
        int cHeight;

        /// <summary>
        /// This is the unscaled width of the right-hand button area that holds the glyph.
        /// GetRightButtonWidth scales it in whole steps.
        /// </summary>
        const int buttonRightWidth = 13;

        protected Bitmap imgGlyph;
        protected Bitmap imgGlyphActive;
        protected Bitmap imgGlyphPressed;
        protected Bitmap imgGlyphDisabled;

        /// <summary>
        /// The check image is frame 5 of the CheckBox sprite. imgCheckSize is one frame of the
        /// unscaled sprite, which has six frames stacked vertically.
        /// </summary>
        protected Bitmap imgCheck;
        protected Size imgCheckSize;

        /// <summary>
        /// This is the on-screen glyph size, one of four stacked frames scaled by the exact DPI
        /// ratio. It positions the glyph in RenderMainItem, while the glyph bitmaps themselves are
        /// cut at the whole-step size.
        /// </summary>
        protected Size sizeToRenderGlyph;

        private Bitmap[] GlyphImages
        {
            get
            {
                return new Bitmap[] { imgGlyph, imgGlyphActive, imgGlyphDisabled, imgGlyphPressed };
            }
        }

        /// <summary>
        /// RenderMainItem reads this flag before clearing it, so the sunken set is chosen only
        /// while it is true at that moment.
        /// </summary>
        bool isSunken = false;

        /// <summary>
        /// This loads every skin bitmap on first use. The lock and the null check on images make
        /// later calls return at once. images is assigned before the other fields, so any code that
        /// reads the other fields must run after the whole first call has finished.
        /// </summary>
        protected void SliceImages()
        {
            lock (this)
            {
                if (images != null)
                    return;

                // The Light scheme asks for the dark-theme images.
                bool useDarkThemeImages = ColorScheme == ECustomControlColorScheme.Light;

                string imageFileMenuButtonSkinDependent = ControlImages.GetSkinDependentFileName("ComboBox", useDarkThemeImages);
                string imageFileMenuArrowSkinDependent = ControlImages.GetSkinDependentFileName("ComboGlyph", useDarkThemeImages);

                Bitmap controlImage = ControlImages.GetImage(imageFileMenuButtonSkinDependent);

                allImages = new Bitmap[4][];

                int rightButtonWidth = GetRightButtonWidth();

                // Each pass slices one quarter-height band of the button bitmap into pieces. A 1
                // px border is scaled by DPI, and the right edge gets the full glyph-button width,
                // so those edges keep their size when BuildJoinedControl stretches the middle.
                for (int i = 0; i < 4; i++)
                {
                    this.allImages[i] =
                        ControlImages.SliceImage(
                            controlImage,
                            true,
                            i,
                            new Size(controlImage.Width, controlImage.Height / 4),
                            new Padding((int)(1 * GraphicsUtils.DpiRatioX),
                                (int)(1 * GraphicsUtils.DpiRatioX),
                                rightButtonWidth,
                                (int)(1 * GraphicsUtils.DpiRatioX)));
                }

                this.images = allImages[0];
                this.imagesSunken = allImages[2];
                this.imagesActive = allImages[3];

                this.imagesDisabled = allImages[1];

                // cWidth and cHeight come from the first slice of the normal set and form the
                // source rectangle in RenderMainItem.
                this.cWidth = this.images[0].Width;
                this.cHeight = this.images[0].Height;

                // The base glyph size is 5x8, scaled by a whole factor. At a DPI ratio of 1.5 it
                // becomes 10x16, and above 3.0 it becomes 20x32.
                Size sizeToRender = new Size(5, 8);
                if (GraphicsUtils.DpiRatioX > 1.0f)
                {
                    if (GraphicsUtils.DpiRatioX <= 2.0f)
                    {
                        sizeToRender.Width *= 2;
                        sizeToRender.Height *= 2;
                    }
                    else if (GraphicsUtils.DpiRatioX <= 3.0f)
                    {
                        sizeToRender.Width *= 3;
                        sizeToRender.Height *= 3;
                    }
                    else
                    {
                        sizeToRender.Width *= 4;
                        sizeToRender.Height *= 4;
                    }
                }

                Size originalGlyphImageSize = ControlImages.GetImage(imageFileMenuArrowSkinDependent, -1, false).Size;
                // The glyph file holds four frames stacked vertically, so the height is divided by
                // 4 before scaling. For example, a 10x32 file at a ratio of 1.25 gives 12x10.
                sizeToRenderGlyph = new Size((int)(originalGlyphImageSize.Width * GraphicsUtils.DpiRatioX), (int)((originalGlyphImageSize.Height / 4) * GraphicsUtils.DpiRatioX));
                imgGlyph = new Bitmap(ControlImages.GetImage(imageFileMenuArrowSkinDependent, true, 0, sizeToRender));
                imgGlyphActive = new Bitmap(ControlImages.GetImage(imageFileMenuArrowSkinDependent, true, 1, sizeToRender));
                imgGlyphPressed = new Bitmap(ControlImages.GetImage(imageFileMenuArrowSkinDependent, true, 2, sizeToRender));
                imgGlyphDisabled = new Bitmap(ControlImages.GetImage(imageFileMenuArrowSkinDependent, true, 3, sizeToRender));


                // The frame size comes from the plain "CheckBox" image, but the drawn frame comes
                // from the skin-dependent file. The code assumes both have the same layout.
                Size originalCheckImgSize = ControlImages.GetImage("CheckBox", -1, false).Size;
                imgCheckSize = new Size(originalCheckImgSize.Width, originalCheckImgSize.Height / 6);
                imgCheck = ControlImages.GetImage(ControlImages.GetSkinDependentFileName("CheckBox", useDarkThemeImages), true, 5);
            }
        }

        /// <summary>
        /// Rounds the DPI ratio up to a whole multiple of 13. For example, 1.0 gives 13, 1.5 gives
        /// 26, 2.5 gives 39, and anything above 3.0 gives 52.
        /// </summary>
        private int GetRightButtonWidth()
        {
            int rightButtonWidth = buttonRightWidth;

            if (GraphicsUtils.DpiRatioX > 1.0f)
            {
                if (GraphicsUtils.DpiRatioX <= 2.0f)
                {
                    rightButtonWidth *= 2;
                }
                else if (GraphicsUtils.DpiRatioX <= 3.0f)
                {
                    rightButtonWidth *= 3;
                }
                else
                {
                    rightButtonWidth *= 4;
                }
            }

            return rightButtonWidth;
        }

        protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
        {
            base.OnRenderSeparator(e);

            if (e.Item.Visible)
            {
                // Draws a 1 px black line across the middle of the item, inset 5 px on each side.
                // A 100 px wide separator gives a line from x 5 to x 94.
                Rectangle rectSeparator = new Rectangle(5, e.Item.Height / 2, e.Item.Width - 10, 1);
                e.Graphics.FillRectangle(Brushes.Black, rectSeparator);
            }
        }

        protected override void OnRenderItemCheck(ToolStripItemImageRenderEventArgs e)
        {
            // The stored frame size is scaled by the DPI ratio on every paint. The whole check
            // image is then drawn into that area, so one unscaled frame is stretched to fit.
            Size checkImageScaledSize = new Size((int)(imgCheckSize.Width * GraphicsUtils.DpiRatioX), (int)(imgCheckSize.Height * GraphicsUtils.DpiRatioX));

            // Centred in the item's image rectangle.
            Rectangle rTo = new Rectangle(new Point(e.ImageRectangle.X + (e.ImageRectangle.Width - checkImageScaledSize.Width) / 2, e.ImageRectangle.Y + (e.ImageRectangle.Height - checkImageScaledSize.Height) / 2), checkImageScaledSize);
            Rectangle rFrom = new Rectangle(0, 0, imgCheck.Width, imgCheck.Height);

            e.Graphics.DrawImage(imgCheck, rTo, rFrom, GraphicsUnit.Pixel);
        }


        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
        {
            base.OnRenderToolStripBackground(e);
            // Only strips with no parent control are filled here. A strip that sits inside a form
            // keeps the base background, and its items paint themselves in RenderMainItem.
            if (e.ToolStrip.Parent == null)
            {
                // sets the control size for all the control buttons
                SliceImages();

                Rectangle itemRect = new Rectangle(0, 0, e.ToolStrip.Width, e.ToolStrip.Height);

                // The surface is cleared to transparent first when the owning form is dark. The
                // solid fill follows in every case.
                if (IsDark())
                {
                    e.Graphics.Clear(Color.Transparent);
                }

                // The fill is white under the light skin and the fixed grey otherwise.
                using (SolidBrush back = new SolidBrush(UseLightSkin() ? Color.White : Color.FromArgb(59, 59, 59)))
                    e.Graphics.FillRectangle(back, itemRect);
            }
        }

        /// <summary>
        /// Arrows are forced white only when IsDark finds a dark owning form. Otherwise the colour
        /// chosen by the base renderer is kept.
        /// </summary>
        protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e)
        {
            if (IsDark())
                e.ArrowColor = Color.White;
            base.OnRenderArrow(e);
        }

        /// <summary>
        /// Top-level items get text drawn by hand, left-aligned and vertically centred. Drop-down
        /// items use the base renderer.
        /// </summary>
        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            if (!e.Item.IsOnDropDown)
            {
                int offsetX = 4;
                Graphics g = e.Graphics;
                SizeF size = g.MeasureString(e.Text, e.TextFont);
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Near;
                format.FormatFlags = StringFormatFlags.NoWrap;
                // Leaves room for the glyph plus a 5 px gap. For example, a 60 px item with a 10
                // px glyph gives a 45 px text area.
                Rectangle itemRect = new Rectangle(0, 0, e.Item.Width - imgGlyph.Width - 5, e.Item.Height);
                // For example, a 24 px item with 15 px text gives (24-15)/2 = 4 as the top offset.
                // The text also starts 4 px in from the left.
                Rectangle stringDrawingRect = new Rectangle(itemRect.X + offsetX, itemRect.Y + (int)(itemRect.Height - size.Height) / 2, itemRect.Width - offsetX, itemRect.Height);
                Color color = UseLightSkin() ? QuarevelConstants.ColorForeDark : QuarevelConstants.ColorForeLight3;
                if (!e.Item.Enabled)
                    color = Color.Gray;
                using (SolidBrush brush = new SolidBrush(color))
                    g.DrawString(e.Text.Replace("&&", "&"), e.TextFont, brush, stringDrawingRect, format);
                format.Dispose();
            }
            else
            {
                base.OnRenderItemText(e);
            }
        }

        /// <summary>
        /// Items that are hidden are skipped before anything is sliced or painted.
        /// </summary>
        protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
        {
            base.OnRenderMenuItemBackground(e);

            if (!e.Item.Visible)
                return;

            SliceImages();

            // A selected drop-down item gets the highlight fill, and a top-level item gets the
            // button image. An unselected drop-down item only has its ForeColor set, so the strip
            // background shows through.
            if (e.Item.IsOnDropDown && e.Item.Selected)
            {
                RenderSelectedItem(e);
            }
            else if (!e.Item.IsOnDropDown)
            {
                RenderMainItem(e);
            }
            else
            {
                if (e.Item.Enabled)
                    e.Item.ForeColor = UseLightSkin() ? QuarevelConstants.ColorForeDark : QuarevelConstants.ColorForeLight3;
            }
        }



        protected virtual void RenderMainItem(ToolStripItemRenderEventArgs e)
        {
            Graphics g = e.Graphics;

            // Parent must be non-null whenever the strip's back colour is not transparent. Only the
            // item is filled: Mono does not clip an item's Graphics, so Clear would wipe the strip.
            if (e.ToolStrip.BackColor != Color.Transparent)
                using (SolidBrush back = new SolidBrush(e.ToolStrip.Parent.BackColor))
                    g.FillRectangle(back, 0, 0, e.Item.Width, e.Item.Height);

            // Later checks override earlier ones. A disabled strip always uses the disabled set,
            // even when it is focused or sunken.
            Bitmap[] buttons = images;
            if (e.ToolStrip.Focused)
                buttons = imagesActive;

            if (isSunken)
                buttons = imagesSunken;

            if (!e.ToolStrip.Enabled)
                buttons = imagesDisabled;

            Rectangle itemRect = new Rectangle(0, 0, e.Item.Width, e.Item.Height);

            // The flag is cleared here, so dstRect and the buffer size both use itemRect below.
            isSunken = false;

            Rectangle srcRect = new Rectangle(0, 0, cWidth, cHeight);
            Rectangle dstRect = isSunken ? srcRect : itemRect;

            // The slices are joined into one bitmap the size of the item. It is drawn at the
            // origin, and the glyph is drawn over it.
            Bitmap bufferImage = ControlImages.BuildJoinedControl(buttons, isSunken ? dstRect.Size : itemRect.Size, false);

            // The disabled glyph follows MainMenuStrip.Enabled rather than the item being painted.
            Bitmap imgGlyphDepended = MainMenuStrip == null || MainMenuStrip.Enabled ? imgGlyph : imgGlyphDisabled;

            // Centres the glyph inside the right-hand button area. For example, a 100 px item with
            // a 13 px area and a 5 px glyph places it at x 100 - (13+5)/2 = 91.
            Rectangle itemRectGlyph = new Rectangle(itemRect.Width - (this.GetRightButtonWidth() + this.sizeToRenderGlyph.Width) / 2 , (itemRect.Height - this.sizeToRenderGlyph.Height) / 2, this.sizeToRenderGlyph.Width, this.sizeToRenderGlyph.Height);
            Rectangle srcRectGlyph = new Rectangle(new Point(0, 0), imgGlyphDepended.Size);

            g.DrawImage(bufferImage, 0, 0);
            g.DrawImage(imgGlyphDepended, itemRectGlyph, srcRectGlyph, GraphicsUnit.Pixel);

            e.Item.ForeColor = UseLightSkin() ? QuarevelConstants.ColorForeDark : QuarevelConstants.ColorForeLight3;
        }

        /// <summary>
        /// Fills the item with a solid highlight from x 1 to the right edge, extending one pixel
        /// below the item. The fill is darker under the light skin.
        /// </summary>
        protected virtual void RenderSelectedItem(ToolStripItemRenderEventArgs e)
        {
            Rectangle itemRect = new Rectangle(1, 0, e.Item.Width - 1, e.Item.Height + 1);
            using (SolidBrush back = new SolidBrush(UseLightSkin() ? Color.FromArgb(51, 55, 61) : Color.FromArgb(71, 75, 81)))
                e.Graphics.FillRectangle(back, itemRect);
            
            e.Item.ForeColor = QuarevelConstants.ColorForeLight3;
        }
    }

    #region MainMenuRendererLight
    /// <summary>
    /// Keeps the professional renderer's drawing and changes only the text colour.
    /// </summary>
    public class MainMenuRendererLight : ToolStripProfessionalRenderer
    {
        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            if (!e.Item.Enabled)
            {
                // The item is enabled only while the base draws, so the base uses this ForeColor
                // instead of its own disabled colour. It is disabled again afterwards.
                e.Item.Enabled = true;
                e.Item.ForeColor = QuarevelConstants.ColorForeDarkDisabled;
                base.OnRenderItemText(e);
                e.Item.Enabled = false;
            }
            else
            {
                // Dark text is used for drop-down items, under the light skin, and for selected
                // items. The light colour applies only to unselected top-level items under the
                // dark skin.
                e.Item.ForeColor = e.Item.IsOnDropDown || RegistryAccess.UseLightUISkin || e.Item.Selected ? QuarevelConstants.ColorForeDark : QuarevelConstants.ColorForeLight;
                base.OnRenderItemText(e);
            }
        }

        private void RenderMainItem(ToolStripItemRenderEventArgs e)
        {
        }
    }
    #endregion MainMenuRendererLight

    #region MainMenuRendererDark
    /// <summary>
    /// Reuses the sliced assets but replaces the button painting and the selection rules of the
    /// base renderer.
    /// </summary>
    public class MainMenuRendererDark : KMenuStripRenderer
    {
        /// <summary>
        /// A disabled item follows the same enable-draw-disable sequence as in
        /// MainMenuRendererLight. Here the drawing is done by KMenuStripRenderer.OnRenderItemText.
        /// </summary>
        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            if (!e.Item.Enabled)
            {
                e.Item.Enabled = true;
                e.Item.ForeColor = QuarevelConstants.ColorForeDarkDisabled;
                base.OnRenderItemText(e);
                e.Item.Enabled = false;
            }
            else
            {
                e.Item.ForeColor = e.Item.IsOnDropDown || RegistryAccess.UseLightUISkin || e.Item.Selected ? QuarevelConstants.ColorForeDark : QuarevelConstants.ColorForeLight;

                if (!e.Item.IsOnDropDown)
                {
                    Graphics g = e.Graphics;
                    SizeF size = g.MeasureString(e.Text, e.TextFont);
                    StringFormat format = new StringFormat();
                    format.Alignment = StringAlignment.Center;
                    format.FormatFlags = StringFormatFlags.NoWrap;
                    Rectangle itemRect = new Rectangle(0, 0, e.Item.Width, e.Item.Height);
                    Rectangle stringDrawingRect = new Rectangle(itemRect.X, itemRect.Y + (int)(itemRect.Height - size.Height) / 2, itemRect.Width, itemRect.Height);
                    // A selected item sits on the dark highlight of RenderSelectedItem.
                    Color color = RegistryAccess.UseLightUISkin && !e.Item.Selected ? QuarevelConstants.ColorForeDark : QuarevelConstants.ColorForeLight3;
                    if (!e.Item.Enabled)
                        color = Color.Gray;
                    using (SolidBrush brush = new SolidBrush(color))
                        g.DrawString(e.Text.Replace("&", ""), e.TextFont, brush, stringDrawingRect, format);
                    format.Dispose();
                }
                else
                    base.OnRenderItemText(e);
            }
        }

        protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e)
        {
            e.ArrowColor = Color.White;
            base.OnRenderArrow(e);
        }

        /// <summary>
        /// Left empty so top-level items show no button image or glyph.
        /// </summary>
        protected override void RenderMainItem(ToolStripItemRenderEventArgs e)
        {
        }

        /// <summary>
        /// Unlike the base class, any selected item is highlighted, including top-level items. An
        /// unselected top-level item gets no painting at all.
        /// </summary>
        protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
        {
            base.OnRenderMenuItemBackground(e);

            if (!e.Item.Visible)
                return;

            SliceImages();

            if (e.Item.Selected)
            {
                RenderSelectedItem(e);
            }
            else if (!e.Item.IsOnDropDown)
            {
                RenderMainItem(e);
            }
            else
            {
                if (e.Item.Enabled)
                    e.Item.ForeColor = RegistryAccess.UseLightUISkin ? QuarevelConstants.ColorForeDark : QuarevelConstants.ColorForeLight3;
            }
        }
    }
    #endregion MainMenuRendererDark
}
