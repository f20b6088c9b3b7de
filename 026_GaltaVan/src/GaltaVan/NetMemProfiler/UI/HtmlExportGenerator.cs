/*
 * Builds HTML fragments and whole pages from formatted text and from analysis issues. The base
 * generator collects markup in one StringBuilder that callers read back with ToString. It encodes
 * plain text into either full HTML or the simpler HTML variant chosen at construction. Its static
 * helpers convert single FormattedText values and assemble a standalone page. The derived report
 * generator writes issue titles, icons, details and action links into the same builder. It gets
 * link text from the link handler and turns actions into markup through the link mapper.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Globalization;
using System.IO;
using GaltaVan.Presenters;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Drawing;
using GaltaVan.Profiler.Memory.Analysis;

namespace GaltaVan.NetMemProfiler.UI
{
    internal class HtmlGenerator
    {
        /// <summary>
        /// Composite format string for GeneratePage, with {0} for the background colour, {1} for
        /// the text colour, {2} for the font name and {3} for the font size in points. The font
        /// size is used for both the body and h2. CSS braces are doubled so that string.Format
        /// writes them as single braces.
        /// </summary>
        internal const string HtmlHeader = "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">\r\n<html xmlns=\"http://www.w3.org/1999/xhtml\">\r\n<head>\r\n    <title></title>\r\n    <style type=\"text/css\">\r\n        img {{vertical-align:middle; margin-right: 2pt;}}\r\n        .hidden {{display: none}}\r\n        h2 {{ font-size: {3}pt; margin-bottom: 0pt; margin-top: 0pt; font-weight: normal;}}\r\n        p  {{ margin-top: 4pt; margin-bottom: 4pt}}\r\n\t\t.divider {{ margin-top: 4pt; clear: both; border-bottom: 1px solid #c0c0c0; }}\r\n    </style>\r\n</head>\r\n<body style=\"padding: 0px; margin: 0px; background-color: {0}; color: {1}; font-family: '{2}'; font-size: {3}pt; cursor: default;\">";

        /// <summary>
        /// GeneratePage places this markup between page sections; its clear: both rule makes it
        /// start below any floated content.
        /// </summary>
        private const string Divider = "<div class=\"divider\"></div>\r\n";

        /// <summary>
        /// Target format used by AppendText and for plain-text input in AppendFormattedText.
        /// EncodeText accepts only Html or SimpleHtml, so any other value makes those calls throw.
        /// </summary>
        private TextFormat format;
        private StringBuilder builder = new StringBuilder();

        /// <summary>
        /// Defaults to full HTML encoding.
        /// </summary>
        internal HtmlGenerator()
        {
            this.format = TextFormat.Html;
        }

        internal HtmlGenerator( TextFormat format )
        {
            this.format = format;
        }

        public override string ToString()
        {
            return builder.ToString();
        }

        /// <summary>
        /// Lets the report generator write markup straight into the shared buffer, with no
        /// encoding.
        /// </summary>
        protected StringBuilder Builder
        {
            get
            {
                return builder;
            }
        }

        internal int Length
        {
            get
            {
                return builder.Length;
            }
        }

        internal void AppendImage( string imageName, string altText )
        {
            string imagePath = Path.GetDirectoryName( GetType().Assembly.Location ) + "\\Resources\\" + imageName;
            if( string.IsNullOrEmpty( altText ) )
            {
                builder.Append( "<img src=\"file://" + imagePath + "\" />" );
                return;
            }

            builder.Append( "<img src=\"file://" + imagePath + "\" alt=\"" + altText + "\" />" );
        }

        internal void AppendImage( string imageName )
        {
            AppendImage( imageName, null );
        }

        /// <summary>
        /// Encodes with the generator's own format, so the same line break becomes &lt;br /&gt; or
        /// &lt;br&gt; depending on the constructor used.
        /// </summary>
        internal void AppendText( string text )
        {
            builder.Append( EncodeText( text, this.format ) );
        }

        /// <summary>
        /// Appends the string unchanged; the caller is responsible for its markup.
        /// </summary>
        internal void AppendHtml( string html )
        {
            builder.Append( html );
        }

        /// <summary>
        /// Html text is copied through, and plain text is encoded to this generator's format.
        /// SimpleHtml and Rtf input raise NotSupportedException, and any other value raises
        /// ArgumentException.
        /// </summary>
        internal void AppendFormattedText( FormattedText formattedText )
        {
            switch( formattedText.TextFormat )
            {
                case TextFormat.Html:
                    builder.Append( formattedText.Text );
                    return;
                case TextFormat.PlainText:
                    builder.Append( EncodeText( formattedText.Text, this.format ) );
                    return;
                case TextFormat.SimpleHtml:
                case TextFormat.Rtf:
                    throw new NotSupportedException( "Unsupported text format" );
                default:
                    throw new ArgumentException( "Invalid text format" );
            }
        }

        /// <summary>
        /// Static counterpart of AppendFormattedText that returns a string. Plain text is encoded
        /// to targetFormat and Html passes through. Unknown formats raise InvalidOperationException
        /// rather than ArgumentException.
        /// </summary>
        internal static string GenerateText( FormattedText formattedText, TextFormat targetFormat )
        {
            switch( formattedText.TextFormat )
            {
                case TextFormat.PlainText:
                    return EncodeText( formattedText.Text, targetFormat );
                case TextFormat.Html:
                    return formattedText.Text;
                case TextFormat.SimpleHtml:
                case TextFormat.Rtf:
                    throw new NotSupportedException( "Unsupported text format" );
                default:
                    throw new InvalidOperationException( "Unknown text format" );
            }
        }

        /// <summary>
        /// Mirror of GenerateText for the simple HTML target: SimpleHtml input is returned
        /// unchanged, while full Html input is rejected.
        /// </summary>
        internal static string GenerateSimpleHtmlText( FormattedText formattedText, TextFormat targetFormat )
        {
            switch( formattedText.TextFormat )
            {
                case TextFormat.PlainText:
                    return EncodeText( formattedText.Text, targetFormat );
                case TextFormat.SimpleHtml:
                    return formattedText.Text;
                case TextFormat.Html:
                case TextFormat.Rtf:
                    throw new NotSupportedException( "Unsupported text format" );
                default:
                    throw new InvalidOperationException( "Unknown text format" );
            }
        }

        internal static string GenerateText( FormattedText formattedText )
        {
            return GenerateText( formattedText, TextFormat.Html );
        }

        /// <summary>
        /// Line breaks are converted only after escaping, so the inserted tags survive. "\r\n" is
        /// replaced before a lone "\r", so "a\r\nb" becomes "a&lt;br /&gt;b" rather than two
        /// breaks. A lone "\n" is left as it is.
        /// </summary>
        internal static string EncodeText( string text, TextFormat htmlFormat )
        {
            if( htmlFormat == TextFormat.Html )
            {
                string encoded = FormattedText.HtmlEncode( text, true );
                encoded = encoded.Replace( "\r\n", "<br />" );
                encoded = encoded.Replace( "\r", "<br />" );
                return encoded;
            }

            if( htmlFormat == TextFormat.SimpleHtml )
            {
                // For the simple variant every "<" is doubled instead of entity-encoded, and
                // breaks use the <br> form.
                string encoded = text.Replace( "<", "<<" );
                encoded = encoded.Replace( "\r\n", "<br>" );
                encoded = encoded.Replace( "\r", "<br>" );
                return encoded;
            }

            throw new ArgumentException( "Invalid htmlFormat" );
        }

        /// <summary>
        /// Fills the header with invariant-culture formatting, so a font size of 8.25 is always
        /// written as "8.25pt". Colours are converted to HTML colour strings with ColorTranslator.
        /// </summary>
        internal static string GeneratePage( ICollection<FormattedText> texts, System.Drawing.Color backColor, System.Drawing.Color foreColor, string fontName, float fontSize )
        {
            StringBuilder page = new StringBuilder();
            page.AppendFormat( CultureInfo.InvariantCulture, HtmlHeader,
                System.Drawing.ColorTranslator.ToHtml( backColor ),
                System.Drawing.ColorTranslator.ToHtml( foreColor ),
                fontName,
                fontSize );

            // A divider becomes due after each non-empty text and is written when the loop reaches
            // the next element, so a final non-empty text gets none. Empty texts add no markup of
            // their own.
            bool needsDivider = false;
            foreach( FormattedText text in texts )
            {
                if( needsDivider )
                {
                    page.Append( Divider );
                    needsDivider = false;
                }

                if( !text.IsEmpty )
                {
                    page.Append( GenerateText( text ) );
                    needsDivider = true;
                }
            }

            page.Append( "\r\n</body></html>" );
            return page.ToString();
        }
    }


    /// <summary>
    /// Writes analysis issues into the inherited buffer using full HTML encoding. The handler
    /// supplies link text, and the mapper turns actions into link markup.
    /// </summary>
    internal sealed class HtmlReportGenerator : HtmlGenerator
    {
        private LinkMapper presenter;
        private HtmlHandler handler;
        private ProfilerComparison comparison;

        /// <summary>
        /// Handler and mapper are required; comparison is not checked here and is only passed on to
        /// the issue text generation.
        /// </summary>
        internal HtmlReportGenerator( HtmlHandler handler, ProfilerComparison comparison, LinkMapper presenter )
        {
            P.Argument.CheckNotNull( handler, "linkHandler" );
            P.Argument.CheckNotNull( presenter, "linkMapper" );

            this.handler = handler;
            this.presenter = presenter;
            this.comparison = comparison;
        }
        /// <summary>
        /// In Full mode only the first issue is written, with no links and with a count of the
        /// others. For example, three issues give the first title plus " (+ 2 more issues)". Simple
        /// mode writes every issue with links and details. Any other level writes every title with
        /// links but no details. A null list writes nothing.
        /// </summary>
        internal void GenerateIssuesReport( IList<FoundAnalysisIssue> issues, FoundIssueDetailLevel detailLevel )
        {
            if( issues == null )
                return;

            foreach( FoundAnalysisIssue issue in issues )
            {
                int suppressedCount = 0;
                // Inside the loop the list is never empty, so Full mode always reports Count - 1
                // suppressed issues.
                if( detailLevel == FoundIssueDetailLevel.Full && issues.Count > 0 )
                    suppressedCount = issues.Count - 1;
                AppendTitle( issue, suppressedCount, detailLevel != FoundIssueDetailLevel.Full );
                if( detailLevel == FoundIssueDetailLevel.Simple )
                {
                    Builder.Append( "\r\n" );
                    AppendDetails( issue );
                }

                if( detailLevel == FoundIssueDetailLevel.Full )
                    break;
            }
        }

        /// <summary>
        /// Writes an h2 with the icon file named after the issue level plus "-16.png", then the
        /// bold title. When links are enabled, it adds a details link and, for issues that can be
        /// ignored, an "Ignore..." link. The title text is not encoded.
        /// </summary>
        private void AppendTitle( FoundAnalysisIssue issue, int suppressedCount, bool enableLinks )
        {
            Builder.Append( "<h2>" );
            string icon = SimpleAnalysisIcons.GetIconName( issue.Level );
            AppendImage( icon + "-16.png" );
            Builder.Append( "<b>" + issue.Title + "</b>" );
            if( suppressedCount > 0 )
                Builder.AppendFormat( CultureInfo.InvariantCulture, suppressedCount > 1 ? " (+ {0} more issues)" : " (+ 1 more issue)", suppressedCount );

            if( enableLinks )
            {
                if( issue.DetailsLink != null )
                {
                    IssueLink link = issue.DetailsLink;
                    // Link text comes from the handler in the invariant culture; the mapper then
                    // wraps it around an action bound to the details link.
                    SimpleReportPanel.LinkInfo linkInfo = handler.GetLinkInfo( issue.DetailsLevel, link, true, CultureInfo.InvariantCulture );

                    HtmlActionLink action = new HtmlActionLink( issue, link, null );

                    Builder.Append( " (" + presenter.GetHtmlLink( linkInfo.Text, action ) + ")" );
                }

                if( issue.Issue.CanIgnore )
                {
                    // The ignore action is wrapped in an HtmlActionLink just like a details link,
                    // so the mapper handles both the same way.
                    IgnoreIssueAction ignoreAction = new IgnoreIssueAction( issue );
                    HtmlActionLink htmlAction = new HtmlActionLink( issue, ignoreAction, null );

                    Builder.Append( " (" + presenter.GetHtmlLink( "Ignore...", htmlAction ) + ")" );
                }
            }
            Builder.Append( "</h2>" );
        }

        /// <summary>
        /// Writes the issue's text as one paragraph, then a second paragraph with at most ten of
        /// its links.
        /// </summary>
        private void AppendDetails( FoundAnalysisIssue issue )
        {
            Builder.Append( "<p>" );

            GaltaVan.Presenters.FormattedText formattedText = issue.Issue.GetText( issue, comparison, presenter, CultureInfo.InvariantCulture );
            string issueText = HtmlGenerator.GenerateText( formattedText );
            Builder.Append( issueText );
            Builder.Append( "</p>" );

            ReadOnlyCollection<IssueLink> linkList = issue.IssueLinks;
            if( linkList.Count > 0 )
            {
                const int maxLinkCount = 10;

                Builder.Append( "<p>" );

                // More than ten links, or any null link among the first ten, ends the list with ",
                // (...)".
                bool ignored = linkList.Count > maxLinkCount;

                // Set when a suffix-style link closes the previous text with "."; the current link
                // then starts on a new line. For example, links A then B, with B's info marked
                // TextSuffix, give "A.<br />\r\nB".
                bool firstAppend = false;
                for( int i = 0; i < Math.Min( maxLinkCount, linkList.Count ); i++ )
                {
                    IssueLink link = linkList[i];
                    if( link != null )
                    {
                        SimpleReportPanel.LinkInfo linkInfo = handler.GetLinkInfo( issue.DetailsLevel, link, false, CultureInfo.InvariantCulture );
                        if( linkInfo != null )
                        {
                            if( linkInfo.TextSuffix )
                            {
                                // Separators are written only for list positions after the first.
                                if( i > 0 )
                                {
                                    Builder.Append( "." );
                                    firstAppend = true;
                                }
                            }
                            else
                            {
                                if( i > 0 )
                                    Builder.Append( ", " );
                            }

                            if( firstAppend )
                                Builder.Append( "<br />\r\n" );
                            firstAppend = false;

                            // Link text and appendix are HTML-encoded here, unlike the title. The
                            // whole link list is handed to the action together with the chosen
                            // link.
                            string htmlLink = presenter.GetHtmlLink( FormattedText.HtmlEncode( linkInfo.Text, true ), new HtmlActionLink( issue, link, linkList ) );
                            Builder.Append( htmlLink );
                            if( linkInfo.TextAppendix.Length > 0 )
                                Builder.Append( FormattedText.HtmlEncode( linkInfo.TextAppendix, true ) );
                        }
                    }
                    else
                        ignored = true;
                }

                if( ignored )
                    Builder.Append( ", (...)" );

                Builder.Append( "</p>" );
            }
        }
    }
}
