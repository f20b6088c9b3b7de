/*
 * Tooltips for nodes of the root graph, each built from the graph presenter and a tooltip host.
 * The two that override UpdateText rebuild their text from the node behind the given cell. They
 * fall back to empty text when the cell is null or its node is of another kind.
 * CollapsedTypesTooltip lists the types merged into an instances node with their live counts,
 * largest first. RootCollapsedTooltip groups the roots merged into a collapsed root node by kind,
 * describes each one through RootGraphPresenter.DescribeRootReferrer and caps how many are listed
 * per group. Text is built with StringPresenter and set as HTML formatted text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GaltaVan.Metadata.Managed;
using GaltaVan.Presenters;
using GaltaVan.Profiler.Memory;
using PresenterModel;

namespace MemoryProfilerPresenters
{
    public class CollapsedTypesTooltip : TooltipBase
    {
        internal CollapsedTypesTooltip(GraphPresenter<TypeInstanceId> presenter, TooltipHost host)
            : base(presenter, host)
        {
        }

        protected override void UpdateText(CellBase cell, CellBase otherCell)
        {
            // The as-cast yields null for nodes that do not implement IInstancesNode, so those
            // take the empty-text path below.
            IInstancesNode instancesNode = cell != null ? cell.GetNode() as IInstancesNode : null;
            if (instancesNode != null)
            {
                IDictionary<ManagedType, CollapsedInstancesData> collapsedTypes = instancesNode.CollapsedTypes;
                // The pairs are copied to an array so they can be sorted; the dictionary itself
                // has no order.
                KeyValuePair<ManagedType, CollapsedInstancesData>[] sortedTypes = 
                    CollectionHelper.ToArray<KeyValuePair<ManagedType, CollapsedInstancesData>>(collapsedTypes);
                Array.Sort(sortedTypes, 
                    delegate(KeyValuePair<ManagedType, CollapsedInstancesData> first, KeyValuePair<ManagedType, CollapsedInstancesData> second)
                    {
                        // Negating the comparison sorts by instance count in descending order:
                        // counts of 5 and 20 put the 20-instance type first.
                        return -first.Value.InstancesCount.CompareTo(second.Value.InstancesCount);
                    });

                StringPresenter presenter = new StringPresenter();
                foreach (KeyValuePair<ManagedType, CollapsedInstancesData> entry in sortedTypes)
                {
                    CollapsedInstancesData data = entry.Value;
                    presenter.AddHtml("");
                    presenter.AddString(entry.Key.FullName);
                    presenter.AddHtml("");
                    // N0 formats with group separators and no decimals in the configured culture,
                    // so 12345 shows as "12,345" under an English culture.
                    string countsText = String.Format(CultureSettings.Culture, "Live instances: {0:N0}; Live bytes: {1:N0}", 
                        data.InstancesCount, data.BytesCount);
                    presenter.AddString(countsText);
                }
                Info.Text = new FormattedText(presenter.ToString(), TextFormat.Html);
                return;
            }
            Info.Text = FormattedText.Empty;
        }
    }

    /// <summary>
    /// Adds no behaviour of its own; everything it shows comes from TooltipBase.
    /// </summary>
    public class GraphNodeTooltip : TooltipBase
    {
        internal GraphNodeTooltip(GraphPresenter<TypeInstanceId> presenter, TooltipHost host)
            : base(presenter, host)
        {
        }
    }

    public class RootCollapsedTooltip : TooltipBase
    {
        /// <summary>
        /// A GC handle root whose RootFlags has this bit set is listed under weak handles instead
        /// of ordinary GC handles.
        /// </summary>
        private const int WeakHandleFlag = 2;

        internal RootCollapsedTooltip(GraphPresenter<TypeInstanceId> presenter, TooltipHost host)
            : base(presenter, host)
        {
        }

        protected override void UpdateText(CellBase cell, CellBase otherCell)
        {
            // Only RootCollapsedGraphNode cells get text; a null cell or any other node clears the
            // display.
            RootCollapsedGraphNode<TypeInstanceId> collapsedNode = cell != null ? cell.GetNode() as RootCollapsedGraphNode<TypeInstanceId> : null;
            if (collapsedNode != null)
            {
                StringPresenter presenter = new StringPresenter();
                // Each root kind gets its own text builder and counter, so AppendReferrer can cap
                // every group on its own.
                StringBuilder staticFields = new StringBuilder();
                int staticFieldsCount = 0;
                StringBuilder stackFrames = new StringBuilder();
                int stackFramesCount = 0;
                StringBuilder gcHandles = new StringBuilder();
                int gcHandlesCount = 0;
                StringBuilder weakGcHandles = new StringBuilder();
                int weakGcHandlesCount = 0;

                foreach (SingleGraphNode<TypeInstanceId> childNode in collapsedNode.Nodes)
                {
                    // The cast assumes every child of a collapsed root node is a RootGraphNode;
                    // any other child type throws InvalidCastException.
                    RootGraphNode<TypeInstanceId> rootNode = (RootGraphNode<TypeInstanceId>)childNode;
                    RootReferrer rootReferrer = rootNode.Root;
                    // Root kinds not named here are skipped, so they never reach any of the lists.
                    switch (rootReferrer.RootType)
                    {
                        case RootType.Static:
                            AppendReferrer(rootReferrer, staticFields, ref staticFieldsCount);
                            break;
                        case RootType.Local:
                        // Local, JIT-local and pinning roots all come from methods, so they share
                        // the stack-frames list.
                        case RootType.JitLocal:
                        case RootType.Pinning:
                            AppendReferrer(rootReferrer, stackFrames, ref stackFramesCount);
                            break;
                        case RootType.GCHandle:
                            if (((int)rootReferrer.RootFlags & WeakHandleFlag) != 0)
                            {
                                AppendReferrer(rootReferrer, weakGcHandles, ref weakGcHandlesCount);
                            }
                            else
                            {
                                AppendReferrer(rootReferrer, gcHandles, ref gcHandlesCount);
                            }
                            break;
                    }
                }

                presenter.AddHtml("<span style=\"white-space:nowrap\">");
                // Whether a section is shown depends on the node's own counts, not on the local
                // counters. hasSection tracks whether an earlier section was written, so the
                // separator goes only between sections.
                bool hasSection = false;
                if (collapsedNode.StaticFieldsCount > 0)
                {
                    presenter.AddHtml("<b>Static fields:</b><br />");
                    presenter.AddString(staticFields.ToString());
                    hasSection = true;
                }
                if (collapsedNode.MethodsCount > 0)
                {
                    if (hasSection)
                    {
                        presenter.AddHtml("");
                    }
                    presenter.AddHtml("<b>Stack frames:</b><br />");
                    presenter.AddString(stackFrames.ToString());
                    hasSection = true;
                }
                if (collapsedNode.GcHandlesCount > 0)
                {
                    if (hasSection)
                    {
                        presenter.AddHtml("");
                    }
                    presenter.AddHtml("<b>GC handles:</b><br />");
                    presenter.AddString(gcHandles.ToString());
                    hasSection = true;
                }
                if (collapsedNode.WeakGcHandlesCount > 0)
                {
                    if (hasSection)
                    {
                        presenter.AddHtml("");
                    }
                    presenter.AddHtml("<b>Weak GC handles:</b><br />");
                    presenter.AddString(weakGcHandles.ToString());
                    hasSection = true;
                }
                if (collapsedNode.FinalizerQueuesCount > 0)
                {
                    if (hasSection)
                    {
                        presenter.AddHtml("");
                    }
                    // The finalizer-queue and unidentified-root sections are headings only; no
                    // items are listed under them.
                    presenter.AddHtml("<b>Finalizer queue</b>");
                    hasSection = true;
                }
                if (collapsedNode.OtherRootsCount > 0)
                {
                    if (hasSection)
                    {
                        presenter.AddHtml("");
                    }
                    presenter.AddHtml("<b>Unidentified roots</b>");
                    hasSection = true;
                }
                presenter.AddHtml("</span>");
                Display.Text = new FormattedText(presenter.ToString(), TextFormat.Html);
                return;
            }
            Display.Text = FormattedText.Empty;
        }

        /// <summary>
        /// Past the cap, each item still increments count but adds no text. If MaxItems were 2, the
        /// first two referrers are written on separate lines, the third adds "(...)" and later ones
        /// add nothing.
        /// </summary>
        private void AppendReferrer(RootReferrer rootReferrer, StringBuilder text, ref int count)
        {
            if (count < MaxItems)
            {
                string description = RootGraphPresenter.DescribeRootReferrer(rootReferrer, DescriptionStyle.SingleLine);
                // The line break is added only between items, so the list has no leading newline.
                if (text.Length > 0)
                {
                    text.Append("\r\n");
                }
                text.Append(description);
            }
            else if (count == MaxItems)
            {
                text.Append("\r\n(...)");
            }
            count++;
        }
    }
}
