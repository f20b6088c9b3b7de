/*
 * Builds an HTML description of a collapsed root node, which groups several root graph nodes. Each
 * member is looked up in the root graph's collapsed graph, and its root text goes into one of four
 * buckets by root type: static fields, stack-frame roots (locals, parameters, this), strong GC
 * handles and weak GC handles. The buckets are written as headed sections in that fixed order,
 * followed by bare headings for finalizer-queue and unidentified roots. Whether a section appears
 * depends on the node's own counts. The result is stored on the model as HTML text, or the
 * description is cleared when the target is not a collapsed root node.
 */
using System.Text;

using GaltaVan.Presenters;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Graph;

namespace Profiler.Views
{
    public partial class CollapsedRootsPresenter : PresenterBase2
    {
        internal CollapsedRootsPresenter(GraphBase<TypeInstanceId> graph, CollapsedPresenterModel model) : base(graph, model)
        {
        }

        internal CollapsedPresenterModel CollapsedModel
        {
            get { return (CollapsedPresenterModel)Model; }
        }

        internal GraphBase<TypeInstanceId> RootGraph
        {
            get { return (GraphBase<TypeInstanceId>)Graph; }
        }

        protected override void UpdatePresentation(GraphEdge2 current, GraphEdge2 previous)
        {
            RootCollapsedGraphNode<TypeInstanceId> node = current != null ? current.GetTarget() as RootCollapsedGraphNode<TypeInstanceId> : null;
            if (node != null)
            {
                HtmlWriter writer = new HtmlWriter();
                StringBuilder staticFields = new StringBuilder();
                int staticFieldsCount = 0;
                StringBuilder stackFrames = new StringBuilder();
                int stackFramesCount = 0;
                StringBuilder gcHandles = new StringBuilder();
                int gcHandlesCount = 0;
                StringBuilder weakGcHandles = new StringBuilder();
                int weakGcHandlesCount = 0;
                CollapsedRootGraph<TypeInstanceId> collapsedGraph = RootGraph.CollapsedGraph;
                // Each member id is resolved against the collapsed graph and cast to a root node;
                // the cast throws if that graph returns another node kind.
                foreach (GraphNodeId nodeId in node.Nodes)
                {
                    RootGraphNode<TypeInstanceId> rootNode = (RootGraphNode<TypeInstanceId>)collapsedGraph.GetNode(nodeId);
                    RootReferrer root = rootNode.Root;
                    // Root types not listed in this switch add nothing to any bucket;
                    // finalizer-queue and other roots are reported only through the node's counts
                    // further down.
                    switch (root.RootType)
                    {
                        case RootType.StaticField:
                            AppendRoot(root, staticFields, ref staticFieldsCount);
                            break;
                        case RootType.LocalVariable:
                        case RootType.MethodParameter:
                        case RootType.ThisReference:
                            AppendRoot(root, stackFrames, ref stackFramesCount);
                            break;
                        case RootType.GCHandle:
                            // Weak is tested as a bit, so a handle that has Weak set along with
                            // other flags still goes to the weak bucket.
                            if ((root.RootFlags & RootFlags.Weak) != 0)
                                AppendRoot(root, weakGcHandles, ref weakGcHandlesCount);
                            else
                                AppendRoot(root, gcHandles, ref gcHandlesCount);
                            break;
                    }
                }

                // The whole description sits in a nowrap span, so the CSS keeps each line from
                // wrapping.
                writer.AppendHtml("<span style=\"white-space:nowrap\">");
                bool hasSection = false;
                // Sections depend on the node's precomputed counts, not on the local counters, and
                // each shows whatever text the loop gathered for its bucket.
                if (node.StaticFieldsCount > 0)
                {
                    writer.AppendHtml("<b>Static fields:</b><br />");
                    // Bucket text goes through AppendText, while the fixed headings and line
                    // breaks use AppendHtml.
                    writer.AppendText(staticFields.ToString());
                    hasSection = true;
                }
                if (node.MethodsCount > 0)
                {
                    // From the second section on, hasSection is true and an extra AppendHtml call
                    // comes before the heading.
                    if (hasSection)
                        writer.AppendHtml("");
                    writer.AppendHtml("<b>Stack frames:</b><br />");
                    writer.AppendText(stackFrames.ToString());
                    hasSection = true;
                }
                if (node.GcHandlesCount > 0)
                {
                    if (hasSection)
                        writer.AppendHtml("");
                    writer.AppendHtml("<b>GC handles:</b><br />");
                    writer.AppendText(gcHandles.ToString());
                    hasSection = true;
                }
                if (node.WeakGcHandlesCount > 0)
                {
                    if (hasSection)
                        writer.AppendHtml("");
                    writer.AppendHtml("<b>Weak GC handles:</b><br />");
                    writer.AppendText(weakGcHandles.ToString());
                    hasSection = true;
                }
                // Finalizer-queue and unidentified roots get only a heading, with no line break or
                // item list, because the loop collects no text for them.
                if (node.FinalizerQueuesCount > 0)
                {
                    if (hasSection)
                        writer.AppendHtml("");
                    writer.AppendHtml("<b>Finalizer queue</b>");
                    hasSection = true;
                }
                if (node.OtherRootsCount > 0)
                {
                    if (hasSection)
                        writer.AppendHtml("");
                    writer.AppendHtml("<b>Unidentified roots</b>");
                    hasSection = true;
                }
                writer.AppendHtml("</span>");
                // The writer output is tagged as HTML format when it is stored on the model.
                CollapsedModel.Description = new FormattedText(writer.ToString(), TextFormat.Html);
                return;
            }
            // Any other target, including a null edge, leaves an empty description.
            CollapsedModel.Description = FormattedText.Empty;
        }
    }
}
