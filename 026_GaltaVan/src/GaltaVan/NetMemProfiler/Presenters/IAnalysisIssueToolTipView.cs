/*
 * Analysis issue view shown as a tool tip at a System.Drawing rectangle, raising ShowToolTip
 * events.
 */
using System.Drawing;
using System;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public interface IAnalysisIssueToolTipView : IPopupAnalysisIssueView, IAnalysisIssueView
	{
        void ShowAt(Rectangle elementBounds);
        
        event EventHandler<AnalysisIssuesToolTipEventArgs> ShowToolTip;
	}
}
