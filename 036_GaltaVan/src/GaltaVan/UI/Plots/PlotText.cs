using GaltaVan.Drawing;
using GaltaVan.UI.Plots;
using GaltaVan.Util;
using System.Drawing;

namespace GaltaVan.UI.Plots
{
    /// <summary>
    /// Class that specifies text that should appear on a plot.
    /// The text can be placed anywhere on the plot.
    /// Can be used to draw a text when the mouse is over an event for instance.
    /// There are five constructors that can be used to give different amount of information
    /// how to draw the text.
    /// When this class only has str set it will default align to be placed on the top left of the point.
    /// </summary>
    public class PlotText
    {
        /// <summary>
        /// Priority values for placing texts; the constants leave gaps between them.
        /// </summary>
        internal const int PLOTTEXT_PRIORITY_NONE = 0;

        internal const int PLOTTEXT_PRIORITY_TICKTEXT = 8;

        internal const int PLOTTEXT_PRIORITY_EVENTSTR = 12;

        internal const int PLOTTEXT_PRIORITY_YOFFSET = 15;

        internal const int PLOTTEXT_PRIORITY_XOFFSET = 16;

        internal const int PLOTTEXT_PRIORITY_YTYPENUNIT = 31;

        internal const int PLOTTEXT_PRIORITY_XTYPENUNIT = 32;

        internal const int PLOTTEXT_PRIORITY_XAXISTEXT = 35;

        internal const int PLOTTEXT_PRIORITY_YAXISTEXT = 36;

        internal const int PLOTTEXT_PRIORITY_HIGHEST = 64;

        internal const int PLOTTEXT_INVALID_OBJECT_ID = -1;

        internal const int PTA_INSIDE = 0;

        internal const int PTA_OUTSIDE = 1;

        internal const int PTA_AREAS = 2;

        /// <summary>
        /// Align the rectangle to the left of the point
        /// </summary>
        public const int TA_LEFT = 0;

        /// <summary>
        /// Align the rectangle to the right of the point
        /// </summary>
        public const int TA_RIGHT = 1;
        /// <summary>
        /// Align the rectangle to the center of the point
        /// </summary>
        public const int TA_X_CENTER = 2;
        /// <summary>
        /// Masks the horizontal bits; left, right and center use values 0 to 2.
        /// </summary>
        public const int TA_X_MASK = 3;

        /// <summary>
        /// Align the rectangle to the bottom of the point
        /// </summary>
        public const int TA_TOP = 0;
        /// <summary>
        /// Align the rectangle to the top of the point
        /// </summary>
        public const int TA_BOTTOM = 4;

        /// <summary>
        /// Align the rectangle to the middle of the point
        /// </summary>
        public const int TA_Y_CENTER = 8;
        /// <summary>
        /// Masks the vertical bits 4 and 8, so one horizontal and one vertical flag can be ORed
        /// together in align without overlap.
        /// </summary>
        public const int TA_Y_MASK = 12;

        internal const int MD_NONE = 0;
        internal const int MD_LEFT = 1;
        internal const int MD_RIGHT = 2;
        internal const int MD_UP = 3;
        internal const int MD_DOWN = 4;

        internal const int SD_NONE = 0;
        internal const int SD_HORIZONTAL = 1;
        internal const int SD_VERTICAL = 2;

        internal string str;
        internal System.Drawing.PointF pos = new Point(0, 0);
        internal FontDescr font = null;
        internal GaltaVan.Drawing.HybridBrush textBrush = null;
        internal float width = 0;
        /// <summary>
        /// TA_LEFT | TA_TOP is 0, so a text with only str set keeps this default alignment.
        /// </summary>
        internal int align = TA_LEFT | TA_TOP;
        internal PlotTextId id = new PlotTextId();
        internal int moveDirection = MD_NONE;
        internal int scrollDirection = SD_NONE;
        /// <summary>
        /// Defaults to PTA_AREAS rather than inside or outside.
        /// </summary>
        internal int orientation = PTA_AREAS;
        internal int priority = PLOTTEXT_PRIORITY_NONE;
        internal bool isRichText = false;
    }
}

/*! \class PlotText
\brief PlotText class that specifies text that should appear on the plot. The text can be placed anywhere on the plot.

			*/
