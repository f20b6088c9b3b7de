using System.Collections.Generic;
using System.Linq;

using GaltaVan.Metadata.Managed;
using GaltaVan.Presenters;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.Profiler.Presenters;

namespace GaltaVan.NetMemProfiler.Visualization
{
    /// <summary>
    /// Info page of a node that combines several instances: the number of instances and their
    /// size, then one line per type with its instance count and size, largest first.
    /// </summary>
    public class CollapsedInstancesInfoPage : GraphElementInfoPage
    {
        internal CollapsedInstancesInfoPage(GraphPresenter<TypeInstanceId> graphPresenter)
            : base(graphPresenter)
        {
        }

        internal GraphPresenter<TypeInstanceId> GraphPresenter => (GraphPresenter<TypeInstanceId>)base.GraphPresenter;

        protected override void OnActiveElementChanged(VisualGraphElement newElement, VisualGraphElement oldElement)
        {
            // A null element or one that is not an instances node leaves the page showing its
            // previous texts.
            var instancesNode = newElement?.Data as IInstancesNode;
            if (instancesNode == null)
            {
                return;
            }

            var culture = ProfilerCultureInfo.CurrentCulture;
            string header = string.Format(culture, "{0:N0} instances", instancesNode.InstancesCount);
            // The byte total is shown only when the node knows it.
            if (instancesNode.BytesCount.HasValue)
            {
                header += string.Format(culture, ", {0:N0} bytes", instancesNode.BytesCount.Value);
            }
            this.InfoAndIssues.HeaderText = FormattedText.FromPlain(header);

            var builder = new FormattedTextBuilder();
            IDictionary<ManagedType, GaltaVan.Profiler.Memory.Graph.CollapsedInstancesData> types = instancesNode.GetCollapsedTypes(this.Comparison);
            // Largest byte count first, e.g. types of 800, 120 and 40 bytes are listed in that
            // order.
            foreach (KeyValuePair<ManagedType, GaltaVan.Profiler.Memory.Graph.CollapsedInstancesData> entry in types.OrderByDescending(e => e.Value.BytesCount))
            {
                // The newline goes between entries only, so the contents never start with an empty
                // line.
                if (!builder.IsEmpty)
                    builder.AppendNewline();
                builder.AppendPlain(string.Format(culture, "{0}: {1:N0} instances, {2:N0} bytes",
                    InstanceGraphPresenter.GetShortTypeName(entry.Key, this.GraphPresenter.NameProvider),
                    entry.Value.InstancesCount, entry.Value.BytesCount));
            }
            this.InfoAndIssues.ContentsText = builder.ToFormattedText();
        }
    }
}
