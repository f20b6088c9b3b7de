/*
 * Keeps an issue array together with a summary: the highest level present and the highest priority
 * among issues at that level.
 */
using System;
using System.Linq;
using GaltaVan.NetMemProfiler.ViewModels;
using System.Windows;
using GaltaVan.Profiler.Memory.Analysis;

namespace GaltaVan.NetMemProfiler.Presenters
{
	internal sealed class CachedAnalysisIssues
	{
		internal AnalysisInfoLevel m_highestLevel;
		internal int m_highestPriority;
		internal GaltaVan.Profiler.Memory.Analysis.FoundAnalysisIssue[] m_issues;

		internal CachedAnalysisIssues(FoundAnalysisIssue[] issues)
		{
			this.m_issues = issues;

			foreach (var issue in issues)
			{
				// A higher level resets the priority, e.g. (level 1, priority 5), (2, 1), (2, 3)
				// gives level 2, priority 3; an empty array leaves both at their defaults.
				if (m_highestLevel < issue.Level)
				{
					this.m_highestLevel = issue.Level;
					this.m_highestPriority = issue.Priority;
				}
				else if (this.m_highestLevel == issue.Level)
				{
					this.m_highestPriority = Math.Max(this.m_highestPriority, issue.Priority);
				}
			}
		}
	}
}
