/*
 * Wraps one ignored issue from an ignored-issues storage and pairs it with the analysis issue
 * looked up by id when the item is built. When that lookup finds nothing, the display properties
 * fall back to placeholders. The runtime flag is changed by replacing the stored value with a new
 * ignored issue rather than by mutating it. Equality and hashing follow the wrapped ignored issue.
 */
using System;

using GaltaVan;

using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory.Analysis;

using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.Presenters;

namespace GaltaVan.NetMemProfiler.Presenters
{
	/// <summary>
	/// Wrapper around an ignored issue held by an ignored issues storage.
	/// </summary>
	internal sealed class IgnoredIssueItem : StorableItem<IgnoredIssue>, IEquatable<IgnoredIssueItem>
	{
		private IAnalysisIssue m_issue;

		internal IgnoredIssueItem(IgnoredIssuesStorageItem source,
			IgnoredIssue ignoredIssue)
			: base(source, ignoredIssue)
		{
			// The issue is looked up once. The only replacement of Value in this class keeps the
			// same issue id, so the cached issue stays matched.
			m_issue = AnalysisIssueManager.GetIssue(ignoredIssue.IssueId);
		}

		public IgnoredIssue IgnoredIssue
		{
			get
			{
				return this.Value;
			}
		}

		public bool IsRuntimeIssue
		{
			get
			{
				return IgnoredIssue.IsRuntimeIssue;
			}

			set
			{
				// Skipping an unchanged flag avoids storing a new but identical ignored issue.
				if (value != IgnoredIssue.IsRuntimeIssue)
				{
					// Uses the stored issue id, so this also works for an unknown issue.
					IgnoredIssue newIgnoredIssue = new IgnoredIssue(IgnoredIssue.IssueId,
						IgnoredIssue.Criterias, value);

					this.Value = newIgnoredIssue;
				}
			}
		}

		public IAnalysisIssue Issue
		{
			get
			{
				return m_issue;
			}
		}

		public int IssueLevel
		{
			get
			{
				// An id with no matching issue yields -1 instead of a level.
				if (m_issue == null)
					return -1;

				return (int)m_issue.Level;
			}
		}

		public string IssueTitle
		{
			get
			{
				if (m_issue != null)
					return m_issue.Title;

				return "(unknown issue)";
			}
		}

		public string Criteria
		{
			get
			{
				return IgnoredIssue.GetShortCriteriaText(ProfilerCultureInfo.CurrentCulture);
			}
		}

		public bool Equals(IgnoredIssueItem other)
		{
			// Uses the == operator of IgnoredIssue, which compares references unless that type
			// overloads it.
			return (other != null && this.IgnoredIssue == other.IgnoredIssue);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as IgnoredIssueItem);
		}

		public override int GetHashCode()
		{
			// Hashes the same wrapped value that Equals compares.
			return IgnoredIssue.GetHashCode();
		}
	}
}
