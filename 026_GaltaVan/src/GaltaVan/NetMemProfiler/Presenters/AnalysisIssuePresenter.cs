/*
 * Turns analysis issues found in a profiler comparison into formatted content for an issue view
 * model. It also maps issue severity levels to display text and images. LayoutCurrentIssues copies
 * the issues and orders them by severity, then renders them twice: a header version showing only
 * the first title and a full version. Link clicks are routed by tag type, either to an optional
 * issue link handler or to the main presenter. The main presenter also supplies the comparison and
 * name provider.
 */
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Presenters;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Memory.Presenters;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace GaltaVan.NetMemProfiler.Presenters {
    public class AnalysisIssuePresenter : IAnalysisIssuePresenter {
        public AnalysisIssuePresenter(ProfilerMainPresenter mainPresenter, IAnalysisIssueLinkHandler linkHandler) {
            m_mainPresenter = mainPresenter;
            m_linkHandler = linkHandler;
        }

        /// <summary>
        /// Issue tags go to the link handler only when one was supplied. Every other tag, and also
        /// issue tags when no handler exists, goes to the main presenter.
        /// </summary>
        protected virtual void ProcessLink(object linkTag) {
            IssueLinkTag issueTag = linkTag as IssueLinkTag;
            if (m_linkHandler != null && issueTag != null) {
                m_linkHandler.HandleIssueLinkClick(issueTag);
            } else {
                MainPresenter.HandleLinkClick(linkTag);
            }
        }

        public ProfilerMainPresenter MainPresenter {
            get { return m_mainPresenter; }
        }

        public ProfilerComparison Comparison {
            get { return m_mainPresenter.Comparison; }
        }

        public IAnalysisIssueLinkHandler LinkHandler {
            get { return m_linkHandler; }
        }

        private Metadata.NameProvider NameProvider {
            get { return m_mainPresenter.NameProvider; }
        }

        /// <summary>
        /// The same sorted array feeds both renderings, so the header and full contents list issues
        /// in one order. A rendering that produces nothing is stored as null on the view model.
        /// </summary>
        protected void LayoutCurrentIssues(AnalysisIssueViewModel viewModel, FoundAnalysisIssue[] issues) {
            var mergedSortedIssues = MergeAndSortIssues(issues);
            object headerContents = GenerateIssuesContents(viewModel, mergedSortedIssues, AnalysisIssueLayoutStyle.OnlyFirstTitle);
            object fullContents = GenerateIssuesContents(viewModel, mergedSortedIssues, AnalysisIssueLayoutStyle.Standard);
            viewModel.HeaderIssuesContent = headerContents;
            viewModel.FullIssuesContent = fullContents;
        }

        private object GenerateIssuesContents(AnalysisIssueViewModel viewModel, FoundAnalysisIssue[] issues, AnalysisIssueLayoutStyle layoutStyle) {
            // A new builder is created for each call, so the header and full renderings share no
            // text state.
            IssueContentsBuilder contentBuilder = new IssueContentsBuilder(this.LinkHandler, Comparison, new FormattedTextBuilder());
            contentBuilder.AppendIssues(issues, layoutStyle);
            if (!contentBuilder.IsEmpty) {
                return contentBuilder.ToFormattedText();
            }

            return null;
        }

        /// <summary>
        /// A null array returns null rather than an empty one. A non-null array is copied first, so
        /// the caller's array is not reordered.
        /// </summary>
        private FoundAnalysisIssue[] MergeAndSortIssues(FoundAnalysisIssue[] issues) {
            if (issues == null) {
                return null;
            }
            List<FoundAnalysisIssue> foundIssuesList = new List<FoundAnalysisIssue>();
            foreach (var issue in issues) {
                foundIssuesList.Add(issue);
            }

            // Negating CompareIssues reverses its order, so the issue that compares greatest comes
            // first. For example, if CompareIssues(a, b) returns 1, the lambda returns -1 and a is
            // placed before b. List.Sort is not stable, so issues that compare equal may come out
            // in any order.
            foundIssuesList.Sort((i1, i2) => {
                return -AnalysisIssue.CompareIssues(i1.Issue, i2.Issue);
            });

            return foundIssuesList.ToArray();
        }

        /// <summary>
        /// None maps to an empty string, while any value outside the listed cases throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        internal static string GetAnalysisInfoLevelText(AnalysisInfoLevel level) {
            switch (level) {
                case AnalysisInfoLevel.None:
                    return "";
                case AnalysisInfoLevel.IndirectInformation:
                    return "Indirect information";
                case AnalysisInfoLevel.Pending:
                    return "Pending";
                case AnalysisInfoLevel.Information:
                    return "Information";
                case AnalysisInfoLevel.Suggestion:
                    return "Suggestion";
                case AnalysisInfoLevel.IndirectWarning:
                    return "Indirect warning";
                case AnalysisInfoLevel.MinorWarning:
                    return "Minor warning";
                case AnalysisInfoLevel.Warning:
                    return "Warning";
                case AnalysisInfoLevel.SeriousWarning:
                    return "Serious warning";
                case AnalysisInfoLevel.Error:
                    return "Error";
                default:
                    throw new ArgumentOutOfRangeException("level", level, "Invalid AnalysisInfoLevel");
            }
        }

        /// <summary>
        /// Error and SeriousWarning share one image. None has no case here, so unlike the text
        /// lookup it reaches the default and throws.
        /// </summary>
        internal static Image GetAnalysisInfoLevelImage(AnalysisInfoLevel level) {
            switch (level) {
                case AnalysisInfoLevel.Error:
                case AnalysisInfoLevel.SeriousWarning:
                    return Properties.Resources.SeriousWarning_16;
                case AnalysisInfoLevel.IndirectWarning:
                    return Properties.Resources.IndirectWarning_16;
                case AnalysisInfoLevel.Warning:
                    return Properties.Resources.WarningImage;
                case AnalysisInfoLevel.MinorWarning:
                    return Properties.Resources.MinorWarning_16;
                case AnalysisInfoLevel.Information:
                    return Properties.Resources.InformationImage;
                case AnalysisInfoLevel.IndirectInformation:
                    return Properties.Resources.IndirectInformationImage;
                case AnalysisInfoLevel.Suggestion:
                    return Properties.Resources.Suggestion_16;
                case AnalysisInfoLevel.Pending:
                    return Properties.Resources.Pending_16;
                default:
                    throw new ArgumentOutOfRangeException("level", level, "Invalid AnalysisInfoLevel");
            }
        }

        /// <summary>
        /// The names follow the same grouping as GetAnalysisInfoLevelImage: Error shares the
        /// serious-warning name, and None throws.
        /// </summary>
        internal static string GetAnalysisInfoLevelImageName(AnalysisInfoLevel level) {
            switch (level) {
                case AnalysisInfoLevel.Error:
                case AnalysisInfoLevel.SeriousWarning:
                    return "SeriousWarningImageSmall";
                case AnalysisInfoLevel.IndirectWarning:
                    return "IndirectWarningImageSmall";
                case AnalysisInfoLevel.Warning:
                    return "WarningImageSmall";
                case AnalysisInfoLevel.MinorWarning:
                    return "MinorWarningImageSmall";
                case AnalysisInfoLevel.Information:
                    return "InformationImageSmall";
                case AnalysisInfoLevel.IndirectInformation:
                    return "IndirectInformationImageSmall";
                case AnalysisInfoLevel.Suggestion:
                    return "SuggestionImageSmall";
                case AnalysisInfoLevel.Pending:
                    return "PendingImageSmall";
                default:
                    throw new ArgumentOutOfRangeException("level", level, "Invalid AnalysisInfoLevel");
            }
        }
        ProfilerMainPresenter m_mainPresenter;
        IAnalysisIssueLinkHandler m_linkHandler;
    }
}
