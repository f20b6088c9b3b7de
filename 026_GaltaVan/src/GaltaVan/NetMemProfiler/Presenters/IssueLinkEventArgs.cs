/*
 * IssueLinkEventArgs carries a clicked link, the issue it belongs to and all links of that issue.
 * IgnoreIssueLink is a link bound to one found issue.
 */
using GaltaVan.Profiler.Memory.Analysis;
using System;
using System.Collections.ObjectModel;

namespace GaltaVan.NetMemProfiler.Presenters
{
	public class IssueLinkEventArgs : EventArgs
	{
		private GaltaVan.Profiler.Memory.Analysis.FoundAnalysisIssue m_baseIssue;
		private GaltaVan.Profiler.Memory.Analysis.IssueLink m_issueLink;
		private ReadOnlyCollection<GaltaVan.Profiler.Memory.Analysis.IssueLink> m_allLinks;

		public IssueLinkEventArgs(GaltaVan.Profiler.Memory.Analysis.FoundAnalysisIssue baseIssue,
			GaltaVan.Profiler.Memory.Analysis.IssueLink issueLink,
			ReadOnlyCollection<GaltaVan.Profiler.Memory.Analysis.IssueLink> allLinks)
		{
			this.m_baseIssue = baseIssue;
			this.m_issueLink = issueLink;
			this.m_allLinks = allLinks;

			// A null link list becomes an empty collection, so handlers can enumerate AllLinks
			// without a null check.
			if (this.m_allLinks == null)
			{
				this.m_allLinks = new ReadOnlyCollection<GaltaVan.Profiler.Memory.Analysis.IssueLink>(new GaltaVan.Profiler.Memory.Analysis.IssueLink[0]);
			}
		}

		public GaltaVan.Profiler.Memory.Analysis.FoundAnalysisIssue BaseIssue
		{
			get { return m_baseIssue; }
		}

		public GaltaVan.Profiler.Memory.Analysis.IssueLink IssueLink
		{
			get { return m_issueLink; }
		}

		public ReadOnlyCollection<GaltaVan.Profiler.Memory.Analysis.IssueLink> AllLinks
		{
			get { return m_allLinks; }
		}
	}

	internal sealed class IgnoreIssueLink : GaltaVan.Profiler.Memory.Analysis.IssueLink
	{
		private GaltaVan.Profiler.Memory.Analysis.FoundAnalysisIssue m_foundIssue;

		internal IgnoreIssueLink(GaltaVan.Profiler.Memory.Analysis.FoundAnalysisIssue foundIssue)
		{
			this.m_foundIssue = foundIssue;
		}

		internal  GaltaVan.Profiler.Memory.Analysis.FoundAnalysisIssue Issue
		{
			get { return m_foundIssue; }
		}		

		/// <summary>
		/// Equal only to another IgnoreIssueLink whose issue compares equal with ==; links of any
		/// other type, and null, give false.
		/// </summary>
		public override bool Equals(GaltaVan.Profiler.Memory.Analysis.IssueLink other)
		{
			IgnoreIssueLink issueLink = other as IgnoreIssueLink;
			if (issueLink != null)
			{
				return this.m_foundIssue == issueLink.m_foundIssue;
			}

			return false;
		}
	}
}
