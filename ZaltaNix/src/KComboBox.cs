/*
 * An owner-drawn drop-down list that paints its closed box from a four-state skin strip plus an
 * arrow glyph, and paints each list row itself, with a check mark column when MenuItem entries are
 * present. SliceImages lazily builds the slice arrays, the glyph copies and the check image; both
 * paint paths call it first, and setting ColorScheme nulls the arrays so the next paint rebuilds
 * them. Selection handling keeps lastSelectedIndex, selectionValid and menuClicksDisabled in step.
 * A user commit on an enabled MenuItem performs its click, picking a disabled one reverts to the
 * previous index, and SetSelectedIndex changes the index without clicking. Button width and glyph
 * size scale by DPI in whole steps of two, three or four.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Quarevel.Utils;
using Quarevel.Misc;

namespace ZaltaNix
{
	public class KComboBox : ComboBox, IQuarevelControl
	{
		#region Fields
		
		/// <summary>
		/// The four state sets are rows 0 to 3 of allImages: normal, sunken, active and disabled.
		/// </summary>
		Bitmap[] images, imagesSunken, imagesActive, imagesDisabled;
		Bitmap[][] allImages;
		int cWidth, cHeight;
		/// <summary>
		/// ItemHeight as captured in the constructor; OnMeasureItem uses it to raise
		/// DropDownItemHeight when DPI is above 1.
		/// </summary>
		int scaledItemHeight;
		/// <summary>
		/// The glyphs are copies owned by this control, disposed on rebuild and in Dispose.
		/// </summary>
		Bitmap imgGlyph = null, imgGlyphActive = null, imgGlyphPressed = null, imgGlyphDisabled = null, imgCheck = null;
		Size imgCheckSize;
		Size sizeToRenderGlyph;
		/// <summary>
		/// Unscaled widths of the right button area; GetRightButtonWidth multiplies them for DPI.
		/// </summary>
		private const int buttonRightWidth = 13, buttonRightWidthSmall = 11;

		public ECustomControlSize CustomControlSize { get; set; }

		private ECustomControlColorScheme colorScheme = ECustomControlColorScheme.Default;
		/// <summary>
		/// SliceImages returns early while images is set, so nulling it here forces a rebuild for
		/// the new scheme.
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

		public int DropDownItemHeight {get;set;}

		/// <summary>
		/// The setter stores the value scaled by DPI, so setting 16 at ratio 1.5 reads back as 24.
		/// </summary>
		public new int ItemHeight
		{
			get { return base.ItemHeight; }
			set { base.ItemHeight = (int)(value * GraphicsUtils.DpiRatioX); }
		}

		/// <summary>
		/// Only drops the state arrays; allImages and the glyph copies stay referenced so the next
		/// SliceImages can dispose them.
		/// </summary>
		public void CleanupSkinImages()
		{
			images = imagesSunken = imagesActive = imagesDisabled = null;
		}

		/// <summary>
		/// Returns the selected item's string when the index is in range, otherwise the base text.
		/// </summary>
		public override string Text
		{
			get
			{
				if (SelectedIndex >= 0 && Items != null && Items.Count > SelectedIndex)
					return Items[SelectedIndex].ToString();

				return base.Text;
			}
			set
			{
				base.Text = value;
			}
		}

		public bool ItemsCanBeChecked { get; set; }

		/// <summary>
		/// True from OnDropDown until focus is lost; OnPaint then uses the sunken slices.
		/// </summary>
		bool isSunken = false;

		/// <summary>
		/// Set by SetSelectedIndex so the resulting commit skips TriggerMenuItem; both selection
		/// handlers clear it.
		/// </summary>
		bool menuClicksDisabled = false;

		#endregion
		
		#region Rectangles

		/// <summary>
		/// Height is visible rows times row height: MaxDropDownItems 8, 3 items and row height 18
		/// give 54.
		/// </summary>
		Rectangle RectangleListBox => new(0, 0, DropDownWidth, Math.Min(MaxDropDownItems, Items.Count) * (DrawMode == DrawMode.OwnerDrawVariable ? DropDownItemHeight : ItemHeight));
		Rectangle RectangleListAndText => new(0, 0, RectangleListBox.Width, RectangleListBox.Height + DisplayRectangle.Height);

		#endregion

		//
		// Construct/Destruct
		//

		bool selectionValid = true;

		/// <summary>
		/// Last accepted index, restored when a pick is rejected; -1 means none.
		/// </summary>
		int lastSelectedIndex = -1;

		public KComboBox()
		{
			// Initialize styles
			SetStyle(ControlStyles.UserPaint, true);
			// On XP or lower the classic double buffer pair is used, otherwise optimized double
			// buffering.
			if (RegistryAccess.IsXpOrLower)
			{
				SetStyle(ControlStyles.DoubleBuffer, true);
				SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			}
			else
			{
				SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			}
			ResizeRedraw = true;

			// Variable owner draw makes the control call OnMeasureItem and OnDrawItem for each
			// row.
			DrawMode = DrawMode.OwnerDrawVariable;

			DropDownItemHeight = ItemHeight;
			scaledItemHeight = ItemHeight;

			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			// The list style comes first: Mono's combo box hands its BackColor to its edit box, which refuses Transparent.
			DropDownStyle = ComboBoxStyle.DropDownList;
			BackColor = Color.Transparent;

			// Set default display settings
			Font = new Font("Tahoma", 9F, GraphicsUnit.Point);
			ItemsCanBeChecked = true;
		}

		//
		// Event Handlers
		//

		private bool IsDark()
		{
			// Walks up to the enclosing Form; dark means its BackColor brightness is below 0.5,
			// and no Form gives false.
			Control p = Parent;
			while (p != null && !(p is Form))
				p = p.Parent;

			if (p != null)
				return p.BackColor.GetBrightness() < .5f;
			else
				return false;
		}

		Bitmap[] GlyphImages
		{
			get
			{
				// A new array on each call, in the order normal, active, disabled, pressed; used
				// to dispose the copies.
				return new Bitmap[] { imgGlyph, imgGlyphActive, imgGlyphDisabled, imgGlyphPressed };
			}
		}

		private void SliceImages()
		{
			// The lock and the null check make a second call a no-op until the arrays are cleared
			// again.
			lock (this)
			{
				if (images != null)
					return;

				bool isSmall = CustomControlSize == ECustomControlSize.SmallHighlighted;
				string image_name = isSmall ? "ComboBoxSmall" : "ComboBox";
				string image_name_glyph = isSmall ? "ComboGlyphSmall" : "ComboGlyph";
				string image_name_check = isSmall ? "CheckBoxSmall" : "CheckBox";

				if (ColorScheme == ECustomControlColorScheme.Inverted)
				{
					image_name = ControlImages.GetSkinDependentFileName(image_name, true);
					image_name_glyph = ControlImages.GetSkinDependentFileName(image_name_glyph, true);
					image_name_check = ControlImages.GetSkinDependentFileName(image_name_check, true);
				}

				var img = ControlImages.GetImage(image_name);

				// A rebuild releases the slices cut for the previous scheme.
				if (allImages != null)
					foreach (var slices in allImages)
						foreach (var slice in slices)
							slice.Dispose();
				allImages = new Bitmap[4][];

				int rightButtonWidth = GetRightButtonWidth(isSmall);

				for (int i = 0; i < 4; i++)
				{
					// Each of the four rows is sliced with a DPI-scaled one-pixel margin on the
					// left, top and bottom, and the scaled button width on the right.
					allImages[i] = ControlImages.SliceImage(img, true, i, new Size(img.Width, img.Height / 4),
						new Padding((int)(1 * GraphicsUtils.DpiRatioX), (int)(1 * GraphicsUtils.DpiRatioX), rightButtonWidth, (int)(1 * GraphicsUtils.DpiRatioX)));
				}

				images = allImages[0];
				imagesSunken = allImages[1];
				imagesActive = allImages[2];
				imagesDisabled = allImages[3];

				cWidth = images[0].Width;
				cHeight = images[0].Height;

				Size glyphSize = isSmall ? new Size(5, 8) : new Size(5, 8);

				// Ratios up to 2 double the glyph, up to 3 triple it, and above that quadruple it:
				// 1.5 turns 5x8 into 10x16.
				if (GraphicsUtils.DpiRatioX > 1f)
				{
					if (GraphicsUtils.DpiRatioX <= 2f)
					{
						glyphSize.Width *= 2;
						glyphSize.Height *= 2;
					}
					else if (GraphicsUtils.DpiRatioX <= 3f)
					{
						glyphSize.Width *= 3;
						glyphSize.Height *= 3;
					}
					else
					{
						glyphSize.Width *= 4;
						glyphSize.Height *= 4;
					}
				}

				Size totalSlicesSize = ControlImages.GetImage(image_name_glyph, -1.0f, false).Size;
				// The render size is one of the glyph strip's four rows scaled by DPI: a 7x40
				// strip at 1.5 gives 10x15.
				sizeToRenderGlyph = new Size((int)(totalSlicesSize.Width * GraphicsUtils.DpiRatioX),
					(int)((totalSlicesSize.Height / 4) * GraphicsUtils.DpiRatioX));
				// Copies are made here because Dispose releases these four bitmaps. A rebuild releases
				// the previous copies first.
				foreach (var old in GlyphImages)
					if (old != null)
						old.Dispose();
				imgGlyph = new Bitmap(ControlImages.GetImage(image_name_glyph, true, 0, glyphSize));
				imgGlyphActive = new Bitmap(ControlImages.GetImage(image_name_glyph, true, 1, glyphSize));
				imgGlyphPressed = new Bitmap(ControlImages.GetImage(image_name_glyph, true, 2, glyphSize));
				imgGlyphDisabled = new Bitmap(ControlImages.GetImage(image_name_glyph, true, 3, glyphSize));

				totalSlicesSize = ControlImages.GetImage(image_name_check, -1.0f, false).Size;
				// The check strip has six rows, and row 5 supplies the check mark.
				imgCheckSize = new Size(totalSlicesSize.Width, totalSlicesSize.Height / 6);
				imgCheck = ControlImages.GetImage(image_name_check, true, 5);
			}
		}

		/// <summary>
		/// Uses the same DPI steps as the glyph: 13 at ratio 1.5 gives 26, and 11 at 3.5 gives 44.
		/// </summary>
		private int GetRightButtonWidth(bool isSmall)
		{
			var rightButtonWidthTotal = isSmall ? buttonRightWidthSmall : buttonRightWidth;
			if (GraphicsUtils.DpiRatioX > 1f)
			{
				if (GraphicsUtils.DpiRatioX <= 2f)
					rightButtonWidthTotal *= 2;
				else if (GraphicsUtils.DpiRatioX <= 3f)
					rightButtonWidthTotal *= 3;
				else
					rightButtonWidthTotal *= 4;
			}

			return rightButtonWidthTotal;
		}

		/// <summary>
		/// Paints each row into an off-screen bitmap sized for the whole list and copies it to the
		/// event's graphics at the origin. The edit part and negative indexes are skipped, and any
		/// exception is traced and swallowed.
		/// </summary>
		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			try
			{
				SliceImages();

				Rectangle rec = e.Bounds;
				Brush brush = new SolidBrush(Color.Red);
				bool isComboBox = (e.State & DrawItemState.ComboBoxEdit) == DrawItemState.ComboBoxEdit;
				bool isSelected = (e.State & DrawItemState.Selected) == DrawItemState.Selected;
				bool isFocused = (e.State & DrawItemState.Focus) == DrawItemState.Focus;
				bool isInvalid = e.Index < 0;

				if (isComboBox || isInvalid)
				{
					if (brush != null) brush.Dispose();
					return;
				}

				int height = MaxDropDownItems * (DrawMode == DrawMode.OwnerDrawVariable ? DropDownItemHeight : ItemHeight) + DisplayRectangle.Height;
				int width = DropDownWidth;

				bool isLightSkin = RegistryAccess.UseLightUISkin && ColorScheme == ECustomControlColorScheme.Default;
				using (Bitmap dropdown = new Bitmap(width, height))
				using (Graphics g = Graphics.FromImage(dropdown))
				using (SolidBrush boxColor = new((isLightSkin ? Color.White : Color.FromArgb(59, 59, 59))))
				using (SolidBrush itemColor = new((isLightSkin ? Color.FromArgb(51, 55, 61) : Color.FromArgb(71, 75, 81))))
				{
					g.FillRectangle(boxColor, e.Bounds);

					object item = Items[e.Index];
					string txt = item.ToString();
					// An item whose text is "-" is a separator: drawn as a line and never
					// highlighted.
					bool isSeparator = txt == "-";
					bool isHilited = isSelected && isFocused && !isSeparator;

					if (isHilited)
						g.FillRectangle(itemColor, rec);
					else
						g.FillRectangle(boxColor, rec);

					MiscUtils.TraceMsg("Building element #{1} state='{2}' txt='{3}' in {0}", e.Bounds, e.Index, e.State, txt);

					StringFormat frm = new StringFormat();
					frm.Alignment = StringAlignment.Near;
					frm.FormatFlags = StringFormatFlags.NoWrap;

					bool bHasCheckFields = false;
					foreach (object o in Items)
						if (o is MenuItem)
						{
							bHasCheckFields = true;
							break;
						}

					// If any item is a MenuItem and checking is allowed, every row reserves a
					// 15-pixel scaled check column, otherwise 1 pixel; at 1.5 that is ceil(22.5) =
					// 23.
					int checkOffset = (int)(Math.Ceiling((bHasCheckFields && ItemsCanBeChecked ? 15 : 1) * GraphicsUtils.DpiRatioX));

					SizeF strSize = g.MeasureString(txt, Font);
					// Text is vertically centered in the row using its measured height.
					var newRect = new Rectangle(rec.X + checkOffset, rec.Y + (int)(rec.Height - strSize.Height) / 2, rec.Width - checkOffset, rec.Height);

					Color textColor = isLightSkin ? QuarevelConstants.ColorForeDark : QuarevelConstants.ColorForeLight3;
					if (isHilited)
					{
						textColor = isLightSkin ? QuarevelConstants.ColorForeLight3 : QuarevelConstants.ColorForeLight3;
					}

					if (item is MenuItem)
					{
						MenuItem mi = item as MenuItem;
						if (mi.Checked)
						{
							Size imgCheckNewSize = new Size((int)(imgCheckSize.Width * GraphicsUtils.DpiRatioX), (int)(imgCheckSize.Height * GraphicsUtils.DpiRatioX));
							// The check mark is centered within the 15-pixel scaled column and
							// vertically within the row.
							var imgCheckRect = new Rectangle(new Point(((int)Math.Ceiling(15 * GraphicsUtils.DpiRatioX) - imgCheck.Width) / 2, rec.Y + (rec.Height - imgCheck.Height) / 2),
								imgCheckNewSize);
							g.DrawImage(imgCheck, imgCheckRect, new Rectangle(0, 0, imgCheck.Width, imgCheck.Height), GraphicsUnit.Pixel);
						}
						if (!mi.Enabled)
							textColor = Color.Gray;
					}

					if (isSeparator)
						g.DrawLine(Pens.Black, 5, rec.Y + rec.Height / 2, rec.Width - 10, rec.Y + rec.Height / 2);
					else
						using (SolidBrush textBrush = new(textColor))
							g.DrawString(txt, e.Font, textBrush, newRect, frm);

					if (frm != null)
						frm.Dispose();

					if (brush != null)
						brush.Dispose();

					// Drawn at Point.Empty because the bitmap uses the same coordinates as
					// e.Bounds.
					e.Graphics.DrawImage(dropdown, Point.Empty);
				}
			}
			catch (Exception ex)
			{
				MiscUtils.TraceMsg("Got exception in DrawItem of KComboBox: {0}", ex);
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{

			SliceImages();

			Graphics g = e.Graphics;

			Console.WriteLine("ClipRect={0}", e.ClipRectangle);
			if (Parent.BackColor != Color.Transparent)
				g.Clear(Parent.BackColor);

			// First pick the right image
			Bitmap[] chosenMainImages = images;
			if (Focused)
				chosenMainImages = imagesActive;

			if (isSunken)
				chosenMainImages = imagesSunken;

			if (!Enabled)
				chosenMainImages = imagesDisabled;

			Rectangle rect = DisplayRectangle;

			Bitmap back = ControlImages.BuildJoinedControl(chosenMainImages, rect.Size, false);

			Bitmap glyph = Enabled ? imgGlyph : imgGlyphDisabled;
			bool isSmall = CustomControlSize == ECustomControlSize.SmallHighlighted;
			// Centers the glyph in the right button area: width 120, button 13 and glyph 7 give x
			// = 110.
			Rectangle glyphRect = new Rectangle(rect.Width - (GetRightButtonWidth(isSmall) + sizeToRenderGlyph.Width) / 2, (rect.Height - sizeToRenderGlyph.Height) / 2,
					sizeToRenderGlyph.Width, sizeToRenderGlyph.Height);
			Rectangle glyphRect2 = new(new Point(), glyph.Size);

			g.DrawImage(back, 0, 0);
			g.DrawImage(glyph, glyphRect, glyphRect2, GraphicsUnit.Pixel);

			StringFormat format = new StringFormat();
			format.Alignment = StringAlignment.Near;
			format.FormatFlags = StringFormatFlags.NoWrap;

			SizeF strSize = g.MeasureString(Text, Font);
			// Text starts at x 5 and leaves 20 pixels for the button, vertically centered in the
			// control.
			var newRect = new Rectangle(5, (int)(Height - strSize.Height) / 2, DisplayRectangle.Width - 20, DisplayRectangle.Height);

			Brush textBrush = new SolidBrush(RegistryAccess.UseLightUISkin && ColorScheme == ECustomControlColorScheme.Default ? QuarevelConstants.ColorForeDark : QuarevelConstants.ColorForeLight3);

			g.DrawString(Text, Font, Enabled ? textBrush : Brushes.Gray, newRect, format);
			textBrush.Dispose();
			format.Dispose();
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			base.OnPaintBackground(e);
		}

		protected override void OnMeasureItem(MeasureItemEventArgs e)
		{
			// All rows get the same height.
			if (GraphicsUtils.DpiRatioX > 1.0001 && scaledItemHeight > DropDownItemHeight)
				DropDownItemHeight = scaledItemHeight;

			e.ItemHeight = DropDownItemHeight;
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			Refresh();
		}

		protected override void OnEnter(EventArgs e)
		{
			base.OnEnter(e);
			Refresh();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			isSunken = false;
			Refresh();
		}

		protected override void OnDropDown(EventArgs e)
		{
			base.OnDropDown(e);
			Console.WriteLine("In dropdown DroppedDown: {0}", DroppedDown);
			isSunken = true;
			Refresh();
		}

		protected override void OnLocationChanged(EventArgs e)
		{
			base.OnLocationChanged(e);
			this.Refresh();
		}

		/// <summary>
		/// Suppresses every key press and never calls base, so KeyDown subscribers are not notified
		/// through this override.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			e.SuppressKeyPress = true;
		}

		/// <summary>
		/// An enabled MenuItem has its click performed; a disabled one marks the selection invalid
		/// so the commit handler restores the previous index.
		/// </summary>
		void TriggerMenuItem()
		{
			if (SelectedIndex >= 0 && Items != null && Items.Count > SelectedIndex && Items[SelectedIndex] is MenuItem)
			{
				MenuItem menuItem = Items[SelectedIndex] as MenuItem;
				if (menuItem.Enabled)
					menuItem.PerformClick();
				else
					selectionValid = false;

				this.Refresh();
			}
		}

		/// <summary>
		/// The flag is set before the assignment so the handlers it triggers do not click a menu
		/// item.
		/// </summary>
		public void SetSelectedIndex(int index)
		{
			if (SelectedIndex != index)
			{
				menuClicksDisabled = true;
				SelectedIndex = index;
			}
		}

		/// <summary>
		/// Selects the first checked MenuItem; nothing changes when none is checked.
		/// </summary>
		public void UpdateSelectedMenuIndex()
		{
			if (Items != null)
			{
				for (int i = 0; i < Items.Count; i++)
				{
					if (Items[i] is MenuItem)
					{
						if ((Items[i] as MenuItem).Checked)
						{
							SetSelectedIndex(i);
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Order matters: reset validity, raise the event, click unless the change was
		/// programmatic, clear the flag, then record or revert. Reverting restores
		/// lastSelectedIndex when it is below Items.Count (last 2 of 5 items restores 2), otherwise
		/// -1.
		/// </summary>
		protected override void OnSelectionChangeCommitted(EventArgs e)
		{
			selectionValid = true;
			base.OnSelectionChangeCommitted(e);
			Refresh();
			if (!menuClicksDisabled)
				TriggerMenuItem();

			menuClicksDisabled = false;

			if (selectionValid)
			{
				lastSelectedIndex = SelectedIndex;
			}
			else
			{
				if (Items != null && lastSelectedIndex < Items.Count)
				{
					SetSelectedIndex(lastSelectedIndex);
				}
				else
				{
					SetSelectedIndex(-1);
				}
			}
		}

		/// <summary>
		/// Records the new index unless the selected item is a disabled MenuItem.
		/// </summary>
		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			selectionValid = true;
			base.OnSelectedIndexChanged(e);
			Refresh();
			menuClicksDisabled = false;

			if (selectionValid)
			{
				// A disabled MenuItem is not accepted: the commit that follows a pick reverts it.
				if (!(SelectedItem is MenuItem) || (SelectedItem as MenuItem).Enabled)
					lastSelectedIndex = SelectedIndex;
			}
			else
			{
				if (Items != null && lastSelectedIndex < Items.Count)
				{
					SetSelectedIndex(lastSelectedIndex);
				}
				else
				{
					SetSelectedIndex(-1);
				}
			}
		}

		/// <summary>
		/// The glyph copies are disposed after the base dispose.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			// These images need to be disposed off since they are not kept in the image cache
			foreach (var img in GlyphImages)
				if (img != null)
					img.Dispose();
		}
	}
}
