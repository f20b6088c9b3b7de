/*
 * Builds an HTML summary of the roots grouped into a selected collapsed root node. Update resolves
 * each member id through the owner's root graph. It sorts each root by root type into one of four
 * StringBuilders, filling them through AddNodeLine, which caps every list at ItemDescLimit
 * descriptions plus a "(...)" marker. Headings are then written for each category whose count on
 * the node is positive. Any other selection empties the info bar.
 */
using System;
using System.Text;
using G;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.Presenters;

namespace MemoryProfilerUi
{
	public class RootCollapsedPresenter : PresenterBase2
	{
		internal RootCollapsedPresenter(TypedGraphWrapper<TypeInstanceId> controller, HtmlInfoView view)
			: base(controller, view)
		{

		}

		internal HtmlInfoView Output
		{
			get
			{
				return (HtmlInfoView)View;
			}
		}

		/// <summary>
		/// This gives typed access to RootGraph, which is needed to turn member ids back into root
		/// nodes.
		/// </summary>
		internal TypedGraphWrapper<TypeInstanceId> Owner
		{
			get
			{
				return (TypedGraphWrapper<TypeInstanceId>)Controller;
			}
		}

		protected override void Update(GraphElement selectedNode, GraphElement unselectedNode)
		{
			RootCollapsedGraphNode<TypeInstanceId> node = selectedNode != null ?
                    selectedNode.GetVisual() as RootCollapsedGraphNode<TypeInstanceId> : null;

			if (node != null)
			{
				HtmlFormatter summary = new HtmlFormatter();

				// Each counter counts every root seen in its category, including those past the
				// limit, so AddNodeLine knows when to stop and when to add the marker.
				StringBuilder staticsSb = new StringBuilder();
				int staticsIndex = 0;
				StringBuilder stackFrameSb = new StringBuilder();
				int stackFrameIndex = 0;
				StringBuilder gcHandleSb = new StringBuilder();
				int gcHandleIndex = 0;
				StringBuilder weakGcHandleSb = new StringBuilder();
				int wGcHandleIndex = 0;

				CollapsedRootGraph<TypeInstanceId> view = Owner.RootGraph;

				foreach (GraphNodeId nid in node.Nodes)
				{
					// The cast assumes every member id resolves to a RootGraphNode, and it throws
					// otherwise.
					RootGraphNode<TypeInstanceId> rootNode = (RootGraphNode<TypeInstanceId>)view.GetNode(nid);

					RootReferrer root = rootNode.Root;
					switch (root.RootType)
					{
						case RootType.Static:
							AddNodeLine(root, staticsSb, ref staticsIndex);
							break;
						// Method, StackFrame and PseudoFrame roots share one list shown under
						// "Stack frames".
						case RootType.Method:
						case RootType.StackFrame:
						case RootType.PseudoFrame:
							AddNodeLine(root, stackFrameSb, ref stackFrameIndex);
							break;
						case RootType.GcHandle:
							// Any handle with the GCHandle_Weak bit set goes to the weak list, and
							// every other handle goes to the strong list.
							if ((root.RootFlags & GCHandleRootFlags.GCHandle_Weak) != 0)
							{
								AddNodeLine(root, weakGcHandleSb, ref wGcHandleIndex);
							}
							else
							{
								AddNodeLine(root, gcHandleSb, ref gcHandleIndex);
							}
							break;
						// Root types not matched above get no description line.
						default:
							break;
					}
				}

				// The nowrap span keeps each description on a single line in the browser.
				summary.AppendHtml("<span style=\"white-space:nowrap\">");

				// "any" makes sure the "\r\n" separator goes only between sections, never before
				// the first one.
				bool any = false;

				// Headings follow the node's own counts, not the builders, so a positive count
				// with no described roots still shows its heading.
				if (node.StaticFieldsCount > 0)
				{
					summary.AppendHtml("<b>Static fields:</b><br />");
					summary.AppendText(staticsSb.ToString());
					any = true;
				}
				if (node.MethodsCount > 0)
				{
					if (any) summary.AppendHtml("\r\n");
					summary.AppendHtml("<b>Stack frames:</b><br />");
					summary.AppendText(stackFrameSb.ToString());
					any = true;
				}
				if (node.GcHandlesCount > 0)
				{
					if (any) summary.AppendHtml("\r\n");
					summary.AppendHtml("<b>GC handles:</b><br />");
					summary.AppendText(gcHandleSb.ToString());
					any = true;
				}
				if (node.WeakGcHandlesCount > 0)
				{
					if (any) summary.AppendHtml("\r\n");
					summary.AppendHtml("<b>Weak GC handles:</b><br />");
					summary.AppendText(weakGcHandleSb.ToString());
					any = true;
				}
				// The finalizer queue and unidentified roots get a heading only, with no lines for
				// each root.
				if (node.FinalizerQueuesCount > 0)
				{
					if (any) summary.AppendHtml("\r\n");
					summary.AppendHtml("<b>Finalizer queue</b>");
					any = true;
				}
				if (node.OtherRootsCount > 0)
				{
					if (any) summary.AppendHtml("\r\n");
					summary.AppendHtml("<b>Unidentified roots</b>");
					any = true;
				}
				summary.AppendHtml("</span>");

				((IInfoBarView)Output).Content = new FormattedText(summary.ToString(), TextFormat.BrowserHtml);
			}
			else
			{
				((IInfoBarView)Output).Content = FormattedText.Empty;
			}
		}

		private void AddNodeLine(RootReferrer root, StringBuilder nodesSb, ref int index)
		{
			// With a limit of 3, the roots at index 0 to 2 are described, index 3 adds "(...)",
			// and later roots only raise the counter.
			if (index < ItemDescLimit)
			{
				String line = FormatService.DescribeRoot(root, FormatSettings.Default, ((PresenterBase)Owner).NameProvider);
				// A separator goes before every line except the first, so a list never starts with
				// a newline.
				if (nodesSb.Length > 0) nodesSb.Append("\r\n");
				nodesSb.Append(line);
			}
			else if (index == ItemDescLimit)
			{
				nodesSb.Append("\r\n(...)");
			}
			// The index rises on every call, so the "(...)" marker is added once per list.
			index++;
		}
	}
}
