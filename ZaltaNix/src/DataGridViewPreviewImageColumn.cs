using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ZaltaNix
{
    /// <summary>
    /// A grid column that draws each row's thumbnail (a Bitmap value) scaled into a box
    /// imageHeight high and as wide as the column, keeping its proportions, centred across the
    /// column; rows are MinimumHeight high so that a gap separates the thumbnails.
    /// </summary>
    public class DataGridViewPreviewImageColumn : DataGridViewColumn
    {
        private int imageHeight;
        private int gap;

        public DataGridViewPreviewImageColumn(int imageHeight, int gap)
            : base(new DataGridViewPreviewImageCell())
        {
            this.imageHeight = imageHeight;
            this.gap = gap;
        }

        /// <summary>
        /// Centres the thumbnail in the height of the row; otherwise it sits half a gap below the
        /// row's top.
        /// </summary>
        public bool CenterVertically { get; set; }

        /// <summary>
        /// The height that a row needs: a thumbnail and one gap.
        /// </summary>
        public int MinimumHeight
        {
            get { return imageHeight + gap; }
        }

        internal int ImageHeight
        {
            get { return imageHeight; }
        }

        internal int Gap
        {
            get { return gap; }
        }

        private class DataGridViewPreviewImageCell : DataGridViewImageCell
        {
            /// <summary>
            /// The thumbnail itself; a row without one (DBNull) draws nothing rather than an error
            /// image.
            /// </summary>
            protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle,
                System.ComponentModel.TypeConverter valueTypeConverter, System.ComponentModel.TypeConverter formattedValueTypeConverter,
                DataGridViewDataErrorContexts context)
            {
                return value as Image;
            }

            protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
                DataGridViewElementStates cellState, object value, object formattedValue, string errorText,
                DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
            {
                // The base draws the background and borders; the thumbnail is drawn here.
                base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, null, null, errorText, cellStyle,
                    advancedBorderStyle, paintParts & ~DataGridViewPaintParts.ContentForeground);

                Image image = value as Image;
                DataGridViewPreviewImageColumn column = OwningColumn as DataGridViewPreviewImageColumn;
                if (image == null || column == null || (paintParts & DataGridViewPaintParts.ContentForeground) == 0)
                    return;

                // Fit the thumbnail into the column's width and the image height: a wide photo
                // 120x80 in a 95 high, 142 wide box becomes 142x95 or less, never stretched.
                float scale = Math.Min((float)cellBounds.Width / image.Width, (float)column.ImageHeight / image.Height);
                int width = (int)(image.Width * scale);
                int height = (int)(image.Height * scale);
                int left = cellBounds.Left + (cellBounds.Width - width) / 2;
                int top = column.CenterVertically ? cellBounds.Top + (cellBounds.Height - height) / 2
                                                  : cellBounds.Top + column.Gap / 2;

                GraphicsState state = graphics.Save();
                graphics.SetClip(cellBounds, CombineMode.Intersect);
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(image, new Rectangle(left, top, width, height));
                graphics.Restore(state);
            }
        }
    }
}
