/*
 * Renders, as HTML, the types collapsed into the selected instances node, each with its live
 * instance and byte counts, ordered from most instances to fewest. RefreshContent copies the
 * node's collapsed-type pairs into an array and sorts it with CompareByInstancesCount. It then
 * appends each type name and a culture-formatted count line. With no selection, or a node that is
 * not an instances node, the view gets empty content.
 */
using System;
using System.Collections.Generic;

using GaltaVan.Metadata.Managed;
using GaltaVan.Presenters;
using GaltaVan.Profiler.Memory;
using X;

namespace App.Memory.Presenters
{
    public class CollapsedTypesPresenter : PresenterBase
    {
        internal CollapsedTypesPresenter(GraphPresenter2<TypeInstanceId> graphPresenter, IHtmlContentView view) : 
            base(graphPresenter, view)
        {
        }

        internal new IHtmlContentView View
        {
            get { return (IHtmlContentView) base.View; }
        }

        protected override void RefreshContent(GraphElement element, GraphElement previousElement)
        {
            IInstancesNode node = element != null ? element.GetNode() as IInstancesNode : null;
            if( node != null )
            {
                KeyValuePair<ManagedType, CollapsedInstancesData>[] collapsedTypes = CollectionHelper.ToArray(node.CollapsedTypes);
                Array.Sort(collapsedTypes, CompareByInstancesCount);

                TextBuilder builder = new TextBuilder();
                foreach( KeyValuePair<ManagedType, CollapsedInstancesData> pair in collapsedTypes )
                {
                    CollapsedInstancesData data = pair.Value;
                    builder.AppendHtml("");
                    builder.AppendText(pair.Key.FullName);
                    builder.AppendHtml("");
                    // N0 gives group separators and no decimals, so 1234567 becomes 1,234,567
                    // under an English culture.
                    string text = string.Format(FormatSettings.Culture, "Live instances: {0:N0}; Live bytes: {1:N0}", data.InstancesCount, data.BytesCount);
                    builder.AppendText(text);
                }
                View.Content = new FormattedText(builder.ToString(), TextFormat.Html);
                return;
            }
            View.Content = FormattedText.Empty;
        }

        private static int CompareByInstancesCount(KeyValuePair<ManagedType, CollapsedInstancesData> x, KeyValuePair<ManagedType, CollapsedInstancesData> y)
        {
            // Negating the ascending comparison sorts in descending order. For 5 instances against
            // 2, CompareTo gives 1 and the negation gives -1, so the type with 5 comes first. Ties
            // keep no defined order because Array.Sort is unstable.
            return -x.Value.InstancesCount.CompareTo(y.Value.InstancesCount);
        }
    }
}
