/*
 * Renders analysis issues into formatted text: each issue gets a styled title paragraph with a
 * level image, a bold title and optional details and ignore links, and in the standard layout also
 * a body paragraph and a paragraph of up to ten issue links. The link handler supplies the display
 * text for each link, and each link carries an IssueLinkTag that names its issue and link. All
 * output goes into the builder passed to the constructor, which is cleared first. IsEmpty and
 * ToFormattedText read that same builder, so they reflect whatever AppendIssues has written.
 */
using System.Collections.ObjectModel;
using System.Linq;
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
using System.Collections.Generic;
using System.Windows.Forms;

// ReSharper disable once CheckNamespace
namespace GaltaVan.NetMemProfiler.Presenters
{
    internal class IssueContentsBuilder
    {
        /// <summary>
        /// Caps the issue links written per issue: with 12 links, the first 10 are written and then
        /// ", (...)".
        /// </summary>
        const int MaxLinks = 10;

        private IAnalysisIssueLinkHandler m_linkHandler;

        private ProfilerComparison m_comparison;
        
        /// <summary>
        /// linkHandler must not be null; comparison is not checked and is only passed on to issue
        /// text generation.
        /// </summary>
        internal IssueContentsBuilder(  IAnalysisIssueLinkHandler linkHandler,
                                        ProfilerComparison comparison,
                                        FormattedTextBuilder builder )
        {
            ArgumentChecker.NotNull( linkHandler, "linkHandler" );
            this.m_linkHandler = linkHandler;
            m_comparison = comparison;
            this.builder = builder;
            // Clearing means the result holds only what this instance appends; a null builder
            // fails here.
            this.builder.Clear();
        }

        internal void AppendIssues( IList<FoundAnalysisIssue> issues, AnalysisIssueLayoutStyle layoutStyle )
        {
            // A null list appends nothing.
            if( issues == null )
                return;

            bool first = true;
            foreach( FoundAnalysisIssue issue in issues )
            {
                // In the OnlyFirstTitle layout the single title counts the rest: 4 issues give "
                // (+ 3 more issues)", and the loop returns after its first pass.
                var additionalIssues = 0;
                if( layoutStyle == AnalysisIssueLayoutStyle.OnlyFirstTitle && issues.Count > 0)
                    additionalIssues = issues.Count - 1;

                // Title links are left out only in OnlyFirstTitle, and contents follow only in
                // Standard, so any other style shows every title with its links but no body.
                this.AppendIssueTitle(issue, additionalIssues, layoutStyle != AnalysisIssueLayoutStyle.OnlyFirstTitle, first);
                if (layoutStyle == AnalysisIssueLayoutStyle.Standard)
                    this.AppendIssueContents(issue);

                if (layoutStyle == AnalysisIssueLayoutStyle.OnlyFirstTitle)
                    return;

                first = false;
            }
        }

        private void AppendIssueTitle( FoundAnalysisIssue issue, int additionalIssuesCount, bool includeTitleLinks, bool firstIssue )
        {
            // Only the first title written gets the first-title paragraph style.
            this.builder.BeginParagraph( firstIssue ? "InfoFirstTitleStyle" : "InfoTitleStyle");

            var imageName = AnalysisIssuePresenter.GetAnalysisInfoLevelImageName( issue.Level );

            this.builder.AppendResourcesImage( imageName );
            this.builder.AppendBold( issue.Title );
            if( additionalIssuesCount > 0 )
            {
                // The wording is singular for 1 and plural otherwise, so 2 gives " (+ 2 more
                // issues)".
                this.builder.AppendPlain( string.Format( ProfilerCultureInfo.CurrentCulture,
                    additionalIssuesCount > 1 ? " (+ {0} more issues)" : " (+ 1 more issue)", additionalIssuesCount ) );
            }

            if( includeTitleLinks )
            {
                if( issue.DetailsLink != null )
                {
                    IssueLink link = issue.DetailsLink;
                    var linkTag = new IssueLinkTag( issue, link, null );
                    // Passing true asks the handler for the title form of the link text; title
                    // link tags carry no link list.
                    var linkText = this.m_linkHandler.GetIssueLinkInformation( linkTag, true, ProfilerCultureInfo.CurrentCulture ).Text;

                    this.builder.AppendPlain( " (" );
                    this.builder.AppendLink( linkText, linkTag );
                    this.builder.AppendPlain( ")" );
                }
                if( issue.Issue.CanIgnore )
                {
                    // The ignore link is added only when the issue's analysis issue allows
                    // ignoring.
                    var link = new IgnoreIssueLink( issue );
                    var linkTag = new IssueLinkTag( issue, link, null );
                    this.builder.AppendPlain( " (" );
                    this.builder.AppendLink( "Ignore...", linkTag );
                    this.builder.AppendPlain( ")" );
                }
            }
            this.builder.EndBlock();
        }

        private void AppendIssueContents( FoundAnalysisIssue issue )
        {
            // The body text is closed as its own block before the links paragraph starts.
            var text = issue.Issue.GetText( issue, this.m_comparison, null, ProfilerCultureInfo.CurrentCulture );
            this.builder.Append( text );
            this.builder.EndBlock();

            ReadOnlyCollection<IssueLink> links = issue.IssueLinks;
            if( links.Count > 0 )
            {
                this.builder.BeginParagraph( null );
                // This is set before the loop when the links exceed the cap; null entries within
                // the cap also set it.
                bool additionalLinks = links.Count > MaxLinks;
                bool lastNewLine = false;
                for( int i = 0; i < Math.Min( MaxLinks, links.Count ); i++ )
                {
                    IssueLink link = links[i];
                    if( link != null )
                    {
                        var linkTag = new IssueLinkTag( issue, link, links );

                        var linkInfo = this.m_linkHandler.GetIssueLinkInformation( linkTag, false, ProfilerCultureInfo.CurrentCulture  );

                        if( linkInfo != null )
                        {
                            // A separator goes before each link after the first: ", " normally, or
                            // "." and a line break when the link asks for a new line. Links A, B
                            // (new line) and C render as "A." then a newline, then "B, C". A
                            // skipped entry still advances i, so the next link still gets a
                            // separator.
                            if( linkInfo.NewLine )
                            {
                                if( i > 0 )
                                {
                                    builder.AppendPlain( "." );
                                    lastNewLine = true;
                                }
                            }
                            else if( i > 0 )
                                builder.AppendPlain( ", " );
                            
                            if( lastNewLine )
                                builder.AppendNewline();

                            lastNewLine = false;

                            // Prebuilt formatted text takes precedence; otherwise the plain text
                            // becomes the link and any additional text follows it unlinked.
                            if( !linkInfo.FormattedText.IsEmpty )
                            {
                                this.builder.Append( linkInfo.FormattedText );
                            }
                            else
                            {
                                this.builder.AppendLink( linkInfo.Text, linkTag );
                                if( linkInfo.AdditionalText.Length > 0 )
                                    this.builder.AppendPlain( linkInfo.AdditionalText );
                            }
                        }
                    }
                    else
                    {
                        additionalLinks = true;
                    }
                }

                if( additionalLinks )
                    this.builder.AppendPlain( ", (...)" );

                this.builder.EndBlock();
            }
        }

        internal bool IsEmpty
        {
            get
            {
                return this.builder.IsEmpty;
            }
        }
        /// <summary>
        /// The shared output buffer, supplied by the caller and cleared in the constructor; every
        /// Append method writes here.
        /// </summary>
        FormattedTextBuilder builder;

        /// <summary>
        /// Returns the builder's current content, so call it after AppendIssues.
        /// </summary>
        internal FormattedText ToFormattedText()
        {
            return this.builder.ToFormattedText();
        }
    }
}
