/*
 * Draws a skinned Windows Forms button whose look is chosen by its control type and color scheme.
 * On the first paint, and again after the type or scheme changes, SliceImages loads the skin
 * bitmaps and cuts them into normal, sunken, active, disabled, pushed and unpushed frames. OnPaint
 * then picks a frame set from the mouse, push, toggle and enabled state. It either draws a
 * glyph-only image button or builds a framed bitmap with an optional disclosure arrow, icon and
 * centered text. That bitmap is cached in bmp and rebuilt only when the frame bitmap, the text or
 * the redrawingNeeded flag changes. Mouse, enable and property setters update state and call
 * Refresh to repaint.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;


using ZaltaNix.Utils;
using Quarevel.Utils;
using Quarevel.Misc;

namespace ZaltaNix
{
  // Custom button class
  //
  public class KButton :  Button, IQuarevelControl
  {
		/// <summary>
		/// Frame sets for the normal, sunken, active and disabled states. They are filled from
		/// allImages in SliceImages.
		/// </summary>
		private Bitmap[]   images;
		private Bitmap[]   imagesSunken;
        private Bitmap[]   imagesActive;
		private Bitmap[]   imagesDisabled;
        /// <summary>
        /// Two halves of the push-face strip: the pushed half is row 1 and the unpushed half is row
        /// 0. Push and toggle buttons use these.
        /// </summary>
        private Bitmap[]   imagesPushed;
        private Bitmap[]   imagesUnPushed;
        /// <summary>
        /// Holds the four state sets sliced from one skin bitmap. OnPaint treats null here as the
        /// signal to call SliceImages again.
        /// </summary>
        private Bitmap[][] allImages;

		private Bitmap imgRound;
		private Bitmap imgRoundSunken;
        private Bitmap imgRoundActive;
		private Bitmap imgRoundDisabled;
		private Bitmap imgGlyph;
        private Bitmap imgGlyphSunken;
        private Bitmap  imgGlyphActive;
		private Bitmap imgGlyphDisabled;
		/// <summary>
		/// The mouse-down and mouse-over flags are combined by IsSunken, so the button looks
		/// pressed only while it is held down and the pointer is still over it.
		/// </summary>
		private bool   mouseIsDown;
		private bool   mouseIsOver;
        private bool   isMousePressed;
        private Font curFont = new Font("Tahoma", 12, FontStyle.Bold, GraphicsUnit.Pixel, 0);


		/// <summary>
		/// Width and height of the first normal slice. Layout uses them as the border size on each
		/// side of the text area.
		/// </summary>
		private int cWidth;
		private int cHeight;
		/// <summary>
		/// Text size measured in the last OnPaint. SetText reads it after forcing a repaint.
		/// </summary>
		private Size textSize;
    private bool autoSize;
    private bool isExpanded;
    private bool isPushButton;
    private bool isToggleButton;
    private string  pushButtonFace;
    private bool selectePushButton;

		private ECustomControlType    ctrlType;
		private ECustomControlColorScheme   colorScheme       = ECustomControlColorScheme.kBright;

    /// <summary>
    /// Unscaled sizes of the collapsed and expanded disclosure arrows, and of one glyph frame.
    /// Drawing multiplies them by the DPI ratio.
    /// </summary>
    private Size glyphSize;
    private Size glyphSunkenSize;
    private Size imageButtonSize;

	private Bitmap icon;

    protected bool isToggled;

  #region Properties

		public bool AutoSize
		{
			get {return autoSize;}
			set {autoSize = value;}
		}

    public bool IsExpanded
    {
      get {return isExpanded;}
      // Marks the cached bitmap stale so the arrow is redrawn in its new orientation, then asks
      // ThreadSafeAccess for a refresh.
      set {isExpanded = value; redrawingNeeded = true;ThreadSafeAccess.InvokeRefresh(this); }
    }

    public bool IsPushButton
    {
      get {return isPushButton;}
      set {isPushButton = value;}
    }

    public bool IsToggleButton
    {
      get { return isToggleButton; }
      set { isToggleButton = value; }
    }

    public bool IsFlatButton { get; set; }

    public string PushButtonFace
    {
      get {return pushButtonFace;}
      set {pushButtonFace = value;}
    }


    public bool IsSelectePushButton
    {
      get {return selectePushButton;}
      // The assigned value is ignored: any assignment, even false, selects this button. It first
      // clears the flag on every sibling KButton under the same parent that is a push button, so
      // only one stays selected in that group.
      set 
      {
        if (this.Parent != null)
        {
          foreach (Control c in this.Parent.Controls)
          {
            KButton b = c as KButton;
            if (b != null && b != this)
            {
              if (b.IsPushButton)
              {
                b.selectePushButton = false;
                b.Refresh();
              }

            }
          }
        }
        selectePushButton = true; 
        this.Refresh();
        // The handler is copied to a local before the null check, so a handler removed between the
        // check and the call cannot cause a null invocation.
        ButtonPushedHandler pushed = ButtonPushed;
        if (pushed != null)
        {
          pushed(this);
        }
      }

    }

    /// <summary>
    /// Only drops the references. Because allImages becomes null, the next OnPaint calls
    /// SliceImages and reloads every image for the current type and scheme.
    /// </summary>
    public void CleanupSkinImages()
    {
      images = null;
      imagesSunken = null;
      imagesActive = null;
      imagesDisabled = null;
      imagesPushed = null;
      imagesUnPushed = null;
      allImages = null;

      imgRound = null;
      imgRoundSunken = null;
      imgRoundActive = null;
      imgRoundDisabled = null;
      imgGlyph = null;
      imgGlyphSunken = null;
      imgGlyphActive = null;
      imgGlyphDisabled = null;
    }

    public ECustomControlType ControlType
    {
      get { return ctrlType; }
      // Clearing allImages makes the next paint slice the skin bitmaps for the new type.
      set { ctrlType = value; allImages = null; }
    }
    
    public ECustomControlColorScheme ColorScheme
    {
      get {return colorScheme;}
      set {colorScheme = value; CleanupSkinImages();}
    }

    /// <summary>
    /// Types in this list are drawn by BuildImageButton as a glyph rather than as a framed button
    /// with text.
    /// </summary>
    private bool IsImageButton
    {
      get{ return (ControlType == ECustomControlType.kZoomInButton ||
                  ControlType == ECustomControlType.kZoomOutButton ||
                  ControlType == ECustomControlType.kUndoButton ||
                  ControlType == ECustomControlType.kRedoButton ||
                  ControlType == ECustomControlType.kUndoSmallButton ||
                  ControlType == ECustomControlType.kRedoSmallButton ||
                  ControlType == ECustomControlType.kCropPan ||
                  ControlType == ECustomControlType.kCropRotate ||
                  ControlType == ECustomControlType.kCropReset ||
                  ControlType == ECustomControlType.kButtonSingleZoomIn ||
                  ControlType == ECustomControlType.kButtonSingleZoomOut ||
                  ControlType == ECustomControlType.kButtonSingleEVMinus ||
                  ControlType == ECustomControlType.kButtonSingleEVPlus ||
                  ControlType == ECustomControlType.kButtonSingleHistogram ||
                  ControlType == ECustomControlType.kHelpButton);
      }
    }

    /// <summary>
    /// Single-image types use one glyph for every state, so SliceImages clones it instead of
    /// slicing four frames.
    /// </summary>
    private bool IsSingleImageButton
    {
      get {
        return (ControlType == ECustomControlType.kButtonSingleZoomIn ||
                    ControlType == ECustomControlType.kButtonSingleZoomOut ||
                    ControlType == ECustomControlType.kButtonSingleEVMinus ||
                    ControlType == ECustomControlType.kButtonSingleEVPlus ||
                    ControlType == ECustomControlType.kButtonSingleHistogram);
      }
    }



    private bool IsRoundedButton
    {
        get{return false;}
    }

		/// <summary>
		/// True only while the button is held down and the pointer is still over it; dragging off
		/// the button shows it raised again.
		/// </summary>
		private bool IsSunken
		{
			get{return (mouseIsDown && mouseIsOver);}
		}

    public event ButtonPushedHandler ButtonPushed;
  #endregion

		public KButton()
      : base()
		{
        SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        // Uses plain double buffering on XP or lower and optimized double buffering otherwise.
        // AllPaintingInWmPaint and ResizeRedraw make every paint, including one after a resize, go
        // through OnPaint.
        if (RegistryAccess.IsXpOrLower)
        {
          SetStyle(ControlStyles.DoubleBuffer, true);
        }
        else
        {
          SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
        }

        SetStyle(ControlStyles.AllPaintingInWmPaint, true);
        ResizeRedraw = true;
    }

    public KButton(ECustomControlType ctrlType)
      : this()
    {
      ControlType = ctrlType;
    }

		/// <summary>
		/// Picks a skin bitmap name and slice border for the current type; later checks override
		/// earlier ones. Disclosure types also load their arrow glyphs, and image-button types load
		/// glyph frames. It then cuts the base bitmap into four state sets and the push face into
		/// two, and records the first slice size in cWidth and cHeight.
		/// </summary>
		private void SliceImages()
		{
      bool bDarkScheme = ColorScheme == ECustomControlColorScheme.kDark;
			// Border size passed to SliceImage. It defaults to 8 and some types lower it to 4 or
			// 1.
			int sBorder = 8;
			string  baseBmpName = "ButtonsAction";

      if (ctrlType == ECustomControlType.kButtonWorkflow)
				baseBmpName = "ButtonsWorkflow";

			if (ctrlType == ECustomControlType.kButtonWorkflowNoPush)
				baseBmpName = "ButtonsWorkflowNoHighlight";

			if (ctrlType == ECustomControlType.kButtonTutorial)
				baseBmpName = "ButtonsTutorial";

			if (ctrlType == ECustomControlType.kButtonDisclosure)
			{
				baseBmpName = "ButtonsDisclosure";
        imgGlyph = ControlImages.GetImage(ControlImages.GetSkinDependentFileName("DisclosureArrow"  , bDarkScheme));
        imgGlyphSunken = ControlImages.GetImage(ControlImages.GetSkinDependentFileName("DisclosureArrowExpanded", bDarkScheme));
        // The sizes are read from separate loads of the same files with -1 and false, and are kept
        // apart from the glyph bitmaps used for drawing.
        glyphSize = ControlImages.GetImage(ControlImages.GetSkinDependentFileName("DisclosureArrow", bDarkScheme), -1, false).Size;
        glyphSunkenSize = ControlImages.GetImage(ControlImages.GetSkinDependentFileName("DisclosureArrowExpanded", bDarkScheme), -1, false).Size;
        sBorder = 4;
      }

      if (ctrlType == ECustomControlType.kButtonSettingsDisclosure)
			{
        baseBmpName = "ButtonsDisclosureSettings";
			  imgGlyph = ControlImages.GetImage(ControlImages.GetSkinDependentFileName("DisclosureDarkArrow", bDarkScheme));
        imgGlyphSunken = ControlImages.GetImage(ControlImages.GetSkinDependentFileName("DisclosureDarkArrowExpanded", bDarkScheme));
        glyphSize = ControlImages.GetImage(ControlImages.GetSkinDependentFileName("DisclosureDarkArrow", bDarkScheme), -1, false).Size;
        glyphSunkenSize = ControlImages.GetImage(ControlImages.GetSkinDependentFileName("DisclosureDarkArrowExpanded", bDarkScheme), -1, false).Size;
        sBorder = 4;
      }

      if (ctrlType == ECustomControlType.kButtonSettings)
			{
				baseBmpName = "ButtonsDisclosureSettings";
        sBorder = 4;
      }

      if (ctrlType == ECustomControlType.kButtonDisclosureAdvanced)
      {
        baseBmpName = "ButtonsDisclosureAdditionalOptions";
        imgGlyph = ControlImages.GetImage(ControlImages.GetSkinDependentFileName("DisclosureArrow", bDarkScheme));
        imgGlyphSunken = ControlImages.GetImage(ControlImages.GetSkinDependentFileName("DisclosureArrowExpanded", bDarkScheme));
        glyphSize = ControlImages.GetImage(ControlImages.GetSkinDependentFileName("DisclosureArrow", bDarkScheme), -1, false).Size;
        glyphSunkenSize = ControlImages.GetImage(ControlImages.GetSkinDependentFileName("DisclosureArrowExpanded", bDarkScheme), -1, false).Size;
        sBorder = 4;
      }

			if (ctrlType == ECustomControlType.kButtonMenu)
				sBorder = 4;

			if (ctrlType == ECustomControlType.kButtonWorkflowProcess)
				baseBmpName = "ButtonsProcess";

			if (ctrlType == ECustomControlType.kButtonWorkflowProcessApply)
				baseBmpName = "ButtonsProcessApply";

			if (ctrlType == ECustomControlType.kButtonWorkflowProcessDark)
				baseBmpName = "ButtonsProcessDark";

			if (ctrlType == ECustomControlType.kButtonWorkflowProcessAdjust)
				baseBmpName = "ButtonsOkPreviewAdjust";

			if (ctrlType == ECustomControlType.kButtonWorkflowProcessOk)
				baseBmpName = "ButtonsOk";

			if (ctrlType == ECustomControlType.kButtonWorkflowProcessCancel)
				baseBmpName = "ButtonsCancel";

			if (ctrlType == ECustomControlType.kButtonWhite)
				baseBmpName = "ButtonsWhite";

			if (ctrlType == ECustomControlType.kButtonFit)
			{
				baseBmpName = "ButtonsFit";
				sBorder = 1;
			}

			if (ctrlType == ECustomControlType.kButtonSplit)
			{
				baseBmpName = "ButtonsSplit";
				sBorder = 1;
			}
      
			if (ctrlType == ECustomControlType.kButtonWorkflowLoadBig)
				baseBmpName = "ButtonsBrowseLoad";

			if (ctrlType == ECustomControlType.kCropApplyButton)
				baseBmpName = "ButtonsApplyCrop";

			if (ctrlType == ECustomControlType.kDeghostPreviewButton)
				baseBmpName = "ButtonsPreviewDeghosting";

      if (ctrlType == ECustomControlType.kButtonWhiteReset)
      	baseBmpName = "ButtonsReset";

			if (ctrlType == ECustomControlType.kButtonWorkflowBrush)
			{
				baseBmpName = "ButtonsBrush";
				sBorder = 1;
			}
      if (ctrlType == ECustomControlType.kButtonPlayer)
      {
        sBorder = 1;
      }

			if (IsImageButton)
			{
				if (IsRoundedButton)
				{
					imgRound = ControlImages.GetImage(ControlImages.GetSkinDependentFileName("ButtonsRound", bDarkScheme), true, 0);
					imgRoundSunken = ControlImages.GetImage(ControlImages.GetSkinDependentFileName("ButtonsRound", bDarkScheme), true, 1);
					imgRoundActive = ControlImages.GetImage(ControlImages.GetSkinDependentFileName("ButtonsRound", bDarkScheme), true, 2);
					imgRoundDisabled = ControlImages.GetImage(ControlImages.GetSkinDependentFileName("ButtonsRound", bDarkScheme), true, 3);
				}

				string sType = null;
				switch (ctrlType)
				{
          case ECustomControlType.kZoomInButton: sType = "ButtonsZoomInGlyph"; break;
					case ECustomControlType.kZoomOutButton: sType = "ButtonsZoomOutGlyph"; break;
					case ECustomControlType.kUndoButton: sType = "ButtonsUndoGlyph"; break;
					case ECustomControlType.kRedoButton: sType = "ButtonsRedoGlyph"; break;
          case ECustomControlType.kUndoSmallButton: sType = "ButtonsUndoSmallGlyph"; break;
          case ECustomControlType.kRedoSmallButton: sType = "ButtonsRedoSmallGlyph"; break;
          case ECustomControlType.kButtonSingleZoomIn: sType = "hdr-zoom-in"; break;
          case ECustomControlType.kButtonSingleZoomOut: sType = "hdr-zoom-out"; break;
          case ECustomControlType.kButtonSingleEVMinus: sType = "ev-minus"; break;
          case ECustomControlType.kButtonSingleEVPlus: sType = "ev-plus"; break;
          case ECustomControlType.kButtonSingleHistogram: sType = "histogram"; break;
          case ECustomControlType.kHelpButton: sType = "mode-help"; break;
          case ECustomControlType.kCropPan: sType = "ButtonsCropPanGlyph"; break;
          case ECustomControlType.kCropRotate: sType = "ButtonsCropRotateGlyph"; break;
          case ECustomControlType.kCropReset: sType = "ButtonsCropResetGlyph"; break;
      }
				// With no matching case sType stays null, but every type that passes IsImageButton
				// has a case here.
				string sGlyphName = ControlImages.GetSkinDependentFileName(sType, bDarkScheme);

        // The histogram glyph is loaded whole; the other glyphs ask GetImage for frame 0 of their
        // strip.
        if (ctrlType == ECustomControlType.kButtonSingleHistogram)
        {
					imgGlyph = ControlImages.GetImage(sGlyphName);
        }
				else
				{
					imgGlyph = ControlImages.GetImage(sGlyphName, true, 0);
				}

        // A multi-state glyph strip stacks four frames, so one frame is a quarter of its height;
        // for example, a 32x128 strip gives 32x32.
        imageButtonSize = ControlImages.GetImage(sGlyphName, -1, false).Size;
			  if (!IsSingleImageButton)
          imageButtonSize = new Size(imageButtonSize.Width, imageButtonSize.Height / 4);

        if (IsSingleImageButton)
        {
          // Single-image buttons clone the one glyph for the sunken, active and disabled states,
          // so all states look the same.
          imgGlyphSunken = (Bitmap)imgGlyph.Clone();
          imgGlyphActive = (Bitmap)imgGlyph.Clone();
          imgGlyphDisabled = (Bitmap)imgGlyph.Clone();
        }
        else
        {

          imgGlyphSunken = ControlImages.GetImage(ControlImages.GetSkinDependentFileName(sType, bDarkScheme), true, 1);
          imgGlyphActive = ControlImages.GetImage(ControlImages.GetSkinDependentFileName(sType, bDarkScheme), true, 2);
          imgGlyphDisabled = ControlImages.GetImage(ControlImages.GetSkinDependentFileName(sType, bDarkScheme), true, 3);
        }
			  
			}

      
            Bitmap baseBmp = ControlImages.GetImage(ControlImages.GetSkinDependentFileName(baseBmpName, bDarkScheme));
            allImages = new Bitmap[4][];

            for (int i = 0; i < 4; i++)
            {
                // Each state slice uses a square cell as wide as the base bitmap. Single-image
                // types take cell 0 for all four states.
                allImages[i] = ControlImages.SliceImage(baseBmp, IsSingleImageButton ? 0 : i, new Size(baseBmp.Width, baseBmp.Width), sBorder);
            }

            images = allImages[0];
            imagesSunken = allImages[1];
            imagesActive = allImages[2];
            imagesDisabled = allImages[3];

						Bitmap baseImgPushed = null;
      // Menu buttons take their pushed and unpushed faces from a fixed strip. Other types use
      // PushButtonFace when it is set, otherwise a default face.
      if (ControlType == ECustomControlType.kButtonMenu)
        baseImgPushed = ControlImages.GetImage(ControlImages.GetSkinDependentFileName("ButtonsLightSmoothing", bDarkScheme));
			else
				baseImgPushed = ControlImages.GetImage(ControlImages.GetSkinDependentFileName((pushButtonFace == null ? "ButtonPush3" : pushButtonFace), bDarkScheme));
      // The push face is split into two equal halves: the top is unpushed and the bottom is
      // pushed.
      imagesUnPushed = ControlImages.SliceImage(baseImgPushed, 0, new Size(baseImgPushed.Width, baseImgPushed.Height / 2), sBorder);
      imagesPushed = ControlImages.SliceImage(baseImgPushed, 1, new Size(baseImgPushed.Width, baseImgPushed.Height / 2), sBorder);
      

			cWidth = images[0].Width;
			cHeight = images[0].Height;
		}


		/// <summary>
		/// Refresh repaints at once, which updates textSize, and the size is then computed from it.
		/// For example, text 60x14 with 8-pixel borders gives 60+10+16 = 86 by 16+14 = 30.
		/// </summary>
		public void SetText(string txt)
		{
			this.Text = txt;
			this.Refresh();

			Size = new Size(textSize.Width + 10 + cWidth * 2, cHeight * 2 + textSize.Height);
			this.Refresh();
		}

		private void InitializeComponent()
		{
			this.Font = new System.Drawing.Font("Tahoma",12f,FontStyle.Bold, GraphicsUnit.Point, ((System.Byte)(0)));
			
		}


		protected override void OnClick(EventArgs e)
		{
			// The toggle flips before base.OnClick, so Click handlers see the new state. Push
			// selection happens after those handlers run.
			if (IsToggleButton)
				IsToggled = !IsToggled;

		
			base.OnClick (e);

			if (IsPushButton)
				IsSelectePushButton = true;

		}

    public bool IsToggled
    {
      get { return isToggled; }
      // Refreshes so the pushed or unpushed face appears at once.
      set { isToggled = value; this.Refresh(); }
    }

    public override Color ForeColor
    {
      get
      {
        return base.ForeColor;
      }
      set
      {
        base.ForeColor = value;
        // Flags the cached bitmap as stale so the next paint redraws the text in the new color.
        redrawingNeeded = true;
      }
    }

    public override System.Drawing.Font Font
    {
      get
      {
        return base.Font;
      }
      set
      {
        base.Font = value;
        // Same as ForeColor: a font change forces the cached bitmap to be rebuilt.
        redrawingNeeded = true;
      }
    }

    public bool IsSkinDependent
    {
      get
      {
          return false;
      }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      // Paints the parent background first so the transparent back color setting shows through the
      // skin.
      this.InvokePaintBackground(this, e);

        
        
      // Slicing is lazy: it happens on the first paint and again after ControlType or ColorScheme
      // clears the images.
      if (allImages == null)
				SliceImages();
      Graphics gr = e.Graphics;
			bool   hasIcon = this.icon != null;
			// Later checks override earlier ones. A push or toggle state replaces the sunken look,
			// and the disabled set wins only when no custom push face is set. Toggle buttons of
			// type kButtonWhite keep the normal and sunken frames.
			Bitmap[] curImgs = images;
	
			if (IsSunken) curImgs = imagesSunken;
      if (isPushButton || ((IsToggleButton) && ControlType != ECustomControlType.kButtonWhite)) curImgs = ((isPushButton && this.IsSelectePushButton) || IsToggled) ? imagesPushed : imagesUnPushed;
			if (!this.Enabled && pushButtonFace == null)curImgs = imagesDisabled;

			textSize = gr.MeasureString(this.Text, this.Font).ToSize();

			// Auto size fits the text plus 10 pixels and a border on each side. Image buttons use
			// one glyph frame scaled by the DPI ratios. An icon widens the size by its own width
			// and makes it at least as tall as the icon plus the top and bottom borders.
			if (autoSize)
			{
        Size s = new Size(textSize.Width + 10 + cWidth * 2, cHeight * 2 + textSize.Height);
        if (IsImageButton)
        {
          s = imageButtonSize;
          s = new Size((int)(s.Width * GraphicsUtils.DpiRatioX), (int)(s.Height * GraphicsUtils.DpiRatioY));
        }

        if (hasIcon)
				{
					Size = new Size(s.Width + this.icon.Width,
            Math.Max(cHeight * 2 + this.icon.Height, s.Height));
				}
				else
				{
					Size = s;
				}
			}
			// The text area is the control size minus the borders, never narrower than the text;
			// for example, width 100, border 8 and text 60 give max(84, 60) = 84.
			int width  = Math.Max(this.Width - 2 * cWidth, textSize.Width);
			int height = this.Height - 2 * cHeight;

			if (IsImageButton) 
			{
				BuildImageButton(gr);
        // Clearing prevBmp makes the next framed paint rebuild its cached bitmap.
        prevBmp = null;

				return;
			}

      Form f = this.FindForm();
			Brush brushF;
      // Picks the text brush by how bright the form is: above 0.5 brightness, or with no form, the
      // light-background colors apply; otherwise the dark-background colors.
      if ((f == null || f.BackColor.GetBrightness() > 0.5f))
			{
				brushF = this.Enabled ? 
            ((ControlType == ECustomControlType.kButtonDisclosure ||
            ControlType == ECustomControlType.kButtonDisclosureAdvanced||
            ControlType == ECustomControlType.kButtonWorkflow || 
            ControlType == ECustomControlType.kButtonWorkflowProcessDark)
				    ?
          new SolidBrush(this.ForeColor)
            :
				  ControlImages.DefaultFontBrush)
				  :
					(ControlType == ECustomControlType.kButtonWorkflowProcess || ControlType == ECustomControlType.kButtonTutorial) ?
					Brushes.DarkGray
					:
					Brushes.Gray;

			}
			else
			{
				if (this.Enabled)
				{

					if (ControlType == ECustomControlType.kButtonWorkflow || ControlType == ECustomControlType.kButtonWorkflowCancel ||
						ControlType == ECustomControlType.kButtonMenu ||  ControlType == ECustomControlType.kButtonWhiteReset)
						brushF = new SolidBrush(QuarevelConstants.ColorForeLightActionButtons);
					else if (ControlType == ECustomControlType.kButtonTutorial)
						brushF = new SolidBrush(QuarevelConstants.ColorForeLightActionButtons);
					else if (ControlType == ECustomControlType.kButtonWorkflowLoadBig || ControlType == ECustomControlType.kCropApplyButton)
						brushF = new SolidBrush(QuarevelConstants.ColorForeLight3);
          else if (ControlType == ECustomControlType.kButtonSettingsDisclosure || ControlType == ECustomControlType.kButtonSettings || ControlType == ECustomControlType.kButtonDisclosure || ControlType == ECustomControlType.kButtonDisclosureAdvanced)
            brushF = new SolidBrush(Color.FromArgb(0xE6, 0xE6, 0xE6));
            else
						brushF = new SolidBrush(QuarevelConstants.ColorForeDark);
				}
				else
				{
					brushF = Brushes.Gray;
					if (ControlType == ECustomControlType.kButtonWorkflow || ControlType == ECustomControlType.kButtonWorkflowCancel ||
						ControlType == ECustomControlType.kButtonMenu )
						brushF = new SolidBrush(QuarevelConstants.ColorForeDarkDisabled);
					else if (ControlType == ECustomControlType.kButtonTutorial)
						brushF = new SolidBrush(QuarevelConstants.ColorForeLightActionButtons);
				}
			}

			if (ControlType == ECustomControlType.kButtonSettingsDisclosure || ControlType == ECustomControlType.kButtonSettings)
			{
				DisposeTextBrush(brushF);
				brushF = new SolidBrush(this.ForeColor);
			}

			if (ControlType == ECustomControlType.kButtonSettingsDisclosure || ControlType == ECustomControlType.kButtonSettings)
			{
				brushF.Dispose();
				brushF = new SolidBrush(QuarevelConstants.ColorForeLight);
			}
			// When the parent's back color is not fully opaque and the button is disabled, the
			// text is drawn straight onto the screen on every paint instead of into the cached
			// bitmap. This line reads Parent, so painting assumes the button has a parent.
			bool isForceRedraw = this.Parent.BackColor.A != 255 && !this.Enabled;


			Bitmap btn = ControlImages.BuildJoinedControl(curImgs, Size, false);
			// The frame bitmap is compared by reference. The cache is rebuilt when that bitmap,
			// the text or the redrawingNeeded flag changes.
			if (btn != prevBmp || this.Text != prevText || redrawingNeeded)
			{
				if (bmp != null)
				{
                    bmp.Dispose();
                    bmp = null;
                }

				bmp = new Bitmap(Size.Width, Size.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                using (Graphics g =Graphics.FromImage(bmp))
                {
                    g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;

                    // The cached bitmap is filled with the parent's back color before the frame is
                    // drawn, so it does not show through as transparent.
                    g.Clear(Parent.BackColor);

					// Flat buttons skip the frame and show only the arrow, icon and text on the
					// parent color.
					if (!IsFlatButton)
					{
						g.DrawImage(btn, 0, 0);
					}

                    if (ControlType == ECustomControlType.kButtonDisclosure
                        || ControlType == ECustomControlType.kButtonDisclosureAdvanced
                        || ControlType == ECustomControlType.kButtonSettingsDisclosure)
                    {

                        // Works on a copy of the stored glyph, so the lighting change below alters
                        // only this throwaway copy, which is disposed after drawing.
                        Bitmap arrowBmp = new Bitmap((this.IsExpanded) ? imgGlyphSunken : imgGlyph);
                        Size glSize = IsExpanded ? glyphSunkenSize : glyphSize;
                        // Centers the arrow vertically; for example, a height of 30 and a 10-pixel
                        // arrow at ratio 1 give top = 10. The height is scaled by DpiRatioX, not
                        // DpiRatioY.
                        int top = (Height - (int)(glSize.Height * GraphicsUtils.DpiRatioX)) / 2;
                        if (GraphicsUtils.DpiRatioX > 1 && ControlType == ECustomControlType.kButtonSettingsDisclosure)
                        {
                          top += 2;
                        }
                        Rectangle rt = new Rectangle(top, top, (int)(glSize.Width * GraphicsUtils.DpiRatioX), (int)(glSize.Height * GraphicsUtils.DpiRatioX));
                        if (ControlImages.IsDark(this))
                        {
                            ControlImages.ChangeLightLevel(arrowBmp, .9f);
                        }
                        else if (!ControlImages.IsDark(this) && IsFlatButton)
                        {
													ControlImages.ChangeLightLevel(arrowBmp, .3f);
                        }

                        int offset = ControlType == ECustomControlType.kButtonDisclosure || ControlType == ECustomControlType.kButtonDisclosureAdvanced ? 24 : 16;
                        offset = (int)(offset * GraphicsUtils.DpiRatioX);
                     // Puts the arrow left of the centered text by a DPI-scaled offset; for
                     // example, width 200, text width 100 and offset 24 give x = 26. The left edge
                     // set from top above is replaced here.
                     rt.Location = new Point((this.Width - textSize.Width) / 2 - offset, rt.Top);
                        g.DrawImage(arrowBmp, rt, new Rectangle(new Point(), arrowBmp.Size), GraphicsUnit.Pixel);
                        arrowBmp.Dispose();
                    }


                    StringFormat strFrm = new StringFormat();
                    strFrm.Alignment = StringAlignment.Center;
                    strFrm.LineAlignment = StringAlignment.Center;

                    // This inset rectangle positions the icon and shifts it by 2 pixels while
                    // sunken; the text itself is centered in the full client area below.
                    RectangleF btnRect = new RectangleF(cWidth, cHeight, width, height); 
                    if (IsSunken)
                        btnRect.Offset(2, 2);

                    if (hasIcon)
                        g.DrawImage(icon, btnRect.X, btnRect.Y);

					if (!isForceRedraw)
					{
						btnRect = this.ClientRectangle;
            if (ControlType == ECustomControlType.kButtonMenu)
							btnRect.Offset(0, -1);
            
            g.DrawString(this.Text, Font, brushF, btnRect, strFrm);

            // The stale flag is cleared only when the text went into the cache; in the
            // force-redraw case it is cleared after the direct draw below.
            redrawingNeeded = false;
					}
					prevBmp  = btn;
					prevText = Text;
                    strFrm.Dispose();
                    g.Dispose();

				}
            }


            gr.DrawImage(this.bmp, 0, 0);

				// In the force-redraw case the text goes over the cached bitmap on each paint,
				// shifted by 1 pixel while sunken.
				if (isForceRedraw)
				{
					StringFormat strFrm1 = new StringFormat();
					strFrm1.Alignment = StringAlignment.Center;
					strFrm1.LineAlignment = StringAlignment.Center;
				RectangleF btnRect1   = this.ClientRectangle;
	            if (IsSunken)
		            btnRect1.Offset(1, 1);
        
					gr.DrawString(this.Text, this.Font, brushF, btnRect1, strFrm1);
					strFrm1.Dispose();

                    redrawingNeeded = false;
				}
				DisposeTextBrush(brushF);
      }

		/// <summary>
		/// Disposes a text brush made for one paint. The shared brushes are left alone.
		/// </summary>
		private static void DisposeTextBrush(Brush brush)
		{
			// Shared brushes are matched by reference and skipped; brushes made for this paint are
			// disposed.
			if (brush != ControlImages.DefaultFontBrush && brush != Brushes.Gray && brush != Brushes.DarkGray)
				brush.Dispose();
		}

		/// <summary>
		/// Centers the measured text, wrapped at the control width, within the given rectangle; for
		/// example, a 100-wide rectangle and 60-wide text give x = 20.
		/// </summary>
		private RectangleF  CalculateTextCenterRectangle(Graphics g, RectangleF btnRect)
		{
			SizeF size = g.MeasureString(this.Text, this.Font, this.Width);

			return new RectangleF((btnRect.Width - size.Width) / 2f, (btnRect.Height - size.Height) / 2f, size.Width, size.Height);
		}

		private void BuildImageButton(Graphics g)
		{
			// State images take priority in increasing order: focus, then sunken, then disabled.
			// When the base bitmap is null the glyph is drawn at the origin and stretched to the
			// control size.
			Bitmap baseBmp  = imgRound;
			Bitmap glyphBmp = imgGlyph;

			if (this.Focused)
			{
				baseBmp = imgRoundActive;
				glyphBmp = imgGlyphActive;
			}
			if (IsSunken)
			{
				baseBmp  = imgRoundSunken;
				glyphBmp = imgGlyphSunken;
			}

			if (!this.Enabled)
			{
				baseBmp  = imgRoundDisabled;
				glyphBmp = imgGlyphDisabled;
			}


            // With a base bitmap, the glyph is centered on it, offset by half the size difference.
            Point gOrg = baseBmp != null ?
				new Point((baseBmp.Width  - glyphBmp.Width) / 2, (baseBmp.Height - glyphBmp.Height) / 2)
				:
				new Point(0, 0);

			if (baseBmp != null)
                g.DrawImage(baseBmp, new Rectangle(new Point(0, 0), baseBmp.Size));
			if (glyphBmp != null)
                g.DrawImage(glyphBmp, new Rectangle(gOrg, this.Size));
    }

    protected override void OnEnabledChanged(EventArgs e)
    {
      base.OnEnabledChanged(e);
      this.Refresh();
    }

		protected override void OnMouseDown(MouseEventArgs e)
		{
      // Settings buttons skip mouse down and up entirely, so they never show the sunken look and
      // the base mouse handling is not run.
      if (ControlType == ECustomControlType.kButtonSettings)
        return;
			base.OnMouseDown(e);
			mouseIsDown = true;
            isMousePressed = true;
            this.Refresh();
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
      if (ControlType == ECustomControlType.kButtonSettings)
        return;
      base.OnMouseUp(e);
			mouseIsDown = false;
            isMousePressed = false;
            this.Refresh();
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter(e);
			mouseIsOver = true;
            this.Refresh();
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			mouseIsOver = false;
            this.Refresh();
		}

    protected override void Dispose(bool disposing)
    {
      // Releases the cached bitmap after base disposal and clears both cache references.
      base.Dispose(disposing);
      if (bmp != null)
        bmp.Dispose();

      bmp = null;
      prevBmp = null;
    }

	private System.Drawing.Image GetCurrentIconImage()
	{
		// Prefers the Image property. Otherwise it returns the ImageList entry at ImageIndex when
		// the list has any images, and null when neither is set.
		if (this.Image != null || (this.ImageList != null && this.ImageList.Images != null && this.ImageList.Images.Count > 0)) 
		{
			if (this.Image != null) 
			{
				return this.Image;
			}
			return this.ImageList.Images[this.ImageIndex];
		}
		return null;
	}
 
	public Bitmap Icon
	{
		get{return this.icon;}
		set{this.icon = value;}
	}
    /// <summary>
    /// Paint cache: bmp holds the last composed button, while prevBmp and prevText record what it
    /// was built from. redrawingNeeded forces the next paint to rebuild it.
    /// </summary>
    protected string prevText;
    protected Bitmap prevBmp;
    protected Bitmap bmp;
    protected bool redrawingNeeded;

    public delegate void ButtonPushedHandler(object sender);
  }
}
