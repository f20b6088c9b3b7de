/*
 * Presents an ignored analysis issue from a storage as a read-only row. The issue definition is
 * looked up once by id, and missing issues are shown with fallback text and an out-of-range level.
 * Setting IsRuntimeIssue replaces the stored IgnoredIssue instead of changing it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using System.Windows;
using System.Runtime.CompilerServices;
using System.ComponentModel.DataAnnotations;
using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Collections;
using GaltaVan.NetMemProfiler;
using GaltaVan.Mvvm;
using GaltaVan.Presenters;
using GaltaVan.ComponentModel;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Storage;
using GaltaVan.Threading;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Presenters;

namespace GaltaVan.NetMemProfiler.ViewModels
{

    public sealed class IgnoredIssueItem : StorableItem<IgnoredIssue>, IEquatable<IgnoredIssueItem>
        , INotifyPropertyChanged
    {
        private IAnalysisIssue m_issue;

        internal IgnoredIssueItem(IgnoredIssuesStorageItem source, IgnoredIssue ignoredIssue) : base(source, ignoredIssue)
        {
            this.m_issue = GaltaVan.Profiler.Memory.Analysis.AnalysisIssueManager.GetIssue(ignoredIssue.IssueId);
        }

        // Ignore this event
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add
            {
                
            }

            remove
            {
                
            }
        }

        public IgnoredIssue IgnoredIssue
        {
            get { return this.Value; } 
        }

        public bool IsRuntimeIssue
        {
            get { return this.IgnoredIssue.IsRuntimeIssue; } 
            set
            {
                // Setting the same value does nothing. A different value builds a new IgnoredIssue
                // with the same id and criteria, so Value refers to a new object.
                if (value != IgnoredIssue.IsRuntimeIssue)
                {
                    IgnoredIssue runtimeIssue = new IgnoredIssue(IgnoredIssue.IssueId, IgnoredIssue.Criterias, value);
                    this.Value = runtimeIssue;
                }
            }
        }

        public IAnalysisIssue Issue
        {
            get { return m_issue; }
        }
        
        public AnalysisInfoLevel IssueLevel
        {
            get
            {
                if(m_issue == null)
                {
                    // -1 is the level reported when the issue id did not resolve to a known issue.
                    return (AnalysisInfoLevel)(-1);
                }

                return m_issue.Level;
            }
        }

        public string IssueLevelText
        {
            get { return AnalysisIssuePresenter.GetAnalysisInfoLevelText(this.IssueLevel); }
        }

        public string IssueTitle
        {
            get
            {
                if (m_issue != null)
                {
                    return m_issue.Title;
                }
                else
                {
                    return "(unknown issue)";
                }
            }
        }

        public string Criteria
        {
            get
            {
                return IgnoredIssue.GetShortCriteriaText(ProfilerCultureInfo.CurrentCulture);
            }
        }

        public FormattedText CriteriaToolTip
        {
            get
            {
                return this.IgnoredIssue.GetLongCriteriaText(ProfilerCultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Items are equal only when they wrap the same IgnoredIssue instance. Changing
        /// IsRuntimeIssue swaps that instance, so it can change equality and the hash code while
        /// the item sits in a hash-based collection.
        /// </summary>
        public bool Equals(IgnoredIssueItem other)
        {
            return other != null && object.ReferenceEquals(this.IgnoredIssue, other.IgnoredIssue);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as IgnoredIssueItem);
        }

        public override int GetHashCode()
        {
            return this.IgnoredIssue.GetHashCode();
        }
    }

    class IgnoredIssueToolTipEventArgs : EventArgs
    {
        internal readonly IgnoredIssueItem Item;
        /// <summary>
        /// Unlike Item, ToolTip is a mutable field, so it can be assigned after the arguments are
        /// created.
        /// </summary>
        internal string ToolTip;

        internal IgnoredIssueToolTipEventArgs(IgnoredIssueItem item)
        {
            Item = item;
        }
    }
}
