/*
 * Builds the context-menu entries for the nodes and edges of an instance graph, and adjusts how
 * the show-details command is presented. uW sends edges to GetEdgeCommands and nodes to
 * GetNodeCommands. Both gather show-details, highlight, expand and root-path entries, and fold the
 * expand entries through CreateExpandCommand into either one entry or an "Expand" submenu. Expand
 * entries step through ExpandCounts (2, 10, 25), so a large collapsed group can be opened a few
 * items at a time, with per-type, per-root and per-root-kind entries alongside. In GetNodeCommands
 * every expand entry depends on F being true on l cast to hoS, and W makes show-details the
 * default entry.
 */
using System;
using System.Collections.Generic;

using GaltaVan;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using GaltaVan.Drawing;
using GaltaVan.UI;
using GaltaVan.Util;

using GaltaVan.Profiler.Memory.Graph;
using DevExpress.XtraEditors;
using UI = GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Visualization
{
    using GaltaVan.Diagnostics;
    /// <summary>
    /// Command provider for instance and type instance graph nodes.
    /// </summary>
    internal sealed partial class hMh : hYz<TypeInstanceId>
    {
        private static readonly ILogger logger = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Visualization.InstanceCommandProvider");
        /// <summary>
        /// Commands for indicating the number of nodes, edges, etc. to expand.
        /// </summary>
        private static readonly int[] ExpandCounts = new int[] { 2, 10, 25 };

        /// <summary>
        /// Root types that can be expanded separately.
        /// </summary>
        private static readonly RootTypeInfo[] RootTypeInfos = new RootTypeInfo[]{
            new RootTypeInfo(){
                // This order is the order of the per-kind entries in AddCollapsedRootCommands.
                // GCHandle appears twice, and the second entry is marked IsWeakHandle = true, so
                // strong and weak handles get separate counts and labels.
                RootType = RootType.StaticField, 
                Text = "Static fields"},
            new RootTypeInfo(){
                RootType = RootType.StackFrame, 
                Text = "Stack frames" },
            new RootTypeInfo()
            {
                RootType = RootType.GCHandle, 
                Text = "<GCHandle>s"},
            new RootTypeInfo()
            {
                RootType = RootType.GCHandle, 
                IsWeakHandle = true,
                Text = "<Weak GCHandle>s" },
            new RootTypeInfo()
            {
                RootType = RootType.Finalizer, 
                Text = "Finalizer queue" },
            new RootTypeInfo(){
                RootType = RootType.Unknown, 
                Text = "Unidentified roots" }
            };
       
        /// <summary>
        /// Reinterprets H as hIu for the graph, highlight and naming calls below. The explicit cast
        /// throws InvalidCastException when H holds an object of another type, and yields null when
        /// H is null.
        /// </summary>
        internal hIu l
        {
            get { return (hIu)H; }
        }

        /// <summary>
        /// Edges are tested before nodes. Any item that is neither gets null rather than an empty
        /// list.
        /// </summary>
        public override ICollection<CommandData> uW(Q.IT item)
        {
            Q.In edge = item as Q.In;
            if(edge != null)
                return GetEdgeCommands(edge);

            Q.IJ node = item as Q.IJ;
            if( node != null )
                return GetNodeCommands(item);
            
            return null;
        }

        /// <summary>
        /// Returns null when l.N has no graph or the item's bh() value is not a GraphNode;
        /// otherwise it returns a list, possibly empty. Show-details and root-path entries go
        /// straight into retVal, and AddRootExpandCommands adds its own folded menu per reference.
        /// Highlight and collapsed-instance entries are gathered in expandCommands and folded into
        /// one entry at the end.
        /// </summary>
        private ICollection<CommandData> GetNodeCommands(Q.IT item)
        {
            CollapsedRootGraph<TypeInstanceId> graph = l.N;
            if( graph != null)
            {
                GraphNode<TypeInstanceId> node = item.bh() as GraphNode<TypeInstanceId>;
                if( node != null )
                {
                    List<CommandData> retVal = new List<CommandData>();
                    if(node is IInstancesNode)
                    {
                        // The origin item never gets a show-details entry, even when it is an
                        // instances node.
                        if(node!=graph.OriginItem)
                            retVal.Add( UICommandManager.GetCommandData(hrM.M) ); //show details
                    }
                    // Collects highlight and collapsed-instance entries so they appear under one
                    // Expand entry instead of several top-level ones.
                    List<CommandData> expandCommands = new List<CommandData>();

                    if( node.IsRootNode )
                    {
                        RootGraphNode<TypeInstanceId> rootNode = node as RootGraphNode<TypeInstanceId>;
                        if (rootNode != null)
                        {
                            // Among root nodes, only GCHandle roots get show-details, and W later
                            // makes this entry the default for them.
                            if (rootNode.Root is GCHandleRootReferrer)
                            {
                                retVal.Add(UICommandManager.GetCommandData(hrM.M)); //show details
                            }
                        }
                        // A root node gets one expand menu per node it references, each built for
                        // that root/reference pair exactly as for an edge leaving the root.
                        if( ((hoS<TypeInstanceId>)l).F )
                        {
                            ICollection<GraphNode<TypeInstanceId>> referenceNodes = graph.GetReferenceNodes(node);
                            foreach( GraphNode<TypeInstanceId> referenceNode in referenceNodes)
                            {
                                AddRootExpandCommands(retVal, node, referenceNode);
                            }
                        }
                    }else{
                        if( ((hoS<TypeInstanceId>)l).F )
                        {
                            // The results of ym and l.ph for this node go to AddHighlightCommands,
                            // which adds nothing when there are no target nodes and the node is
                            // not highlighted.
                            HighlightTargets targets = ym(node);

                            bool highlighted = l.ph(node);

                            AddHighlightCommands(targets, highlighted, expandCommands);
                        }
                    }
                    if ( ((hoS<TypeInstanceId>)l).F)
                    {
                        // Only InstanceCollapsedGraphNode items add count and per-type entries
                        // here, placed after any highlight entries already in expandCommands.
                        InstanceCollapsedGraphNode collapsedNode = item.bh() as InstanceCollapsedGraphNode;
                        if( collapsedNode != null )
                        {
                            AddCollapsedInstanceCommands(collapsedNode, expandCommands);
                        }
                        // For example, one highlight entry plus four count entries become a single
                        // Expand submenu of five items; a lone entry is added unchanged.
                        CommandData expandCommand = CreateExpandCommand(expandCommands);
                        if (expandCommand != null)
                        {
                            retVal.Add(expandCommand);
                        }

                        // Root path commands
                        if ( node.IsRootPathNode)
                        {
                            retVal.Add(UICommandManager.GetCommandData(hYr.W));
                            retVal.Add( UICommandManager.GetCommandData(hYr.x) );
                        }
                    }
                    return retVal;
                }
            }
            return null;
        }

        /// <summary>
        /// Folds a list into one menu entry. An empty list gives null and one entry is returned
        /// unchanged. Two or more become a StaticCommandSet attached to the hYr.r command data,
        /// with its text overridden to "Expand".
        /// </summary>
        private CommandData CreateExpandCommand(List<CommandData> commands)
        {
            //When this is expanded, we should present the expanded named sub item,
            //not the "Expand" item (since we might as well just press expand then)
            if (commands.Count == 0)
            {
                return null;
            }
            else if (commands.Count == 1)
            {
                return commands[0];
            }
            else
            {
                StaticCommandSet commandSet = new StaticCommandSet(commands.ToArray());

                CommandData expandData = UICommandManager.GetCommandData(hYr.r);
                CommandData result = new CommandData(commandSet, expandData);
                result.Text = "Expand";

                return result;
            }
        }

        /// <summary>
        /// Every edge gets delete and highlight entries. The endpoints' bh() values are cast
        /// directly, so both must be GraphNode&lt;TypeInstanceId&gt;. A root source is handled by
        /// AddRootExpandCommands and any other source by L. Root-path entries follow when the edge
        /// data says the edge lies on a root path.
        /// </summary>
        private ICollection<CommandData> GetEdgeCommands(Q.In edge)
        {
            List<CommandData> commands = new List<CommandData>();

            GraphNode<TypeInstanceId> sourceNode = (GraphNode<TypeInstanceId>)edge.As().bh();
            GraphNode<TypeInstanceId> targetNode = (GraphNode<TypeInstanceId>)edge.AU().bh();

            commands.Add(UICommandManager.GetCommandData(hYr.c)); // Delete connection
            commands.Add(UICommandManager.GetCommandData(hYr.I)); // Highlight connection

            if (sourceNode.IsRootNode)
            {
                AddRootExpandCommands(commands, sourceNode, targetNode);
            }
            else
            {
                L(sourceNode, targetNode, commands);
            }

            GraphEdgeData<TypeInstanceId> edgeData =
                edge.bh() as GraphEdgeData<TypeInstanceId>;
            if(edgeData != null && edgeData.IsAnyRootPathEdge)
            {
                commands.Add(UICommandManager.GetCommandData(hYr.W));
                commands.Add(UICommandManager.GetCommandData(hYr.x));
            }
            

            return commands;
        }

        /// <summary>
        /// Calls the base first so the command is enabled, then adjusts only hrM.M. Instance nodes
        /// make it the default and relabel it "Show details" when they hold more than one instance.
        /// Any other item is treated as a root node, matching the two cases where GetNodeCommands
        /// adds this command: instance nodes and GCHandle roots.
        /// </summary>
        public override void W(Q.IT item, UI.UICommand command, CommandUpdater updater)
        {
            base.W(item, command, updater);
            if(command == hrM.M)
            {
                IInstancesNode instancesNode = item.bh() as IInstancesNode;
                if( instancesNode != null )
                {
                    updater.IsDefault = true;
                    if ( instancesNode.InstancesCount > 1)
                    {
                        updater.Text = "Show details";
                    }
                }else{
                    RootGraphNode<TypeInstanceId> rootNode = item.bh() as RootGraphNode<TypeInstanceId>;
                    if ( rootNode.Root is GCHandleRootReferrer)
                    {
                        updater.IsDefault = true;
                    }
                }
            }
        }

        /// <summary>
        /// Adds at most one entry, a single command or an Expand submenu, for expanding from root
        /// item towards target. Each root folded into item, or item itself, whose reference maps to
        /// target is counted when either side is collapsed. Method roots of a collapsed root and
        /// static-field roots become per-root entries, and the types behind a collapsed target are
        /// gathered for a type submenu. Nothing is added when nothing is counted, there are no
        /// highlight target nodes and the edge is not highlighted.
        /// </summary>
        private void AddRootExpandCommands(List<CommandData> commands, GraphNode<TypeInstanceId> item, GraphNode<TypeInstanceId> target)
        {
            M.Ir<ManagedType> targetTypes = new M.Ir<ManagedType>();

            List<RootReferrer> expandableRoots = new List<RootReferrer>();

            int targetCount = 0;

            CollapsedRootGraph<TypeInstanceId> graph = l.N;

            ProfilerComparison comparison = v;

            bool isCollapsedRoot = item is RootCollapsedGraphNode<TypeInstanceId>;
            bool isCollapsedTarget = target is CollapsedGraphNode<TypeInstanceId>;
            ICollection<GraphNodeId> rootNodeIds;
            if (isCollapsedRoot)
            {
                // A collapsed root lists its folded root ids in Nodes. Each id is cast to
                // RootGraphNode below, so all of them must resolve to root nodes in the graph.
                rootNodeIds = ((CollapsedGraphNode<TypeInstanceId>)(RootCollapsedGraphNode<TypeInstanceId>)item).Nodes;
            }
            else
            {
                // A plain root node is handled as a one-element group, so the same loop serves
                // both cases.
                rootNodeIds = new GraphNodeId[] { item.Id };
            }

            foreach (GraphNodeId rootNodeId in rootNodeIds)
            {
                RootGraphNode<TypeInstanceId> rootNode = (RootGraphNode<TypeInstanceId>)graph.GetNode(rootNodeId);

                RootReferrer root = rootNode.Root;
                TypeInstanceId reference = rootNode.Root.Reference;

                // graph[reference] is the node that currently shows the referenced instance; only
                // roots whose reference is shown by target are considered.
                if ( graph[reference] == target) // If node is possible target
                {
                    // With neither side collapsed there is a single root and a single target, so
                    // no count, per-root or type entries are gathered.
                    if ( isCollapsedTarget || isCollapsedRoot )
                    {
                        targetCount++; // Update count

                        // Example: a collapsed root folding three static-field roots that point at
                        // target gives targetCount 3 and three expandable roots. Method roots
                        // qualify only when they come from a collapsed root.
                        if((isCollapsedRoot && root.IsMethodRoot) || root.RootType == RootType.StaticField)
                        {
                            expandableRoots.Add(rootNode.Root);
                        }
                        if (isCollapsedTarget)
                        {
                            TypeInstance typeInstance = comparison.GetTypeInstance(reference);
                            targetTypes.F(typeInstance.ManagedType);
                        }
                    }
                }
            }

            HighlightTargets highlightTargets = DD(item, target);

            // Looks the item-to-target edge up as a GraphEdgeKey. Being highlighted is by itself
            // enough for AddHighlightCommands to add an entry.
            bool highlighted = l.pJ(new GraphEdgeKey<TypeInstanceId>(item, target));

            if (targetCount > 0 || highlightTargets.Nodes.Count > 0 || highlighted)
            {
                List<CommandData> expandCommands = new List<CommandData>();

                bool hasHighlightCommands = AddHighlightCommands(highlightTargets, highlighted, expandCommands);

                if (targetCount > 0)
                {
                    if (hasHighlightCommands)
                    {
                        // This separator only ever sits between the highlight group and the count
                        // group.
                        expandCommands.Add(new CommandData(UICommand.SEPARATOR));
                    }

                    // Count entries are skipped only when exactly one expandable root covers a
                    // single target. Example: one static-field root pointing at a collapsed target
                    // gives targetCount 1, so only the root entry is offered. Three targets give
                    // "2 of 3" and then "all 3", since 3 > 2 but not 3 > 10.
                    if (expandableRoots.Count != 1 || targetCount > 1)
                        AddExpandCountCommands(null, targetCount, expandCommands); //Expand N nodes

                    StaticCommandSet typeCommands = null;
                    // The type submenu, built with highlight true, appears only when
                    // targetTypes.Count is above one.
                    if (targetTypes.Count > 1)
                    {
                        expandCommands.Add(new CommandData(UICommand.SEPARATOR));
                        List<CommandData> typeCommandList = new List<CommandData>();
                        AddTypeCommands(targetTypes, true, typeCommandList);
                        typeCommands = new StaticCommandSet(typeCommandList.ToArray());
                        expandCommands.Add(new CommandData(typeCommands, "Expand referenced type"));
                    }

                    expandCommands.Add(new CommandData(UICommand.SEPARATOR));
                    // Per-root entries come last, sorted by display name in AddRootCommands.
                    if (expandableRoots.Count > 0)
                    {
                        AddRootCommands(expandableRoots, expandCommands);
                    }
                }

                CommandData expandCommand = CreateExpandCommand(expandCommands);
                if (expandCommand != null)
                {
                    commands.Add(expandCommand);
                }
            }
        }

        /// <summary>
        /// Adds an "Expand highlighted" entry built from targets.Nodes when there are any, and the
        /// hYr.J entry when highlighted is true. The return value tells the caller whether a
        /// separator is needed before further entries.
        /// </summary>
        private static bool AddHighlightCommands(HighlightTargets targets, bool highlighted, IList<CommandData> commands)
        {
            bool added = false;

            if (targets.Nodes.Count > 0)
            {
                hMe<TypeInstanceId> highlightCommand = new hMe<TypeInstanceId>(targets.Nodes, true);
                commands.Add(new CommandData(highlightCommand, "Expand highlighted"));
                added = true;
            }
            if (highlighted)
            {
                commands.Add(UICommandManager.getCommandData(hYr.J));
                added = true;
            }
            return added;
        }

        /// <summary>
        /// Returned by ym and DD. Callers read Nodes.Count to decide whether to offer the "Expand
        /// highlighted" entry.
        /// </summary>
        private class HighlightTargets
        {
            public readonly M.Ir<GraphNode<TypeInstanceId>> Nodes =
                new M.Ir<GraphNode<TypeInstanceId>>();

            public readonly List<GraphEdgeKey<TypeInstanceId>> Edges =
                new List<GraphEdgeKey<TypeInstanceId>>();
        }

        /// <summary>
        /// Pairs the item to expand with a highlight flag; in this file the item is a RootReferrer,
        /// StructuredField or ManagedType. It holds data only, set once in the constructor.
        /// </summary>
        private sealed class ExpandItemCommand : UICommand
        {
            private object item;
            private bool highlight;

            internal ExpandItemCommand(object item, bool highlight)
            {
                this.item = item;
                this.highlight = highlight;
            }

            internal object Item
            {
                get { return item; }
            }

            internal bool Highlight
            {
                get { return highlight; }
            }
        }

        /// <summary>
        /// Adds one entry per root, ordered by the name hIu.Ba gives under hof.o with the name
        /// provider from l cast to hhw. Every command is created with highlight true. The label
        /// wording depends on whether the root is a method root, a static field, or anything else.
        /// </summary>
        private void AddRootCommands(ICollection<RootReferrer> roots, List<CommandData> commands)
        {
            NameProvider nameProvider = ((hhw)l).y;
            RootReferrer[] sortedRoots = M.Iy.bM<RootReferrer>(roots);

            // Names are recomputed on every comparison, and String.CompareTo makes the order
            // culture-sensitive.
            Array.Sort<RootReferrer>(sortedRoots, delegate(RootReferrer a, RootReferrer b)
            {
                String aName = hIu.Ba(a, hof.o, nameProvider);
                String bName = hIu.Ba(b, hof.o, nameProvider);
                return aName.CompareTo(bName);
            });

            foreach (RootReferrer root in sortedRoots)
            {
                ExpandItemCommand command = new ExpandItemCommand(root, true);
                String rootName = hIu.Ba(root, hof.o, nameProvider);

                String expand;
                if (root.IsMethodRoot)
                {
                    expand = "Expand method '{0}'";
                }else if( root.RootType == RootType.StaticField)
                {
                    expand = "Expand field '{0}'";
                }else
                {
                    expand = "Expand root '{0}'";
                }
                commands.Add(new CommandData(command, String.Format(hCJ.W, expand, rootName)));
            }
        }

        /// <summary>
        /// Adds one entry per field, sorted by field name and labelled with the full C# name.
        /// highlighted only changes the label wording; the command is always created with highlight
        /// true.
        /// </summary>
        private void AddFieldCommands(M.Ir<StructuredField> fields, bool highlighted, List<CommandData> commands)
        {
            StructuredField[] sortedFields = M.Iy.bM<StructuredField>(fields);
            Array.Sort<StructuredField>(sortedFields, (a, b) => a.Field.Name.CompareTo(b.Field.Name));

            foreach (StructuredField field in sortedFields)
            {
                ExpandItemCommand command = new ExpandItemCommand(field, true);

                String expand = (highlighted ? "Expand highlighted field '{0}'":"Expand field '{0}'");
                commands.Add(new CommandData(command, String.Format(hCJ.W, expand, field.GetFullName(SyntaxLanguage.CSharp))));
            }
        }

        /// <summary>
        /// Adds one entry per type, passing the highlight flag to each command. The sort uses the
        /// names from hIu.HT, while the label comes from ManagedType.ToString with base types,
        /// nesting prefixes and type parameters, so the visible order follows hIu.HT.
        /// </summary>
        private void AddTypeCommands(M.Ir<ManagedType> types, bool highlight, IList<CommandData> commands)
        {
            NameProvider nameProvider = ((hhw)l).y;
            ManagedType[] sortedTypes = M.Iy.bM<ManagedType>(types);

            Array.Sort<ManagedType>(sortedTypes, delegate(ManagedType a, ManagedType b)
            {
                return hIu.HT(a, nameProvider).CompareTo(hIu.HT(b, nameProvider));
            });

            foreach (ManagedType type in sortedTypes)
            {
                String typeName = type.ToString(SyntaxLanguage.CSharp, TypeNameOptions.ShowBaseTypes | TypeNameOptions.ShowNestingPrefixes | TypeNameOptions.ShowTypeParameters);

                ExpandItemCommand command = new ExpandItemCommand(type, highlight);

                commands.Add(new CommandData(command, typeName));
            }
        }

        /// <summary>
        /// Each ExpandCounts step smaller than count gets a partial entry, labelled through hgI.f
        /// with the step and the total. The first step not below count gets an "all" entry for the
        /// full count and ends the loop. Example: 12 gives 2 of 12, 10 of 12, then all 12; 10 gives
        /// 2 of 10 then all 10; 2 gives only all 2. Above 25, the loop ends after the three partial
        /// entries.
        /// </summary>
        private static void AddExpandCountCommands(object target, int count, List<CommandData> commands)
        {
            for (int i = 0; i < ExpandCounts.Length; i++)
            {
                int commandN = ExpandCounts[i];
                if (count > commandN)
                {
                    CommandData partialData = new CommandData(new ExpandCountCommand(target, commandN, false),
                        String.Format(hgI.f, commandN, count), false);
                    commands.Add(partialData);
                }
                else
                {
                    CommandData allData = new CommandData(new ExpandCountCommand(target, count, false), hgI.v);
                    commands.Add(allData);
                    break;
                }
            }
        }

        /// <summary>
        /// Only nodes holding more than one instance get entries. Up to two instances of at most
        /// one type produce a single "all" entry. Otherwise stepped count entries are added, plus,
        /// when more than one type is present, a separator and one type-filtered entry per type,
        /// largest count first. Example: 40 instances as 30 of A and 10 of B give 2, 10 and 25
        /// partial entries, then "A (30 instances)" and "B (10 instances)".
        /// </summary>
        private void AddCollapsedInstanceCommands(InstanceCollapsedGraphNode collapsedNode, IList<CommandData> commands)
        {
            if (collapsedNode.InstancesCount > 1)
            {
                CommandData expandNodeData = UICommandManager.GetCommandData(hYr.r);
                int nCount = collapsedNode.InstancesCount;
                IDictionary<ManagedType, CollapsedInstancesData> types = collapsedNode.GetCollapsedTypes(v);
                // Example: two instances of one type take this branch; two instances of two types,
                // or three of one type, take the menu branch.
                if (nCount <= ExpandCounts[0] && types.Count <= 1)
                {   // In this case a single expand command will do
                    ExpandCountCommand expandCommand = new ExpandCountCommand(null, nCount, false);
                    CommandData expandCnt = new CommandData(expandCommand,
                        expandNodeData);
                    expandCnt.Text = hgI.v;
                    commands.Add(expandCnt);
                }
                else
                {
                    AddInstanceExpandCountCommands(null, nCount,
                        commands);
                    if (types.Count > 1)
                    {
                        commands.Add(new CommandData(UICommand.SEPARATOR));

                        KeyValuePair<ManagedType, CollapsedInstancesData>[] arr = M.Iy.bM<KeyValuePair<ManagedType, CollapsedInstancesData>>(types);
                        Array.Sort<KeyValuePair<ManagedType, CollapsedInstancesData>>(arr,
                            delegate(KeyValuePair<ManagedType, CollapsedInstancesData> a,
                            KeyValuePair<ManagedType, CollapsedInstancesData> b)
                            {
                                return CompareCollapsedTypes(a, b);
                            });
                        foreach (KeyValuePair<ManagedType, CollapsedInstancesData> typeEntry in arr)
                        {
                            string text = typeEntry.Key.ToString(SyntaxLanguage.CSharp, TypeNameOptions.ShowBaseTypes | TypeNameOptions.ShowNestingPrefixes | TypeNameOptions.ShowTypeParameters);
                            int count = typeEntry.Value.InstancesCount;
                            // Here the type itself is the target and isTypeFilter is true, so
                            // count means that type's instances rather than the whole node's.
                            ExpandCountCommand typeCommand = new ExpandCountCommand(typeEntry.Key, count, true);
                            commands.Add(new CommandData(typeCommand,
                                String.Format("Expand type '{0}' ({1:N0} instances)", text, count)));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Orders by instance count descending, through the negated comparison, and then by
        /// displayed type name when counts are equal.
        /// </summary>
        private int CompareCollapsedTypes(KeyValuePair<ManagedType, CollapsedInstancesData> a, KeyValuePair<ManagedType, CollapsedInstancesData> c)
        {
            int count =
                -a.Value.InstancesCount.CompareTo(c.Value.InstancesCount);
            if (count == 0)
            {
                count = GetTypeName(a.Key).CompareTo(GetTypeName(c.Key));
            }
            return count;
        }

        /// <summary>
        /// Uses the same name options as the type labels, so ties sort by the text that is shown.
        /// </summary>
        private static string GetTypeName(ManagedType type)
        {
            return type.ToString(SyntaxLanguage.CSharp, TypeNameOptions.ShowBaseTypes | TypeNameOptions.ShowNestingPrefixes | TypeNameOptions.ShowTypeParameters);
        }

        /// <summary>
        /// Uses the same stepping as AddExpandCountCommands but writes to any IList. For example,
        /// 30 gives 2 of 30, 10 of 30 and 25 of 30 with no "all" entry, while 25 gives 2, 10, then
        /// all 25.
        /// </summary>
        private static void AddInstanceExpandCountCommands(object target, int totalCount, IList<CommandData> commands)
        {
            for (int i = 0; i < ExpandCounts.Length; i++)
            {
                int count = ExpandCounts[i];
                if (totalCount > count)
                {
                    ExpandCountCommand partialCommand = new ExpandCountCommand(target, count, false);
                    CommandData partialData = new CommandData(partialCommand,
                        String.Format(hgI.f, count, totalCount), false);
                    commands.Add(partialData);
                }
                else
                {
                    ExpandCountCommand allCommand = new ExpandCountCommand(target, totalCount, false);
                    CommandData allData = new CommandData(allCommand,
                        hgI.v);
                    commands.Add(allData);
                    break;
                }
            }
        }

        /// <summary>
        /// Builds a StaticCommandSet of hMY commands for one root kind and weak flag, with the same
        /// stepping over ExpandCounts. For example, 25 roots give 2 of 25, 10 of 25 and all 25; the
        /// existing comment below covers the exact-match case.
        /// </summary>
        private static StaticCommandSet CreateRootExpandCountCommands(RootType rootType, bool isWeakHandle, int totalCount)
        {
            StaticCommandSet retVal = new StaticCommandSet();

            for (int i = 0; i < ExpandCounts.Length; i++)
            {
                int count = ExpandCounts[i];

                if (totalCount > count)
                {
                    hMY partialCommand = new hMY(
                        rootType, isWeakHandle,
                        count, false);
                    retVal.@add(new CommandData(partialCommand,
                        String.Format(hgI.f, count, totalCount), false));
                }
                else
                { // I.e exact, or only totalCount commands available, i.e. break now
                    hMY allCommand = new hMY(
                        rootType, isWeakHandle,
                        totalCount, false);
                    retVal.@add(new CommandData(allCommand, hgI.v));
                    break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Up to two folded roots of at most one root kind produce a single "all" entry with
        /// RootType.None. Otherwise a submenu is always built, even with one item. It holds stepped
        /// counts over all roots and, when there is more than one root kind, one entry per kind in
        /// RootTypeInfos order whose count is above zero. Example: 12 roots as 8 static fields and
        /// 4 stack frames give 2 of 12, 10 of 12, all 12, then "Expand Static fields (8 roots)" and
        /// "Expand Stack frames (4 roots)".
        /// </summary>
        private void AddCollapsedRootCommands(RootCollapsedGraphNode<TypeInstanceId> collapsedRoot, List<CommandData> commands)
        {
            CommandData expandNodeData = UICommandManager.GetCommandData(hYr.r);
            int nCount = ((CollapsedGraphNode<TypeInstanceId>)collapsedRoot).Nodes.Count;
            int rootTypesCount = collapsedRoot.RootTypesCount;
            if (nCount <= ExpandCounts[0] && rootTypesCount <= 1)
            {   // In this case a single expand command will do
                hMY expandCommand = new hMY(
                    RootType.None,
                    false,
                    nCount, false);
                CommandData expandCnt = new CommandData(expandCommand,
                    expandNodeData);
                expandCnt.Text = hgI.v;
                commands.Add(expandCnt);
            }
            else
            {
                StaticCommandSet commandSet =
                    CreateRootExpandCountCommands(RootType.None, false,
                    nCount);
                if (rootTypesCount > 1)
                {
                    commandSet.@add(UICommand.SEPARATOR);
                    foreach (RootTypeInfo item in RootTypeInfos)
                    {
                        int count = collapsedRoot.GetRootTypeCount(item.RootType, item.IsWeakHandle);
                        if (count > 0)
                        {
                            String text = item.Text;
                            hMY typeCommand = new hMY(
                                item.RootType,
                                item.IsWeakHandle,
                                count, true);
                            commandSet.@add(new CommandData(typeCommand, String.Format("Expand {0} ({1:N0} roots)", text, count)));
                        }
                    }
                }

                CommandData expandCmdData = new CommandData(commandSet, expandNodeData);
                expandCmdData.Text = "Expand";

                commands.Add(expandCmdData);
            }
        }

        /// <summary>
        /// One row of RootTypeInfos: the root kind, IsWeakHandle to tell the two GCHandle kinds
        /// apart, and the text used in that kind's label.
        /// </summary>
        private sealed class RootTypeInfo
        {
            internal RootType RootType;
            internal bool IsWeakHandle;
            internal String Text;
        }
    }
}
