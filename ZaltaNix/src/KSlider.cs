/*
 * A Windows Forms slider that holds a float between MinValue and MaxValue and paints a trail,
 * optional scale marks, a cursor image, a label and the value text. Mouse clicks, drags, touch
 * pans, the wheel and arrow keys all write curValue directly. They raise SliderValueChanging while
 * the value moves and SliderValueChanged when a gesture ends. Each paint rebuilds the geometry:
 * GetSliderImage sets outerRect, then calls InitSlider, which derives the step count, the pixels
 * per step and the cursor rectangle. Hit tests read that geometry, so it is current only after a
 * paint. A child text box, made on the first paint, lets the value be typed after a click on the
 * value text or Space.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Quarevel.Misc;
using Quarevel.Utils;
using ZaltaNix.Win32;

namespace ZaltaNix
{
	/// <summary>
	/// Slider control with a trail, an optional scale, a label and an editable value text.
	/// </summary>
	public class KSlider : Control, INotifyPropertyChanged
	{
        #region members
        //--------------------------
        // control member vars
        //--------------------------
		private Container components;
		private bool realTimeSlider = false;
		private bool enableSmooth = true;
        /// <summary>
        /// Wraps the window procedure: WndProc passes each message here first, and pan gestures
        /// arrive through TouchPan in TouchPanned.
        /// </summary>
        TouchSupport touchSupport;

        //--------------------------
        // images
        //--------------------------
        private Bitmap imageLeft;
        private Bitmap imageRight;
        private Bitmap imageTrail;
        private Bitmap imageTrailSmall;
        private Bitmap imageCursor;
        private Bitmap imageCursorActive;
        private Bitmap imageCursorDisabled;
        private Bitmap imageCursorPressed;
        private Bitmap imageSmallCursor;
        private Bitmap imageSmallCursorActive;
        private Bitmap imageSmallCursorDisabled;
        private Bitmap imageSmallCursorPressed;
        /// <summary>
        /// Height of one frame of the four-frame cursor strip in unscaled pixels; the layout
        /// multiplies it by DpiRatioX.
        /// </summary>
        private Size imageCursorSize;
        private Size imageSmallCursorSize;
        private Size trailImageSize;
        private Size trailSmallImageSize;

        //----------------------------
        private int spacing_between_text_and_slider = 4;
        private int textHeight = 15;

        //-----------------------------------
        private float maxValue = 1.0f;
        /// <summary>
        /// Step for arrow keys and wheel notches, and the unit of valueRange; InitSlider and
        /// CalcCursorRectangle divide by it, so it must be above zero.
        /// </summary>
        private float smallValue = 0.01f;
        /// <summary>
        /// Step used instead of smallValue while Shift is held, for arrow keys and the wheel.
        /// </summary>
        private float bigValue = 0.10f;
		
        //--------------------------------
        private float curValue = 0.4f;
        private bool useDef = true;
        private Color textBoxValueBackColor = Color.FromArgb(236, 236, 236);

        //-----------------------------
        private Bitmap[] trailImages;
        private Bitmap[] trailImagesDisabled;
        private Bitmap[] trailImagesSmall;
        private Bitmap[] trailImagesDisabledSmall;
        private Bitmap imageGraduationBig;
        private Bitmap imageGraduationSmall;
        private Bitmap imageGraduationBigDisabled;
        private Bitmap imageGraduationSmallDisabled;
        private Bitmap imageSmallGraduationBig;
        private Bitmap imageSmallGraduationSmall;
        private Bitmap imageSmallGraduationBigDisabled;
        private Bitmap imageSmallGraduationSmallDisabled;
        enum EClickRegion
        {
            None,
            LeftSlider,
            RightSlider,
            Cursor,
            LeftTrail,
            RightTrail,
            TextVal,
            TextLabel
        };

        //----------------------------------------
        public enum ESliderSize
        {
            Small,
            Normal
        };

        //--------------------------------------
        private Rectangle rectLeft;
        private Rectangle rectRight;
        private Rectangle rectCursor;
        /// <summary>
        /// Region under the pointer at MouseDown; MouseUp acts only if the release lands in the
        /// same region, and resets it to None.
        /// </summary>
        private EClickRegion clickRegion;
        /// <summary>
        /// Set at MouseUp when a click completes on the cursor or label, read by OnDoubleClick to
        /// decide whether to reset the value, then cleared.
        /// </summary>
        private EClickRegion clickRegion2xClick;
        private bool showScale = false;
        private bool showText = false;
        private bool isSmall = false;
        /// <summary>
        /// Set when a double click reset the value, so the MouseUp that follows the DoubleClick
        /// event returns without acting on the click.
        /// </summary>
        private bool isDoubleClicked = false;
        private bool inDragMode = false;
        private bool inWheelMode = false;
        /// <summary>
        /// startWheelValue is the value before the current wheel run; Changed fires at the end of
        /// the run only if curValue differs from it.
        /// </summary>
        private float startDragValue, startWheelValue;
        private int dragOffset;
        private bool inKeyPress = false;
        /// <summary>
        /// Value at the start of a held-arrow run; OnKeyUp raises SliderValueChanged only if
        /// curValue moved away from it.
        /// </summary>
        private float keyPressValue;
        private int trailWidth = 0;

        /// <summary>
        /// Number of smallValue steps between minValue and maxValue, e.g. 0..1 with 0.01 gives 100.
        /// </summary>
        private int valueRange;
        private int cursorPosition;
        /// <summary>
        /// Pixels the cursor moves per smallValue step, set by InitSlider.
        /// </summary>
        private float cursorPixInc;

        //---------------------------------
        private Font textFont;
        private const string TextFontType = "Tahoma";
        private const GraphicsUnit TextFontUnit = GraphicsUnit.Point;
        private const FontStyle TextFontWeigth = FontStyle.Regular;
        private const float TextFontSize = 8.6f;

        private const FontStyle TextFontWeigthSelected = FontStyle.Regular;
        private const float TextFontSizeSelected = 8.6f;
        private StringFormat textFormat;

        private const int SliderOffsetHeight = 2;

        //-------------------------------
        private float minValue = 0.0f;
        private float defValue;
        
        /// <summary>
        /// Set by DrawText on each paint with ShowText; InitSlider sizes the new value box from it.
        /// </summary>
        private Rectangle rectLastValueText;
        private KTextSliderControl txtVal;
        private bool isFloatSlider;
        private const int TrailDeltaWidth = 6;
        private Rectangle outerRect; // rectangle bounding the trail images
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="KSlider"/> class.
        /// </summary>
        public KSlider()
		{
            InitializeComponent();
            
            // The helper gets the base window procedure; WndProc below offers every message to it
            // before base handling.
            touchSupport = new TouchSupport(this, base.WndProc);
            touchSupport.TouchPan += TouchPanned;

            // The work of the following line should be done in Windows.Forms.Control
            // constructor. However, setting the Transparent color when not in design
            // mode causes error to be thrown.
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            BackColor = Color.Transparent;
            //-----------------
            // load font
            //-----------------
            textFont = new Font(TextFontType, TextFontSize, TextFontWeigth, TextFontUnit);
            textFormat = new StringFormat(StringFormatFlags.DirectionRightToLeft);

            // Becomes the cursor frame height below, which sets the initial control height.
            int bmpHeight = 0;

            //-----------
            // load images
            //-----------
            // sides
            imageRight = new Bitmap(CursorWidth, CursorWidth);
            imageLeft = new Bitmap(CursorWidth, CursorWidth);

            //---------------
            // cursor
            //---------------
            Size individualImageSize1 = ControlImages.GetImage("SliderButtons", -1, false).Size;
            // One frame is a quarter of the strip height, because the strip stacks four cursor
            // states that are cut out below with indexes 0 to 3.
            imageCursorSize = new Size(individualImageSize1.Width, individualImageSize1.Height / 4);

            Size allImagesSize1 = ControlImages.GetImage("SliderButtons").Size;
            Size sizeOfEachImage1 = new Size(allImagesSize1.Width, allImagesSize1.Height / 4);
            imageCursor = ControlImages.GetImage("SliderButtons", true, 0, sizeOfEachImage1);
            imageCursorActive = ControlImages.GetImage("SliderButtons", true, 1, sizeOfEachImage1);
            imageCursorPressed = ControlImages.GetImage("SliderButtons", true, 2, sizeOfEachImage1);
            imageCursorDisabled = ControlImages.GetImage("SliderButtons", true, 3, sizeOfEachImage1);

            //-----------------------
            // small cursor
            //-----------------------
            Size individualImageSize2 = ControlImages.GetImage("SliderButtonsSmall", -1, false).Size;
            imageSmallCursorSize = new Size(individualImageSize2.Width, individualImageSize2.Height / 4);

            Size allImagesSize2 = ControlImages.GetImage("SliderButtonsSmall").Size;
            Size sizeOfEachImage2 = new Size(allImagesSize2.Width, allImagesSize2.Height / 4);
            imageSmallCursor = ControlImages.GetImage("SliderButtonsSmall", true, 0, sizeOfEachImage2);
            imageSmallCursorActive = ControlImages.GetImage("SliderButtonsSmall", true, 1, sizeOfEachImage2);
            imageSmallCursorPressed = ControlImages.GetImage("SliderButtonsSmall", true, 2, sizeOfEachImage2);
            imageSmallCursorDisabled = ControlImages.GetImage("SliderButtonsSmall", true, 3, sizeOfEachImage2);

            //------------------------
            // big trailing image
            //-------------------------
            imageTrail = ControlImages.GetImage("SliderBox");

            //--------------------
            // slicing
            //--------------------
            Padding padding = new Padding(1, 3, 5, 3);
            Size sizeOfEachImage3 = new Size(8,8);
            // Rounds DpiRatioX up to a whole factor from 1 to 4, e.g. 1.25 gives 2, 2.5 gives 3
            // and 3.5 gives 4; GetSliderImage repeats this rule and both must stay in step.
            int scale = 1;
            if (GraphicsUtils.DpiRatioX > 1)
            {
                if (GraphicsUtils.DpiRatioX <= 2)
                    scale = 2;
                else if (GraphicsUtils.DpiRatioX <= 3)
                    scale = 3;
                else
                    scale = 4;
            }
            if (scale > 1)
            {
                // scale rects and paddings
                sizeOfEachImage3.Width *= scale;
                sizeOfEachImage3.Height *= scale;
                padding = new Padding(padding.Left * scale, padding.Top * scale, padding.Right * scale, padding.Bottom * scale);
            }
            trailImageSize = sizeOfEachImage3;
            // Frame 0 of the trail strip is the enabled trail and frame 1 the disabled one; frames
            // 2 to 5 are the big and small scale marks, enabled then disabled.
            trailImages = ControlImages.SliceImage(imageTrail, true, 0, sizeOfEachImage3, padding);
            trailImagesDisabled = ControlImages.SliceImage(imageTrail, true, 1, sizeOfEachImage3, padding);
            imageGraduationBig = ControlImages.GetImage("SliderBox", true, 2, sizeOfEachImage3);
            imageGraduationBigDisabled = ControlImages.GetImage("SliderBox", true, 3, sizeOfEachImage3);
            imageGraduationSmall = ControlImages.GetImage("SliderBox", true, 4, sizeOfEachImage3);
            imageGraduationSmallDisabled = ControlImages.GetImage("SliderBox", true, 5, sizeOfEachImage3);

            // small
            Size sizeOfEachImage4 = new Size(6, 6);
            Padding padding2 = new Padding(1, 2, 4, 2);
            if (scale > 1)
            {
                // scale rects and paddings
                sizeOfEachImage4.Width *= scale;
                sizeOfEachImage4.Height *= scale;
                padding2 = new Padding(padding2.Left * scale, padding2.Top * scale, padding2.Right * scale, padding2.Bottom * scale);
            }
            trailSmallImageSize = sizeOfEachImage4;
            imageTrailSmall = ControlImages.GetImage("SliderBoxSmall");
            trailImagesSmall = ControlImages.SliceImage(imageTrailSmall, true, 0, sizeOfEachImage4, padding2);
            trailImagesDisabledSmall = ControlImages.SliceImage(imageTrailSmall, true, 1, sizeOfEachImage4, padding2);
            imageSmallGraduationBig = ControlImages.GetImage("SliderBoxSmall", true, 2, sizeOfEachImage4);
            imageSmallGraduationBigDisabled = ControlImages.GetImage("SliderBoxSmall", true, 3, sizeOfEachImage4);
            imageSmallGraduationSmall = ControlImages.GetImage("SliderBoxSmall", true, 4, sizeOfEachImage4);
            imageSmallGraduationSmallDisabled = ControlImages.GetImage("SliderBoxSmall", true, 5, sizeOfEachImage4);

            //---------
            // sizes / rects
            //---------
            
            if( imageCursorSize.Height > bmpHeight )
                bmpHeight = imageCursorSize.Height;

            // Width 200 and a height of the cursor frame plus 5 pixels; Height overrides the
            // height just set by Size.
            Size = new Size(200, bmpHeight);
            Height = bmpHeight + 5;

            rectLeft = new Rectangle(new Point(0, 0), imageLeft.Size);
            // rectRight is rebuilt at each paint from outerRect, and both rectangles get their Y
            // from OnPaint.
            rectRight = new Rectangle(new Point(Size.Width - imageRight.Width, 0), imageRight.Size);
            // At 96 DPI a 200 pixel wide control gives 200 - 13 = 187; OnResize keeps this in step
            // with the width.
            trailWidth = this.Size.Width - CursorWidth;
            //
            // event handlers
            //
            SliderValueChanging += this.ValueChange;
            SliderValueChanged += this.ValueChange;
            EnabledChanged += ControlEnabledChanged;
            LabelFunction = DefaultLabelFunction;

            // Runs every 20 ms only while the pointer is over the control (started in
            // OnMouseEnter, stopped in OnMouseLeave), to catch Ctrl pressed after the pointer
            // entered.
            activationTimer = new System.Windows.Forms.Timer();
            activationTimer.Interval = 20;
            activationTimer.Tick += new System.EventHandler(ActivationTimerTick);
		}
		
		void ActivationTimerTick(object sender, EventArgs e)
		{
			// Once hover activation has happened nothing more is polled until it is cleared by
			// mouse leave, Ctrl release or lost focus.
			if( sliderActivatedByHovering == true )
				return;
			// determine the current mouse coordinates 
			// relative to this control
	        Point P = this.PointToClient(Control.MousePosition);
		
	        // determine whether the CTRL key is also held
			if (ModifierKeys == Keys.Control)
			{
				
				// determine whether the mouse is near this
		        // control; if so, update the spin cursor
		        if ( ClientRectangle.Contains(P) && !this.Focused)
		        {
		        	this.Focus();
		            // Hover activation makes OnMouseWheel require Ctrl and makes OnKeyUp drop
		            // focus when Ctrl is released.
		            sliderActivatedByHovering = true;
		            ctrlKeyDown = true;
		        }
			}
		}
		
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // trailWidth feeds the trail rectangle, the step size and the drag mapping, so it must
            // follow each resize before the next paint.
            trailWidth = this.Size.Width - CursorWidth;
        }

		/// <summary>
		/// Function initializes the control, setting the visual lenghts
		/// required
		/// </summary>
		public void InitSlider()
		{
			// Example: 0..1 with SmallValue 0.01 gives 100 steps. MaxValue must exceed MinValue,
			// because a zero range puts a zero divisor in the next line.
			valueRange = (int)Math.Round((maxValue-minValue)/smallValue);
            // At 96 DPI with width 200: trailWidth 187, outerRect width 189 so the margin is 11,
            // giving (187 - 11 + 4) / 100 = 1.8 pixels per step. outerRect must already be set,
            // which is why GetSliderImage sets it before calling here.
            cursorPixInc = (float)(trailWidth - (Width - outerRect.Width) + (int)(4 * GraphicsUtils.DpiRatioX))/(float)valueRange; // Cursor movement increment
		
			CalcCursorRectangle(); // And calculate its dimensions
			
            // Each paint runs this; the value box is made at the first one only.
            if (txtVal != null)
                return;
            txtVal = new KTextSliderControl(this);

            txtVal.Font = textFont;
            
            // Placed 50 scaled pixels from the right edge at text height; EditValue moves and
            // sizes it again before showing it.
            txtVal.Location = new System.Drawing.Point(Width - (int)(50 * GraphicsUtils.DpiRatioX), (int)(this.TextHeight * GraphicsUtils.DpiRatioX));
            // DrawText sets rectLastValueText, and OnPaint runs it before GetSliderImage calls
            // this method. The box size therefore follows the first value text, and stays empty
            // without ShowText; EditValue sizes it again.
            txtVal.Size = rectLastValueText.Size;
            txtVal.Visible = false;
            txtVal.Parent = this;
            // Losing focus records this slider in lastEditedSlider, which ControlGotFocus reads to
            // continue editing in another slider.
            txtVal.LostFocus += new EventHandler(ValueTextLostFocus);
            txtVal.BorderStyle = BorderStyle.FixedSingle;

            // The back colour is copied only here, so TextBoxValueBackColor changes after the
            // first paint do not reach the box.
            txtVal.BackColor = TextBoxValueBackColor;

            txtVal.AcceptsReturn = false;
            this.Controls.Add(txtVal);
            txtVal.CausesValidation = true;
        }

        /// <summary>
        /// stop our timer object created in the constructor
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
			// Stopped even when disposing is false, so no tick reaches a disposed control.
			activationTimer.Stop(); // regardless of our design mode state
			//---------------------
			if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
			//---------------------
            base.Dispose(disposing);
        }

        /// <summary>
        /// Determines whether the specified coordinate is in the Trail area, left
        /// to the slider.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <returns>
        /// 	<c>true</c> if the specified coordinate is in the Trail area, left
        /// to the slider; otherwise, <c>false</c>.
        /// </returns>
        private bool IsLeftTrail(int x, int y)
        {
            // Spans from the left edge, at the Y set in OnPaint, to the cursor's X, e.g. 0 to 74
            // for a cursor at 75, with the cursor's height.
            Point leftTrailLoc = new Point(rectLeft.X, rectLeft.Y);
            Size leftTrailSize = new Size(rectCursor.X, rectCursor.Height);
            Rectangle leftTrailRect = new Rectangle(leftTrailLoc, leftTrailSize);
            return leftTrailRect.Contains(x, y);
        }

        /// <summary>
        /// Determines whether the specified coordinate is in the right side Trail
        /// area, right of the slider.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <returns>
        /// 	<c>true</c> if the specified coordinate is in the right side Trail
        /// area, right of the slider; otherwise, <c>false</c>.
        /// </returns>
        private bool IsRightTrail(int x, int y)
        {
            // determine value text region
            Point rightTrailLoc = new Point(rectCursor.X + rectCursor.Width, rectRight.Y);
            // Starts at the cursor's right edge and reaches toward rectRight, whose X is the outer
            // trail width after a paint.
            Size rightTrailSize = new Size(rectRight.X - rectCursor.X - rectCursor.Width/2, rectCursor.Height);
            Rectangle rightTrailRect = new Rectangle(rightTrailLoc, rightTrailSize);
            return rightTrailRect.Contains(x, y);
        }

        /// <summary>
        /// Determines whether the specified coordinate is in value text area.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <returns>
        /// 	<c>true</c> if the specified coordinate is in value text area; otherwise, <c>false</c>.
        /// </returns>
        private bool IsTextValue(int x, int y)
        {
            string sz = LabelFunction(curValue);

            int textWidth = 100;
            // determine value text region
            Point rectLastValueLoc = new Point(Width - textWidth - rectRight.Width / 2, 0);
            Size rectLastValueSize = new Size(textWidth, rectRight.Y);
            Rectangle rect = new Rectangle(rectLastValueLoc, rectLastValueSize);
            return rect.Contains(x, y);
        }

        /// <summary>
        /// Determines the click region, specified by the given coordinate.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <returns></returns>
        private EClickRegion DetermineRegion(int x, int y)
        {
            // The trails are tested before the cursor, so where the enlarged cursor grab area
            // overlaps a trail rectangle the click counts as a trail click.
            if (IsLeftTrail(x, y))
                return EClickRegion.LeftTrail;

            if (IsRightTrail(x, y))
                return EClickRegion.RightTrail;

            if (CursorExpandedRect.Contains(x, y))
                return EClickRegion.Cursor;

            if (IsTextValue(x, y))
                return EClickRegion.TextVal;

            // Any point left over above the scaled text height counts as the label, which a double
            // click can use to reset the value.
            if (y < (int)(TextHeight * GraphicsUtils.DpiRatioX))
                return EClickRegion.TextLabel;
            
            return EClickRegion.None;
		}

        public int TextHeight
        {
            get
            {
                return textHeight;
            }
            set
            {
                textHeight = value;
            }
        }

        public int SliderHeight
        {
            get
            {
                // 17 pixels at 96 DPI; it is the height of the off-screen slider bitmap and the
                // bottom used to place the cursor.
                return (int)(17 * GraphicsUtils.DpiRatioX);
            }
        }

        public bool RealTime
        {
            get
            {
                return realTimeSlider;
            }
            set
            {
                realTimeSlider = value;
            }
        }

        public bool DisableForSmoothing
        {
            get
            {
                return enableSmooth;
            }
            set
            {
                enableSmooth = value;
            }
        }

        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                base.Text = value;
                // Repaints at once so the new label shows.
                Refresh();
            }
        }

        public int SpacingBetweenTextAndSlider
        {
            get
            {
                return spacing_between_text_and_slider;
            }
            set
            {
                spacing_between_text_and_slider = value;
            }
        }
        #region Events
        public event SliderValueHandler SliderValueChanged;
		
		public event SliderValueHandler SliderValueChanging;
        #endregion
        public ESliderSize SliderSize
		{
			get 
			{
                if( !isSmall )
                    return ESliderSize.Normal;
				else
                    return ESliderSize.Small;
			}
			set 
			{
                // Only stored; GetSliderImage and the mouse handlers read the flag to choose small
                // images and sizes.
                isSmall = value == ESliderSize.Small ? true : false;
			}
		}

        public Color TextBoxValueBackColor
        {
            get { return textBoxValueBackColor; }
            set { textBoxValueBackColor = value; }
        }

        [Category("Behavior")]
        public float CurrentValue
		{
			get 
			{
				return curValue;
			}

			set 
			{
				// Out-of-range values are dropped silently with no event, yet the control still
				// repaints; no change event is raised even for accepted values.
				if(value >= minValue && value <= maxValue)
					curValue = value;
				this.Refresh();
			}
		}

		[Category("Behavior")]
		public float DefaultValue
		{
			get 
			{
				return defValue;
			}

			set 
			{
				// Checked against the bounds as they are now, so set MinValue and MaxValue first.
				if(value >= minValue && value <= maxValue)
					defValue = value;
			}
		}

		[Category("Behavior")]
		public bool DoubleClickResetsValue
		{
			get 
			{
				return useDef;
			}

			set 
			{
				useDef = value;
			}
		}

		[Category("Behavior")]
		public float MinValue
		{
			get 
			{
				return minValue;
			}

			set 
			{
				// Not checked against MaxValue or the current value; the geometry follows on the
				// next paint.
				minValue = value;
			}
		}

		[Category("Behavior")]
		public float MaxValue
		{
			get 
			{
				return maxValue;
			}

			set 
			{
				maxValue = value;
			}
		}

		[Category("Behavior")]
		public float SmallValue
		{
			get 
			{
				return smallValue;
			}

			set 
			{
				// Also sets the rounding of trail clicks in OnMouseUp, through its count of
				// decimals.
				smallValue = value;
			}
		}

		[Category("Behavior")]
		public float BigValue
		{
			get 
			{
				return bigValue;
			}

			set 
			{
				bigValue = value;
			}
		}

		// ----------------------------------

        [Category("Appearance")]
        public bool ShowScale
		{
			get 
			{
                return showScale;
			}

			set 
			{
                // Takes effect at the next paint; no repaint is requested here.
                showScale = value;
			}
		}

        [Category("Appearance")]
        public bool ShowText
		{
			get 
			{
                return showText;
			}

			set 
			{
				showText = value;
			}
		}

        [Category("Appearance")]
		public bool ShowValueAsFloat
		{
			get 
			{
				return isFloatSlider;
			}
			set 
			{
				// GetFloatValue shows one decimal, e.g. 0.4 gives "0.4", while the default shows
				// the truncated whole number "0".
				if ( value )
					LabelFunction = GetFloatValue;
				else
					LabelFunction = DefaultLabelFunction;
				
				isFloatSlider = value;
			}
		}

        private bool IsSliderMoving
        {
            get
            {
                // Chooses the pressed cursor frame while a drag or a key run is in progress.
                return inDragMode || inKeyPress;
            }
        }

        private Bitmap ImageCursor
        {
            get
            {
                // Disabled wins over every other state; the active and pressed frames appear only
                // while the control has focus.
                if (!Enabled)
                    return imageCursorDisabled;
                if(Focused)
                {
                    if (IsSliderMoving)
                        return imageCursorPressed;
                    else
                        return imageCursorActive;
                }
                else
                    return imageCursor;
            }
        }

        private Bitmap ImageCursorSmall
        {
            get 
            {
                if (!Enabled)
                    return imageSmallCursorDisabled;
                if (Focused)
                {
                    if (IsSliderMoving)
                        return imageSmallCursorPressed;
                    else
                        return imageSmallCursorActive;
                }
                else
                    return imageSmallCursor;
            }
        }

        private Rectangle CursorVisibleRect
        {
            get
            {
                // rectCursor is in slider-bitmap coordinates; with ShowText that bitmap is drawn
                // lower, so hit tests move the rectangle down by the scaled text height.
                Rectangle r = new Rectangle(rectCursor.Location, rectCursor.Size);
                if (ShowText)
                    r.Offset(0, (int)(TextHeight * GraphicsUtils.DpiRatioX));
                return r;
            }
        }
		
        private Rectangle CursorExpandedRect 
        {
            get
            {
                Rectangle r = new Rectangle(CursorVisibleRect.Location, CursorVisibleRect.Size);
                // Offset then Inflate move the left edge 15 pixels left and the top 6 up, and the
                // right edge 5 right and the bottom 2 down, giving a wider grab area on the left
                // and above.
                r.Offset(-5, -2);
                r.Inflate(10, 4);                
                return r;
            }
        }
        #region override WndProc
        protected override void WndProc(ref Message m)
        {
            // A message the touch helper handles never reaches base.WndProc.
            if (touchSupport.HandleEvent(ref m))
                return;

            base.WndProc(ref m);
        }
        #endregion
        private int CursorWidth
        {
            // 13 pixels at 96 DPI; fixes trailWidth and the size of the blank side bitmaps.
            get { return (int)(13 * GraphicsUtils.DpiRatioX); }
        }

        private int TrailDeltaHeight
        {
            get { return (int)(4 * GraphicsUtils.DpiRatioX); }
        }

        #region Define the various Value Label formatting methods
        //A delegate type for hooking up value label formatting notifications.
        public delegate string SliderLabelFunction(float sliderValue);
        public delegate float SliderInvertFunction(float sliderValue);

        //A method for formating the value of a slider
        public SliderLabelFunction LabelFunction;
        public SliderInvertFunction UnLabelFunction;

        //define a default method. if not otherwise specified the LabelFunction will equate to this.
        public static string DefaultLabelFunction(float sliderValue)
        {
            // The cast truncates toward zero, e.g. 0.4 gives "0" and -1.7 gives "-1".
            return ("" + (int)(sliderValue));
        }

        //define an alternate named method that might be used to give a slider this type of value label
        private static string GetFloatValue(float sliderValue)
        {
            return String.Format("{0:f1}", sliderValue);
        }

        public delegate void SliderValueHandler(object obj, SliderArgs args);
        #endregion
        #region Methods
        /// <summary>
		/// Finds out the dimensions of the cursor
		/// </summary>
		private void CalcCursorRectangle() 
		{
			// Maps the value to pixels: with value 0.4, minimum 0, 1.8 pixels per step and step
			// 0.01, 0.4 * 1.8 / 0.01 = 72, plus outerRect.Left 5 minus 2 gives 75 at 96 DPI.
			cursorPosition = (int)((curValue - minValue) * cursorPixInc / smallValue) + outerRect.Left - (int)(2 * GraphicsUtils.DpiRatioX);
            if (isSmall)
                rectCursor = new Rectangle(new Point(cursorPosition, SliderHeight - (int)(imageCursorSize.Height * GraphicsUtils.DpiRatioX)), new Size((int)(imageSmallCursorSize.Width * GraphicsUtils.DpiRatioX), (int)(imageSmallCursorSize.Height * GraphicsUtils.DpiRatioX)));
            else
                rectCursor = new Rectangle(
                    new Point(cursorPosition, SliderHeight - (int)(imageCursorSize.Height * GraphicsUtils.DpiRatioX)),
                    new Size(
                        (int)(imageCursorSize.Width * GraphicsUtils.DpiRatioX), 
                        (int)(imageCursorSize.Height * GraphicsUtils.DpiRatioX)));
                    
		}

        /// <summary>
        /// Sets the value and raises the value changed notification if it differs.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        public void SetValue(float newValue)
        {
            // The setter drops out-of-range values, but the event below still fires with whatever
            // curValue then holds.
            if (CurrentValue != newValue)
            {
                CurrentValue = newValue;
                RaiseValueChanged();
            }
        }

        /// <summary>
        /// Shows the value text box so the value can be typed in.
        /// </summary>
        private void EditValue()
        {
            // The box exists only after the first paint has run InitSlider; before that, requests
            // to edit do nothing.
            if (txtVal == null)
                return;

            string valueText = LabelFunction(curValue);
            // A trailing percent sign from a custom LabelFunction is removed so only the number is
            // edited.
            if (valueText.EndsWith("%"))
                valueText = valueText.Substring(0, valueText.Length - 1);

            int editWidth = (int)(50 * GraphicsUtils.DpiRatioX);
            txtVal.Location = new Point(Width - editWidth, 0);
            txtVal.Multiline = true;
            // When the scaled text height is under 15 scaled pixels, the Y ratio is used; at 96
            // DPI with the default 15 this gives 15, so the box is 50 by 17.
            int editHeight = (int)(GraphicsUtils.DpiRatioX * textHeight) < (int)(15 * GraphicsUtils.DpiRatioX)
                ? (int)(textHeight * GraphicsUtils.DpiRatioY)
                : (int)(textHeight * GraphicsUtils.DpiRatioX);
            txtVal.Size = new Size(editWidth, editHeight + (int)(2 * GraphicsUtils.DpiRatioX));
            txtVal.Text = valueText;
            txtVal.Visible = true;
            txtVal.Focus();
            // Selecting the whole text lets typing replace the old value at once.
            txtVal.Select(0, txtVal.Text.Length);
        }
		
		protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick (e);

            // Only double clicks whose previous MouseUp completed on the cursor or the label
            // count, because OnMouseUp sets clickRegion2xClick just for those.
            bool is2xClickHandled = clickRegion2xClick == EClickRegion.Cursor || clickRegion2xClick == EClickRegion.TextLabel;

            if (DoubleClickResetsValue && is2xClickHandled && this.CurrentValue != DefaultValue)
            {
                this.CurrentValue = DefaultValue;
                RaiseValueChanged();
                // WinForms raises DoubleClick before the second MouseUp, so this flag makes that
                // MouseUp return early instead of acting on the click.
                isDoubleClicked = true;
            }
            clickRegion2xClick = EClickRegion.None;
        }
		
		protected override void OnMouseEnter(EventArgs e)
        {
			// Starts polling so Ctrl pressed later while over the control still activates it.
			activationTimer.Start();
        	base.OnMouseEnter (e);
        	
        	// Ctrl already held on entry takes focus at once, without waiting for a timer tick.
        	if(!this.Focused && ModifierKeys == Keys.Control )
        	{
        		this.Focus();
                sliderActivatedByHovering = true;
        		ctrlKeyDown = true;
        	}
        }
		
		protected override void OnLostFocus(EventArgs e)
        {
			base.OnLostFocus(e);
			// While Ctrl is held with the pointer over the control, focus is taken straight back,
			// so hover activation survives a focus change.
			if(ModifierKeys == Keys.Control)
			{
				// determine the current mouse coordinates 
				// relative to this control
	            System.Drawing.Point P = Cursor.Position;
	            P = PointToClient(P);
		
	            // determine whether the mouse is near this
			    // control; if so, update the spin cursor
		        if (ClientRectangle.Contains(P))
		        {
		            this.Focus();
		            sliderActivatedByHovering = true;
		            ctrlKeyDown = true;
		        }
			}
			else
			{
				sliderActivatedByHovering = false;
			}
			// keep the focus after the slider was moved with the keyboard
			if(sliderMovedWithKeyboard == true)
			{
				sliderMovedWithKeyboard = false;
				this.Focus();					
			}
		}
		
		protected override void OnMouseLeave(EventArgs e)
        {
			activationTimer.Stop();
			if (sliderActivatedByHovering == true)
			{ 
	            // A wheel run still pending is reported now instead of waiting for the one second
	            // timer.
	            if (inWheelMode && (this.startWheelValue != this.curValue))
	            {
	                RaiseValueChanged();
	                inWheelMode = false;
	            }
				//--------------------
				clickRegion = EClickRegion.None;
				inDragMode = false;
				inKeyPress = false;
				Refresh();
				//--------------------
				sliderActivatedByHovering = false;        			
			}
			base.OnMouseLeave (e);
		}

		bool sliderActivatedByHovering = false;
		
        protected override void OnMouseDown(MouseEventArgs e)
        {
            sliderMovedWithKeyboard = false;
            base.OnMouseDown(e);

            // Taking focus here lets the arrow keys and the wheel work after a click.
            if (!Focused)
                Focus();
            //------
            clickRegion = DetermineRegion(e.X, e.Y);
            // Writes the region and the cursor rectangle to the console output for each press.
            Console.WriteLine("Click region is {0} ({1},{2}) from {3}", clickRegion, e.X, e.Y, CursorVisibleRect);

            // A press on the cursor starts a drag; OnMouseMove then maps the pointer to the value.
            if (clickRegion == EClickRegion.Cursor)
            {
                inDragMode = true;
                startDragValue = curValue;
                dragOffset = e.X - CursorVisibleRect.Left;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // if this turns out to be a doubleclick, remove the failsafe for the click and discard action
            try
            {
                // The finally block still resets the drag state and repaints on this early return.
                if( isDoubleClicked == true)
                {
                    isDoubleClicked = false;
                    return;                    
                }
                sliderMovedWithKeyboard = false;
                base.OnMouseUp(e);

                EClickRegion clickRegionMouseUp = DetermineRegion(e.X, e.Y);
                clickRegion2xClick = EClickRegion.None;
                // trail widths
                int trailEffectiveWidth = this.trailWidth - 2 * (int)(4 * GraphicsUtils.DpiRatioX);
                int intX = this.outerRect.Left + (int)(4 * GraphicsUtils.DpiRatioX);
                // Trail clicks round to the decimals of smallValue: 1 for 0.1, 2 for 0.01 and none
                // from 1 up.
                int decimals = Math.Max(0, (int)Math.Ceiling(-Math.Log10(smallValue) - 0.001));

                //----------------------------------------------------
                // if click and mouse up is on same object,
                // the action is accepted
                //---------------------------------------------------

                if (clickRegion == clickRegionMouseUp)
                {
                    // Recorded so a following double click on the cursor or label can reset to
                    // DefaultValue.
                    if (clickRegion == EClickRegion.Cursor || clickRegion == EClickRegion.TextLabel)
                        clickRegion2xClick = clickRegion;

                    if (clickRegion == EClickRegion.LeftTrail)
                    {
                        int cursorX = e.X;
                        if (e.X >= outerRect.Left)
                        {
                            // For steps above about 1 the raw x is used without subtracting the
                            // left inset.
                            if (smallValue <= 1.01f)
                            {
                                cursorX = Math.Max(e.X - intX, 0);
                            }

                            // Example at 96 DPI, width 200, range 0..100, smallValue 1: intX is 9
                            // and the effective width 179. A click at x 99 gives 90 * 100 / 179 ≈
                            // 50.3, stored as 50; with range 0..1 and smallValue 0.01, 0.50.
                            curValue = (float)Math.Round((float)(cursorX * valueRange) / trailEffectiveWidth * smallValue + minValue, decimals);
                            Invalidate();
                            RaiseValueChanged();
                        }
                    }
                    if (clickRegion == EClickRegion.RightTrail)
                    {
                        int cursorX = e.X;
                        if (e.X <= outerRect.Right)
                        {
                            if (smallValue <= 1.01f)
                            {
                                cursorX = e.X - intX;
                            }

                            // The result is capped at MaxValue; the left-trail branch has no such
                            // cap.
                            curValue = (float)Math.Round(Math.Min((float)(cursorX * valueRange) / trailEffectiveWidth * smallValue + minValue, maxValue), decimals);
                            Invalidate();
                            RaiseValueChanged();
                        }
                    }

                    if (clickRegion == EClickRegion.TextVal)
                    {
                        EditValue();
                    }
                }

                //--------------
                // app says released
                //--------------
                if (inDragMode)
                    RaiseValueChanged();

            }
            finally
            {
                // Runs on every exit, including the early return after a double click, so no drag
                // outlives a button release.
                clickRegion = EClickRegion.None;
                inDragMode = false;
                this.Refresh();
            }
        }

        private void TouchPanned(object sender, TouchPanEventArgs args)
        {
            this.inDragMode = true;
            // The pan position is moved back by the gesture offset and forward by half the cursor
            // image width, then clamped to 0..trailWidth.
            int x = args.NewPosition.X - args.Offset.X + this.imageCursor.Size.Width / 2 + 1;
            
            if (x < 0)
                x = 0;
            if (x > this.trailWidth)
                x = this.trailWidth;

            // Integer division snaps to whole steps before scaling: x 94, range 100 and width 187
            // give 9400 / 187 = 50, so 50 * 0.01 = 0.50.
            float newCurValue = (float)(x * valueRange / this.trailWidth * smallValue + minValue);

            // The position of the finishing event is not applied; the last value already set is
            // the one reported.
            if (args.GestureFinished)
            {
                RaiseValueChanged();
                inDragMode = false;
                return;
            }

            if (this.curValue != newCurValue)
            {
                this.curValue = newCurValue;
                Invalidate();
                RaiseValueChanging();
            }
        }

        #endregion

		#region Mouse Event handlers
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if(inDragMode)
			{
				// Shifts the pointer so the cursor's centre, not its left edge, follows the mouse;
				// the half width is taken before scaling.
				int intX = e.X + 1 - (int)((isSmall ? imageSmallCursorSize.Width : imageCursorSize.Width) / 2 * GraphicsUtils.DpiRatioX);
                // Unlike OnMouseUp, this inset of 8 pixels is not scaled by DPI.
                int trailEffectiveWidth = this.trailWidth - 8;
                
                if (intX < 0)
					intX = 0;

                if (intX > trailEffectiveWidth)
					intX = trailEffectiveWidth;

                // Integer division snaps to whole steps: intX 90, range 100 and width 179 give
                // 9000 / 179 = 50, so 0.50 with a 0.01 step.
                float newCurValue = (float)(intX * valueRange / trailEffectiveWidth * smallValue + minValue);

				// Only a real change repaints and raises SliderValueChanging; Changed waits for
				// OnMouseUp.
				if (this.curValue != newCurValue)
				{
					this.curValue = newCurValue;
                    Invalidate();

					RaiseValueChanging();
				}
			}
        }

        #endregion

		#region ControlKeyDown
		protected override bool IsInputKey(Keys keyData)
		{
			bool baseBool = base.IsInputKey(keyData);
			//-----------------------
			// outright accept any of these key combinations
			//-----------------------
			if( (keyData == (Keys.LButton | Keys.MButton | Keys.Space | Keys.Shift)) ||
				(keyData == (Keys.LButton | Keys.RButton | Keys.MButton | Keys.Space | Keys.Shift)))
			{
				return true;
			}
			//-----------------------
			// catch any condition where the shift, arrow, or control key is used,
			// and do not distinguish between the various combinations. it is to
			// be handled elsewhere
			//-----------------------
			if( keyData == Keys.Right || keyData == Keys.Left || keyData == Keys.Shift || keyData == Keys.Control )
			{
				// For the arrow keys, Shift and Control, the base answer is inverted so these keys
				// reach OnKeyDown.
				return !baseBool;
			}
			else
				return baseBool;
		}

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // Writes each key press to the project's trace output.
            Quarevel.Utils.MiscUtils.TraceMsg("Key downed: val={0}, shift={1}, mod={2}, 3={3}",
                e.KeyValue, e.Shift, e.Modifiers, e.KeyCode);

            // Remembered for the wheel, which uses BigValue while Shift is down.
            shiftKeyDown = e.Shift;

            float changeIncrement = (e.Shift ? bigValue : smallValue);

            if (e.KeyCode != Keys.ShiftKey)
            {
	            if (e.KeyCode == Keys.Right)
	            {
					sliderMovedWithKeyboard = true;
	                // Shortens the step so it never passes the maximum: value 0.95 with step 0.1
	                // moves by 0.05 to exactly 1.0.
	                changeIncrement = Math.Min(changeIncrement, maxValue - CurrentValue);
	                // Captures the value only at the first press of a run, so repeats do not move
	                // the baseline used by OnKeyUp.
	                if (!inKeyPress)
	                    keyPressValue = curValue;
	
	                float newVal = curValue + changeIncrement;
	
	                if (newVal <= maxValue)
	                    curValue = newVal;
	
	                Refresh();
	
	                RaiseValueChanging();
	            }
	
	            if (e.KeyCode == Keys.Left)
	            {
					sliderMovedWithKeyboard = true;
                    // Same idea toward the minimum, using the distance from MinValue.
                    changeIncrement = Math.Min(changeIncrement, Math.Abs(minValue - CurrentValue));
	                if (!inKeyPress)
	                    keyPressValue = curValue;
	
	                float newVal = curValue - changeIncrement;
	
	                if (newVal >= minValue)
	                    curValue = newVal;
	
	                Refresh();
	
	                RaiseValueChanging();
	            }

                // Space opens the typed-value box, as a click on the value text does.
                if (e.KeyCode == Keys.Space)
                {
                    EditValue();
                }
            }
            // Any key without Ctrl marks a key run; OnKeyUp clears it.
            if( !e.Control )
	            inKeyPress = true;
        }

        #region ControlKeyUp
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);

            // Releasing Ctrl ends hover activation by clearing the form's active control. The
            // control must have a parent here, since the walk starts from Parent.
            if (ctrlKeyDown && !e.Control)
            {
                Control obj = Parent;
                while (obj.Parent != null && !(obj is Form))
                    obj = obj.Parent;

                if (obj is Form)
                {
                    ((Form)(obj)).ActiveControl = null;
                }

                clickRegion = EClickRegion.None;
                inDragMode = false;
                inKeyPress = false;
                this.Refresh();

                ctrlKeyDown = false;
                sliderActivatedByHovering = false;
            }
            //-------------
            if (e.KeyCode == Keys.Right || e.KeyCode == Keys.Left)
            {
            	// One Changed per arrow run, and only if the value moved since the first press.
            	if(keyPressValue != curValue)
            		RaiseValueChanged();
            }
            //-------------
            shiftKeyDown = e.Shift;
            inKeyPress = false;
            this.Refresh();
        }
        #endregion

        private void startWheelTimer()
        {
            // sTimer is static and shared by every slider, so each wheel notch stops it and starts
            // it again, and Changed comes one second after the last notch.
            lock (sTimer)
            {
                if (sTimer.Enabled)
                    sTimer.Stop();

                sTimer.Interval = 1000;
                sTimer.Tick += new EventHandler(TimerTick);
                sTimer.Start();
            }
        }

        private void TimerTick(object sender, System.EventArgs e)
        {
            lock (sTimer)
            {
                try
                {
                    // Stopping and detaching first means one tick per wheel run.
                    sTimer.Stop();
                    sTimer.Tick -= new EventHandler(TimerTick);

                    if (inWheelMode && startWheelValue != curValue)
                        RaiseValueChanged();
                }
                finally
                {
                    // Cleared even if a handler throws, so the next notch records a new start
                    // value.
                    inWheelMode = false;
                }
            }
        }

        /// <summary>
        /// Static, so all sliders share one timer and the last one to start it owns the tick.
        /// </summary>
        static Timer sTimer = new Timer();
        volatile bool shiftKeyDown;
        volatile bool ctrlKeyDown;
        System.Windows.Forms.Timer activationTimer;
        /// <summary>
        /// Set by arrow keys and cleared by mouse input; OnLostFocus uses it to take focus back
        /// once.
        /// </summary>
        bool sliderMovedWithKeyboard;
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            //-------------------
            // if the location of the mouse event is not in the client rectangle,
            // don't handle the event, regardless of the focus setting.
            if (!this.ClientRectangle.Contains(e.Location))
                return;
            //-------------------
			if(sliderActivatedByHovering && Control.ModifierKeys != Keys.Control)
				return;
			//-------------------
            sliderMovedWithKeyboard = false;
			base.OnMouseWheel(e);

            // The first notch of a run records the start value that TimerTick compares against.
            if (!this.inWheelMode)
            {
                this.startWheelValue = curValue;
                inWheelMode = true;
            }

            // One notch gives a ratio of 1 (Delta 120 over the system notch delta), so the value
            // moves by SmallValue; with Shift it moves by BigValue, as the arrow keys do.
            float ratio = (float)(e.Delta) / (float)(SystemInformation.MouseWheelScrollDelta);
            
            if (shiftKeyDown)
                ratio *= bigValue / smallValue;
            
            // Not snapped to steps: a 30-unit delta from a fine wheel moves a quarter step, and
            // 0.98 plus a Shift notch of 0.10 is clamped to 1.0.
            float newVal = curValue + ratio * smallValue;
            if (newVal > maxValue)
                newVal = maxValue;
            if (newVal < minValue)
                newVal = minValue;

            curValue = newVal;

            this.Refresh();

            RaiseValueChanging();

            // Restarts the one second wait after which the run is reported as changed.
            startWheelTimer();
		}
		#endregion
		#region Draw Methods
        private static Bitmap ResizeImage(Bitmap bmIn, int w, int h)
        {
            // Returns a new bitmap with bmIn stretched to w by h; the caller owns it.
            Bitmap bmOut = new Bitmap(w, h);
            Graphics gfx = Graphics.FromImage(bmOut);

            Rectangle rTarget = new Rectangle(0, 0, w, h);

            gfx.DrawImage(bmIn, rTarget);
            gfx.Dispose();

            return bmOut;
        }

        private void DrawText(System.Drawing.Graphics g)
        {
            Brush txtColor = new SolidBrush(ForeColor);
            String txtValue = LabelFunction(curValue);
            // Size of the value text in the current font, which places it against the right edge.
            Size necessaryTextSize = g.MeasureString(txtValue, textFont).ToSize();

            // determine value text region
            Point rectLastValueLoc = new Point(
                Width - necessaryTextSize.Width - rectRight.Width / 2, 0);
            rectLastValueText = new Rectangle(rectLastValueLoc, necessaryTextSize);
            // The stored rectangle is twice the text width and ends where the value text starts;
            // InitSlider sizes the new edit box from it.
            rectLastValueText.X = rectLastValueLoc.X - necessaryTextSize.Width*2;
            rectLastValueText.Width = necessaryTextSize.Width*2;
            //--------------------
			
			// Change Font color here
			if(Enabled == false)
			{
				// When disabled, DisableForSmoothing true keeps ForeColor for the label and false
				// uses dark gray.
				g.DrawString(Text, textFont, enableSmooth==true ? txtColor : Brushes.DarkGray, 
					(float)(rectLeft.Width / 2 - 3), (float)rectLastValueLoc.Y);
			}
			else
			{
				g.DrawString(Text, textFont, txtColor, 
					(float)(rectLeft.Width / 2 - 3), (float)rectLastValueLoc.Y);
			}
            
			Brush textBrush = new SolidBrush(ForeColor);
			// The value text is drawn in ForeColor whether the control is enabled or not.
			g.DrawString(txtValue, textFont, textBrush, (float)rectLastValueLoc.X, 
				(float)rectLastValueLoc.Y);
			txtColor.Dispose();
			textBrush.Dispose();
        }
		
        private static Bitmap GetColorTonedImage(Bitmap bm, short redToAdd, short greenToAdd, short blueToAdd)
        {
            for (int x = 0; x < bm.Width; x++)
                for (int y = 0; y < bm.Height; y++)
                {
                    // white pixels are kept as they are
                    Color color, src = bm.GetPixel(x, y);
                    if ( src != Color.White )
                    {
                        // Each channel gets the offset and is clamped to 0..255; alpha is kept,
                        // e.g. (200, 100, 50) plus 80 gives (255, 180, 130).
                        color = Color.FromArgb(
                            src.A,
                            Math.Min(255, Math.Max(0, src.R + redToAdd)),
                            Math.Min(255, Math.Max(0, src.G + greenToAdd)),
                            Math.Min(255, Math.Max(0, src.B + blueToAdd))
                        );
                    }
					else
					{
                        color = src;
					}
                    // Changes the given bitmap in place; the returned bitmap is that same object.
                    bm.SetPixel(x, y, color);
                }

            return bm;
        }

        private static Bitmap GetGrayTonedImage(Bitmap bm, short toneToAdd)
        {
            return GetColorTonedImage(bm, toneToAdd, toneToAdd, toneToAdd);
        }

        private Bitmap GetMovingArrowImage(float valRatio)
        {
            // Works on a copy, so the shared cursor frame stays as it is.
            Bitmap bm = new Bitmap(this.imageCursor);
            // A ratio of 0.5 adds 50 to each channel.
            byte percentOfGrayTone = (byte)(valRatio * 100);
		
            return GetGrayTonedImage(bm, percentOfGrayTone);
        }

        private Bitmap GetSliderImage()
        {
            // Built new for each paint; OnPaint disposes it after drawing.
            Bitmap bmOut = new Bitmap(Width, SliderHeight);
            Graphics g = Graphics.FromImage(bmOut);
            
            int center = SliderHeight/2;

            // At 96 DPI the trail starts at x 6 and y 8 - 4 = 4, width 187 and height 8 plus 1 for
            // the odd side bitmap height, so 9.
            Rectangle trail = new Rectangle((int)(GraphicsUtils.DpiRatioX * TrailDeltaWidth), 
                center - TrailDeltaHeight, trailWidth, TrailDeltaHeight * 2 + imageLeft.Height%2);
            // Inflated by one pixel each way, giving x 5, y 3, width 189 and height 11; InitSlider
            // and the click handlers read its left edge and width.
            this.outerRect = new Rectangle(trail.Location, trail.Size); 
            outerRect.Inflate(1, 1);

            //---------------------
            // set up slider properties, including the calculated cursor location
            //---------------------
            InitSlider();

            // advanced
            rectRight = new Rectangle(new Point(outerRect.Width,
                rectRight.Y), imageRight.Size);
            // The height is reset to the unscaled frame height, 8 here and 6 for small, which the
            // join and draw below scale.
            outerRect.Height = 8;

            Bitmap[] trailImagesNow = Enabled ? trailImages : trailImagesDisabled;
			
            if( isSmall )
            {
                outerRect.Height = 6;
                trailImagesNow = Enabled ? trailImagesSmall : trailImagesDisabledSmall;
            }

            int scale = 1;
            if (GraphicsUtils.DpiRatioX > 1)
            {
                if (GraphicsUtils.DpiRatioX <= 2)
                    scale = 2;
                else if (GraphicsUtils.DpiRatioX <= 3)
                    scale = 3;
                else
                    scale = 4;
            }

            // Joins the slices to the trail width at a height scaled by the whole factor, then
            // draws it scaled by the exact DPI ratio.
            this.imageTrail = ControlImages.BuildJoinedControl(trailImagesNow, new Size(outerRect.Width, outerRect.Height*scale), true);
            g.DrawImage(imageTrail, new Rectangle(outerRect.Left, outerRect.Top, outerRect.Width, (int)(outerRect.Height * GraphicsUtils.DpiRatioX)),
                new Rectangle(0, 0, this.imageTrail.Width, this.imageTrail.Height), GraphicsUnit.Pixel);

            // graduation
            if (showScale)
            {
                int step = 1;
                int bigMod = 10;
                
                int valueCounter = 0;

                Bitmap imageLocalGraduationBig = isSmall ? 
                    imageSmallGraduationBig : imageGraduationBig;
                Bitmap imageLocalGraduationSmall = isSmall ? 
                    imageSmallGraduationSmall : imageGraduationSmall;

                Bitmap imageLocalGraduationBigDisabled = isSmall ?
                    imageSmallGraduationBigDisabled : imageGraduationBigDisabled;
                Bitmap imageLocalGraduationSmallDisabled = isSmall ?
                    imageSmallGraduationSmallDisabled : imageGraduationSmallDisabled;

                Bitmap imageLocalGraduationBig2 = Enabled ?
                    imageLocalGraduationBig : imageLocalGraduationBigDisabled;    
                Bitmap imageLocalGraduationSmall2 = Enabled ?
                    imageLocalGraduationSmall : imageLocalGraduationSmallDisabled;

                int left = (int)(4 * GraphicsUtils.DpiRatioX);

                // Ten intervals over the inner trail: (189 - 1 - 8) / 1 / 10 gives 18 pixels at 96
                // DPI.
                float scaleSize = (float)((this.outerRect.Width - 1 - 2 * left) / step) / (float)bigMod; // Cursor movement increment
                float xPos = outerRect.X + left;
                // From x 9 to 189 that gives 11 marks; counters 0 and 10 use the big mark, so both
                // ends are big.
                while (xPos <= outerRect.Width + outerRect.X - left)
                {
                    Bitmap imageLocalGraduation = ((valueCounter % bigMod == 0) ? imageLocalGraduationBig2 : imageLocalGraduationSmall2);
                    float actualXPos = xPos - imageLocalGraduation.Width/2; // Align to middle
                    // Marks sit 4 scaled pixels above the cursor's top.
                    PointF offset = new PointF(actualXPos, rectCursor.Top - (int)(4 * GraphicsUtils.DpiRatioX));
                    g.DrawImage(imageLocalGraduation, Point.Round(offset));
                    
                    valueCounter++;
                    xPos += scaleSize;
                }
            }

            // arrow cursor
            Rectangle rectCursorLocal = rectCursor;
            // The drawn cursor sits 2 pixels above the rectangle used for hit tests.
            rectCursorLocal.Y -= 2;

            Bitmap imgCursor = isSmall ?
                ImageCursorSmall : this.ImageCursor;

            Size imgCursorSize = isSmall ? imageSmallCursorSize : imageCursorSize;
            // The size follows the chosen frame, so the small cursor draws smaller than rectCursor
            // when that uses other sizes.
            rectCursorLocal.Width = (int)(imgCursorSize.Width * GraphicsUtils.DpiRatioX);
            rectCursorLocal.Height = (int)(imgCursorSize.Height * GraphicsUtils.DpiRatioX);
            g.DrawImage(imgCursor, rectCursorLocal);

            g.Dispose();
            return bmOut;
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            Graphics g = pe.Graphics;
            // Bicubic filtering is used when the slider bitmap and cursor are drawn scaled.
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            //--------------
            int intY = 0;
            
			if( showText )
        	{
        		// With the defaults at 96 DPI the slider bitmap starts at 15 + 4 = 19.
        		intY = (int)((TextHeight + SpacingBetweenTextAndSlider) * GraphicsUtils.DpiRatioX);
                // Must run before GetSliderImage, because the first InitSlider sizes the value box
                // from rectLastValueText.
                DrawText(g);
            }

            // The Y written here is the top of the left-trail hit area and the bottom of the
            // value-text hit area.
            rectLeft.Y = rectRight.Y = intY;
            using (Image slider = GetSliderImage())
                g.DrawImage(slider, 0, intY);

            base.OnPaint(pe);
        }
		#endregion

        private void ValueChange(object obj, SliderArgs args)
        {
            // Handles both value events, so every move and release repaints.
            Refresh();
        }


        #region Auto generated code
		#region Component Designer generated code
		private void InitializeComponent()
		{
		}
		#endregion

		#endregion

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            // Switches to the focused font; the focused and normal constants currently hold the
            // same size and style.
            OnEnter(this, e);
        }

        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);
            OnLeave(this, e);
        }

        protected void OnEnter(object sender, EventArgs e)
        {
            // A new font is made on each focus change and used from the next paint on.
            this.textFont = new Font(TextFontType, TextFontSizeSelected, TextFontWeigthSelected, TextFontUnit);
            Refresh();
        }

        protected void OnLeave(object sender, EventArgs e)
        {
            this.textFont = new Font(TextFontType, TextFontSize, TextFontWeigth, TextFontUnit);
            Refresh();
        }

        private void ControlEnabledChanged(object sender, EventArgs e)
        {
            // Repaints so the disabled trail, cursor and mark images show at once.
            Refresh();
        }
        #region Focus changes
        /// <summary>
        /// The slider whose edit box lost focus last; ControlGotFocus reads and clears it when the
        /// next control takes focus.
        /// </summary>
        private static KSlider lastEditedSlider;
        /// <summary>
		/// Registers the focus handler on all descendant controls.
		/// </summary>
		/// <param name="ctrl">the control whose children are registered</param>
		public static void RegisterFocusChanges(System.Windows.Forms.Control ctrl)
		{
			// for each child control on the form
			foreach(System.Windows.Forms.Control colChildControl in ctrl.Controls)
			{
				// if this child has children (containment) call recursively to catch descendant controls
				if(colChildControl.HasChildren)
					RegisterFocusChanges(colChildControl);
				// call for any child control
				colChildControl.GotFocus += new EventHandler(ControlGotFocus);
			}
		}
		
		private static void ControlGotFocus(object sender, EventArgs e)
		{
			// declare variable of type kSlider to represent potentially incoming context object
			KSlider focusedSlider = sender as KSlider; // may be null

			// Focus moving to anything but a slider ends the edit chain, which also keeps
			// focusedSlider non-null in the block below.
			if( focusedSlider == null )
				lastEditedSlider = null;

			if (lastEditedSlider != null)
			{
				// slider context
				if (lastEditedSlider != focusedSlider)
				{
				    // Focus passing from one slider's edit box to a different slider opens that
				    // slider's editor, so typing goes on there.
				    focusedSlider.EditValue();
				}
			}
			// Cleared after each focus change, so only the change right after the box lost focus
			// counts.
			lastEditedSlider = null;
		}
        #endregion
		
		#region killfocus
		
        private void ValueTextLostFocus(object sender, EventArgs e)
        {
			// Marks this slider for ControlGotFocus, which runs when the next registered control
			// takes focus.
			lastEditedSlider = this;
        }
		#endregion

        #region PropertyChangedEventHandling

        public event PropertyChangedEventHandler PropertyChanged;

        void RaiseValueChanged(float val)
        {
            if (SliderValueChanged != null)
                SliderValueChanged(this, new SliderArgs(val));
            // Both Changed and Changing notify CurrentValue, so binding sees intermediate values
            // during a drag too.
            OnPropertyChanged(new PropertyChangedEventArgs("CurrentValue"));
        }

        void RaiseValueChanged()
        {
            RaiseValueChanged(curValue);
        }

        void RaiseValueChanging(float val)
        {
            // Raised for every intermediate step from drag, touch, wheel and arrow keys.
            if (SliderValueChanging != null)
                SliderValueChanging(this, new SliderArgs(val));
            OnPropertyChanged(new PropertyChangedEventArgs("CurrentValue"));
        }

        void RaiseValueChanging()
        {
            RaiseValueChanging(curValue);
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Nothing is raised when there are no subscribers.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
        #endregion


    }
}
