/*
 * Builds an HTML summary for a selected instances node. It lists each managed type collapsed into
 * the node with its live instance and byte counts, largest instance count first. It then casts the
 * controller to FormatService to find a reference whose stack trace should be shown, and hands
 * that instance, or null, to the instance stack view. Any selection that is not an instances node
 * empties the info bar.
 */
using System;
using System.Collections.Generic;
using G;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.Presenters;

namespace MemoryProfilerUi
{
    public partial class CollapsedInstancesPresenter : PresenterBase2
    {
        internal HtmlInfoView Output
        {
            get
            {
                return (HtmlInfoView) View;
            }
        }
        protected override void Update(GraphElement selectedNode, GraphElement unselectedNode)
        {
            IInstancesNode instancesNode = selectedNode != null ?
                    selectedNode.GetVisual() as IInstancesNode : null;
            NameProvider nameProvider = Controller.NameProvider;
            if (instancesNode != null)
            {
                // The result is keyed by managed type, so each type appears once with its own
                // CollapsedInstancesData.
                IDictionary<ManagedType, CollapsedInstancesData> types = instancesNode.GetCollapsedTypes(
                  ProfilerData);

                // The dictionary is copied to an array because it has no order and Array.Sort
                // needs one.
                var instanceTypes = types.ToArrayEx();
                Array.Sort(instanceTypes, delegate(KeyValuePair<ManagedType, CollapsedInstancesData>
                    x, KeyValuePair<ManagedType, CollapsedInstancesData> y)
                {
                    // Negating CompareTo reverses the order, so instance counts 3, 10 and 7 are
                    // listed as 10, 7, 3.
                    return -x.Value.InstancesCount.CompareTo(y.Value.InstancesCount);
                });

                HtmlFormatter instancesTable = new HtmlFormatter();
                foreach (KeyValuePair<ManagedType, CollapsedInstancesData> kvp in instanceTypes)
                {
                    CollapsedInstancesData data = kvp.Value;
                    instancesTable.AppendHtml("");
                    instancesTable.AppendText(nameProvider.GetFullName(kvp.Key));
                    instancesTable.AppendHtml("");

                    // N0 groups thousands and drops decimals under Localization.Culture, so
                    // 1234567 bytes reads as "1,234,567" in an English culture.
                    String count = String.Format(Localization.Culture,
                                                 "Live instances: {0:N0}; Live bytes: {1:N0}",
                        data.InstancesCount, data.BytesCount);

                    instancesTable.AppendText(count);
                }

                ((IInfoBarView) Output).Content = new FormattedText(instancesTable.ToString(),
                    TextFormat.BrowserHtml);

                // This is a direct cast, so it throws an InvalidCastException if the controller is
                // not a FormatService.
                FormatService formatService = (FormatService) Controller;
                ReferenceInfo referenceInfo = formatService.GetStackTraceInstanceNode(
                    selectedNode.GetVisual() as GraphNode<TypeInstanceId>);
                // When no reference is found, the stack view is updated with null instead of
                // keeping the earlier instance.
                if (referenceInfo != null)
                {
                    instanceStackView_.UpdatePresenter(referenceInfo.TypeInstance);
                }
                else
                {
                    instanceStackView_.UpdatePresenter(null);
                }
            }
            else
            {
                ((IInfoBarView) Output).Content = FormattedText.Empty;
            }
        }
    }
}
