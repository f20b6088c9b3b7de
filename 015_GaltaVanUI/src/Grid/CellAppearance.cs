namespace GaltaVan.UI.Grid
{
    using System;
    using System.Drawing;
    using System.Globalization;

    using GaltaVan.Drawing;

    /// <summary>
    /// The drawing resources of one grid element, built once by GridArea and handed to the cell
    /// viewers. A null BackBrush means the background is not filled.
    /// </summary>
    public class CellAppearance
    {
        private readonly HybridFont font;
        private readonly HybridBrush backBrush;
        private readonly HybridBrush foreBrush;
        private readonly HybridPen leftBorderPen;
        private readonly HybridPen topBorderPen;
        private readonly HybridPen rightBorderPen;
        private readonly HybridPen bottomBorderPen;
        private readonly StringFormat stringFormat;
        private readonly CultureInfo cultureInfo;

        public CellAppearance( HybridFont font, HybridBrush backBrush, HybridBrush foreBrush,
            HybridPen leftBorderPen, HybridPen topBorderPen, HybridPen rightBorderPen, HybridPen bottomBorderPen,
            StringFormat stringFormat, CultureInfo cultureInfo )
        {
            this.font = font;
            this.backBrush = backBrush;
            this.foreBrush = foreBrush;
            this.leftBorderPen = leftBorderPen;
            this.topBorderPen = topBorderPen;
            this.rightBorderPen = rightBorderPen;
            this.bottomBorderPen = bottomBorderPen;
            this.stringFormat = stringFormat;
            this.cultureInfo = cultureInfo;
        }

        public HybridFont Font { get { return font; } }

        public HybridBrush BackBrush { get { return backBrush; } }

        public HybridBrush ForeBrush { get { return foreBrush; } }

        public HybridPen LeftBorderPen { get { return leftBorderPen; } }

        public HybridPen TopBorderPen { get { return topBorderPen; } }

        public HybridPen RightBorderPen { get { return rightBorderPen; } }

        public HybridPen BottomBorderPen { get { return bottomBorderPen; } }

        public StringFormat StringFormat { get { return stringFormat; } }

        /// <summary>
        /// The grid's culture, used to format cell values.
        /// </summary>
        public IFormatProvider FormatProvider { get { return cultureInfo; } }
    }
}
