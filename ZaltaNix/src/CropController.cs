/*
 * Lets the user draw, move and resize a crop rectangle on a DisplayableImageControl, then applies
 * it to a PhotoImage. StartCropMode hooks the mouse handlers. A press records where the drag began
 * and the rectangle at that moment. Each move either draws a new rectangle, when the press was
 * outside the box, or moves or resizes the box from the grabbed zone. Release ends the drag. Two
 * rectangles are kept in step: cropRect in screen coordinates for hit testing, and
 * CropRectangleImageUnits in image pixels for the crop itself. A nonzero cropRatio (height over
 * width) constrains both drawing and resizing. DoCrop applies the rectangle and sets CropRectangle
 * and IsCropped, and CropStateChanged fires after each state change.
 */
using Quarevel.Misc;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ZaltaNix {
    public class CropController {
        private DisplayableImageControl ctrlImage;


        #region Constructor & Properties

        /// <summary>
        /// Snapshot in image units taken at the press. Every move computes the new rectangle from
        /// this snapshot and the total drag offset, so moves do not accumulate rounding.
        /// </summary>
        private Rectangle startDragCropRect = Rectangle.Empty;

        /// <summary>
        /// A newly drawn rectangle must exceed these in both directions. They are compared with the
        /// drag offset after conversion to image units.
        /// </summary>
        private const int MinCropRectWidth = 10;
        private const int MinCropRectHeight = 10;

        private ERectangleArea startDragPosition = ERectangleArea.MiddleCenter;

        private bool inCropMode;
        private bool inDragMode;

        /// <summary>
        /// Screen coordinates of the press. The drag offset on each move is measured from here.
        /// </summary>
        private int startDragX;
        private int startDragY;

        /// <summary>
        /// Height divided by width. Zero, tested with FloatEquals, means the shape is free.
        /// </summary>
        private float cropRatio;
        /// <summary>
        /// Empty means no rectangle exists. Hit testing then reports Outside for every point.
        /// </summary>
        private Rectangle cropRect = Rectangle.Empty;

        private bool ShowCrop { get { return this.cropRect != Rectangle.Empty; } }

        /// <summary>
        /// The last rectangle actually applied by DoCrop, in image units. UndoCrop resets it to
        /// Empty.
        /// </summary>
        public Rectangle CropRectangle { get; set; }

        public bool IsCropped { get; set; }
        public bool UndoPossible { get { return IsCropped; } }

        /// <summary>
        /// False while a drag is in progress, so a crop cannot be applied mid-gesture.
        /// </summary>
        public bool CanCrop { get { return (cropRect != Rectangle.Empty) && inCropMode && !inDragMode; } }
        public bool CanUndo { get { return (IsCropped); } }

        public CropController(DisplayableImageControl imageControl) {
            this.ctrlImage = imageControl;
            this.CropRectangle = System.Drawing.Rectangle.Empty;
            this.CropRectangleImageUnits = System.Drawing.Rectangle.Empty;
        }

        #endregion

        #region Events

        public event EventHandler CropStateChanged;

        /// <summary>
        /// Sender and args are both passed as null, so handlers can only re-read the controller's
        /// properties.
        /// </summary>
        private void FireCropStateChanged() {
            if (CropStateChanged != null) {
                CropStateChanged(null, null);
            }
        }

        #endregion

        #region Handlers

        #region Event

        /// <summary>
        /// Hit zones are boxes of the system's cursor size (Mono gives most cursors a Size of 0)
        /// centred on the corners and edges, with the centre zone
        /// inset by half a cursor. For example, a 32x32 cursor gives a top-left zone from X-16 to
        /// X+16. If the rectangle is narrower than the cursor, the edge and centre zones get a
        /// negative size and never match, so only the corners can be hit.
        /// </summary>
        private ERectangleArea GetMousePositionInCropBox(Point mouseLoc) {
            var retVal = ERectangleArea.Outside;
            // With no rectangle there are no zones to build, so every point counts as Outside.
            if (this.cropRect == Rectangle.Empty)
                return retVal;
            var cursorWidthH = SystemInformation.CursorSize.Width / 2;
            var cursorHeightH = SystemInformation.CursorSize.Height / 2;
            Rectangle topLeftRect = new Rectangle(this.cropRect.X - cursorWidthH, this.cropRect.Y - cursorHeightH, cursorWidthH * 2, cursorHeightH * 2);
            Rectangle topCenterdRect = new Rectangle(this.cropRect.X + cursorWidthH, this.cropRect.Y - cursorHeightH, this.cropRect.Width - cursorWidthH * 2, cursorHeightH * 2);
            Rectangle topRightRect = new Rectangle(this.cropRect.Right - cursorWidthH, this.cropRect.Y - cursorHeightH, cursorWidthH * 2, cursorHeightH * 2);

            Rectangle middleLeftRect = new Rectangle(this.cropRect.X - cursorWidthH, this.cropRect.Y + cursorHeightH, cursorWidthH * 2, this.cropRect.Height - cursorHeightH * 2);
            Rectangle middleRightRect = new Rectangle(this.cropRect.Right - cursorWidthH, this.cropRect.Y + cursorHeightH, cursorWidthH * 2, this.cropRect.Height - cursorHeightH * 2);

            Rectangle bottomLeftRect = new Rectangle(this.cropRect.X - cursorWidthH, this.cropRect.Bottom - cursorHeightH, cursorWidthH * 2, cursorHeightH * 2);
            Rectangle bottomCenterRect = new Rectangle(this.cropRect.X + cursorWidthH, this.cropRect.Bottom - cursorHeightH, this.cropRect.Width - cursorWidthH * 2, cursorHeightH * 2);
            Rectangle bottomRightRect = new Rectangle(this.cropRect.Right - cursorWidthH, this.cropRect.Bottom - cursorHeightH, cursorWidthH * 2, cursorHeightH * 2);

            Rectangle centerRect = new Rectangle(this.cropRect.Left + cursorWidthH, this.cropRect.Top + cursorHeightH, this.cropRect.Width - cursorWidthH * 2, this.cropRect.Height - cursorHeightH * 2);

            // Parallel to the array below, and the first zone that contains the point wins.
            // Rectangle.Contains excludes the right and bottom edges, so neighbouring zones share
            // no pixel and the whole interior is covered.
            Rectangle[] rects = new Rectangle[] { topLeftRect, topCenterdRect, topRightRect,
                                                             middleLeftRect, middleRightRect,
                                                  bottomLeftRect, bottomCenterRect, bottomRightRect,
                                                  centerRect };

            ERectangleArea[] retVals = new ERectangleArea[] {ERectangleArea.TopLeft,ERectangleArea.TopCenter, ERectangleArea.TopRight,
                                                             ERectangleArea.MiddleLeft, ERectangleArea.MiddleRight,
                                                             ERectangleArea.BottomLeft,  ERectangleArea.BottomCenter, ERectangleArea.BottomRight,
                                                             ERectangleArea.MiddleCenter};

            for (int i = 0; i < rects.Length; ++i) {
                var rct = rects[i];
                if (rct.Contains(mouseLoc)) {
                    retVal = retVals[i];
                    break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Converts a screen rectangle to image units through the control. During a drag, the
        /// rectangle passed in carries the drag distance as its size, which can be negative; the
        /// caller checks the signs afterwards.
        /// </summary>
        private Rectangle GetImageUnitsRectangle(Rectangle screenRect) {
            return ctrlImage.GetImageRectangle(screenRect.Location, new Size(screenRect.Width, screenRect.Height));
        }


        /// <summary>
        /// Crop rectangle in image coordinates (without resize factor)
        /// </summary>
        private Rectangle CropRectangleImageUnits {
            get;
            set;
        }

        private void DisplayImageImageMouseDown(object sender, MouseEventArgs e) {
            if (!inCropMode) {
                return;
            }

            // Outside means this press will draw a fresh rectangle. Any other zone means the
            // existing box will be moved or resized.
            this.startDragPosition = GetMousePositionInCropBox(e.Location);

            // The early return already guarantees crop mode, so every press in crop mode starts a
            // drag, including one outside the box.
            if (inCropMode || this.startDragPosition != ERectangleArea.Outside) {
                inDragMode = true;
                startDragX = e.X;
                startDragY = e.Y;
                startDragCropRect = CropRectangleImageUnits;
            }
        }

        /// <summary>
        /// Absolute tolerance of 1e-7. It is used to treat the ratio as unset when it is zero.
        /// </summary>
        public static bool FloatEquals(float val1, float val2) {
            return Math.Abs(val2 - val1) < 0.0000001;
        }



        /// <summary>
        /// Any rectangle that leaves the photo is dropped, so the previous box stays on screen for
        /// that move. For example, on an 800-pixel-wide photo, X 700 with width 150 gives Right 850
        /// and is ignored.
        /// </summary>
        private void RefreshCropRect(Rectangle newCropRect) {
            // Cropped rectangle in image units; note: "Location" member used for X,Y!
            if (newCropRect.Left < 0 || newCropRect.Top < 0 || newCropRect.Right > ctrlImage.Photo.Width || newCropRect.Bottom > ctrlImage.Photo.Height)
                return;

            // Save and calculate cropping rectange
            this.CropRectangleImageUnits = newCropRect;
            // The screen copy keeps hit testing in line with the box as drawn at the current
            // display scale.
            cropRect = ctrlImage.PixelRectToScreen(newCropRect);

            ctrlImage.ShowRectangleBox(newCropRect);
        }

        private void DisplayImageImageMouseMove(object sender, MouseEventArgs e) {
            if (!inCropMode)
                return;

            if (inDragMode) {
                // Display is posibly scaled. Rectangle on a displayed image has 
                // different coordinates than crop rectangle on an image with original size.
                Rectangle offsetRect = GetImageUnitsRectangle(new Rectangle(startDragX, startDragY, e.X - startDragX, e.Y - startDragY));

                // Save and calculate cropping rectange parameters here
                float left = offsetRect.Left;
                float top = offsetRect.Top;
                float width = offsetRect.Width;
                float height = offsetRect.Height;

                // this section is called when user draws a new rect
                if (this.startDragPosition == ERectangleArea.Outside) {
                    // Too short a drag in either direction falls to the else branch, which removes
                    // the box.
                    if (Math.Abs(width) > MinCropRectWidth && Math.Abs(height) > MinCropRectHeight) // Omit AntiAliasing rect
                    {
                        // Flips a leftward drag so left is the smaller edge, then clamps at 0 by
                        // shortening the width. For example, left 50 and width -80 give left -30
                        // and width 80, which then become left 0 and width 50.
                        if (width < 0) {
                            width = Math.Abs(width);
                            left -= width;
                            if (left < 0) {
                                width = width + left;
                                left = 0;
                            }
                        }
                        if (height < 0) {
                            height = Math.Abs(height);
                            top -= height;
                            if (top < 0) {
                                height = height + top;
                                top = 0;
                            }
                        }
                        // With a ratio set, the dragged height is discarded and derived from the
                        // width: width 200 at 0.75 gives height 150. If that runs past the bottom,
                        // RefreshCropRect drops the update.
                        if (!FloatEquals(cropRatio, 0)) {
                            height = width * cropRatio;
                        }

                        RefreshCropRect(System.Drawing.Rectangle.Round(new RectangleF(left, top, width, height)));
                    }
                    else {
                        // Clearing both rectangles also makes hit testing return Outside until a
                        // new box is drawn.
                        cropRect = this.CropRectangleImageUnits = Rectangle.Empty;
                        ctrlImage.HideRectangleBox(); // Clear previous box
                    }
                }
                // this is called when user alterates the rt
                else {
                    Rectangle preCropRect = startDragCropRect;
                    float prevLeft = preCropRect.Left;
                    float prevTop = preCropRect.Top;
                    float prevWidth = preCropRect.Width;
                    float prevHeight = preCropRect.Height;

                    // Negating the drag turns it into a change of the rectangle. The direction
                    // factors below then pick, per zone, which edges move. For example, grabbing
                    // the left edge and dragging right by 30 gives left +30 and width -30.
                    float deltaX = -width;
                    float deltaY = -height;

                    float deltaWidth = deltaX;
                    float deltaHeight = deltaY;
                    // Computed before the zone checks below zero deltaX and deltaY. The side-edge
                    // adjustment further down needs the unzeroed drag.
                    if (!FloatEquals(cropRatio, 0)) {
                        deltaWidth = deltaX * cropRatio;
                        deltaHeight = deltaY / cropRatio;
                    }

                    float retDeltaWidth = deltaX;
                    float retDeltaHeight = deltaY;
                    float deltaDirWidth = 1;
                    float deltaDirHeight = 1;
                    // Moving the whole box: sizes stay fixed, and the -1 factors turn the negated
                    // drag back into a shift of the same amount and direction.
                    if (this.startDragPosition == ERectangleArea.MiddleCenter) {
                        retDeltaWidth = 0;
                        retDeltaHeight = 0;
                        deltaDirWidth = -1;
                        deltaDirHeight = -1;
                    }
                    // Side edges ignore vertical drag; top and bottom edges ignore horizontal
                    // drag.
                    if (this.startDragPosition == ERectangleArea.MiddleLeft || this.startDragPosition == ERectangleArea.MiddleRight) {
                        deltaY = retDeltaHeight = 0;
                    }

                    if (this.startDragPosition == ERectangleArea.TopCenter || this.startDragPosition == ERectangleArea.BottomCenter) {
                        deltaX = retDeltaWidth = 0;
                    }

                    // Right-hand and bottom zones keep their left or top edge fixed, and only the
                    // size changes.
                    if (this.startDragPosition == ERectangleArea.TopRight ||
                          this.startDragPosition == ERectangleArea.MiddleRight ||
                          this.startDragPosition == ERectangleArea.BottomRight) {
                        deltaX = 0;
                    }
                    if (this.startDragPosition == ERectangleArea.BottomLeft ||
                          this.startDragPosition == ERectangleArea.BottomCenter ||
                          this.startDragPosition == ERectangleArea.BottomRight) {
                        deltaY = 0;
                    }
                    if (this.startDragPosition == ERectangleArea.TopLeft ||
                          this.startDragPosition == ERectangleArea.MiddleLeft ||
                          this.startDragPosition == ERectangleArea.BottomLeft) {
                        deltaDirWidth = -1;
                    }
                    if (this.startDragPosition == ERectangleArea.TopLeft ||
                          this.startDragPosition == ERectangleArea.TopCenter ||
                          this.startDragPosition == ERectangleArea.TopRight) {
                        deltaDirHeight = -1;
                    }
                    // With a ratio, corners take their size change from the vertical drag alone,
                    // and both sides change by that amount. Left corners also move left by it,
                    // with signs set so the right edge stays put.
                    if (!FloatEquals(cropRatio, 0)) {
                        if (this.startDragPosition == ERectangleArea.BottomRight) {
                            retDeltaWidth = retDeltaHeight;
                        }
                        else if (this.startDragPosition == ERectangleArea.TopRight) {
                            retDeltaWidth = retDeltaHeight;
                            deltaDirWidth = -1;
                        }
                        else if (this.startDragPosition == ERectangleArea.BottomLeft) {
                            deltaX = retDeltaWidth = retDeltaHeight;
                            deltaDirWidth = 1;
                            deltaDirHeight = 1;
                        }
                        else if (this.startDragPosition == ERectangleArea.TopLeft) {
                            deltaX = retDeltaWidth = retDeltaHeight;
                            deltaDirHeight = -1;
                        }
                    }

                    float newLeft = prevLeft + deltaDirWidth * deltaX;
                    float newTop = prevTop + deltaDirHeight * deltaY;
                    float newWidth = prevWidth + (-deltaDirWidth) * retDeltaWidth;
                    float newHeight = prevHeight + (-deltaDirHeight) * retDeltaHeight;

                    // Side and top/bottom edges grow the other dimension by the ratio-scaled drag,
                    // split evenly on both sides. For example, dragging the right edge 40 right at
                    // ratio 0.5 adds 40 to the width and 20 to the height, and moves the top up by
                    // 10.
                    if (!FloatEquals(cropRatio, 0)) {
                        if (this.startDragPosition == ERectangleArea.MiddleLeft || startDragPosition == ERectangleArea.MiddleRight) {
                            newTop = newTop - (-deltaDirWidth) * deltaWidth / 2;
                            newHeight = newHeight + (-deltaDirWidth) * deltaWidth;
                        }
                        else if (this.startDragPosition == ERectangleArea.TopCenter || startDragPosition == ERectangleArea.BottomCenter) {
                            newLeft = newLeft - (-deltaDirHeight) * deltaHeight / 2;
                            newWidth = newWidth + (-deltaDirHeight) * deltaHeight;
                        }
                    }

                    left = newLeft;
                    top = newTop;
                    width = newWidth;
                    height = newHeight;

                    // A resize or move that would cross the photo edge is dropped here, and the
                    // box stays where the last valid move left it.
                    RefreshCropRect(System.Drawing.Rectangle.Round(new RectangleF(left, top, width, height)));
                }
                // Fires on every drag move, so listeners see CanCrop and the rectangle change
                // live.
                FireCropStateChanged();
            }
            else { // change mouse cursor based on its position
                // Maps each hit-test result to a cursor: resize arrows on edges and corners, a
                // hand in the centre, and the default cursor outside. Every value the hit test can
                // return has an entry, so the dictionary lookup cannot miss.
                ERectangleArea[] rects = new ERectangleArea[] { ERectangleArea.TopLeft,ERectangleArea.TopCenter, ERectangleArea.TopRight,
                                                             ERectangleArea.MiddleLeft, ERectangleArea.MiddleCenter, ERectangleArea.MiddleRight,
                                                             ERectangleArea.BottomLeft,  ERectangleArea.BottomCenter, ERectangleArea.BottomRight, 
                                                             ERectangleArea.Outside};

                System.Windows.Forms.Cursor[] cursors = new System.Windows.Forms.Cursor[] { System.Windows.Forms.Cursors.SizeNWSE, System.Windows.Forms.Cursors.SizeNS, System.Windows.Forms.Cursors.SizeNESW,
                                                                                System.Windows.Forms.Cursors.SizeWE, System.Windows.Forms.Cursors.Hand, System.Windows.Forms.Cursors.SizeWE,
                                                                                System.Windows.Forms.Cursors.SizeNESW, System.Windows.Forms.Cursors.SizeNS, System.Windows.Forms.Cursors.SizeNWSE, 
                                                                                System.Windows.Forms.Cursors.Default};

                Dictionary<ERectangleArea, Cursor> cursorsDictionary = new Dictionary<ERectangleArea, Cursor>();
                for (int i = 0; i < rects.Length; ++i) {
                    var rct = rects[i];
                    cursorsDictionary.Add(rct, cursors[i]);
                }
                ctrlImage.Cursor = cursorsDictionary[GetMousePositionInCropBox(e.Location)];
            }
        }

        private void DisplayImageImageMouseUp(object sender, MouseEventArgs e) {
            if (!inCropMode) {
                return;
            }

            // The rectangle stays as drawn. Only the drag ends, which lets CanCrop become true
            // again.
            inDragMode = false;

            FireCropStateChanged();
        }
        #endregion
        #endregion

        #region Behaviour

        /// <summary>
        /// The control's buffering setting before crop mode, restored by StopCropMode.
        /// </summary>
        private bool initEnable2xBuffer;
        /// <summary>
        /// StartCropMode and StopCropMode must be paired. A second start without a stop adds the
        /// handlers again, so each event runs twice, and it overwrites the saved buffering flag
        /// with true.
        /// </summary>
        public void StartCropMode() {
            //Clear old crops
            cropRect = CropRectangleImageUnits = Rectangle.Empty;

            inDragMode = false;

            initEnable2xBuffer = ctrlImage.EnableDoubleBuffering;
            ctrlImage.EnableDoubleBuffering = true;  //Usefull to prevent flickering!

            ctrlImage.ImageMouseMove += DisplayImageImageMouseMove;
            ctrlImage.MouseDown += DisplayImageImageMouseDown;
            ctrlImage.MouseUp += DisplayImageImageMouseUp;

            inCropMode = true;
            FireCropStateChanged();
        }

        public void StopCropMode() {
            // The rectangle fields are left as they are. CanCrop turns false through inCropMode,
            // and the box is removed from the display.
            inCropMode = false;

            ctrlImage.UnDrawBox();

            ctrlImage.ImageMouseMove -= DisplayImageImageMouseMove;
            ctrlImage.MouseDown -= DisplayImageImageMouseDown;
            ctrlImage.MouseUp -= DisplayImageImageMouseUp;

            ctrlImage.EnableDoubleBuffering = initEnable2xBuffer;

            FireCropStateChanged();
        }


        /// <summary>
        /// If rect also crops PBuffer, we must have provided a pointer to rect because rect will be changed
        /// ImageBuffer is always cropped only by provided rect.
        /// </summary>
        public void CropImage(Quarevel.Imaging.PhotoImage image, Rectangle rect) {
            // Only LDR images get a cropped buffer here. For any other image, the null value set
            // below is assigned as its buffer.
            PBuffer croppedBuf = null;
            try {
                if (image.IsLdr) {
                        croppedBuf = Quarevel.Imaging.InteropWrapper.GetCroppedImage(image, rect);
                }
                image.Width = rect.Width;
                image.Height = rect.Height;
                image.ImageBuffer = croppedBuf;
            } catch (Exception) {
                if (croppedBuf != null)
                    croppedBuf.Dispose();
                throw;
            }
        }

        public void DoCrop(Quarevel.Imaging.PhotoImage curImage, bool refreshImage) {
            // Clamps the rectangle to the image. For a 1000-pixel-wide image, X 900 with width 200
            // becomes width 100, and X 1100 gives width 0, which turns the crop into a no-op.
            var rect = this.CropRectangleImageUnits;
            if (rect.X + rect.Width > curImage.Width) {
                rect.Width = Math.Max(0, curImage.Width - rect.X);
            }
            if (rect.Y + rect.Height > curImage.Height) {
                rect.Height = Math.Max(0, curImage.Height - rect.Y);
            }
            // No-op when either side is 0 or the rectangle covers the whole image.
            if (rect.Width == 0 || rect.Height == 0 || (rect.Width == curImage.Width && rect.Height == curImage.Height)) {
                return;
            }

            CropImage(curImage, rect);

            this.CropRectangle = rect;

            // The selection is consumed, so another crop needs a new drag.
            this.cropRect = this.CropRectangleImageUnits = Rectangle.Empty;

            // Update
            if (refreshImage) {
                // Callers passing false must update the display themselves. The controller state
                // below is updated either way.
                ctrlImage.SetPhotoImage(curImage);
                ctrlImage.HideRectangleBox();
                ctrlImage.Refresh();
            }

            this.IsCropped = true;
            this.FireCropStateChanged();
        }

        /// <summary>
        /// A zero ratio only clears the constraint. With a rectangle present, the height is
        /// recomputed from the width and truncated. The box is moved up if it runs past the bottom,
        /// and if it still does not fit, the height is clamped to the photo and the width is shrunk
        /// to match. For example, on a 600-pixel-tall photo, width 800 at ratio 1 gives height 800
        /// and top -200, which become height 600, top 0 and width 600.
        /// </summary>
        public void SetRatio(float newRatio) {
            if (CropRectangleImageUnits != System.Drawing.Rectangle.Empty && !FloatEquals(newRatio, 0)) {
                var R = CropRectangleImageUnits;

                var cropWidth = R.Width;
                var cropHeight = R.Height;
                var cropTop = R.Y;
                var cropLeft = R.X;

                cropHeight = (int)(cropWidth * newRatio);

                // Make sure taht the frame falls within the image
                if (cropTop + cropHeight > ctrlImage.Photo.Height) {
                    cropTop = ctrlImage.Photo.Height - cropHeight;
                    if (cropTop < 0) {
                        cropHeight = cropHeight + cropTop;
                        cropTop = 0;
                        cropWidth = (int)(cropHeight / newRatio);
                    }
                }

                // The width is not checked against the right edge here. RefreshCropRect drops a
                // rectangle that does not fit and keeps the old one.
                RefreshCropRect(new Rectangle(cropLeft, cropTop, cropWidth, cropHeight));
            }
            // Stored even when the rectangle update was dropped, so later drags use the new ratio.
            this.cropRatio = newRatio;
        }

        /// <summary>
        /// Resets only the flags and CropRectangle. The image keeps the size and buffer that
        /// CropImage gave it.
        /// </summary>
        public void UndoCrop() {
            if (IsCropped) {
                IsCropped = false;
                CropRectangle = Rectangle.Empty;

                FireCropStateChanged();
            }
        }

        /// <summary>
        /// Each value is a distinct bit, but the code here compares them one at a time and never
        /// combines them.
        /// </summary>
        private enum ERectangleArea
        {
            TopLeft = 0x0001, TopCenter = 0x0002, TopRight = 0x0004,
            MiddleLeft = 0x0010, MiddleCenter = 0x0020, MiddleRight = 0x0040,
            BottomLeft = 0x0100, BottomCenter = 0x0200, BottomRight = 0x0400,
            Outside = 0x0800
        }

        #endregion
    }
}
