/*
 * Summarizes the types that were collapsed into a selected instances node and shows that node's
 * analysis issues. On a selection change, the node's collapsed types are copied into an array and
 * sorted by the comparison held in sorter, which defaults to descending instance count. Each entry
 * is written as rich text: the type's full name followed by its live instance and byte counts. The
 * issues for the same node come from the parent InstanceRootGraphView and go to an issue list
 * presenter created in the constructor. A selection that is not an instances node clears only the
 * type list.
 */
using System;
using System.Collections.Generic;

using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata;

using GaltaVan.Presenters;

namespace ProfilerUi
{
    public class CollapsedInstancesPresenter : FormatterBase
    {
        private AnalysisIssueList2 graphAnalysisIssuesListPresenter;

        internal CollapsedInstancesPresenter(
            GraphViewBase<TypeInstanceId> parent,
            CollectionPresenterSettings settings)
            : base(parent, settings)
        {
            // The issue list and its result source are both built on the parent's main presenter,
            // so the parent must be a BrowserBase or the cast throws.
            graphAnalysisIssuesListPresenter = new AnalysisIssueList2(((BrowserBase)parent).MainPresenter, new ResultSource(((BrowserBase)parent).MainPresenter), settings);
        }

        internal CollectionPresenterSettings CollapsedSettings
        {
            get { return (CollectionPresenterSettings)base.ViewSettings; }
        }

        protected override void OnSelectionChanged(GraphElement childNode, GraphElement parentNode)
        {
            IInstancesNode node = childNode != null ? (childNode.GetGraphNode()) as IInstancesNode : null;
            NameProvider nameProvider = Parent.NameProvider;

            if (node != null)
            {
                IDictionary<ManagedType, CollapsedInstancesData> collapsedDict = node.GetCollapsedTypes(Profiler);
                KeyValuePair<ManagedType, CollapsedInstancesData>[] kvps = Algorithms.ToArray(collapsedDict);
                // The comparison is assigned on first use. Any comparison already stored in sorter
                // is kept instead of the default.
                if (sorter == null)
                    sorter = SortByInstanceCount;
                Array.Sort(kvps, sorter);

                FormattedTextWriter str = new FormattedTextWriter();
                foreach (KeyValuePair<ManagedType, CollapsedInstancesData> kvp in kvps)
                {
                    CollapsedInstancesData coData = kvp.Value;

                    // Each entry starts with a blank line, then the type name, then the counts
                    // line. For example, 1200 instances and 48000 bytes print as 1,200 and 48,000
                    // in a culture that groups with commas.
                    str.AppendLine("");
                    str.Append(nameProvider.GetFullName(kvp.Key));
                    str.AppendLine("");

                    string infoMsg = String.Format(CultureHelper.FormatCulture, "Live instances: {0:N0}; Live bytes: {1:N0}", coData.InstancesCount, coData.BytesCount);
                    str.Append(infoMsg);
                }

                CollapsedSettings.TypeList = new FormattedText(str.ToString(), TextFormat.RichText);

                // The parent is cast without a check, so this presenter only works under an
                // InstanceRootGraphView.
                InstanceRootGraphView m = (InstanceRootGraphView)Parent;

                AnalysisIssueList issuesCreaor = m.GetAnalysisIssues(node as GraphNode<TypeInstanceId>);

                if (issuesCreaor != null)
                {
                    graphAnalysisIssuesListPresenter.Update(issuesCreaor.Issues);
                }
                else
                {
                    graphAnalysisIssuesListPresenter.Update(null);
                }
            }
            else
            {
                // Only the type list is reset on this path; the issue list is left as it was.
                CollapsedSettings.TypeList = FormattedText.Empty;
            }
        }

        Comparison<KeyValuePair<ManagedType, CollapsedInstancesData>> sorter;

        /// <summary>
        /// Negating the ascending comparison puts larger counts first. For counts 5 and 20,
        /// 5.CompareTo(20) is negative, and negating it makes it positive, so 20 sorts before 5.
        /// </summary>
        private static int SortByInstanceCount(KeyValuePair<ManagedType, CollapsedInstancesData> x, KeyValuePair<ManagedType, CollapsedInstancesData> y)
        {
            return -x.Value.InstancesCount.CompareTo(y.Value.InstancesCount);
        }
    }
}
