/*
 * Small plot UI helpers: two interaction modes, each of which installs a single interactor in a
 * plot container while active and clears all interactors when left. The file also holds data
 * objects for axis-line display switches and autoscale settings, plus int constant sets for tick
 * labels and tick direction.
 */
using System.Resources;
using System.Windows.Forms;
using DevExpress.Utils.Design;

namespace GaltaVan.UI.Plots
{
    #region Class IntervalSelectMode

    /// <summary>
    /// On entry, the container's interactors are replaced by the interval chooser alone; on exit,
    /// null is passed, and canChangeMode always allows leaving.
    /// </summary>
    public class IntervalSelectMode : IUIMode
    {
        private IPlotContainer plotContainer;
        private AxisIntervalChooser intervalChooser;

        public IntervalSelectMode(IPlotContainer plotContainer, AxisIntervalChooser intervalChooser)
        {
            this.plotContainer = plotContainer;
            this.intervalChooser = intervalChooser;
        }

        public void onEnterMode(IUIMode previousMode)
        {
            plotContainer.SetInteractors(new IPlotInteractor[] { intervalChooser });
        }

        public void onLeaveMode(IUIMode newMode)
        {
            plotContainer.SetInteractors(null);
        }

        public bool canChangeMode()
        {
            return true;
        }
    }

    #endregion
    #region Class CoordinateSelectMode

    /// <summary>
    /// Same pattern with the coordinate chooser, but leaving also redraws the container after the
    /// interactors are cleared.
    /// </summary>
    public class CoordinateSelectMode : IUIMode
    {
        private readonly IPlotContainer m_plotContainer;
        private readonly AxisCoordinateChooser m_coordinateChooser;

        public CoordinateSelectMode(IPlotContainer plotContainer, AxisCoordinateChooser coordinateChooser)
        {
            m_plotContainer = plotContainer;
            m_coordinateChooser = coordinateChooser;
        }

        public void onEnterMode(IUIMode previousMode)
        {
            m_plotContainer.SetInteractors(new IPlotInteractor[] { m_coordinateChooser });
        }

        public void onLeaveMode(IUIMode newMode)
        {
            m_plotContainer.SetInteractors(null);
            m_plotContainer.Redraw();
        }

        public bool canChangeMode()
        {
            return true;
        }
    }

    #endregion
    #region Class AxisLine
    /// <summary>
    /// Plain display switches; all start false until set.
    /// </summary>
    public sealed class AxisLine
    {
        public bool wantTicksIn;
        public bool wantTicksOut;
        public bool wantAxisLine;
        public bool wantAxisText;
        public bool wantTickTexts;
        public bool wantOffsetText;
        public bool wantTypeNUnitText;

        public AxisLine()
        {
        }
    }

    #endregion
    #region Class AutoScaleData
    /// <summary>
    /// type is a plain int with no check against the constants declared here. LinearAxis reads
    /// lowEnd/highEnd minMargin and minHysteresis as fractions of the range length.
    /// </summary>
    public sealed class AutoScaleData
    {
        public const int MIN_MAX = 0;
        public const int MIN_LOCKED_RANGE = 1;
        public const int MAX_LOCKED_RANGE = 2;
        public const int LAST_POINT = 3;
        public const int LAST_POINT_LOCKED_RANGE = 4;
        public const int NONE = 5;

        public int type;
        public bool useTotal;
        public AxisEnd lowEnd;
        public AxisEnd highEnd;

        public double minimumRangeLength;

        /// <summary>
        /// Stores the given AxisEnd objects as is, and leaves minimumRangeLength at 0.
        /// </summary>
        public AutoScaleData(int type, bool useTotal, AxisEnd lowEnd, AxisEnd highEnd)
        {
            this.type = type;
            this.useTotal = useTotal;
            this.lowEnd = lowEnd;
            this.highEnd = highEnd;
        }

        public AutoScaleData(int type, bool useTotal, AxisEnd lowEnd, AxisEnd highEnd, double minimumRangeLength)
        {
            this.type = type;
            this.useTotal = useTotal;
            this.lowEnd = lowEnd;
            this.highEnd = highEnd;
            this.minimumRangeLength = minimumRangeLength;
        }

        /// <summary>
        /// Gives type 0 (MIN_MAX), useTotal false, and fresh AxisEnd objects.
        /// </summary>
        public AutoScaleData()
        {
            lowEnd = new AxisEnd();
            highEnd = new AxisEnd();
        }
    }
    #endregion
    #region Class TickLabels

    /// <summary>
    /// Specifies how tick marks will be printed.
    /// </summary>
   public class TickLabels
    {
        /// <summary>
        /// Plain int constants rather than an enum, so any int can be passed where these are
        /// expected.
        /// </summary>
        public const int NONE = 0;
        public const int TICKS = 1;
        public const int TICKS_AND_OFFSET = 2;
    }

    #endregion
    #region Class TickDirection

    /// <summary>
    /// Specifies whether ticks should be drawn inside and/or outside the plot.
    /// </summary>
    public class TickDirection
    {
        /// <summary>
        /// Plain int constants; CROSS is 3, which equals INWARD | OUTWARD.
        /// </summary>
        public const int NONE = 0;
        public const int INWARD = 1;
        public const int OUTWARD = 2;
        public const int CROSS = 3;
    }
    #endregion




}
