/*
 * Builds the HTML details text for a selected reference edge in an instance comparison graph.
 * UpdateDetails resolves the edge's two end nodes. When both are instance graph nodes,
 * GetRefInfoText writes root chains for the source node followed by the field references between
 * the two nodes, each capped by MaxItemCount; otherwise the details are cleared.
 */
using System;

using GaltaVan.Metadata;
using GaltaVan.Presenters;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Graph;
using K;

namespace Profiler.Views
{
    public partial class ReferenceDetailsPresenter : PresenterBase2
    {
        /// <summary>
        /// Cap on root chains and on listed references; defaults to 50.
        /// </summary>
        int maxItems = 50;

        internal ReferenceDetailsPresenter(InstanceComparisonGraph mainPresenter, DetailsView detailsView)
            : base(mainPresenter, detailsView)
        {
        }

        internal DetailsView Details
        {
            get { return (DetailsView)view; }
        }

        internal InstanceComparisonGraph Analyzer
        {
            get { return (InstanceComparisonGraph)base.mainPresenter; }
        }

        /// <summary>
        /// The casts use as, so an edge of another kind, or end nodes whose Id is not a
        /// GraphNode&lt;TypeInstanceId&gt;, fall through to empty details.
        /// </summary>
        protected override void UpdateDetails(GraphEdge2 selectedEdge, GraphEdge2 oldSelectedEdge)
        {
            GraphEdge selectedLink = selectedEdge as GraphEdge;

            if (selectedLink != null)
            {
                GraphNode<TypeInstanceId> selectedFromNode = ((GraphEdge2)selectedLink.FromNode).Id as GraphNode<TypeInstanceId>;
                GraphNode<TypeInstanceId> selectedToNode = ((GraphEdge2)selectedLink.ToNode).Id as GraphNode<TypeInstanceId>;

                if (selectedFromNode != null && selectedToNode != null)
                {
                    Details.SelectedRefInfo = GetRefInfoText(selectedFromNode, selectedToNode);
                    return;
                }
            }

            Details.SelectedRefInfo = FormattedText.Empty;
        }

        public int MaxItemCount
        {
            get { return maxItems;}
            set { maxItems = value; } 
        }


        /// <summary>
        /// When the referenced node carries no instances, the result is an empty HTML text.
        /// </summary>
        private FormattedText GetRefInfoText(GraphNode<TypeInstanceId> rootNode, GraphNode<TypeInstanceId> refedNode)
        {
            HtmlWriter builder = new HtmlWriter();
            int rootChains = 0;

            IInstancesNode refedInstancesNode = refedNode as IInstancesNode;
            if (refedInstancesNode != null)
            {
                InstanceSet instances = profileAnalyzer.CreateInstanceSet(refedInstancesNode.Instances);

                if (rootNode is RootGraphNode<TypeInstanceId>)
                {
                    rootChains += AddRootChain((RootGraphNode<TypeInstanceId>)rootNode, instances, builder);
                }
                else if (rootNode is RootCollapsedGraphNode<TypeInstanceId>)
                {
                    // For a collapsed root, each inner root node contributes its chains, and the
                    // loop stops once the running total reaches MaxItemCount. Inner nodes that are
                    // not RootGraphNode are skipped.
                    CollapsedRootGraph<TypeInstanceId> graph;

                    graph = Analyzer.ProfilerModel;
                    foreach (GraphNodeId nodeId in ((RootCollapsedGraphNode<TypeInstanceId>)rootNode).Nodes)
                    {
                        RootGraphNode<TypeInstanceId> innerGraphNode = graph.GetNode(nodeId) as RootGraphNode<TypeInstanceId>;
                        if (innerGraphNode != null)
                        {
                            rootChains += AddRootChain(innerGraphNode, instances, builder);
                            if (rootChains >= MaxItemCount)
                                break;
                        }
                    }
                }

                int listedChains = 0;
                TypeInstanceAndField[] references = Analyzer.GetReferenceFieldsBetween(rootNode, refedNode, true);
                // References are ordered by target instance id before listing.
                Array.Sort<TypeInstanceAndField>(references, Compare);
                foreach (TypeInstanceAndField r in references)
                {
                    // A blank line separates each reference from the earlier output, including
                    // before the overflow note.
                    if (builder.LineCount > 0)
                        builder.AppendHtml("");

                    // Past the cap, the remaining references are summarised. With 60 references
                    // and a cap of 50, the 51st pass writes (+ 10 more) and stops.
                    if (listedChains >= MaxItemCount)
                    {
                        builder.AppendText(string.Format(Culture.Invariant, "(+ {0} more)", references.Length - listedChains));
                        break;
                    }

                    TypeInstance fromInstance = profileAnalyzer.GetTypeInstance(r.FromInstanceId);

                    string fromTypeId = fromInstance.InstanceId.ToString("", Culture.Invariant);
                    // The source is shown as its instance id joined to the C# field name, and its
                    // C# type name follows in brackets.
                    string fromTypeFieldText = fromTypeId + "." + r.Field.GetFullName(SyntaxLanguage.CSharp);
                    string fromTypeText = fromInstance.ManagedType.GetBuiltInTypeName(SyntaxLanguage.CSharp);

                    TypeInstance toInstance = profileAnalyzer.GetTypeInstance(r.ToInstanceId);
                    string toTypeId = toInstance.InstanceId.ToString("", Culture.Invariant);
                    string toTypeText = toInstance.ManagedType.GetBuiltInTypeName(SyntaxLanguage.CSharp);
                    AddSmallText(builder, fromTypeFieldText, fromTypeText, toTypeId, toTypeText);
                    listedChains++;
                }
            }
            return new FormattedText(builder.ToString(), TextFormat.Html);
        }

        /// <summary>
        /// Writes one line as the bold source, its type, an arrow, then the bold target and its
        /// type. Tags go through AppendHtml and names through AppendText, and the nowrap span keeps
        /// the line from wrapping.
        /// </summary>
        private static void AddSmallText(HtmlWriter builder, string fromText, string fromTypeText, string toText, string toTypeText)
        {
            builder.AppendHtml("<span style=\"white-space:nowrap\"><b>");
            builder.AppendText(fromText);
            builder.AppendHtml("</b>");
            builder.AppendText(" (" + fromTypeText + ") -> ");
            builder.AppendHtml("<b>");
            builder.AppendText(toText);
            builder.AppendHtml("</b>");
            builder.AppendText(" (" + toTypeText + ")");
            builder.AppendHtml("</span>");
        }

        /// <summary>
        /// Ascending by target instance id. References to the same target have no defined order,
        /// since Array.Sort is unstable.
        /// </summary>
        private static int Compare(TypeInstanceAndField x, TypeInstanceAndField y)
        {
                return x.ToInstanceId.CompareTo(y.ToInstanceId);
        }
    }
}
