/*
 * Builds the HTML info text shown for a selected reference edge in an instance root graph.
 * UpdateEntryInfo accepts only edges whose two ends are TypeInstanceId nodes and clears the text
 * for anything else. GetInfoText then lists references from a root node, or from each root inside
 * a collapsed root node, into the target's instances. It follows them with the field references
 * between the two nodes, capped at MaxItems. AppendReference renders each reference as a bold
 * source and target id with type names, joined by an arrow.
 */
using System;
using System.Collections.Generic;

using GaltaVan.Metadata;
using GaltaVan.Presenters;
using GaltaVan.Profiler.Memory;

namespace App.Memory.Presenters
{
    public class ReferenceDetailsPresenter : PresenterBase
    {
        /// <summary>
        /// Cap on the listed references; it starts at 50 and can be changed through MaxItems.
        /// </summary>
        private int numberShown;

        internal ReferenceDetailsPresenter(InstanceRootGraphProvider graphProvider, DetailsViewModel model)
            : base(graphProvider, model)
        {
            numberShown = 50;
        }

        internal DetailsViewModel Model
        {
            get { return (DetailsViewModel)base.ViewModel; }
        }

        internal InstanceRootGraphProvider Formatter
        {
            get { return (InstanceRootGraphProvider)base.GraphProvider; }
        }

        /// <summary>
        /// Any element that is not an edge, or whose ends are not TypeInstanceId graph nodes, gets
        /// empty text instead of keeping the previous edge's text.
        /// </summary>
        protected override void UpdateEntryInfo(GraphElement element, GraphElement previousElement)
        {
            EdgeView edge = element as EdgeView;
            if (edge != null)
            {
                GraphNode<TypeInstanceId> fromNode = edge.GetSource().GetNode() as GraphNode<TypeInstanceId>;
                GraphNode<TypeInstanceId> toNode = edge.GetTarget().GetNode() as GraphNode<TypeInstanceId>;

                if (fromNode != null && toNode != null)
                {
                    this.Model.InfoText = GetInfoText(fromNode, toNode);
                    return;
                }
            }

            this.Model.InfoText = FormattedText.Empty;
        }

        public int MaxItems
        {
            get { return this.numberShown; }
            set { this.numberShown = value; }
        }

        /// <summary>
        /// Returns empty HTML when the target is not an IInstancesNode. Otherwise root references
        /// come first and field references second, and each entry is separated from the text before
        /// it by a non-breaking space.
        /// </summary>
        private FormattedText GetInfoText(GraphNode<TypeInstanceId> fromNode,  GraphNode<TypeInstanceId> toNode)
        {
            TextBuilder sb = new TextBuilder();

            int iCount = 0;

            IInstancesNode instancesNode = toNode as IInstancesNode;
            if (instancesNode != null)
            {
                InstanceSet instanceSet = Snapshot.CreateInstanceSet(instancesNode.Instances);

                if (fromNode is RootGraphNode<TypeInstanceId>)
                {
                    iCount += CheckRootGraphNodeForMatch(
                        (RootGraphNode<TypeInstanceId>)fromNode, instanceSet, sb);
                }
                else if (fromNode is RootCollapsedGraphNode<TypeInstanceId>)
                {
                    RootCollapsedGraphNode<TypeInstanceId> rcgNode = (RootCollapsedGraphNode<TypeInstanceId>)fromNode;

                    // The cap is checked only after a whole root node has been added, so one root
                    // with many matches can push the count past MaxItems.
                    foreach (SingleGraphNode<TypeInstanceId> sNode in rcgNode.Nodes)
                    {
                        RootGraphNode<TypeInstanceId> rgNode = sNode as RootGraphNode<TypeInstanceId>;
                        if (rgNode != null)
                        {
                            iCount += CheckRootGraphNodeForMatch(rgNode, instanceSet, sb);

                            if (iCount >= MaxItems)
                                break;
                        }
                    }
                }

                // The count restarts here, so the field references get their own MaxItems
                // allowance however many root references were listed.
                iCount = 0;

                TypeInstanceAndField[] pairs = this.Formatter.GetFieldsBetweenNodes(fromNode, toNode, true);
                // Field pairs are listed in ascending order of target instance id.
                Array.Sort(pairs, delegate(TypeInstanceAndField p1, TypeInstanceAndField p2)
                {
                    return (p1.ToInstanceId.CompareTo(p2.ToInstanceId));
                });

                foreach (TypeInstanceAndField pair in pairs)
                {
                    if (sb.Length > 0)
                    {
                        sb.AppendHtml("&nbsp;");
                    }

                    // After MaxItems entries the rest is summarized. With 53 pairs and a cap of
                    // 50, fifty are shown and then "(+ 3 more)".
                    if (iCount >= MaxItems)
                    {
                        sb.AppendText(string.Format(FormatSettings.Culture, "(+ {0} more)", pairs.Length - iCount));
                        break;
                    }

                    TypeInstance fromTypeInstance = this.Snapshot.GetTypeInstance(pair.FromInstanceId);
                    // The source is labeled with its instance id and the full field name in C#
                    // syntax; the target is labeled by instance id alone.
                    string fromInstanceIdInfo = fromTypeInstance.InstanceId.ToString("", FormatSettings.Culture) +
                        "." + pair.Field.GetFullName(SyntaxLanguage.CSharp);
                    string fromTypeNameInfo = fromTypeInstance.ManagedType.GetBuiltInTypeName(SyntaxLanguage.CSharp);


                    TypeInstance toTypeInstance = this.Snapshot.GetTypeInstance(pair.ToInstanceId);
                    string toInstanceIdInfo = toTypeInstance.InstanceId.ToString("", FormatSettings.Culture);
                    string toTypeNameInfo = toTypeInstance.ManagedType.GetBuiltInTypeName(SyntaxLanguage.CSharp);

                    AppendReference(sb, fromInstanceIdInfo, fromTypeNameInfo,
                        toInstanceIdInfo, toTypeNameInfo);

                    iCount++;
                }
            }

            return new FormattedText(sb.ToString(), TextFormat.Html);
        }

        /// <summary>
        /// Appends one entry, with no cap, for every instance that the root references and that
        /// lies in the target set, and returns how many it appended. The root's label comes from
        /// LinkFormatter's first entry.
        /// </summary>
        private int CheckRootGraphNodeForMatch(RootGraphNode<TypeInstanceId> rgNode, ICollection<TypeInstanceId> instanceSet, TextBuilder sb)
        {
            int iCount = 0;

            RootReferrer root = rgNode.Root;

            foreach (TypeInstanceId instanceId in root.GetReferences())
            {
                if (instanceSet.Contains(instanceId))
                {
                    ReferenceEntry entry = LinkFormatter.CreateFirstEntry(root, this.Snapshot, true);
                    TypeInstance toTypeInstance = this.Snapshot.GetTypeInstance(instanceId);
                    string toInstanceIdInfo = toTypeInstance.InstanceId.ToString("", FormatSettings.Culture);
                    string toTypeNameInfo = InstanceRootGraphProvider.GetTypeName(toTypeInstance.ManagedType);

                    AppendReference(sb, entry.Name, entry.TypeName, toInstanceIdInfo, toTypeNameInfo);
                    iCount++;
                }
            }

            return iCount;
        }

        /// <summary>
        /// Markup goes in through AppendHtml and names through AppendText. The nowrap span keeps
        /// each reference on a single line.
        /// </summary>
        static void AppendReference(TextBuilder sb, string fromInstanceIdInfo, string fromTypeNameInfo, string toInstanceIdInfo, string toTypeNameInfo)
        {
            sb.AppendHtml("<span style=\"white-space:nowrap\"><b>");
            sb.AppendText(fromInstanceIdInfo);
            sb.AppendHtml("</b>");
            sb.AppendText(" (" + fromTypeNameInfo + ") -> ");
            sb.AppendHtml("<b>");
            sb.AppendText(toInstanceIdInfo);
            sb.AppendHtml("</b>");
            sb.AppendText(" (" + toTypeNameInfo + ")");
            sb.AppendHtml("</span>");
        }

    }
}
