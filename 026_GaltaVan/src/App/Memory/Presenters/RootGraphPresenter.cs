/*
 * Describes a collapsed root node as HTML, grouping the roots of its sub-nodes into static fields,
 * stack frames (locals, arguments and CPU registers), strong GC handles and weak GC handles. Each
 * group is built in its own StringBuilder through AppendRootText, which lists at most ten roots
 * plus one ellipsis line while its counter keeps counting. The sections are then written in a
 * fixed order, each only when the node's own count for it is positive. Finalizer queue and
 * unidentified roots appear as headings alone. Any other selection gets empty content.
 */
using System;
using System.Text;

using GaltaVan.Presenters;
using GaltaVan.Profiler.Memory;
using X;

namespace App.Memory.Presenters
{
    public class RootGraphPresenter : PresenterBase
    {
        internal RootGraphPresenter(GraphPresenter2<TypeInstanceId> graphPresenter, IHtmlContentView view) : 
            base(graphPresenter, view)
        {
        }

        internal new IHtmlContentView View
        {
            get { return (IHtmlContentView) base.View; }
        }

        protected override void RefreshContent(GraphElement element, GraphElement previousElement)
        {
            RootCollapsedGraphNode<TypeInstanceId> node = element != null ? element.GetNode() as RootCollapsedGraphNode<TypeInstanceId> : null;
            if( node != null )
            {
                TextBuilder builder = new TextBuilder();
                StringBuilder staticFields = new StringBuilder();
                int staticFieldsCount = 0;
                StringBuilder stackFrames = new StringBuilder();
                int stackFramesCount = 0;
                StringBuilder gcHandles = new StringBuilder();
                int gcHandlesCount = 0;
                StringBuilder weakGcHandles = new StringBuilder();
                int weakGcHandlesCount = 0;

                foreach( SingleGraphNode<TypeInstanceId> subNode in node.Nodes )
                {
                    // The cast requires every sub-node of a collapsed root node to be a
                    // RootGraphNode, or it throws InvalidCastException.
                    RootGraphNode<TypeInstanceId> rootNode = (RootGraphNode<TypeInstanceId>) subNode;
                    RootReferrer root = rootNode.Root;
                    // Root types not listed here add no text. The finalizer queue and unidentified
                    // sections below rely only on the node's counts.
                    switch( root.RootType )
                    {
                        case RootType.StaticField:
                            AppendRootText(root, staticFields, ref staticFieldsCount);
                            break;
                        case RootType.LocalVariable:
                        case RootType.MethodArgument:
                        case RootType.CpuRegister:
                            AppendRootText(root, stackFrames, ref stackFramesCount);
                            break;
                        case RootType.GCHandle:
                            // Any GC handle root with the Weak flag goes to the weak list,
                            // whatever other flags it has.
                            if( (root.RootFlags & RootFlags.Weak) != 0 )
                                AppendRootText(root, weakGcHandles, ref weakGcHandlesCount);
                            else
                                AppendRootText(root, gcHandles, ref gcHandlesCount);
                            break;
                    }
                }

                // nowrap keeps each root line from wrapping, and the span is closed after the last
                // section.
                builder.AppendHtml("<span style=\"white-space:nowrap\">");
                bool hasSection = false;
                // Whether a section appears depends on the node's counts, not on the local
                // counters filled above.
                if( node.StaticFieldsCount > 0 )
                {
                    builder.AppendHtml("<b>Static fields:</b><br />");
                    builder.AppendText(staticFields.ToString());
                    hasSection = true;
                }
                if( node.MethodsCount > 0 )
                {
                    // hasSection puts the separator only between sections, never before the first.
                    if( hasSection )
                        builder.AppendHtml("");
                    builder.AppendHtml("<b>Stack frames:</b><br />");
                    builder.AppendText(stackFrames.ToString());
                    hasSection = true;
                }
                if( node.GcHandlesCount > 0 )
                {
                    if( hasSection )
                        builder.AppendHtml("");
                    builder.AppendHtml("<b>GC handles:</b><br />");
                    builder.AppendText(gcHandles.ToString());
                    hasSection = true;
                }
                if( node.WeakGcHandlesCount > 0 )
                {
                    if( hasSection )
                        builder.AppendHtml("");
                    builder.AppendHtml("<b>Weak GC handles:</b><br />");
                    builder.AppendText(weakGcHandles.ToString());
                    hasSection = true;
                }
                if( node.FinalizerQueuesCount > 0 )
                {
                    if( hasSection )
                        builder.AppendHtml("");
                    builder.AppendHtml("<b>Finalizer queue</b>");
                    hasSection = true;
                }
                if( node.OtherRootsCount > 0 )
                {
                    if( hasSection )
                        builder.AppendHtml("");
                    builder.AppendHtml("<b>Unidentified roots</b>");
                }
                builder.AppendHtml("</span>");

                View.Content = new FormattedText(builder.ToString(), TextFormat.Html);
                return;
            }
            View.Content = FormattedText.Empty;
        }

        private void AppendRootText(RootReferrer root, StringBuilder text, ref int count)
        {
            // Roots one to ten are listed, the eleventh call appends "(...)" once, and later calls
            // only count. For example, 12 static fields give ten lines, then "(...)", and a count
            // of 12.
            if( count < 10 )
            {
                string rootText = InstanceRootGraphProvider.GetRootReferrerText(root, FormatOptions.Default);
                // Line breaks go only between entries, so the text never starts with one.
                if( text.Length > 0 )
                    text.Append("\r\n");
                text.Append(rootText);
            }
            else if( count == 10 )
            {
                // The ellipsis starts with a line break because ten entries always come before it.
                text.Append("\r\n(...)");
            }
            count = count + 1;
        }
    }
}
