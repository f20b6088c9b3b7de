/*
 * Declares the plot's UI commands as shared static fields, each created by registering a string
 * key with UICommandManager.AddCommand. The commands cover selection and zoom modes, showing all
 * data, resetting and undoing zoom, autoscaling all axes or only X, X right or Y, locking the X
 * axis range, zooming in and out, a data reader, linear, log, absolute, relative and current
 * scaling, and multi-plot offset and scale. The class holds no other state, and its public
 * constructor makes an instance with nothing in it.
 */
using GaltaVan.UI;

namespace Plots
{
    public class PlotCommands
	{
		public PlotCommands()
		{
		}

		/// <summary>
		/// With no static constructor, these initializers run in textual order, no later than the
		/// first access to any of the fields. Each key is therefore registered before code can read
		/// its command.
		/// </summary>
		public static readonly UICommand SelectionMode =
			UICommandManager.AddCommand("selectionMode");
		public static readonly UICommand ZoomMode =
			UICommandManager.AddCommand("zoomMode");
		public static readonly UICommand ScaleToShowAll =
			UICommandManager.AddCommand("scaleToShowAll");
		public static readonly UICommand ResetZoom =
			UICommandManager.AddCommand("resetZoom");
		public static readonly UICommand UndoZoom =
			UICommandManager.AddCommand("undoZoom");
		public static readonly UICommand AutoscaleAll =
			UICommandManager.AddCommand("autoscaleAll");
		public static readonly UICommand AutoscaleX =
			UICommandManager.AddCommand("autoscaleX");
        public static readonly UICommand AutoscaleXRight =
           UICommandManager.AddCommand("autoscaleXRight");
		public static readonly UICommand AutoscaleY =
			UICommandManager.AddCommand("autoscaleY");
		public static readonly UICommand LockXAxisRange =
			UICommandManager.AddCommand("lockXAxisRange");
		public static readonly UICommand ZoomIn =
			UICommandManager.AddCommand("zoomIn");
		public static readonly UICommand ZoomOut =
			UICommandManager.AddCommand("zoomOut");
		public static readonly UICommand DataReader =
			UICommandManager.AddCommand("dataReader");
		public static readonly UICommand ScalingLinear =
			UICommandManager.AddCommand("scalingLinear");
        public static readonly UICommand ScalingLog =
			UICommandManager.AddCommand("scalingLog");
		public static readonly UICommand ScalingAbsolute =
			UICommandManager.AddCommand("scalingAbsolute");
		public static readonly UICommand ScalingRelative =
			UICommandManager.AddCommand("scalingRelative");
        public static readonly UICommand ScalingCurrent =
           UICommandManager.AddCommand("scalingCurrent");
		public static readonly UICommand PlotMultiOffset =
			UICommandManager.AddCommand("plotMultiOffset");
		public static readonly UICommand PlotMultiScale =
			UICommandManager.AddCommand("plotMultiScale");
	}
}
