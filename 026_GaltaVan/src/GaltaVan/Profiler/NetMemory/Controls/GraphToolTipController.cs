using System;
using GaltaVan.Metadata;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Memory.UI;
using System.Drawing;

namespace GaltaVan.Profiler.NetMemory.Controls
{
    /// <summary>
    /// Base class for GraphTooltipControllers that contains the
    /// ToolTipView that shows the tooltip and manages the tooltip's visibility.
    /// </summary>
    public class GraphToolTipController : Controller
    {
        private ProfilerModel model;
        private GraphTooltipManager manager;
        private ToolTipView toolTipView;

        /// <summary>
        /// Initializes a new instance of the GraphToolTipController class.
        /// </summary>
        /// <param name="model">The model whose data will be visualized.</param>
        /// <param name="graph">The tooltip manager, which will be accesses to determine when the tooltip should 
        /// pop up. Can be null for static tooltip controllers.</param>
        /// <param name="toolTipView">The view that shows the tooltip.</param>
        public GraphToolTipController(ProfilerModel model, GraphTooltipManager graph, ToolTipView toolTipView)
        {
            // Only the view is required. A null model makes the Comparison and NameInfo getters
            // throw, and a null manager is skipped when the tooltip closes.
            Guard.ArgumentNotNull(toolTipView, "toolTipView");

            this.model = model;
            this.manager = graph;
            this.toolTipView = toolTipView;
            // Subscribed through a private handler so subclasses can override the virtual method
            // while the subscription stays fixed.
            this.toolTipView.TooltipClosing += new EventHandler<ToolTipClosingEventArgs>(OnToolTipViewTooltipClosing);
        }

        /// <summary>
        /// Called every time the tooltip is closed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A TooltipArgs that contains the event data.</param>
        protected virtual void ToolTipView_TooltipClosing(object sender, ToolTipClosingEventArgs e)
        {
            // Tooltip options are saved before the manager is told, so they are up to date when it
            // reacts.
            if (toolTipView is IToolTipOptionsView)
            {
                ((IToolTipOptionsView)toolTipView).UpdatePopupToolOptions();
            }

            if (manager != null)
            {
                manager.PopupClosing(e);
            }
        }

        private void OnToolTipViewTooltipClosing(object sender, ToolTipClosingEventArgs e)
        {
            ToolTipView_TooltipClosing(sender, e);
        }

        /// <summary>
        /// Gets the tooltip view that this controller controls.
        /// </summary>
        public ToolTipView TooltipView
        {
            get { return this.toolTipView; }
        }

        /// <summary>
        /// Gets the comparison object for analyses visualized, or null if none
        /// is available.
        /// </summary>
        public ProfilerComparison Comparison
        {
            get { return this.model.Comparison; }
        }

        /// <summary>
        /// Gets the manager, or null if none is available.
        /// </summary>
        public GraphTooltipManager Manager
        {
            get { return this.manager; }
        }

        /// <summary>
        /// Gets the name provider used to get metadata for the types used to create the visible graphs.
        /// </summary>
        private NameProvider NameInfo
        {
            get { return this.model.NameProvider; }
        }

        /// <summary>
        /// Display text for each level. Unknown values throw.
        /// </summary>
        internal static string GetAnalysisInfoLevelDescription(AnalysisInfoLevel level)
        {
            switch (level)
            {
                case AnalysisInfoLevel.Error: return "Error";
                case AnalysisInfoLevel.SeriousWarning: return "Serious warning";
                case AnalysisInfoLevel.IndirectWarning: return "Indirect warning";
                case AnalysisInfoLevel.Warning: return "Warning";
                case AnalysisInfoLevel.MinorWarning: return "Minor warning";
                case AnalysisInfoLevel.IndirectInformation: return "Indirect information";
                case AnalysisInfoLevel.Information: return "Information";
                case AnalysisInfoLevel.Suggestion: return "Suggestion";
                case AnalysisInfoLevel.Pending: return "Pending";
                default:
                    throw new ArgumentOutOfRangeException("level", level, "Invalid AnalysisInfoLevel");
            }
        }

        /// <summary>
        /// Error and SeriousWarning share one icon. Pending has no icon and throws like an unknown
        /// value.
        /// </summary>
        internal static System.Drawing.Image GetImage(AnalysisInfoLevel level)
        {
            switch (level)
            {
                case AnalysisInfoLevel.Error:
                case AnalysisInfoLevel.SeriousWarning:
                    return Properties.Resources.Error_16x16;
                case AnalysisInfoLevel.IndirectWarning:
                    return Properties.Resources.WarningIndirect_16x16;
                case AnalysisInfoLevel.Warning:
                    return Properties.Resources.Warning_16x16;
                case AnalysisInfoLevel.MinorWarning:
                    return Properties.Resources.WarningMinor_16x16;
                case AnalysisInfoLevel.IndirectInformation:                    
                    return Properties.Resources.InformationIndirect_16x16;
                case AnalysisInfoLevel.Information:
                    return Properties.Resources.Information_16x16;
                case AnalysisInfoLevel.Suggestion:
                    return Properties.Resources.Suggestion_16x16;
                default:
                    throw new ArgumentOutOfRangeException("level", level, "Invalid AnalysisInfoLevel");
            }
        }

        /// <summary>
        /// Key names for each level. Error maps to "SeriousWarning".
        /// </summary>
        internal static string GetAnalysisInfoLevelName(AnalysisInfoLevel level)
        {
            switch (level)
            {
                case AnalysisInfoLevel.Error:                
                case AnalysisInfoLevel.SeriousWarning: return "SeriousWarning";
                case AnalysisInfoLevel.IndirectWarning: return "IndirectWarning";
                case AnalysisInfoLevel.Warning: return "Warning";
                case AnalysisInfoLevel.MinorWarning: return "MinorWarning";
                case AnalysisInfoLevel.IndirectInformation: return "IndirectInformation";
                case AnalysisInfoLevel.Information: return "Information";
                case AnalysisInfoLevel.Suggestion: return "Suggestion";
                case AnalysisInfoLevel.Pending: return "Pending";
                default:
                    throw new ArgumentOutOfRangeException("level", level, "Invalid AnalysisInfoLevel");
            }
        }
    }
}
