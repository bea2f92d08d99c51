using System;
using System.Drawing;

namespace TorleNex
{
    /// <summary>
    /// Asks for the image beside a row's cell to be painted: where, and for which row and field.
    /// </summary>
    public class CustomCellImagePaintEventArgs : EventArgs
    {
        public Graphics Graphics { get; }

        /// <summary>
        /// The area of the image.
        /// </summary>
        public Rectangle ImageBounds { get; }

        public int RowIndex { get; }

        public string FieldName { get; }

        public object RowItem { get; }

        public CustomCellImagePaintEventArgs(Graphics graphics, Rectangle imageBounds, int rowIndex, string fieldName, object rowItem)
        {
            Graphics = graphics;
            ImageBounds = imageBounds;
            RowIndex = rowIndex;
            FieldName = fieldName;
            RowItem = rowItem;
        }
    }
}
