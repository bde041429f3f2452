/*
 * Draws a bar histogram of up to ValuesLimit bins, with an optional row of labelled ticks and a
 * legend below the bars. Mouse X positions are rescaled to a 0-256 scale for HistogramMouseMove
 * subscribers. Setting Values copies the bins, computes the vertical scale through CalcMaxValue
 * and repaints. OnPaint then renders the bars into an off-screen bitmap scaled to that peak. When
 * ImageSize is set, bins holding 2% or more of the image's pixels are left out of the peak, and
 * such tall bins are cut off at the top.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Quarevel.Misc;
using Quarevel.Imaging;
using Quarevel.Utils;

namespace ZaltaNix
{
	public class HistogramControl : Control
	{
        #region Private Members

        /// <summary>
        /// Bin counts, holding limit entries as of the last array accepted by Values.
        /// </summary>
        private int[] values = null;
        /// <summary>
        /// Count mapped to the full bar height. A recalculation never leaves it below 1, so the
        /// scale never divides by zero.
        /// </summary>
        private int maxValue;
        private Brush rectBrush = null;
        private float[] imageValues = null; // values displayed under histo, when photoTonemapBatchControl is in use
        /// <summary>
        /// Pen width of the frame around the histogram; 0 or less draws no frame.
        /// </summary>
        private int border = 0;
        private Color borderColor = Color.Yellow;
        /// <summary>
        /// Number of bins copied from Values and drawn.
        /// </summary>
        private int limit = 256;

        /// <summary>
        /// Backing delegate for HistogramMouseMove. It receives mouse positions already rescaled by
        /// ScaledMouseMoveHandler.
        /// </summary>
        private MouseEventHandler HistogramMouseMoveInternal = null;
        /// <summary>
        /// Size.Empty selects the plain maximum in CalcMaxValue; any other size selects the
        /// pixel-share rule.
        /// </summary>
        private Size imgSize = Size.Empty;
        #endregion
        // PUBLIC
        #region Public Properties
        

        

        public event MouseEventHandler HistogramMouseMove
        {
            add{HistogramMouseMoveInternal += value;}
            remove {HistogramMouseMoveInternal -= value;}
        }


        public float[] ImageValues
        {
            get {return imageValues;} 
            set {imageValues = value;}
        }

        public int ValuesLimit
        {
            get {return limit;}
            set {limit=value;}
        }

        public string ValuesLegend
        {
            get;set;
        }

        public Size ImageSize
        {
            get
            {
                return imgSize;
            }
            set
            {
                imgSize=value;
            }
        }

		public int[] Values
		{
			get{return values;}
			// A null array, or one shorter than limit, is ignored and the previous bins stay, but
			// the scale is still recalculated and the control repainted. Only the first limit
			// entries of a longer array are kept, for example 256 of 300. Set ImageSize before
			// this, because the scale is computed here.
			set
			{
				if (value != null && value.Length >= limit)
				{
					values = new int[limit];
					for (int i = 0; i < limit; i++)
						values[i] = value[i];
				}
				CalcMaxValue();
				Refresh();
			}
		}
		
		public int Border
		{
			get
			{
				return border;
			}
			set
			{
				border = value;
			}
		}
		
		public Color BorderColor
		{
			get
			{
				return borderColor;
			}
			set
			{
				borderColor = value;
			}
		}


        #endregion
        // PRIVATE//INTERNAL
        #region Construction		
		public HistogramControl()
		{
			this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            // Double buffering is turned on only on XP or earlier.
            if (RegistryAccess.IsXpOrLower)
            {
                //http://www.codeproject.com/cs/media/redrect.asp#_comments_Alt_WebSiteDev
                this.SetStyle(ControlStyles.DoubleBuffer, true);
                this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            }
			this.BackColor = Color.Transparent;
            MouseMove += ScaledMouseMoveHandler;

            // Height of the tick-and-label band under the bars, fixed from the font height at
            // construction.
            BitsHeight = LineBitsLength + FontHeight;

		}

        const int LineBitsLength = 10;
        int BitsHeight=0;

        /// <summary>
        /// Maps a pixel X to a 0-256 scale before forwarding: with Width 512, X 128 becomes 64. Y
        /// is passed on unchanged.
        /// </summary>
        private void ScaledMouseMoveHandler(Object sender, MouseEventArgs e)
        {
            if(HistogramMouseMoveInternal != null)
            {
                int actX = (int)(((float)e.X)/Width*256);
                MouseEventArgs newE = new MouseEventArgs(e.Button, e.Clicks, actX, e.Y, e.Delta);

                HistogramMouseMoveInternal(sender, newE);
            }

        }

        /// <summary>
        /// Ignores bins whose share of the image's pixels reaches 2% when finding the peak.
        /// Example: a 1000x1000 image has 1,000,000 pixels, so a bin of 30,000 is skipped while a
        /// bin of 15,000 can set the peak.
        /// </summary>
        private void NewCalcMaxValue()
        {
            float f;
            int grArea = imgSize.Width*imgSize.Height;
            // An empty area counts as 1 pixel, so the share stays finite.
            if (grArea == 0)
                grArea = 1;
            maxValue = 1;

            if (values != null)
            {
                foreach (int binValue in values)
                {
                    f = ((float)binValue) / grArea;
                    if (binValue > maxValue && f < 0.02)
                        maxValue = binValue;
                }
            }
        }

        /// <summary>
        /// Plain maximum, starting from 1, so an all-zero histogram still yields a usable scale.
        /// </summary>
        private void OldCalcMaxValue()
        {
            maxValue = 1;

            if (values != null)
            {
                foreach (int binValue in values)
                {
                    if (binValue > maxValue)
                        maxValue = binValue;
                }
            }
        }

		private void CalcMaxValue()
		{
            if (imgSize == Size.Empty)
            {
                OldCalcMaxValue();
            }
            else
            {
                NewCalcMaxValue();
            }
		}
		#endregion

        // PROT/OVERR

        #region Overriden Methods

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
		}

        private static Color StringsColor
        {
            get 
            {
                return RegistryAccess.UseLightUISkin
                           ? Color.Black
                           : QuarevelConstants.ColorForeLight3;
                    
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // The bar brush is created once, from ForeColor at the first paint. Later ForeColor
            // changes affect the labels but not the bars.
            if (rectBrush == null)
			{
                rectBrush = new SolidBrush(ForeColor);
			}
            
            Graphics gr = e.Graphics;
            gr.FillRectangle(new SolidBrush(BackColor), Bounds);

            float wide = Width;
            float high = Height;

            if (values != null && values.Length > 0 && maxValue > 0)
            {
                // Leaves room under the bars for the tick band when tick values are set.
                if (imageValues != null)
                    high -= BitsHeight;

                // Example: high 100 and maxValue 5000 give coeff 0.02, so a bin of 2500 becomes a
                // bar 2 + 50 = 52 pixels tall, running from y 48 to the bottom.
                float coeff = high / maxValue;
                // Bin width in pixels. When values.Length equals limit, the bitmap below is
                // exactly Width wide.
                float xCoeff = wide / values.Length;


                // A control too narrow, or too short for the band under the bars, has no room
                // for them.
                if ((int)(limit*xCoeff) > 0 && (int)high > 0)
                {
				    Bitmap bmp2 = new Bitmap((int)(limit*xCoeff), (int)high);
				    Graphics gr2 = Graphics.FromImage(bmp2);

					for (int i = 0; i < limit && i < values.Length; i++)
					{
						int actY = values[i];
						// Empty bins draw a 1-pixel baseline, and other bars get 2 extra pixels so
						// small counts stay visible. Bar width is the horizontal DPI ratio rounded
						// up to a whole pixel.
						if (actY == 0)
							gr2.FillRectangle(rectBrush, i*xCoeff, (high-1), (float)Math.Ceiling(GraphicsUtils.DpiRatioX), 1);
						else
                            gr2.FillRectangle(rectBrush, i * xCoeff, high - 2 - actY * coeff, (float)Math.Ceiling(GraphicsUtils.DpiRatioX), 2 + actY * coeff);
					}

                    gr2.Dispose();

                    Rectangle destRect = new Rectangle(0, 0, bmp2.Width, (int)high);
                    gr.DrawImage(bmp2, destRect, 0, 0, bmp2.Width, high, GraphicsUnit.Pixel);
                }

                if (imageValues != null)
                {
                    // Ticks sit at the right end of each of ImageValues.Length equal segments.
                    // Width 300 with 3 values gives ticks at 100, 200 and 299: the last is pulled
                    // in one pixel and its label is right-aligned so it stays inside.
                    float tickSpacing = wide / ImageValues.Length;

                    float startY = high;

                    float x = tickSpacing;

                    StringFormat stringFormat = new StringFormat();
                    stringFormat.Alignment = StringAlignment.Center;

                    for (int i = 0; i < ImageValues.Length; i++)
                    {
                        if(i+1==ImageValues.Length)
                        {
                            stringFormat.Alignment = StringAlignment.Far;
                            x-=1;
                        }
                        gr.DrawLine(
							RegistryAccess.UseLightUISkin ? Pens.Black : new Pen(QuarevelConstants.ColorForeLight3),
                            x, startY, x, startY + LineBitsLength);
                        // Labels show at most four significant digits (G4).
                        gr.DrawString(string.Format("{0:G4}", ImageValues[i]), this.Font, new SolidBrush(ForeColor), x, startY + LineBitsLength, stringFormat);

                        x += tickSpacing;
                    }

                    

                }

                if (!string.IsNullOrEmpty(ValuesLegend))
                {
                    StringFormat stringFormat = new StringFormat();
                    stringFormat.Alignment = StringAlignment.Near;

                    // The legend is drawn 10 pixels below the bar area, left-aligned.
                    gr.DrawString(ValuesLegend, this.Font, new SolidBrush(ForeColor), 0, high+10, stringFormat);
                }

				// Like the ticks and legend, the frame is drawn only when there are bins to show.
				if (border > 0)
				{
					Rectangle borderRect = new Rectangle(Point.Empty, Bounds.Size);
					// Inflating by 1 - border moves each edge inward so the pen, centred on the
					// outline, stays mostly inside the control. With border 3, each edge moves in
					// by 2 pixels.
					borderRect.Inflate(new Size(1-border, 1-border));
					gr.DrawRectangle(new Pen(borderColor, border), borderRect);
				}
            }
		}
		#endregion
	}
}
