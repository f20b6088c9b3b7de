/*
 * Event data pairing an element's bounds with the issues found for it; both are stored as given
 * and exposed read-only, with no null check on the issue collection.
 */
using GaltaVan.Profiler.Memory.Analysis;
using System;
using System.Drawing;
using System.Collections.ObjectModel;

namespace GaltaVan.NetMemProfiler.Presenters
{
	public class AnalysisIssuesToolTipEventArgs : EventArgs
	{
		private Rectangle m_elementBounds;
		private ReadOnlyCollection<GaltaVan.Profiler.Memory.Analysis.FoundAnalysisIssue> m_issues;

		public AnalysisIssuesToolTipEventArgs(Rectangle elementBounds, ReadOnlyCollection<GaltaVan.Profiler.Memory.Analysis.FoundAnalysisIssue> issues)
		{
			this.m_elementBounds = elementBounds;
			this.m_issues = issues;
		}

		public ReadOnlyCollection<GaltaVan.Profiler.Memory.Analysis.FoundAnalysisIssue> Issues
		{
			get { return m_issues; }
		}

		public Rectangle ElementBounds
		{
			get { return m_elementBounds; }
		}
	}
}
