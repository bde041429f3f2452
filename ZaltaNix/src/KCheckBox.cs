/*
 * A transparent check box that paints its own indicator from a skin image strip and draws its
 * caption beside it. The bitmaps are loaded on the first paint. Changing the color scheme clears
 * them, so the next paint reloads the variant for the new scheme. ImageOn and ImageOff choose
 * among the loaded bitmaps by Enabled and CustomControlSize. OnPaint draws a square indicator, no
 * larger than the system menu check size, at the left or right edge according to CheckAlign, then
 * draws the text offset to its right.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Quarevel.Utils;
using Quarevel.Misc;

namespace ZaltaNix
{
	public class KCheckBox : CheckBox, IQuarevelControl
	{
		/// <summary>
		/// References into the skin images, null until LoadImages fills them; the small and
		/// disabled sets are chosen at paint time.
		/// </summary>
		private Bitmap imgOff = null, imgOn = null, imgOffSmall = null, imgOnSmall = null;
		private Bitmap imgOffDisabled = null, imgOnDisabled = null, imgOffSmallDisabled = null, imgOnSmallDisabled = null;
		/// <summary>
		/// Size of one slice: the full strip width and one sixth of its height, set by LoadImages.
		/// </summary>
		private Size imgSize;
		/// <summary>
		/// OnPaint reloads the images whenever this is false.
		/// </summary>
		private bool imagesLoaded = false;

		// Visual styles

		public ECustomControlSize CustomControlSize { get; set; }

		private ECustomControlColorScheme colorScheme = ECustomControlColorScheme.Default;
		/// <summary>
		/// Setting the scheme drops the cached bitmaps so the next paint loads the matching default
		/// or inverted strip.
		/// </summary>
		public ECustomControlColorScheme ColorScheme 
		{ 
			get { return colorScheme; }
			set
			{
				colorScheme = value;
				CleanupSkinImages();
			} 
		}

		/// <summary>
		/// Enabled picks the normal pair and disabled the disabled pair; SmallHighlighted picks the
		/// small member of the pair.
		/// </summary>
		private Bitmap ImageOn
		{
			get 
			{ 
				if(Enabled)
					return CustomControlSize == ECustomControlSize.SmallHighlighted ? imgOnSmall : imgOn;
				else
					return CustomControlSize == ECustomControlSize.SmallHighlighted ? imgOnSmallDisabled : imgOnDisabled;
			}
		}

		private Bitmap ImageOff
		{
			get 
			{ 
				if(Enabled)
					return CustomControlSize == ECustomControlSize.SmallHighlighted ? imgOffSmall : imgOff;
				else
					return CustomControlSize == ECustomControlSize.SmallHighlighted ? imgOffSmallDisabled : imgOffDisabled;
			}
		}

		/// <summary>
		/// Only drops the references and resets the loaded flag; nothing is disposed here.
		/// </summary>
		public void CleanupSkinImages()
		{
			imgOff = imgOn = null;
			imgOffSmall = imgOnSmall = null;
			imgOffDisabled = imgOnDisabled = null;
			imgOffSmallDisabled = imgOnSmallDisabled = null;
			imagesLoaded = false;
		}


		public KCheckBox()
		{
			// Initialize styles
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			BackColor = Color.Transparent;

			// Set default display settings
			Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.GraphicsUnit.Point);
		}

		/// <summary>
		/// The strip holds six equal rows: index 0 is off, 3 on, 2 off-disabled and 5 on-disabled;
		/// for example a 13x78 strip gives 13x13 slices.
		/// </summary>
		private void LoadImages()
		{
			Size totalSlicesSize = ControlImages.GetImage("CheckBox", -1.0f, false).Size;
			imgSize = new Size(totalSlicesSize.Width, totalSlicesSize.Height / 6);
			string sourceFileName = ControlImages.GetSkinDependentFileName("CheckBox", ColorScheme == ECustomControlColorScheme.Inverted);
			imgOff = ControlImages.GetImage(sourceFileName, true, 0);
			imgOn = ControlImages.GetImage(sourceFileName, true, 3);
			imgOffSmall = ControlImages.GetImage(sourceFileName, true, 0);
			imgOnSmall = ControlImages.GetImage(sourceFileName, true, 3);
			imgOffDisabled = ControlImages.GetImage(sourceFileName, true, 2);
			imgOnDisabled = ControlImages.GetImage(sourceFileName, true, 5);
			imgOffSmallDisabled = ControlImages.GetImage(sourceFileName, true, 2);
			imgOnSmallDisabled = ControlImages.GetImage(sourceFileName, true, 5);
			imagesLoaded = true;
		}

		/// <summary>
		/// Walks up the parent chain until it finds a non-transparent BackColor, falling back to
		/// Control.DefaultBackColor when every ancestor is transparent.
		/// </summary>
		private Color GetFirstParentNonTransparentColor()
		{
			Control c = this;
			while (c != null && c.BackColor == Color.Transparent)
				c = c.Parent;

			if(c != null)
				return c.BackColor;
			else
				return Control.DefaultBackColor;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if(!imagesLoaded)
				LoadImages();

			Graphics g = e.Graphics;

			g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

			// Paints the parent's background first, since the control's own BackColor is
			// transparent.
			InvokePaintBackground(this, e);

			// First, draw the actual indicator
			Bitmap indicatorImage = Checked ? ImageOn : ImageOff;
			Rectangle totalRect = new Rectangle(0, 0, indicatorImage.Width, indicatorImage.Height);
			Rectangle checkAreaRectangle = ClientRectangle;
			// The indicator is square: with a menu check size of 15, a slice width of 13 and a DPI
			// ratio of 1.5, min(15, 19) gives 15.
			int width = Math.Min(SystemInformation.MenuCheckSize.Width, (int)(imgSize.Width * GraphicsUtils.DpiRatioX));
			int height = width;

			// MiddleLeft puts the box at the left edge; any other alignment puts it flush right
			// with a one-pixel margin, and both are vertically centered (height 20 and box 15 give
			// top 2, bottom 17).
			if (CheckAlign == ContentAlignment.MiddleLeft)
				checkAreaRectangle = Rectangle.FromLTRB(0, (checkAreaRectangle.Height - height) / 2, height, (checkAreaRectangle.Height + height) / 2);
			else
				checkAreaRectangle = Rectangle.FromLTRB(checkAreaRectangle.Right - height - 1, (checkAreaRectangle.Height - height) / 2, checkAreaRectangle.Right - 1, (checkAreaRectangle.Height + height) / 2);

			g.DrawImage(indicatorImage, checkAreaRectangle, totalRect, GraphicsUnit.Pixel);

			// Now draw the text
			var checkOffset = (int)(height * 1.25);
			Rectangle r = ClientRectangle;
			r.Offset(checkOffset, 0);
			// Draw in text box area
			Brush textBrush;

			if(Enabled)
				textBrush = new SolidBrush(ForeColor);
			else
				textBrush = SystemBrushes.GrayText;

			StringFormat format = new StringFormat();
			format.Alignment = StringAlignment.Near;
			format.LineAlignment = StringAlignment.Center;
			// Enabled text uses a ForeColor brush; disabled text is drawn with
			// ControlPaint.DrawStringDisabled against BackColor.
			if (Enabled) 
				g.DrawString(Text, Font, textBrush, r, format);
			else
				ControlPaint.DrawStringDisabled(g, Text, Font, BackColor, r, format);
			format.Dispose();
			// The disabled brush is a shared system brush.
			if (Enabled)
				textBrush.Dispose();
		}
	}
}
