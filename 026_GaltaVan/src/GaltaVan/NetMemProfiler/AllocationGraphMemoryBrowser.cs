/*
 * Builds the HTML details text shown when a link in the memory graph is selected.
 * UpdateEntryDetails takes the link's target and source nodes and passes them to
 * GenerateCollapsedAssociatedMemoryData. That method first writes root lines for the target
 * through a GenerateDetailsLine overload. It then writes the associated memory between the two
 * nodes as "from.field (type) -> to (type)" lines, sorted by target instance id.
 * MaximumAssociateEntries limits each of the two lists separately.
 */
using System;
using System.Drawing.Design;
using System.Globalization;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Draggers;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.Handler;
using DevExpress.Utils.Frames;
using GaltaVan.Rpc;
using GaltaVan.Threading;
using GaltaVan.Presenters;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Drawing;

namespace GaltaVan.NetMemProfiler
{
    public partial class AllocationGraphMemoryBrowser : MemoryGraphBrowser
    {
        /// <summary>
        /// Upper bound on listed entries, checked separately for the collapsed root lines and for
        /// the associated memory lines; the constructor sets it to 50.
        /// </summary>
        public int MaximumAssociateEntries { get; set; }

        internal AllocationGraphMemoryBrowser(MemoryGraphPresenter graphPresenter, IMemoryGraphBrowserView graphView)
            : base(graphPresenter, graphView)
        {
            this.MaximumAssociateEntries = 50;
        }

        /// <summary>
        /// Typed views of the base View and Presenter; the explicit casts throw if the base holds a
        /// different type.
        /// </summary>
        internal IMemoryGraphBrowserView GraphView
        {
            get { return (IMemoryGraphBrowserView)View; }
        }

        internal MemoryGraphPresenter GraphPresenter
        {
            get { return (MemoryGraphPresenter)Presenter; }
        }

        /// <summary>
        /// Only a link selection produces details, with the link's target as the selected node and
        /// its source as the parent. Any non-link selection clears the details. A link whose ends
        /// aren't GraphNode&lt;TypeInstanceId&gt; leaves the previous details in place.
        /// </summary>
        protected override void UpdateEntryDetails(IGraphItem selectedItem, IGraphItem parentItem)
        {
            var link = selectedItem as IGraphLink;
            if (link != null)
            {
                var selectedNode = ((IGraphItem)link.GetTarget()).GetNode() as GraphNode<TypeInstanceId>;
                var parentNode = ((IGraphItem)link.GetSource()).GetNode() as GraphNode<TypeInstanceId>;
                if (selectedNode != null && parentNode != null)
                {
                    GraphView.DetailsInfo = GenerateCollapsedAssociatedMemoryData(selectedNode, parentNode);
                }
            }
            else
            {
                GraphView.DetailsInfo = FormattedText.Empty;
            }
        }

        /// <summary>
        /// Returns empty HTML text unless the parent is an IInstancesNode. The instance set built
        /// from the parent's instances is used only for the root detail lines.
        /// </summary>
        private FormattedText GenerateCollapsedAssociatedMemoryData(GraphNode<TypeInstanceId> selectedNode, GraphNode<TypeInstanceId> parentNode)
        {
            var info = new HtmlBuilder();

            int assocCount = 0;

            if (parentNode is IInstancesNode)
            {
                var instancesNode = (IInstancesNode)parentNode;

                var instanceSet = mainPresenter.CreateInstanceSet(instancesNode.Instances);
                if (selectedNode is RootGraphNode<TypeInstanceId>)
                {

                    // A single root node writes its lines directly, and the returned count is not
                    // checked against the limit here.
                    assocCount += GenerateDetailsLine((RootGraphNode<TypeInstanceId>)selectedNode, instanceSet, info);

                }
                else if (selectedNode is RootCollapsedGraphNode<TypeInstanceId>)
                {
                    var collapsedRootGraph = GraphPresenter.CollapsedRootGraph;
                    // Each grouped node id is looked up in the collapsed root graph. Ids that
                    // don't resolve to a RootGraphNode are skipped, and the loop stops once the
                    // accumulated line count reaches MaximumAssociateEntries.
                    foreach (GraphNodeId rootNode in ((RootCollapsedGraphNode<TypeInstanceId>)selectedNode).Nodes)
                    {
                        var rootGraphNode = collapsedRootGraph.GetNode(rootNode) as RootGraphNode<TypeInstanceId>;
                        if (rootGraphNode != null)
                        {
                            assocCount += GenerateDetailsLine(rootGraphNode, instanceSet, info);
                            if (assocCount >= MaximumAssociateEntries)
                                break;
                        }
                    }
                }


                // Resets the counter so the associated memory list gets its own full allowance,
                // whatever number of root lines was written.
                assocCount = 0;

                var assoc = GraphPresenter.GetAssociatedMemory(selectedNode, parentNode, true);
                // Sorts in place by target instance id, ascending, so lines pointing at the same
                // target sit together.
                Array.Sort(assoc, CompareToInstanceIds);

                foreach (var instanceAssoc in assoc)
                {
                    // Whenever the builder already has content, an empty string is added before
                    // the next line or before the overflow note.
                    if (info.NodeCount > 0)
                    {
                        info.AddString("");
                    }

                    // The limit is tested before writing, so the note appears only when entries
                    // remain. With 120 associations and a limit of 50, 50 lines are written and
                    // then "(+ 70 more)"; with exactly 50 associations, no note is added.
                    if (assocCount >= MaximumAssociateEntries)
                    {
                        info.AddText(string.Format(CultureInfo.CurrentCulture, "(+ {0} more)", assoc.Length - assocCount));
                        break;
                    }

                    var from = mainPresenter.GetTypeInstance(instanceAssoc.FromInstanceId);

                    // The source side joins the instance id to the C# full name of the referencing
                    // field, while the target side shows only its id.
                    string fromText = from.InstanceId.ToString("", CultureInfo.CurrentCulture) + "." + instanceAssoc.Field.GetFullName(SyntaxLanguage.CSharp);
                    string fromTypeName = from.ManagedType.GetBuiltInTypeName(SyntaxLanguage.CSharp);

                    var to = mainPresenter.GetTypeInstance(instanceAssoc.ToInstanceId);
                    string toText = to.InstanceId.ToString("", CultureInfo.CurrentCulture);
                    string toTypeName = to.ManagedType.GetBuiltInTypeName(SyntaxLanguage.CSharp);

                    GenerateDetailsLine(fromText, fromTypeName, toText, toTypeName, info);

                    assocCount++;
                }



            }
            return new FormattedText(info.ToString(), TextFormat.Html);
        }

        /// <summary>
        /// Emits one line that is kept from wrapping: bold source, its type in parentheses, an
        /// arrow, then bold target and its type. Tags go through AddString and the displayed values
        /// through AddText.
        /// </summary>
        private static void GenerateDetailsLine(string fromText, string fromTypeName, string toText, string toTypeName, HtmlBuilder info)
        {
            info.AddString("<span style=\"white-space:nowrap\">");
            
            info.AddString("<b>");
            
            info.AddText(fromText);
            info.AddString("</b>");
            
            info.AddText(" (" + fromTypeName + ") -> ");

            info.AddString("<b>");
            info.AddText(toText);
            info.AddString("</b>");
            
            
            info.AddText(" (" + toTypeName + ")");

            info.AddString("</span>");
        }

        /// <summary>
        /// Comparison handed to Array.Sort that orders by ToInstanceId alone, so entries with equal
        /// targets keep no defined relative order.
        /// </summary>
        private static int CompareToInstanceIds(TypeInstanceAndField x, TypeInstanceAndField y)
        {
            return x.ToInstanceId.CompareTo(y.ToInstanceId);
        }
    }
}
