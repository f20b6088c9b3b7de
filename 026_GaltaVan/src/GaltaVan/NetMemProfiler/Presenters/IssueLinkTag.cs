/*
 * Carries an issue, one of its links and, for body links, the issue's whole link list, so a link
 * written into formatted text can be traced back to what it refers to. IssueLinkCommand is a
 * DelegateCommand over object. Both types name IssueLinkConverter as their XAML value serializer,
 * and it declines conversion in either direction.
 */
using System.Collections.ObjectModel;
using System.Windows.Markup;

using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;

using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.Core;
using GaltaVan.NetMemProfiler.Core.UI;
using GaltaVan.Presenters;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Presenters;
using System;
using System.Windows.Forms;

// ReSharper disable once CheckNamespace
namespace GaltaVan.NetMemProfiler.Presenters
{
    [ValueSerializer(typeof(IssueLinkConverter))]
    public class IssueLinkTag
    {
        internal FoundAnalysisIssue m_foundIsse;
        internal IssueLink m_issueLink;
        /// <summary>
        /// Null for the title links built by IssueContentsBuilder; for body links, the full list of
        /// the issue's links.
        /// </summary>
        internal ReadOnlyCollection<IssueLink> m_allLinks;

        /// <summary>
        /// No argument is checked, so each field keeps whatever reference is given, including null.
        /// </summary>
        internal IssueLinkTag( FoundAnalysisIssue foundIssue, IssueLink issueLink, ReadOnlyCollection<IssueLink> allLinks )
        {
            this.m_foundIsse = foundIssue;
            this.m_issueLink = issueLink;
            this.m_allLinks = allLinks;
        }

        public FoundAnalysisIssue BaseIssue
        {
            get
            {
                return this.m_foundIsse;
            }
        }

        public IssueLink IssueLink
        {
            get
            {
                return this.m_issueLink;
            }
        }

        public ReadOnlyCollection<IssueLink> AllLinks
        {
            get
            {
                return this.m_allLinks;
            }
        }
    }

    [ValueSerializer( typeof( IssueLinkConverter ))]
    public class IssueLinkCommand : DelegateCommand<object>
    {
        public IssueLinkCommand(Action<object> action) : base(action)
        {
        }
    }
    
    public class IssueLinkConverter : ValueSerializer
    {
        /// <summary>
        /// Returning false here and in CanConvertFromString tells XAML serialization that these
        /// values cannot be written to or read from strings.
        /// </summary>
        public override bool CanConvertToString(object value, IValueSerializerContext context)
        {
            return false;
        }

        public override string ConvertToString(object value, IValueSerializerContext context)
        {
            // Returns an empty string for any value.
            return "";
        }

        public override bool CanConvertFromString(string value, IValueSerializerContext context)
        {
            return false;
        }
    }
    
}
